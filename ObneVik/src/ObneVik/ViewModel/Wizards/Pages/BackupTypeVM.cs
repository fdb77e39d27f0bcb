/*
 * Drives the wizard page that names a new backup task and picks where it goes. While the page is
 * shown it is registered with FileTransferHelper for device events. Those events run on the UI
 * dispatcher and add Android and iOS devices to NetworkDevicesCollection, which holds a single
 * placeholder entry with a null Value whenever no device is listed. CacheBackupTasks gathers every
 * local and network task name from the bus service, so CanMoveToNextPage can reject duplicates and
 * a unique default name can be proposed. A COMException from any service call is passed to
 * BaseDSServiceApp.OnServiceStopped rather than thrown on.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Input;
using JalraLia.NET.Common.Localization;
using JalraLia.NET.Common.Utils;
using JalraLia.NET.Common.Utils.Attributes.Validation;
using JalraLia.NET.Common.Utils.Clases;
using JalraLia.NET.Common.View.SecondaryWindows.WaitDialog;
using DotNetCommon.App;
using DotNetCommon.Structs;
using DotNetCommon.Utils;
using DotNetCommon.Utils.FileTransfer;
using DotNetCommon.ViewModel.Base;
using DotNetCommon.ViewModel.Wizards.Base;
using ObneVik.ViewModel.Wizards.Base;
using ObneVik.Utils;
using ObneVik.ViewModel.ImageCatalog.Items;
using ObneVik.ViewModel.ImageCatalog.Items.Base;
using ObneVik.ViewModel.Wizards.Pages;
using ElriNex;
using FileTransfer;

namespace ObneVik.ViewModel.Wizards.Pages
{
    public class BackupTypeVM : DTWizardPageBaseVM, IFileTransferDeviceEvents, IDisposable
    {
        private string _taskName;
        /// <summary>
        /// Names of all local and network tasks, rebuilt by CacheBackupTasks and read both for the
        /// duplicate check and for the proposed default name. It uses the default string comparer,
        /// so the match is case-sensitive.
        /// </summary>
        private HashSet<string> _allTaskNames;
        private SortableObservableCollection<BaseBackupItem> _backupTasks;
        private BackupTypeEnum _selectedBackupType;
        private BaseBackupItem _editableBackupItem;
        /// <summary>
        /// The entry chosen in the list, which can be the placeholder with a null Value.
        /// SelectedNetworkDevice holds the device view model itself, and only setting that property
        /// fires the backup-device-changed event.
        /// </summary>
        private ViewModelItem<NetworkDeviceViewModel> _currentNetworkDevice;
        private NetworkDeviceViewModel _selectedNetworkDevice;
        private ObservableCollection<ViewModelItem<NetworkDeviceViewModel>> _networkDevicesCollection = new ObservableCollection<ViewModelItem<NetworkDeviceViewModel>>();
        private RelayCommand _refreshDevicesCommand;
        /// <summary>
        /// Set once Dispose has run, so later calls, including the one from the finalizer, do
        /// nothing more.
        /// </summary>
        private bool disposed = false;

        [zRequired(9353, 9351)]
        public string TaskName
        {
            get { return _taskName; }
            set
            {
                // SetProperty returns false for an unchanged value, so NextIsEnabled is re-raised
                // only when the name really changes.
                if (SetProperty(ref _taskName, value))
                    OnPropertyChanged(nameof(NextIsEnabled));
            }
        }

        public BackupTypeEnum SelectedBackupType
        {
            get { return _selectedBackupType; }
            set
            {
                if (SetProperty(ref _selectedBackupType, value))
                {
                    // The network warning is recomputed before NextIsEnabled is raised, so the
                    // error text is already current when the Next state is read.
                    UpdateError();
                    OnPropertyChanged(nameof(NextIsEnabled));
                }
            }
        }

        public BaseBackupItem EditableBackupItem
        {
            get { return _editableBackupItem; }
            set
            {
                // Assigning an item to edit re-reads the task list, so its own name is in
                // _allTaskNames; CanMoveToNextPage lets that one name through while it is
                // unchanged.
                if (SetProperty(ref _editableBackupItem, value))
                    CacheBackupTasks();
            }
        }

        public ObservableCollection<ViewModelItem<NetworkDeviceViewModel>> NetworkDevicesCollection
        {
            get { return _networkDevicesCollection; }
        }

        public ViewModelItem<NetworkDeviceViewModel> CurrentNetworkDevice
        {
            get { return _currentNetworkDevice; }
            set
            {
                if (SetProperty(ref _currentNetworkDevice, value))
                {
                    OnPropertyChanged(nameof(NextIsEnabled));
                    // Both derived properties read this entry or the list, so both are re-raised
                    // together.
                    OnPropertyChanged(nameof(IsAnyDeviceFound));
                }
            }
        }

        public NetworkDeviceViewModel SelectedNetworkDevice
        {
            get { return _selectedNetworkDevice; }
            set
            {
                if (SetProperty(ref _selectedNetworkDevice, value))
                {
                    OnPropertyChanged(nameof(IsNetworkDeviceTarget));
                    EventAggregator.FireBackupDeviceChanged();
                }
            }
        }

        public bool IsNetworkDeviceTarget { get { return SelectedNetworkDevice != null; } }

        public bool IsAnyDeviceFound
        {
            get
            {
                // After ClearNetworkDevicesCollection the list always has an entry, so a real
                // device shows as a first entry that is not the placeholder named by localized
                // string 6529. Example: a list holding only the placeholder gives false, and a
                // list holding one phone gives true.
                if (NetworkDevicesCollection.Count > 0)
                    return NetworkDevicesCollection[0]?.DisplayName != DTLocalization.GetString(6529);
                else
                    return false;
            }
        }

        public ICommand RefreshDevicesCommand { get { return _refreshDevicesCommand ?? (_refreshDevicesCommand = new RelayCommand(RefreshDevices)); } }

        public BackupTypeVM(DTWizardBase wizard) : base(wizard) { }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (disposed)
                return;

            if (disposing)
            {
                // The page stops receiving device events, then every device view model is
                // disposed; the placeholder's null Value is passed over by the null-conditional.
                FileTransferHelper.Instance.RemoveDeviceHandler(this);
                foreach (var device in NetworkDevicesCollection)
                    device?.Value?.Dispose();
            }

            disposed = true;
        }

        ~BackupTypeVM()
        {
            // From the finalizer only the flag is set, and no other object is touched.
            Dispose(false);
        }

        /// <summary>
        /// Custom OnShow behaviours are implemented in this method
        /// </summary>
        public override void OnShowPage()
        {
            base.OnShowPage();

            Wizard.WizardNameLocalizable = new Localizable(6194);
            // Paired with the removal in OnHidePage, so device events arrive only while the page
            // is visible.
            FileTransferHelper.Instance.AddDeviceHandler(this);
        }

        public override void OnHidePage()
        {
            base.OnHidePage();
            FileTransferHelper.Instance.RemoveDeviceHandler(this);
            WaitDialog.TryCloseWaitDialog();
        }

        /// <summary>
        /// Indicates if we can move to next page.
        /// Common behaviour for all pages.
        /// </summary>
        /// <param name="resetErrorState">If false, current ErrorState will be preserved</param>
        /// <param name="notifyLinkedModel">Set this flag to true, when you want linked ViewModel to be notified with current ErrorState</param>
        /// <returns></returns>
        public override bool CanMoveToNextPage(bool resetErrorState = true, bool notifyLinkedModel = true)
        {
            // A network target needs a chosen entry that carries a device. The placeholder's Value
            // is null, so Next stays blocked until a real device is chosen.
            if (SelectedBackupType == BackupTypeEnum.Network)
            {
                if (CurrentNetworkDevice?.Value == null)
                    return false;
            }

            // When an existing item is edited, keeping its own name skips the duplicate check.
            // Otherwise the name is trimmed before the lookup: with a task named "Backup task",
            // typing "Backup task " is rejected and the error fields are filled.
            if (EditableBackupItem != null && EditableBackupItem.Name == TaskName)
                return base.CanMoveToNextPage(resetErrorState, notifyLinkedModel);
            else if (_allTaskNames != null && _allTaskNames.Contains(_taskName.Trim()))
            {
                ErrorMessageImage = MessageBoxImage.Error;
                ErrorText.TranslationId = 6165;
                ErrorDescription.TranslationId = 6166;
                return false;
            }
            else
                return base.CanMoveToNextPage(resetErrorState, notifyLinkedModel);
        }

        public override void SetInitialValues()
        {
            base.SetInitialValues();

            // Names are cached first because the default name below is derived from them.
            CacheBackupTasks();

            TaskName = DSUtils.GetUniqueNameForList(_allTaskNames.ToList(), "Backup task");
            // The device list is filled before the type is set, so the UpdateError run by the
            // setter sees the list.
            PopulateNetworkDevices();
            SelectedBackupType = BackupTypeEnum.Local;
        }

        private void CacheBackupTasks()
        {
            // Fresh collections are made on every call, so repeated calls never pile up stale
            // names. If a COM call throws, whatever was cached before the failure stays.
            _allTaskNames = new HashSet<string>();
            _backupTasks = new SortableObservableCollection<BaseBackupItem>();
            try
            {
                // Cache local tasks
                int count = BaseDSServiceApp.dsBusService.BackupManager.TasksCount;
                for (int i = 0; i < count; ++i)
                {
                    TBackupTaskParameters taskParams;
                    // Local tasks are read by index, from 0 up to TasksCount minus 1.
                    BaseDSServiceApp.dsBusService.BackupManager.GetTaskParameters(i, out taskParams);
                    _backupTasks.Add(new BackupItem(taskParams));
                }
                // Cache local task names
                foreach (BaseBackupItem device in _backupTasks)
                    _allTaskNames.Add(device.Name);

                // Cache network tasks
                TBackupTaskInfo[] devices = FileTransferUtils.ParseBackupTasks(BaseDSServiceApp.networkDeviceManager.GetBackupTasks());
                // Network task names join the same set, so a new name must also differ from every
                // task stored on a device.
                foreach (TBackupTaskInfo info in devices)
                {
                    _allTaskNames.Add(info.bsName);
                    _backupTasks.Add(new NetworkBackupItem(info));
                }
            }
            catch (COMException)
            {
                BaseDSServiceApp.OnServiceStopped();
            }
        }

        protected override void LoadFieldStates()
        {
            CacheBackupTasks();   // This will add Network backup tasks
            // The cache is built before the base call and TaskName is regenerated after it, so any
            // value the base call leaves in TaskName is replaced by a name that is not in the
            // cache.
            base.LoadFieldStates();

            TaskName = DSUtils.GetUniqueNameForList(_allTaskNames.ToList(), "Backup task");
        }

        public SortableObservableCollection<BaseBackupItem> BackupTasks()
        {
            return _backupTasks;
        }

        private void RefreshDevices()
        {
            // The current entry is dropped first, so nothing still points at a device view model
            // that is about to be disposed.
            CurrentNetworkDevice = null;
            ClearNetworkDevicesCollection();
            try
            {
                BaseDSServiceApp.networkDeviceManager.RefreshDevices();
            }
            catch (COMException)
            {
                BaseDSServiceApp.OnServiceStopped();
            }
            // The list is rebuilt from the manager's device table. If the rescan or the rebuild
            // fails, the placeholder stays as the only entry.
            PopulateNetworkDevices();
            UpdateError();
        }

        private void ClearNetworkDevicesCollection()
        {
            // Every entry's view model is disposed before Clear. The placeholder is then added and
            // made current, so the list is never left empty.
            foreach (var device in NetworkDevicesCollection)
                device?.Value?.Dispose();

            NetworkDevicesCollection.Clear();
            NetworkDevicesCollection.Add(new ViewModelItem<NetworkDeviceViewModel>(DTLocalization.GetString(6529), null));
            CurrentNetworkDevice = NetworkDevicesCollection[0];
            SelectedNetworkDevice = null;
        }

        private void PopulateNetworkDevices()
        {
            ClearNetworkDevicesCollection();
            try
            {
                // DeviceCount is read again on each pass, and only Android and iOS devices are
                // added.
                for (int i = 0; i < BaseDSServiceApp.networkDeviceManager.DeviceCount; ++i)
                {
                    TNetworkDevice device = BaseDSServiceApp.networkDeviceManager.GetDeviceByIdx(i);
                    if (IsMobileDevice(device))
                        AddDevice(device);
                }
            }
            catch (COMException)
            {
                BaseDSServiceApp.OnServiceStopped();
            }
        }

        private void UpdateError()
        {
            // Both ids are reset to 0 first, so an earlier network warning does not linger after a
            // switch to another type.
            ErrorText.TranslationId = 0;
            ErrorDescription.TranslationId = 0;
            if (SelectedBackupType == BackupTypeEnum.Network)
            {
                if (NetworkDevicesCollection == null || !IsAnyDeviceFound)
                {
                    ErrorText.TranslationId = 6529;
                    ErrorDescription.TranslationId = 6530;
                    ErrorMessageImage = MessageBoxImage.Warning;
                }
            }
        }

        private void AddDevice(TNetworkDevice device)
        {
            // The first real device takes the placeholder's place. Clearing CurrentNetworkDevice
            // lets that device become the default below.
            if (NetworkDevicesCollection[0]?.DisplayName == DTLocalization.GetString(6529))
            {
                NetworkDevicesCollection.RemoveAt(0);
                CurrentNetworkDevice = null;
            }

            // A device already listed with the same id is ignored, since one device can come from
            // both the scan and the events. Example: with only the placeholder listed, device A
            // arrives, the placeholder goes, and A is added at index 0 and selected. When B
            // arrives next, B is appended and A stays current.
            if (!NetworkDevicesCollection.Any(existingDevice => existingDevice.Value?.Device.Id == device.bsId))
            {
                NetworkDevicesCollection.Add(new ViewModelItem<NetworkDeviceViewModel>(device.bsName, new NetworkDeviceViewModel(device)));

                // set default
                if (CurrentNetworkDevice == null)
                {
                    CurrentNetworkDevice = NetworkDevicesCollection[0];
                    SelectedNetworkDevice = CurrentNetworkDevice.Value;
                    UpdateError();
                }
            }

            OnPropertyChanged(nameof(NetworkDevicesCollection));
            OnPropertyChanged(nameof(IsAnyDeviceFound));
        }

        public void SetNetworkDevice(NetworkDevice device)
        {
            try
            {
                // First throws when no entry has the given id; the catch then leaves the selection
                // and the type as they were.
                CurrentNetworkDevice = NetworkDevicesCollection.First(item => item.Value.Device.Id == device.Id);
                SelectedNetworkDevice = CurrentNetworkDevice.Value;
                SelectedBackupType = BackupTypeEnum.Network;
                UpdateError();
            }
            catch (Exception)
            {
            }
        }

        public void OnDeviceRemoved(string id)
        {
        }

        public void OnDeviceAdded(TNetworkDevice device)
        {
            // Device events may arrive on another thread, and the list is bound to the view, so it
            // is changed on the main dispatcher.
            ThreadHelper.ExecuteInMainDispatcher(() =>
            {
                if (IsMobileDevice(device))
                    AddDevice(device);
            });
        }

        public void OnDeviceFound(TNetworkDevice device)
        {
            ThreadHelper.ExecuteInMainDispatcher(() =>
            {
                if (IsMobileDevice(device))
                    AddDevice(device);
            });
        }

        public void OnDeviceNotFound(int err)
        {
        }

        public void OnDeviceUpdated(string devID, string devName, bool isFavorite, bool isOnline)
        {
        }

        private bool IsMobileDevice(TNetworkDevice device)
        {
            // The raw type value is cast to NetDeviceType, and only Android and iOS count as
            // backup targets.
            var type = (NetDeviceType)device.type;
            return type == NetDeviceType.Android || type == NetDeviceType.iOS;
        }
    }
}
