using ObneVik.ViewModel.Wizards.Base;

namespace ObneVik.ViewModel.Wizards.Pages
{
    /// <summary>
    /// The protected-data page: the USB stick the data goes to (with its format choices) and the password, with the data
    /// tree as its linked page. The tree reports what it adds or removes (ChangeProgress), which is the planned space
    /// shown on the stick.
    /// </summary>
    internal class ProtectUSBVM : ProtectedDataDeviceSelectionVM
    {
        public ProtectUSBVM(DTWizardBase wizard)
            : base(wizard)
        {
        }

        /// <summary>True while a stick is chosen: the data is written to it.</summary>
        public bool IsUsbMode
        {
            get { return CurrentPhysicalDevice != null && CurrentPhysicalDevice.Value != null; }
        }

        public void ChangeProgress(bool add, long size, bool overwrite)
        {
            PlannedSpace = overwrite ? size : PlannedSpace + (add ? size : -size);
            RefreshDeviceGraphicalInfo();
            OnPropertyChanged("NextIsEnabled");
        }
    }
}
