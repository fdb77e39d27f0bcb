using System.Collections.ObjectModel;
using System.Windows.Input;
using ObneVik.ViewModel.Base;

namespace ObneVik.ViewModel.Interfaces {
    interface IPhysicalDeviceSelectionModel {
        ICommand RefreshDevicesCommand { get; }
        ViewModelItemIPhysicalDevice CurrentPhysicalDevice { get; set; }
        ObservableCollection<ViewModelItemIPhysicalDevice> PhysicalDevices { get; }
    }
}
