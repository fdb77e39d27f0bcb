using DotNetCommon.ViewModel.Wizards;
using DotNetCommon.ViewModel.Wizards.Base;
using ObneVik.ViewModel.Wizards.Pages;
using ObneVik.ViewModel.Wizards.Base;

namespace ObneVik.ViewModel.Wizards
{
    /// <summary>
    /// Wizard of project type AddNetworkDevice (or NetDevices, the main window's network-device page)
    /// whose only page of its own is the network device settings page, added after the base pages.
    /// </summary>
    internal class AddNetworkDeviceWizard : DTWizardBase
    {
        public AddNetworkDeviceWizard(DTWizardHostBase wizardModel, ProjectType type) : base(wizardModel, type) { }

        private NetworkDeviceSettingsVM _addNetworkDeviceVM;

        #region CreatePages

        protected override void CreatePages()
        {
            // Base pages go first so the device page is appended after them in the page order.
            base.CreatePages();

            _addNetworkDeviceVM = new NetworkDeviceSettingsVM(this);

            pages.Add(new WizardPageViewAndModel(WizardViewFactory.CreateAddNetworkDrivePage(), _addNetworkDeviceVM));
        }

        #endregion
    }
}
