using System.Windows;
using ObneVik.ViewModel.Wizards.Base;
using ObneVik.ViewModel.Wizards.Pages.Base;

namespace ObneVik.ViewModel.Wizards.Pages
{
    /// <summary>
    /// Represents the view model for the properties page of a Protected Item project.
    /// </summary>
    internal class ProtectedPropertiesVM : DTWizardPageBaseVM
    {
        public ProtectedPropertiesVM(DTWizardBase wizard) : base(wizard)
        { }

        public override void OnShowPage()
        {
            PageName.TranslationId = 4218;
            base.OnShowPage();
        }
    }
}
