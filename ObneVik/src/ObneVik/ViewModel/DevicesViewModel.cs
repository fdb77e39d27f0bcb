using System;
using System.Collections.ObjectModel;
using System.Runtime.InteropServices;
using System.Windows.Input;
using System.Runtime.CompilerServices;
using DotNetCommon;
using DotNetCommon.App;
using ElriNex;
using JalraLia.NET.Common.Utils;
using JalraLia.NET.Common.Utils.Clases;
using JalraLia.NET.Common.View.SecondaryWindows.WaitDialog;
using ObneVik.Utils;

namespace ObneVik.ViewModel
{
    /// <summary>
    /// The devices panel: the bus service's virtual devices, kept in step with its events, and mounting and unmounting on
    /// them. The service reports each mount's result here (the wizards hand this object to Mount as well).
    /// </summary>
    public partial class DevicesViewModel : NotifyPropertyChangedObject, IDSAsyncResultHandler, IDSDeviceManagerEvents
    {
        private RelayCommand<VirtualDevice> _unmountCommand;
        private IDSDeviceManager _subscribed;

        public DevicesViewModel()
        {
            Instance = this;
            try
            {
                _subscribed = BaseAppCore.BusService?.DeviceManager;
                _subscribed?.AddEventHandler(this);
            }
            catch (COMException)
            {
                ServiceStopped();
            }
            Refresh();
        }

        /// <summary>The panel the main window made; mounts from the catalog report to it.</summary>
        public static DevicesViewModel Instance { get; private set; }

        public ObservableCollection<VirtualDevice> Devices { get; } = new ObservableCollection<VirtualDevice>();

        /// <summary>The error code of the last mount or unmount the service finished (0: done).</summary>
        public int LastResult { get; private set; }

        public ICommand UnmountCommand => _unmountCommand ?? (_unmountCommand = new RelayCommand<VirtualDevice>(Unmount));

        /// <summary>Asks the device manager to refresh its devices and reads them again.</summary>
        public void Refresh()
        {
            try
            {
                BaseAppCore.BusService?.DeviceManager.RefreshDevicesInfo();
            }
            catch (COMException)
            {
                ServiceStopped();
            }
            ReadDevices();
        }

        /// <summary>Reads the device manager's devices into the panel.</summary>
        private void ReadDevices()
        {
            IDSDeviceManager manager = BaseAppCore.BusService?.DeviceManager;
            if (manager == null) return;
            try
            {
                Devices.Clear();
                for (int i = 0; i < manager.DevicesCount; i++)
                {
                    TDevice device;
                    manager.GetDevice(i, out device);
                    Devices.Add(new VirtualDevice(manager, device));
                }
            }
            catch (COMException)
            {
                ServiceStopped();
            }
            EventAggregator.FireDevicesRefreshed();
        }

        /// <summary>Mounts with the settings of the advanced mount (a SerializableMap of drive, region, folder, ...).</summary>
        public void AdvancedMount(string imagePath, TDeviceEmulationType emulationType, string parameters, string password)
        {
            try
            {
                BaseAppCore.BusService?.DeviceManager.Mount(imagePath, password, 0, emulationType, this, parameters);
            }
            catch (COMException)
            {
                ServiceStopped();
            }
        }

        public void Unmount(VirtualDevice device)
        {
            try
            {
                BaseAppCore.BusService?.DeviceManager.Unmount(device.Id, this);
            }
            catch (COMException)
            {
                ServiceStopped();
            }
        }

        /// <summary>Unmounts every device that holds the image.</summary>
        public void UnmountImage(string imagePath)
        {
            ReadDevices();
            foreach (VirtualDevice device in new System.Collections.Generic.List<VirtualDevice>(Devices))
            {
                if (string.Equals(device.Source, imagePath, StringComparison.OrdinalIgnoreCase))
                    Unmount(device);
            }
        }

        /// <summary>A bus-service call failed with a COM error: the application learns that the service stopped.</summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void ServiceStopped()
        {
            BaseDSServiceApp.OnServiceStopped();
        }

        /// <summary>At exit: the service no longer reports to this panel.</summary>
        public void Clean()
        {
            try
            {
                _subscribed?.RemoveEventHandler(this);
            }
            catch (COMException)
            {
            }
            _subscribed = null;
        }

        public void OnActionProcess(int nPercent, out int pbIsCanceled)
        {
            pbIsCanceled = 0;
        }

        public void OnActionFinished(int nErrorCode)
        {
            LastResult = nErrorCode;
            OnPropertyChanged("LastResult");
            if (ThreadHelper.HasApplication)
                ShowResult(nErrorCode);
        }

        /// <summary>Closes the wait dialog of the VHD and TrueCrypt mount steps and reports a failed mount or unmount.</summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void ShowResult(int errorCode)
        {
            WaitDialog.TryCloseWaitDialog();
            ErrorHandler.ProcessError(errorCode);
        }

        public void OnDevicesChanged()
        {
            ThreadHelper.ExecuteInMainDispatcher(() =>
            {
                ReadDevices();
                EventAggregator.FireVirtualDeviceRemovedOrAdded();
            });
        }

        /// <summary>The catalog shows the new state on the image's items (through the application, DevicesViewModel.MainWindow.cs).</summary>
        public void OnImageMountStateChanged(string bsImagePath)
        {
            ThreadHelper.ExecuteInMainDispatcher(() => ShowMountState(bsImagePath));
        }

        partial void ShowMountState(string imagePath);
    }
}
