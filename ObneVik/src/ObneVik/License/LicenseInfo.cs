/*
 * The licence state the wizard pages share, read from the engine's checking result. The engine
 * decides; this class only copies its answer.
 */
using EngineLib;
using JalraLia.NET.Common.Utils;

namespace ObneVik.License
{
    public class LicenseInfo
    {
        public LicenseInfo(TCheckingResultInfo checkingResultInfo)
        {
            GetLicenseInfo(checkingResultInfo);
        }

        public LicenseType LicenseType { get; private set; }
        public TLicenseCheckingResult CheckLicenseResult { get; private set; }
        public int TrialDaysLeft { get; private set; }
        public int PaidMajorVersion { get; private set; }
        public string Serial { get; private set; }
        // The engine's interface declares no accessor for the hardware id, so it stays empty.
        public string HardwareId { get; private set; }
        public string AdditionalLinkText { get; private set; }
        public string AdditionalLinkUrl { get; private set; }
        public string OfferHtml { get; private set; }
        public string Message { get; private set; }
        public string UpdateUrl { get; private set; }
        public string UpdateNotes { get; private set; }

        /// <summary>
        /// A trial of this major version on a system that holds a paid serial of an older one.
        /// </summary>
        public bool IsTryUpdateVersion
        {
            get { return PaidMajorVersion > 0 && PaidMajorVersion < DTEngine.Version.VERSION_MAJOR; }
        }

        public void GetLicenseInfo(TCheckingResultInfo info)
        {
            // TLicenseType and LicenseType share the values of the types both name.
            LicenseType = (LicenseType)info.LicenseType;
            CheckLicenseResult = info.Result;
            TrialDaysLeft = info.TrialDaysLeft;
            PaidMajorVersion = info.PaidMajorVersion;
            Serial = DSUtils.GetStringFromUshortArray(info.PaidSerial);
            HardwareId = string.Empty;
            AdditionalLinkText = DSUtils.GetStringFromUshortArray(info.AdditionalURLText);
            AdditionalLinkUrl = DSUtils.GetStringFromUshortArray(info.AdditionalURL);
            OfferHtml = DSUtils.GetStringFromUshortArray(info.OfferText);
            Message = DSUtils.GetStringFromUshortArray(info.Message);
            UpdateUrl = DSUtils.GetStringFromUshortArray(info.UpdateURL);
            UpdateNotes = DSUtils.GetStringFromUshortArray(info.UpdateNotes);
        }

        public bool IsCheckActivationClean()
        {
            return CheckLicenseResult == TLicenseCheckingResult.lcrSuccess;
        }

        public string GetExistingSerial()
        {
            return Serial;
        }
    }
}
