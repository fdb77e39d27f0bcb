/*
 * Keeps an observable list of network devices in step with a file-transfer device service and
 * decides whether an announcement is shown. Init must run first. It creates the list, registers
 * this object for device events, retries starting the service if its startup had failed, loads the
 * current devices and starts a ten-second timer. Add, remove and update events are handled on the
 * main dispatcher. After an add or an update, the list is rebuilt in favorite-first, then name
 * order and swapped in, so bindings are told through the NetworkDevicesCollection property name.
 * Dispose unregisters the handler and disposes every device view model.
 */
using JalraLia.NET.Common;
using JalraLia.NET.Common.Localization;
using JalraLia.NET.Common.Utils;
using JalraLia.NET.Common.Utils.Clases;
using JalraLia.NET.Common.View.SecondaryWindows.DTMessageBox;
using DotNetCommon;
using BaseDSServiceApp = DotNetCommon.BaseAppCore;
using DotNetCommon.Utils;
using DotNetCommon.Utils.FileTransfer;
using ElriNex;
using ObneVik.View.SecondaryWindows;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;

namespace ObneVik.ViewModel
{
    public class NetworkDevicesViewModel : NotifyPropertyChangedObject, DotNetCommon.Utils.FileTransfer.IFileTransferDeviceEvents, IDisposable
    {

        private DispatcherTimer _dispatcherTimer;
        /// <summary>
        /// Device-count reporting stays off until the timer's first tick, ten seconds after the
        /// timer is started.
        /// </summary>
        private bool _isSendDeviceStat;

        /// <summary>
        /// Null until Init runs. After adds and updates it is replaced by a new sorted instance
        /// rather than sorted in place, so views follow it through the NetworkDevicesCollection
        /// change notification.
        /// </summary>
        protected ObservableCollection<NetworkDeviceViewModel> _networkDevicesCollection;
        public ObservableCollection<NetworkDeviceViewModel> NetworkDevicesCollection { get { return _networkDevicesCollection; } }

        private bool _isAnnouncement;
        public bool IsAnnouncement
        {
            get
            {
                return _isAnnouncement;
            }
            set
            {
                // Notifies only when the value actually changes.
                if (_isAnnouncement != value)
                {
                    _isAnnouncement = value;
                    OnPropertyChanged("IsAnnouncement");
                }
            }
        }

        private RelayCommand _catchAnnouncementCommand;
        public ICommand CatchAnnouncementCommand
        {
            get
            {
                if (_catchAnnouncementCommand == null)
                {
                    // The can-execute delegate always returns true, so the command is never
                    // disabled.
                    _catchAnnouncementCommand = new RelayCommand(() =>
                    {
                        CatchAnnouncement();
                    },
                                () =>
                                {
                                    return true;
                                });
                }

                return _catchAnnouncementCommand;
            }
        }

        public void CatchAnnouncement()
        {
            CatchAnnouncementDialog dlg = new CatchAnnouncementDialog();
            // The dialog is modal and owned by the main window, so this call blocks until the
            // dialog closes.
            dlg.Owner = DTLiteUltraBaseApp.m_MainWnd;
            dlg.ShowDialog();
        }

        private RelayCommand _removeAnnouncementCommand;
        public ICommand RemoveAnnouncementCommand
        {
            get
            {
                if (_removeAnnouncementCommand == null)
                {
                    _removeAnnouncementCommand = new RelayCommand(() =>
                    {
                        RemoveAnnouncement();
                    },
                                () =>
                                {
                                    return true;
                                });
                }

                return _removeAnnouncementCommand;
            }
        }

        public void RemoveAnnouncement()
        {
            // Clearing the stored flag makes CheckAnnouncement skip its check from then on, so the
            // announcement stays hidden through later device events.
            RegistryHelper.SetValue("GuiNamespace", "CatchAnnouncement", false);
            IsAnnouncement = false;
        }

        public NetworkDevicesViewModel() : base() { }

        #region GC resources handle functionality

        private bool disposed = false;

        #region IDisposable Members

        // Public implementation of Dispose pattern callable by consumers.
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        #endregion

        // Protected implementation of Dispose pattern.
        protected virtual void Dispose(bool disposing)
        {
            // The disposed guard makes repeated Dispose calls harmless.
            if (disposed)
                return;

            // Managed cleanup runs only from Dispose. The finalizer passes false and just marks
            // the object disposed.
            if (disposing)
            {
                // Unregistering first stops further device callbacks from reaching this object
                // during teardown.
                FileTransferHelper.Instance.RemoveDeviceHandler(this);

                if (NetworkDevicesCollection != null)
                {
                    foreach (var networkDevice in NetworkDevicesCollection)
                    {
                        networkDevice?.Dispose();
                    }
                }
            }

            disposed = true;
        }

        ~NetworkDevicesViewModel()
        {
            Dispose(false);
        }

        #endregion

        #region NetworkServiceHandle
        private void CheckAnnouncement()
        {
            // The announcement is shown only when the stored flag is set, the service is started
            // and no device of emulation or imaging type is present. The loop stops at the first
            // such device. When the flag is false, IsAnnouncement keeps its last value.
            if (RegistryHelper.GetBool("GuiNamespace", "CatchAnnouncement", false))
            {
                try
                {
                    var isDeviceEmulationInCollection = false;
                    for (int i = 0; i < (BaseDSServiceApp.networkDeviceManager?.DeviceCount ?? 0); i++)
                    {
                        TNetworkDevice networkDevice = BaseDSServiceApp.networkDeviceManager.GetDeviceByIdx(i);

                        if (networkDevice.type == (int)FileTransfer.NetDeviceType.DeviceEmulation
                            || networkDevice.type == (int)FileTransfer.NetDeviceType.DeviceImaging)
                        {
                            isDeviceEmulationInCollection = true;
                            break;
                        }
                    }
                    this.IsAnnouncement = !isDeviceEmulationInCollection && BaseDSServiceApp.networkDeviceManager?.ServiceStatus == EFTServiceStatus.efsStarted;
                }
                catch (System.Runtime.InteropServices.COMException)
                {
                    // A COM failure while querying the device manager is treated as the service
                    // having stopped.
                    BaseDSServiceApp.OnServiceStopped();
                }
            }
        }

        public void Init()
        {
            // A new collection is created on each call, so devices listed earlier no longer appear
            // in it.
            _networkDevicesCollection = new ObservableCollection<NetworkDeviceViewModel>();

            DotNetCommon.Utils.FileTransfer.FileTransferHelper.Instance.AddDeviceHandler(this);

            try
            {
                // A start is attempted only when the service is in the failed-init state. If the
                // retry also fails, an error is shown, OK runs the preferences command, and Init
                // returns without starting the timer or checking the announcement.
                if (BaseDSServiceApp.networkDeviceManager?.ServiceStatus == EFTServiceStatus.efsFailedInit)
                {
                    if (BaseDSServiceApp.networkDeviceManager.Start(0) == EFTServiceStatus.efsFailedInit)
                    {
                        ShowServiceStartFailed();
                        return;
                    }
                }

                // No service at all (the start got none) lists nothing, as a stopped one.
                for (int i = 0; i < (BaseDSServiceApp.networkDeviceManager?.DeviceCount ?? 0); i++)
                {
                    TNetworkDevice networkDevice = BaseDSServiceApp.networkDeviceManager.GetDeviceByIdx(i);
                    // Devices are matched by bsId against Device.Id. A device already listed
                    // is skipped, and so is the service's own entry (as OnDeviceAdded does).
                    if (_networkDevicesCollection.Any(netvm => netvm.Device.Id == networkDevice.bsId)
                        || networkDevice.type == (int)FileTransfer.NetDeviceType.DeviceService)
                        continue;

                    _networkDevicesCollection.Add(new NetworkDeviceViewModel(networkDevice));
                    // Descending order on IsFavorite puts favorites first, then names sort
                    // ascending. Example: favorite "Zed", non-favorite "Alpha" and favorite "Beta"
                    // end up as Beta, Zed, Alpha.
                    _networkDevicesCollection = new ObservableCollection<NetworkDeviceViewModel>(_networkDevicesCollection.OrderByDescending(d => d.Device.IsFavorite).ThenBy(d => d.Device.Name));

                    OnPropertyChanged("NetworkDevicesCollection");
                }
            }
            catch (System.Runtime.InteropServices.COMException)
            {

            }

            // Also reached after a COM failure, because the empty catch absorbs it.
            DeviceRefreshTimerInit();

            CheckAnnouncement();
        }

        /// <summary>
        /// The service could not be started: the error is shown, and OK opens its settings once the
        /// window is up (the start's main page and side bar would drop a page opened before).
        /// (A method of its own, so Init also runs where there is no WPF.)
        /// </summary>
        private static void ShowServiceStartFailed()
        {
            if (DTMessageBox.Show(DTLocalization.GetString(6227),
                               MessageBoxButton.OK,
                               MessageBoxImage.Error,
                               null,
                               false) == MessageBoxResult.OK)
            {
                Dispatcher.CurrentDispatcher.BeginInvoke(DispatcherPriority.ApplicationIdle, () => ObneVik.MainWindow.DTLiteUltraMainWindowVM.Instance.PreferencesCatchCommand.Execute(null));
            }
        }

        /// <summary>
        /// Asks the service to look for the devices again; the answers come as device events.
        /// </summary>
        public void Refresh()
        {
            try
            {
                BaseDSServiceApp.networkDeviceManager.RefreshDevices();
            }
            catch (System.Runtime.InteropServices.COMException)
            {
                BaseDSServiceApp.OnServiceStopped();
            }
        }

        private void SendNetworkDeviceInfoAnalytics()
        {
            if (!_isSendDeviceStat)
                return;
            // The stored value is the highest device count reported so far; an event is sent only
            // when the current list is larger. Example: with 2 stored, a list of 3 sends "3" and
            // stores 3, and a later list of 1 sends nothing.
            var devCount = RegistryHelper.GetValue<int>("Analytics", "NetworkDevCount", 0);
            if (_networkDevicesCollection.Count > 0 && devCount < _networkDevicesCollection.Count)
            {
                devCount = _networkDevicesCollection.Count;
                SenderGoogleAnalytics.SendMessageEvent("Catch", "DeviceCount", devCount.ToString());
                RegistryHelper.SetValue("Analytics", "NetworkDevCount", devCount);
            }
        }

        public void DeviceRefreshTimerInit()
        {
            // Stopping any existing timer and clearing the flag restarts the ten-second hold-off
            // on every call.
            _dispatcherTimer?.Stop();
            _isSendDeviceStat = false;
            _dispatcherTimer = new DispatcherTimer();
            _dispatcherTimer.Tick += new EventHandler(dispatcherTimer_Tick);
            _dispatcherTimer.Interval = new TimeSpan(0, 0, 10);
            _dispatcherTimer.Start();
        }

        private void dispatcherTimer_Tick(object sender, EventArgs e)
        {
            // The timer fires once: it is stopped on the first tick, reporting is switched on, and
            // the current count is reported right away.
            _dispatcherTimer.Stop();
            _isSendDeviceStat = true;
            SendNetworkDeviceInfoAnalytics();
        }

        #region IFileTransferDeviceEvents Members

        public void OnDeviceAdded(TNetworkDevice device)
        {
            ThreadHelper.ExecuteInMainDispatcher(() =>
            {
                // Devices of service type are never listed.
                if (device.type == Convert.ToInt32(FileTransfer.NetDeviceType.DeviceService))//network service
                    return;

                // Events for an id that is already listed are ignored.
                foreach (NetworkDeviceViewModel netvm in _networkDevicesCollection)
                {
                    if (netvm.Device.Id == device.bsId)
                        return;
                }
                _networkDevicesCollection.Add(new NetworkDeviceViewModel(device));
                _networkDevicesCollection = new ObservableCollection<NetworkDeviceViewModel>(_networkDevicesCollection.OrderByDescending(d => d.Device.IsFavorite).ThenBy(d => d.Device.Name));

                // Sends nothing until the timer has ticked.
                SendNetworkDeviceInfoAnalytics();
                CheckAnnouncement();
                OnPropertyChanged("NetworkDevicesCollection");
            });
        }

        public void OnDeviceFound(TNetworkDevice device)
        {

        }

        public void OnDeviceNotFound(int err)
        {
            ThreadHelper.ExecuteInMainDispatcher(() =>
            {
                // Each known error code shows its own message. Any other code falls back to the
                // same connection-failure text used for the can't-connect case.
                if (err == (uint)DTNetSrvDefines.TSD_ERROR_CODE.TSD_NET_CANT_CONNECT)
                {
                    DTMessageBox.Show(DTLocalization.GetString(ObneVik.UID.IDS_PROVIDING_CONNECTION_FAILURE));
                    return;
                }
                else if (err == (uint)DTNetSrvDefines.TSD_ERROR_CODE.TSD_NET_NETWORK_SERVICE_NOT_FOUND)	// Network service not found
                {
                    DTMessageBox.Show(DTLocalization.GetString(ObneVik.UID.IDS_DTNETSERVICE_NOT_FOUND));
                    return;
                }
                else if (err == (uint)DTNetSrvDefines.TSD_ERROR_CODE.TSD_NET_SERVICE_INITIALIZATION_FAILURE)	//DTNetService initialization failure
                {
                    DTMessageBox.Show(string.Format(JalraLia.NET.Common.Localization.DTLocalization.GetString(ObneVik.UID.IDS_ERROR_DTNETSERVICE_CORRUPTION_PLEASE_REINSTALL_APPLICATION), "DAEMON Tools Lite"));
                    return;
                }
                DTMessageBox.Show(DTLocalization.GetString(ObneVik.UID.IDS_PROVIDING_CONNECTION_FAILURE));
            });
        }

        public void OnDeviceRemoved(string id)
        {
            JalraLia.NET.Common.Utils.ThreadHelper.ExecuteInMainDispatcher(() =>
            {
                // SingleOrDefault gives null for an unknown id, in which case Remove changes
                // nothing and Dispose is skipped. Removing an item keeps the rest in order, so no
                // re-sort is done here.
                var model = _networkDevicesCollection.SingleOrDefault(d => d.Device.Id == id);
                _networkDevicesCollection.Remove(model);

                model?.Dispose();

                CheckAnnouncement();
            });
        }

        public void OnDeviceUpdated(string devID, string devName, bool isFavorite, bool isOnline)
        {
            JalraLia.NET.Common.Utils.ThreadHelper.ExecuteInMainDispatcher(() =>
            {
                // The matched view model's properties are set, then the list is rebuilt in the
                // same favorite-then-name order used after an add and announced by property name.
                var item = _networkDevicesCollection.SingleOrDefault(d => d.Device.Id == devID);
                if (item == null)
                    return; // not listed (a service entry, or gone already)
                item.Name = devName;
                item.IsFavorite = isFavorite;
                item.IsOnline = isOnline;
                _networkDevicesCollection = new ObservableCollection<NetworkDeviceViewModel>(_networkDevicesCollection.OrderByDescending(d => d.Device.IsFavorite).ThenBy(d => d.Device.Name));

                OnPropertyChanged("NetworkDevicesCollection");
            });
        }
        #endregion
    }
    #endregion
}
