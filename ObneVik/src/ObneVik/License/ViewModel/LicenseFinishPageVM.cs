/*
 * View model for the final wizard page, with a thank-you line built from a localized template.
 */
using System.ComponentModel;
using System.Text;
using ObneVik.ViewModel;
using ObneVik.Utils;

namespace ObneVik.License.ViewModel
{
    class LicenseFinishPageVM : LicensePage
    {
        public LicenseFinishPageVM(LicenseInfo licenseInfo)
            : base(licenseInfo)
        {
        }

        public string ThankYou
        {
            get 
            { 
                return string.Format(Localization.GetString(LocalizationStrings.FIELD_THANK_YOU), "DAEMON Tools Lite"); 
            }
        }

        public string ThankYouDescription
        {
            get
            {
                return "";
            }
        }
    }
}
