/*
 * Gathers servers for the add-device dialog from two sources and merges them into one sorted list
 * keyed by IP. Devices reported through the file-transfer device handler are marked
 * IsLiteInstalled, while LAN ping results from NetworkHelper are not, and a device reported by
 * both keeps the marked entry. Construction registers the handler, starts discovery and pings, and
 * Unsubscribe must be called to deregister. NetworkHelper's refresh events drive IsRefreshEnabled,
 * so a refresh control can be disabled while pinging runs.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Runtime.InteropServices;
using JalraLia.NET.Common.Utils;
using JalraLia.NET.Common.Utils.Clases;
using JalraLia.NET.Common.Utils.Network;
using DotNetCommon.App;
using ElriNex;
using DotNetCommon.Structs;
using DotNetCommon.Utils.FileTransfer;

namespace ObneVik.View.SecondaryWindows
{
    internal class AddNetworkDeviceDialogVM : NotifyPropertyChangedObject, IFileTransferDeviceEvents, ILanDeviceFoundHandler
    {
        private ObservableCollection<NetworkDevice?> _discoveredDevices;
        private NetworkHelper _networkHelper;
        private bool _isRefreshEnabled;

        public ObservableCollection<NetworkDevice?> DiscoveredDevices => _discoveredDevices;

        public AddNetworkDeviceDialogVM()
        {
            _isRefreshEnabled = true;
            _discoveredDevices = new ObservableCollection<NetworkDevice?>();
            FileTransferHelper.Instance.AddDeviceHandler(this);
            try
            {
                BaseDSServiceApp.networkDeviceManager.StartDiscovery();
            }
            catch (COMException ex)
            {
                BaseDSServiceApp.OnServiceStopped();
            }
            _networkHelper = new NetworkHelper(this);
            // These events flip IsRefreshEnabled, whose setter raises a change notice only when
            // the value actually changes.
            _networkHelper.OnRefreshStarted += () => IsRefreshEnabled = false;
            _networkHelper.OnRefreshFinished += () => IsRefreshEnabled = true;
            _networkHelper.PingAll();
        }

        public bool IsRefreshEnabled
        {
            get => _isRefreshEnabled;
            set
            {
                if (_isRefreshEnabled == value)
                    return;
                _isRefreshEnabled = value;
                OnPropertyChanged("IsRefreshEnabled");
            }
        }

        public void Refresh()
        {
            // Because the list is cleared first, devices reappear only as discovery and pings
            // report them again.
            _discoveredDevices.Clear();
            OnPropertyChanged("DiscoveredDevices");
            try
            {
                BaseDSServiceApp.networkDeviceManager.StartDiscovery();
            }
            catch (COMException ex)
            {
                BaseDSServiceApp.OnServiceStopped();
            }
            _networkHelper.PingAll();
        }

        public void Unsubscribe()
        {
            FileTransferHelper.Instance.RemoveDeviceHandler(this);
        }

        /// <summary>
        /// Keeps one entry per IP. An existing entry stays when it is already marked installed or
        /// when the new report is not marked; an unmarked entry is replaced when the new report is
        /// marked. For example, a LAN ping result for an IP followed by a service report for the
        /// same IP leaves only the service report.
        /// </summary>
        private void OnDeviceFound(NetworkDevice device)
        {
            var networkDevice = _discoveredDevices.FirstOrDefault(d => ((NetworkDevice)d).Ip == device.Ip);
            if (networkDevice.HasValue && (((NetworkDevice)networkDevice).IsLiteInstalled || !device.IsLiteInstalled))
                return;
            if (networkDevice.HasValue && !((NetworkDevice)networkDevice).IsLiteInstalled && device.IsLiteInstalled)
                _discoveredDevices.Remove(networkDevice);
            _discoveredDevices.Add(device);
            // The collection is rebuilt rather than sorted in place. Marked devices come first
            // because their key is false, then entries sort by Name, and the property notice lets
            // bindings pick up the new instance.
            _discoveredDevices = new ObservableCollection<NetworkDevice?>(_discoveredDevices.OrderBy(a =>
          {
              if (!a.HasValue)
                  return false;
              return !((NetworkDevice)a).IsLiteInstalled;
          })
                                                                                                        .ThenBy(a => a.Value.Name));
            OnPropertyChanged("DiscoveredDevices");
        }

        public void OnDeviceFound(TNetworkDevice device)
        {
            ThreadHelper.ExecuteInMainDispatcher(() => {
                // Each service report is converted, always marked IsLiteInstalled and merged on
                // the main dispatcher.
                NetworkDevice device1 = new NetworkDevice();
                device1.Id = device.bsId;
                device1.Name = device.bsName;
                device1.Ip = device.bsIp; device1.Port = device.port;
                device1.IsLiteInstalled = true;
                OnDeviceFound(device1);
            }, false);
        }

        public void OnDeviceNotFound(int err)
        {
        }

        public void OnDeviceUpdated(string devID, string devName, bool isFavorite, bool isOnline)
        {
        }

        public void OnDeviceRemoved(string id)
        {
        }

        public void OnDeviceAdded(TNetworkDevice device)
        {
        }

        /// <summary>
        /// LAN results use the MAC address as Id, port 0 and no installed mark, so they give way to
        /// any service report for the same IP.
        /// </summary>
        public void OnLanDeviceFound(string ip, string name, string macAddress)
        {
            var networkDevice = new NetworkDevice()
            {
                Id = macAddress,
                Name = name,
                Ip = ip,
                Port = 0,
                IsLiteInstalled = false
            };
            OnDeviceFound(networkDevice);
        }
    }
}
