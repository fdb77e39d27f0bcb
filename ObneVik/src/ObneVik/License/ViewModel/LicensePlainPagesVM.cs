/*
 * The wizard pages that LicenseWizardActions names beyond the ones with their own files, in their
 * plainest form: the shared licence info and the base page's commands, plus what each page adds.
 */
using System.Windows.Input;
using EngineLib;
using JalraLia.NET.Common.Utils.Clases;
using ObneVik.Utils;

namespace ObneVik.License.ViewModel
{
    class LicenseErrorWithOfferPageVM : LicensePage
    {
        public LicenseErrorWithOfferPageVM(LicenseInfo licenseInfo) : base(licenseInfo) { }

        public string OfferHtml { get { return _licenseInfo.OfferHtml; } }
    }

    class LicenseTrialWarningPageVM : LicensePage
    {
        public LicenseTrialWarningPageVM(LicenseInfo licenseInfo) : base(licenseInfo) { }

        public int TrialDaysLeft { get { return _licenseInfo.TrialDaysLeft; } }
    }

    class LicenseTryExpiredPageVM : LicensePage
    {
        public LicenseTryExpiredPageVM(LicenseInfo licenseInfo) : base(licenseInfo) { }
    }

    /// <summary>
    /// Serial entry: the paid activation. The engine decides; a refused serial goes through the
    /// page selection again.
    /// </summary>
    class LicenseEnterSerialPageVM : LicensePage
    {
        private RelayCommand _activateSerialCommand;

        public LicenseEnterSerialPageVM(LicenseInfo licenseInfo) : base(licenseInfo) { }

        public string EnteredSerial { get; set; }
        public string Email { get; set; }

        public ICommand ActivateSerialCommand
        {
            get { return _activateSerialCommand ?? (_activateSerialCommand = new RelayCommand(OnActivateSerialCommand)); }
        }

        private void OnActivateSerialCommand()
        {
            TCheckingResultInfo checkingInfo;
            BaseApp.daemonEngine.ActivateLicense(LicenseType.ltPaid, EnteredSerial ?? "", Email ?? "", out checkingInfo);
            _licenseInfo.GetLicenseInfo(checkingInfo);
            if (_licenseInfo.IsCheckActivationClean())
                OnShowWizardPageAction(LicenseWizardActions.Finish);
            else
                CheckLicenseError();
        }
    }

    class LicenseUpdateAvailablePageVM : LicensePage
    {
        private RelayCommand _updateCommand;
        private RelayCommand _skipVersionCommand;

        public LicenseUpdateAvailablePageVM(LicenseInfo licenseInfo) : base(licenseInfo) { }

        // The engine gives the new version in Message (License.ProcessResult_NewVersion reads it so).
        public string NewVersion { get { return _licenseInfo.Message; } }
        public string UpdateNotes { get { return _licenseInfo.UpdateNotes; } }

        public ICommand UpdateCommand
        {
            get { return _updateCommand ?? (_updateCommand = new RelayCommand(() => EngineHelper.GoUrl(_licenseInfo.UpdateUrl))); }
        }

        /// <summary>The automatic check does not offer this version again (License reads "SkipVersion").</summary>
        public ICommand SkipVersionCommand
        {
            get
            {
                return _skipVersionCommand ?? (_skipVersionCommand = new RelayCommand(() =>
                {
                    BaseApp.settings.SetString("SkipVersion", "Config", NewVersion);
                    OnShowWizardPageAction(LicenseWizardActions.Close);
                }));
            }
        }
    }
}
