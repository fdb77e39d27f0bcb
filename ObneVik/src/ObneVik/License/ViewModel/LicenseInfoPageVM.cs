/*
 * View model for the license information page. It adds an expiry caption and date for licenses
 * that are not paid and reuses the base header and paid-flag logic.
 */
using System;
using System.ComponentModel;
using System.Text;
using ObneVik.ViewModel;
using ObneVik.Utils;

namespace ObneVik.License.ViewModel
{
    class LicenseInfoPageVM:LicensePage
    {
        #region Constructors

        public LicenseInfoPageVM(LicenseInfo licenseInfo)
            : base(licenseInfo)
        {
            // The base constructor has already run this override once; it runs again here after
            // construction finishes.
            RefreshLicenseInfo();
        }

        #endregion Constructors

        /// <summary>
        /// For paid licenses nothing is added to the base refresh, and the expiry properties keep
        /// their previous values.
        /// </summary>
        protected override void RefreshLicenseInfo()
        {
            base.RefreshLicenseInfo();
            if (_licenseInfo.LicenseType != EngineLib.LicenseType.ltPaid)
            {
                if (_licenseInfo.TrialDaysLeft == 0)
                {
                    this.ExpiresCaption = Localization.GetString(LocalizationStrings.FIELD_TRIAL_EXPIRED);
                    this.ExpiresDate = "";
                }
                else
                {
                    // Today's date is taken without its time of day, so with 5 days left the shown
                    // date is today's calendar date plus five days, in the current culture's short
                    // date format.
                    DateTime currentDate = new DateTime(DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Day);
                    DateTime expiredDate = currentDate.AddDays(_licenseInfo.TrialDaysLeft);
                    this.ExpiresDate = expiredDate.ToString("d");
                    this.ExpiresCaption = Localization.GetString(LocalizationStrings.FIELD_TRIAL_EXPIRES_ON);
                }
            }
        }

        #region Properties

        private string _expiresCaption;
        public string ExpiresCaption
        {
            get { return _expiresCaption; }
            set
            {
                if (value == _expiresCaption) { return; }
                _expiresCaption = value;
                OnPropertyChanged("ExpiresCaption");
            }
        }

        private string _expiresDate;
        public string ExpiresDate
        {
            get { return _expiresDate; }
            set
            {
                if (value == _expiresDate) { return; }
                _expiresDate = value;
                OnPropertyChanged("ExpiresDate");
            }
        }

        #endregion Properties

    }
}
