/*
 * Holds one app-wide list of file views for network devices, each keyed by device id, and tracks
 * which one is shown. ShowDeviceFiles adds a view, asks the background service for the device's
 * categories under a wait dialog, and makes the view current. CloseDeviceFiles removes and
 * disposes a view. The progress, thumbnail and preview requests each pack the chosen files into a
 * SerializableMap with a "count" key plus keys "0" to "n-1", save it to a string and send it with
 * the current device's id, so they do nothing while no device is current. When the app closes,
 * browsing is finished for every listed device.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using System.Windows;
using System.Windows.Input;
using JalraLia.NET.Common.Localization;
using JalraLia.NET.Common.View.SecondaryWindows.WaitDialog;
using DotNetCommon;
using BaseDSServiceApp = DotNetCommon.BaseAppCore;
using DotNetCommon.Structs;
using DotNetCommon.Utils;
using DotNetCommon.Utils.FileTransfer;
using ObneVik.MainWindow;
using ObneVik.Utils;
using ObneVik.ViewModel.NetworkDeviceFiles.Base;
using ObneVik.ViewModel.NetworkDevices.Base;
using JalraLia.NET.Common.Utils.Clases;

namespace ObneVik.ViewModel.NetworkDeviceFiles
{
    public class NetDevicesListViewModel: NotifyPropertyChangedObject, IDisposable
    {
        private bool disposed = false;
        private NetDeviceFilesViewModel _currentDeviceFilesVM;
        private ObservableCollection<NetDeviceFilesViewModel> _deviceFilesVMs = new ObservableCollection<NetDeviceFilesViewModel>();
        public string _errorText;
        /// <summary>
        /// Created on the first read of Instance and kept for the life of the app.
        /// </summary>
        private static NetDevicesListViewModel _instance = null;

        /// <summary>
        /// Right margin of the help button: 20 normally, 51 when an update is available (see
        /// HelpCommandMargin).
        /// </summary>
        private static Thickness MIN_MARGIN = new Thickness(10, 0, 20, 0);
        private static Thickness MAX_MARGIN = new Thickness(10, 0, 51, 0);
        public static NetDevicesListViewModel Instance
        {
            get
            {
                // The constructor runs only on the first read, so the closing handler is hooked
                // once.
                return _instance ?? (_instance = new NetDevicesListViewModel());
            }
        }

        private NetDevicesListViewModel()
        {
            // Ties cleanup to app shutdown: on closing, Dispose finishes the browse session of
            // every listed device.
            EventAggregator.OnApplicationClosing += Dispose;
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            // Makes repeated calls do nothing, such as the closing event followed by a direct
            // Dispose.
            if (disposed)
                return;

            if (disposing)
            {
                // Free any other managed objects here.
                if (disposing)
                {
                    // The service is reached over COM. A failing call is caught here, which also
                    // ends the loop for the devices after it.
                    try
                    {
                        foreach (var netDeviceFilesVM in DeviceFilesVMs)
                        {
                            BaseDSServiceApp.networkDeviceManager.FinishBrowse(netDeviceFilesVM.Device.Id);
                        }
                    }
                    catch (COMException)
                    {

                    }
                }
            }

            disposed = true;
        }

        ~NetDevicesListViewModel()
        {
            // Passing false skips the service calls, so the finalizer only marks the object
            // disposed.
            Dispose(false);
        }

        public NetDeviceFilesViewModel CurrentDeviceFilesVM
        {
            get { return _currentDeviceFilesVM; }
            set
            {
                // Null always clears the selection and raises the notification.
                if (value == null)
                {
                    _currentDeviceFilesVM = value;
                }
                else
                {
                    if (_currentDeviceFilesVM != null)
                    {
                        // A view for the same device id counts as no change, even if it is another
                        // instance, so no notification is raised.
                        if (_currentDeviceFilesVM.Device.Id == value.Device.Id)
                            return;
                    }
                    _currentDeviceFilesVM = value;
                }

                OnPropertyChanged("CurrentDeviceFilesVM");
            }
        }
        public ObservableCollection<NetDeviceFilesViewModel> DeviceFilesVMs
        {
            get { return _deviceFilesVMs; }
            set
            {
                // ObservableCollection does not override Equals, so this is a reference check:
                // only assigning the very same collection is ignored.
                if (_deviceFilesVMs.Equals(value))
                    return;
                _deviceFilesVMs = value;
                OnPropertyChanged("DeviceFilesVMs");
            }
        }
        public Thickness HelpCommandMargin
        {
            get
            {
                // Worked out on every read from the update state. This class raises no change
                // notice for it.
                if (!BaseApp.IsUpdateAvailable())
                    return MIN_MARGIN;

                return MAX_MARGIN;
            }
        }

        public ICommand ShowHelpCommand
        {
            get
            {
                // Reuses the main window's command rather than defining one here.
                return DTLiteUltraMainWindowVM.Instance.ShowHelpCommand;

            }
        }

        public void ShowDeviceFiles(NetworkDevice device)
        {
            // One view per device id: an existing view is reused and only made current.
            var devices = DeviceFilesVMs.FirstOrDefault(networkDevice => networkDevice.Device.Id == device.Id);
            if (devices == null)
            {
                var networkDeviceFilesVM = new NetDeviceFilesViewModel();
                networkDeviceFilesVM.Device = device;
                // Added before the service request so the view is listed while categories load. It
                // is removed again if the request fails.
                DeviceFilesVMs.Add(networkDeviceFilesVM);
                try
                {
                    // Displays the wait dialog while the network device is getting the categories;
                    // it opens before the request, so an answer that comes at once closes it.
                    WaitDialog.ShowDialogStatic(DTLocalization.GetString(6581), DTLocalization.GetString(5005), () =>
                        {
                           // The callback closes the page of the device being opened, since this
                           // method makes its view current only after the dialog call.
                           EventAggregator.FireNetworkDevicePageClosed(device);
                        }
                    );
                    BaseDSServiceApp.networkDeviceManager.RequestCategories(device.Id);
                }
                catch (COMException)
                {
                    // On a COM failure the wait dialog closes, the new view is dropped (and
                    // disposed, so it stops taking the device's events), the app is told the
                    // service stopped, and the current view stays unchanged.
                    WaitDialog.TryCloseWaitDialog();
                    DeviceFilesVMs.Remove(networkDeviceFilesVM);
                    networkDeviceFilesVM.Dispose();
                    BaseDSServiceApp.OnServiceStopped();
                    return;
                }
            }

            // Looked up again so that both the new and the existing case end with this device's
            // view current.
            this.CurrentDeviceFilesVM = DeviceFilesVMs.FirstOrDefault(d => d.Device.Id == device.Id);
        }

        public void CloseDeviceFiles(NetworkDevice device)
        {
            var networkDevice = DeviceFilesVMs.FirstOrDefault(networkDevice1 => networkDevice1.Device.Id == device.Id);
            if (networkDevice != null)
            {
                // The view leaves the list before it is disposed. The selection is cleared
                // separately below, even when no view was found in the list.
                DeviceFilesVMs.Remove(networkDevice);
                networkDevice.Dispose();
            }
            if (this.CurrentDeviceFilesVM != null)
            {
                if (this.CurrentDeviceFilesVM.Device.Id == device.Id)
                {
                    this.CurrentDeviceFilesVM = null;
                }
            }
        }

        public void SubscribeToProgress(BaseNetDeviceFileVM[] files)
        {
            // Nothing is sent without a current device, since the service call needs its id.
            if (this.CurrentDeviceFilesVM == null || files == null || files.Length == 0)
                return;
            List<string> paths = new List<string>();
            for (int i = 0; i < files.Length; i++)
            {
                var file = files[i];
                // Entries with IsUp set are never sent.
                if (!file.IsUp)
                {
                    paths.Add(file.FormattedPath);
                }
            }
            if (paths.Count == 0)
                return;

            // Example: files [u (IsUp), a, b] give count=2, "0"=a.FormattedPath,
            // "1"=b.FormattedPath.
            SerializableMap map = new SerializableMap();
            map.AddPair("count", paths.Count.ToString());
            for (int i = 0; i < paths.Count; i++)
            {
                map.AddPair(i.ToString(), paths[i]);
            }
            string mapStr;
            map.SaveMap(out mapStr);
            try
            {
                // The map goes with the current device's id. A COM failure is ignored and nothing
                // reports it.
                BaseDSServiceApp.networkDeviceManager.SubscribeToProgress(CurrentDeviceFilesVM.Device.Id, mapStr);
            }
            catch (COMException)
            {

            }
        }

        /// <summary>
        /// Uses the same filter and map layout as SubscribeToProgress, so the paths sent match
        /// those subscribed.
        /// </summary>
        public void UnSubscribeFromProgress(BaseNetDeviceFileVM[] files)
        {
            if (this.CurrentDeviceFilesVM == null || files == null || files.Length == 0)
                return;
            List<string> paths = new List<string>();
            for (int i = 0; i < files.Length; i++)
            {
                var file = files[i];
                if (!file.IsUp)
                {
                    paths.Add(file.FormattedPath);
                }
            }
            if (paths.Count == 0)
                return;

            SerializableMap map = new SerializableMap();
            map.AddPair("count", paths.Count.ToString());
            for (int i = 0; i < paths.Count; i++)
            {
                map.AddPair(i.ToString(), paths[i]);
            }
            string mapStr;
            map.SaveMap(out mapStr);

            try
            {
                BaseDSServiceApp.networkDeviceManager.UnSubscribeFromProgress(CurrentDeviceFilesVM.Device.Id, mapStr);
            }
            catch (COMException)
            {

            }
        }

        public void AddToThumbnailQueue(BaseNetDeviceFileVM[] files)
        {
            // An empty result means there is no current device or no file qualified, so the blank
            // check also ensures CurrentDeviceFilesVM is not null below.
            string mapStr = PrepareThumbnailsMap(files);
            if (string.IsNullOrWhiteSpace(mapStr))
                return;
            try
            {
                BaseDSServiceApp.networkDeviceManager.AddToThumbnailQueue(CurrentDeviceFilesVM.Device.Id, mapStr);
            }
            catch (COMException)
            {

            }
        }

        public void RemoveFromThumbnailsQueue(BaseNetDeviceFileVM[] files)
        {
            // As with adding, an empty map means nothing to send, and it also guards the
            // CurrentDeviceFilesVM read below.
            string mapStr = PrepareRemoveMap(files);
            if (string.IsNullOrWhiteSpace(mapStr))
                return;
            try
            {
                BaseDSServiceApp.networkDeviceManager.RemoveFromThumbnailQueue(CurrentDeviceFilesVM.Device.Id, mapStr);
            }
            catch (COMException)
            {
               
            }
        }


        /// <summary>
        /// Builds the request map for files that still show the default thumbnail. Returns an empty
        /// string when there is nothing to request.
        /// </summary>
        private string PrepareThumbnailsMap(BaseNetDeviceFileVM[] files)
        {
            if (this.CurrentDeviceFilesVM == null || files == null || files.Length == 0)
                return "";
            List<BaseNetDeviceFileVM> filesToThumbnail = new List<BaseNetDeviceFileVM>();
            for (int i = 0; i < files.Length; i++)
            {
                var file = files[i];
                // Skips nulls, IsUp entries, files that already have their own thumbnail and files
                // with a blank Path.
                if (file != null && !file.IsUp && file.IsDefaultThumbnail && !String.IsNullOrWhiteSpace(file.Path))
                {
                    // Album items are queued whatever their name. Other files are queued only when
                    // their FileName maps to the image or video type.
                    if (file.IsAlbumItem)
                    {
                        filesToThumbnail.Add(file);
                    }
                    else
                    {
                        var type = FileTransferHelper.GetFileTypeForPath(file.FileName);
                        if (type == FileTransferFileType.Image || type == FileTransferFileType.Video)
                        {
                            filesToThumbnail.Add(file);
                        }
                    }
                    
                }
            }

            if (filesToThumbnail.Count == 0)
                return "";

            // Each value is itself a map string from FileTransferUtils. Example: [null, a.jpg
            // default, b.txt default, c.jpg with its own thumbnail] yields count=1, with "0"
            // holding the map string for a.jpg.
            SerializableMap map = new SerializableMap();
            map.AddPair("count", filesToThumbnail.Count.ToString());
            for (int i = 0; i < filesToThumbnail.Count; i++)
            {
                var mapStr = FileTransferUtils.GetMapStr(filesToThumbnail[i]);
                map.AddPair(i.ToString(), mapStr);
            }
            string result;
            map.SaveMap(out result);

            return result;
        }

        /// <summary>
        /// Shared by thumbnail and preview removal. Its filter is looser than PrepareThumbnailsMap:
        /// there is no thumbnail or Path check, but there is no album exception either. So an album
        /// item whose FileName is not an image or video is never sent for removal.
        /// </summary>
        private string PrepareRemoveMap(BaseNetDeviceFileVM[] files)
        {
            if (this.CurrentDeviceFilesVM == null || files == null || files.Length == 0)
                return "";
            List<BaseNetDeviceFileVM> filesToRemoveFromThumbnailQueue = new List<BaseNetDeviceFileVM>();
            for (int i = 0; i < files.Length; i++)
            {
                var file = files[i];
                if (file != null && !file.IsUp)
                {
                    var type = FileTransferHelper.GetFileTypeForPath(file.FileName);
                    if (type == FileTransferFileType.Image || type == FileTransferFileType.Video)
                    {
                        filesToRemoveFromThumbnailQueue.Add(file);
                    }
                }
            }

            if (filesToRemoveFromThumbnailQueue.Count == 0)
                return "";
            SerializableMap map = new SerializableMap();
            map.AddPair("count", filesToRemoveFromThumbnailQueue.Count.ToString());
            for (int i = 0; i < filesToRemoveFromThumbnailQueue.Count; i++)
            {
                var mapStr = FileTransferUtils.GetMapStr(filesToRemoveFromThumbnailQueue[i]);
                map.AddPair(i.ToString(), mapStr);
            }
            string result;
            map.SaveMap(out result);
            return result;
        }

        /// <summary>
        /// Sends the same removal map as RemoveFromThumbnailsQueue, only to the preview queue.
        /// </summary>
        public void RemoveFromPreviewQueue(BaseNetDeviceFileVM[] files)
        {
            string mapStr = PrepareRemoveMap(files);
            if (string.IsNullOrWhiteSpace(mapStr))
                return;
            try
            {
                BaseDSServiceApp.networkDeviceManager.RemoveFromPreviewQueue(CurrentDeviceFilesVM.Device.Id, mapStr);
            }
            catch (COMException)
            {

            }
        }
    }
}
