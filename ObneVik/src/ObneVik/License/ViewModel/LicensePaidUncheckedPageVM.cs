/*
 * View model for the page shown when a paid license could not be verified, with one localized
 * description that includes the product name.
 */
using System.ComponentModel;
using System.Text;
using ObneVik.ViewModel;
using ObneVik.Utils;

namespace ObneVik.License.ViewModel
{
    class LicensePaidUncheckedPageVM : LicensePage
    {
        public LicensePaidUncheckedPageVM(LicenseInfo licenseInfo)
            : base(licenseInfo)
        {
        }

        public string Description
        {
            get
            {
                return string.Format(Localization.GetString(LocalizationStrings.FIELD_PAID_UNCHECKED_INFORMATION), "DAEMON Tools Lite");
            }
        }
    }
}
