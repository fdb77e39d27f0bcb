using System.Windows.Input;
using JalraLia.NET.Common.Utils.Clases;
using ObneVik.ViewModel.Wizards.Base;

namespace ObneVik.ViewModel.ImageCatalog.Items
{
    /// <summary>The image catalog's jobs that open the main window's wizards.</summary>
    public partial class ICListViewModel
    {
        private RelayCommand<object> _scanPCCommand;
        private RelayCommand _advancedMountCommand;

        public ICommand ScanPCCommand => _scanPCCommand ?? (_scanPCCommand = new RelayCommand<object>(ScanPC));
        public ICommand AdvancedMountCommand => _advancedMountCommand ?? (_advancedMountCommand = new RelayCommand(AdvancedMount, () => SelectedImage != null));

        public void AdvancedMount()
        {
            ICItem image = SelectedImage;
            if (image != null)
                MainWindow.DTLiteUltraMainWindowVM.Instance.HomeHost.Model.CreateAdvancedMountWizard(image.ImagePath);
        }

        /// <summary>Opens the scan-this-PC wizard, which adds the images it finds to the catalog.</summary>
        public void ScanPC(object parameter)
        {
            MainWindow.DTLiteUltraMainWindowVM.Instance.HomeHost.Model.CreateScanThisPCWizard();
            ObneVik.Utils.EventAggregator.FireShowWizardPanel();
        }
    }
}
