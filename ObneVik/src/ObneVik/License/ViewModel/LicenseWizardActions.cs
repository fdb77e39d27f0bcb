/*
 * Lists the pages and commands a license wizard works with, from info and trial pages to Finish,
 * Close and Back.
 */
namespace ObneVik.License.ViewModel
{
    public enum LicenseWizardActions
    {
        Info,
        LicensePaidUnchecked,
        LicenseTrialUnchecked,
        LicenseErrorWithOffer,
        LicenseTrialWarning,
        LicenseTrialExpired,
        LicenseTryExpired,
        WelcomeNotActivatedPage,
        WelcomeTrialPage,
        EnterSerial,
        Finish,
        UpdateAvailable,
        Close,
        Back
    }
}
