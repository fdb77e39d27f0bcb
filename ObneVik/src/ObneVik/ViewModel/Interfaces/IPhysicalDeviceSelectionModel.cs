/*
 * Contract for view models that list physical devices in an observable collection, hold the
 * selected one, and reload the list through a refresh command.
 */
using System.Collections.ObjectModel;
using System.Windows.Input;
using ObneVik.ViewModel.Wizards.Pages.Base;

namespace ObneVik.ViewModel.Interfaces {
    interface IPhysicalDeviceSelectionModel {
        ICommand RefreshDevicesCommand { get; }
        ViewModelItemIPhysicalDevice CurrentPhysicalDevice { get; set; }
        ObservableCollection<ViewModelItemIPhysicalDevice> PhysicalDevices { get; }
    }
}
