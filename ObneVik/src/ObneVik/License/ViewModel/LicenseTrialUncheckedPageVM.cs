/*
 * View model for the page shown when a trial license could not be verified. It supplies localized
 * thank-you and description texts with the product name inserted into their templates.
 */
using System.ComponentModel;
using System.Text;
using ObneVik.ViewModel;
using ObneVik.Utils;

namespace ObneVik.License.ViewModel
{
    class LicenseTrialUncheckedPageVM:LicensePage
    {
        public LicenseTrialUncheckedPageVM(LicenseInfo licenseInfo)
            : base(licenseInfo)
        {
        }

        public string ThankYou
        {
            get { return string.Format(Localization.GetString(LocalizationStrings.FIELD_THANK_YOU_FOR_PURCHASE), "DAEMON Tools Lite"); }
        }

        public string ThankYouDescription
        {
            get
            {
                return string.Format(Localization.GetString(LocalizationStrings.FIELD_PAID_UNCHECKED_DESCRIPTION), "DAEMON Tools Lite");
            }
        }
    }
}
