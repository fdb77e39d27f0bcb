/*
 * Backs a wizard page where the user picks a USB volume, can choose to format it with a label and
 * file system, and sees a capacity bar of used, planned and exceeded space. RefreshUSBDevices asks
 * WMI for USB disk drives, follows each drive to its partitions and logical disks, wraps each
 * volume in a UsbInfo, and rebuilds PhysicalDevices while trying to keep the earlier selection by
 * Id. Changing the selection, IsFormatting or PlannedSpace runs SetDiscInfoStatus, which sets
 * FreeSpace, UsedSpace and InfoPanelStatus. Setting InfoPanelStatus re-announces every visibility,
 * percentage and text property of the bar. CanMoveToNextPage only lets the user leave the page
 * when a real device is selected and, if formatting, when the label and file system pass its
 * checks.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Management;
using System.Windows;
using static DotNetCommon.BaseAppCore;
using ObneVik.Interfaces;
using ObneVik.Utils;
using DotNetCommon.Utils;
using ObneVik.ViewModel.Interfaces;
using ObneVik.ViewModel.Wizards.Base;
using DotNetCommon.ViewModel.Base;
using JalraLia.NET.Common.Utils.Clases;

namespace ObneVik.ViewModel.Wizards.Pages.Base
{
    internal class USBCollectionDeviceBaseVM : DTWizardPageBaseVM, IDeviceGraphicalInfo, IDriveFormatting
    {
        /// <summary>
        /// Set true at the start of each device refresh and set false if the WMI query throws;
        /// CanMoveToNextPage uses it to choose which error to show.
        /// </summary>
        private bool _isWmiAvailiable = false;
        private bool _isFormatting;
        private bool _isFormatingEnabled;
        private string _driveLabel;
        private HDDFS _FileSystem;
        private ObservableCollection<HDDFS> _fsAvailable;
        private RelayCommand _refreshDevices;

        private ObservableCollection<ViewModelItem<UsbInfo>> _physicalDevices;
        private ViewModelItem<UsbInfo> _currentPhysicalDevice;
        private long _freeSpace;
        private long _usedSpace;
        private long _plannedSpace;
        private DiscInfoPanelStatus _discInfoPanelStatus;

        public bool IsWmiAvailiable
        {
            get { return _isWmiAvailiable; }
            set
            {
                if (_isWmiAvailiable == value)
                    return;

                _isWmiAvailiable = value;

                OnPropertyChanged("IsWmiAvailiable");
            }
        }

        public bool IsFormatting
        {
            get
            {
                return _isFormatting;
            }
            set
            {
                if (_isFormatting == value)
                    return;

                _isFormatting = value;

                OnPropertyChanged("IsFormatting");
                // NextIsEnabled is re-announced so anything bound to it is evaluated again after
                // the formatting choice changes.
                OnPropertyChanged("NextIsEnabled");

                // Runs after the field is stored because SetDiscInfoStatus reads IsFormatting:
                // while formatting, used space counts as 0 and the empty or planned state can be
                // shown.
                SetDiscInfoStatus();
            }
        }

        public bool IsFormatingEnabled
        {
            get
            {
                return _isFormatingEnabled;
            }
            set
            {
                if (_isFormatingEnabled == value)
                    return;

                _isFormatingEnabled = value;

                OnPropertyChanged("IsFormatingEnabled");
            }
        }

        public string DriveLabel
        {
            get { return _driveLabel; }
            set
            {
                if (_driveLabel == value)
                    return;

                _driveLabel = value;

                OnPropertyChanged("DriveLabel");
                OnPropertyChanged("NextIsEnabled");
            }
        }

        public HDDFS FileSystem
        {
            get { return _FileSystem; }
            set
            {
                if (_FileSystem == value)
                    return;

                _FileSystem = value;

                OnPropertyChanged("FileSystem");
                OnPropertyChanged("NextIsEnabled");
            }
        }

        /// <summary>
        /// Built on first read from every value of the HDDFS enum, in declared order, and cached
        /// for every later read.
        /// </summary>
        public IEnumerable<HDDFS> FSAvailable => _fsAvailable ?? (_fsAvailable = new ObservableCollection<HDDFS>(Enum.GetValues(typeof (HDDFS)).Cast<HDDFS>()));

        #region Refresh Commands properties
        public System.Windows.Input.ICommand RefreshDevicesCommand
        {
            // Created on first read and reused; executing it runs Refresh, and
            // RefreshDevicesCanExecute always allows it.
            get { return _refreshDevices ?? (_refreshDevices = new RelayCommand(Refresh, RefreshDevicesCanExecute)); }
        }

        private bool RefreshDevicesCanExecute()
        {
            return true;
        }
        #endregion

        #region Device list properties

        public ObservableCollection<ViewModelItem<UsbInfo>> PhysicalDevices
        {
            get { return _physicalDevices; }
            set
            {
                if (_physicalDevices == value)
                    return;

                _physicalDevices = value;

                OnPropertyChanged("PhysicalDevices");
            }
        }

        public ViewModelItem<UsbInfo> CurrentPhysicalDevice
        {
            get { return _currentPhysicalDevice; }
            set
            {
                if (_currentPhysicalDevice == value)
                    return;

                _currentPhysicalDevice = value;

                OnPropertyChanged("CurrentPhysicalDevice");
                OnPropertyChanged("NextIsEnabled");
                // Recomputes free space, used space and the panel state for the newly selected
                // item, which may be a placeholder with a null Value.
                SetDiscInfoStatus();
            }
        }
        #endregion

        public USBCollectionDeviceBaseVM(DTWizardBase wizard)
            : base(wizard)
        {
            // Assigned through the property so the label starts as an empty string and not null,
            // because CanMoveToNextPage calls DriveLabel.Count() when formatting.
            DriveLabel = "";
            // Disk add and remove events can arrive while another page is current, so the handler
            // checks the current page itself before refreshing.
            EventAggregator.OnDiskAddedRemoved += OnDiskRefresh;
        }

        public override void Refresh()
        {
            RefreshUSBDevices();
        }

        private void OnDiskRefresh()
        {
            if (Wizard.CurrentPage.Model == this)
            {
                RefreshUSBDevices(); // refresh only if we are in this page
            }
        }

        private void RefreshUSBDevices()
        {
            TraceWrite("Refreshing USB devices");

            // The selected Id is saved before the list is replaced, so the same drive can be
            // selected again after the rebuild.
            string previouslySelectedDeviceId = null;
            if (CurrentPhysicalDevice != null && CurrentPhysicalDevice.Value != null)
            {
                previouslySelectedDeviceId = CurrentPhysicalDevice.Value.Id;
            }
            // The list is emptied first, so a locked wizard ends up with no devices, while
            // CurrentPhysicalDevice keeps whatever it held before.
            PhysicalDevices = new ObservableCollection<ViewModelItem<UsbInfo>>();

            if (!Wizard.IsWizardUnlocked && !Wizard.FullyUnlocked)
            {
                return;
            }

            // A placeholder with a null value, built from 4210, is listed and selected while the
            // query runs; selecting it puts the panel in the NoDisc state, and it disappears when
            // PhysicalDevices is replaced below.
            PhysicalDevices.Add(new ViewModelItem<UsbInfo>(4210, null));
            CurrentPhysicalDevice = PhysicalDevices.ElementAt(0);

            var localUsbDevices = new ObservableCollection<ViewModelItem<UsbInfo>>();

            // Assumed available; the catch below clears this if any step of the query throws.
            IsWmiAvailiable = true;

            var devices = new List<UsbInfo>();
            try
            {
                // Only disk drives whose WMI InterfaceType is USB are returned, and every WMI
                // object is disposed through the chained using statements.
                using (var searcher = new ManagementObjectSearcher("SELECT * FROM Win32_DiskDrive" +
                                                            " WHERE InterfaceType='USB'"))
                using (var results = searcher.Get())
                foreach (ManagementObject wmi_HD in results)
                using (wmi_HD)
                {
                    string deviceId = (string)wmi_HD["DeviceID"]; // Example: \\.\PHYSICALDRIVE0
                    string serialNumber = (string)wmi_HD["SerialNumber"];
                    string model = (string)wmi_HD["Model"];
                    // The search is case-insensitive and finds the last match; the match and all
                    // text after it are cut and trailing spaces trimmed, so a model of "Foo USB
                    // Device" becomes "Foo".
                    int usbIndex = model.LastIndexOf("USB Device", StringComparison.InvariantCultureIgnoreCase);
                    if (usbIndex != -1)
                    {
                        // Some pendrive models return, for example, "KINGSTON USB Device", we have to extract pendrive name from this content
                        model = model.Remove(usbIndex).TrimEnd();
                    }
                    // Follows the WMI associations drive to partitions to logical disks, so a
                    // drive with several volumes gives one UsbInfo per volume, all sharing the
                    // drive's serial number, and a drive with no volume gives none.
                    using (var partitions = wmi_HD.GetRelated("Win32_DiskPartition"))
                    foreach (ManagementObject partition in partitions)
                    using (partition)
                    using (var logicalDisks = partition.GetRelated("Win32_LogicalDisk"))
                    {
                        foreach (ManagementObject logicalDisk in logicalDisks)
                        using (logicalDisk)
                        {
                            // The logical disk Name is its drive letter with a colon, such as
                            // "E:", which is what opens the DriveInfo.
                            var usbDeviceInfo = new UsbInfo(new DriveInfo((string)logicalDisk["Name"]))
                            {
                                // The drive serial number becomes Id; a later refresh matches on
                                // it to restore the selection, and UsbInfo.GetDeviceId returns it.
                                Id = serialNumber,
                                DeviceName = deviceId,
                                FriendlyName = model
                            };
                            devices.Add(usbDeviceInfo);
                        }
                    }
                }
            }
            catch (Exception)
            {
                // A failure at any depth drops every device gathered so far, because the list
                // below is only filled while the flag is true.
                TraceWrite("Catched an exception when trying to query devices via WMI");
                IsWmiAvailiable = false;
            }

            if (IsWmiAvailiable)
            {
                foreach (var localUsbDevice in devices)
                {
                    // Display text is label, drive, free space and total; for example label DATA
                    // on root "E:\" becomes "DATA (E:) " followed by the two formatted sizes,
                    // since the backslash is removed.
                    if (localUsbDevice.IsReady)
                    {
                        localUsbDevices.Add(
                            new ViewModelItem<UsbInfo>(
                                localUsbDevice.VolumeLabel + " (" + localUsbDevice.RootDirectory.ToString().Replace("\\", string.Empty) + ") " +
                                EngineHelper.GetFileSizeString(localUsbDevice.AvailableFreeSpace) +
                                " free of " + EngineHelper.GetFileSizeString(localUsbDevice.TotalSize),
                                localUsbDevice));
                    }
                    else
                    {
                        // A volume that is not ready gets its size from UnformattedDiskHelper
                        // using the drive letter, the first character of the root path; its two
                        // free-space fields are then filled from TotalSize.
                        localUsbDevice.NotReadyTotalSize = UnformattedDiskHelper.GetUnformattedDeviceTotalSize(localUsbDevice.RootDirectory.ToString()[0]);
                        localUsbDevice.NotReadyAvailableFreeSpace = localUsbDevice.TotalSize;
                        localUsbDevice.NotReadyTotalFreeSpace = localUsbDevice.TotalSize;
                        localUsbDevices.Add(
                            new ViewModelItem<UsbInfo>(
                                localUsbDevice.VolumeLabel + " (" + localUsbDevice.RootDirectory.ToString().Replace("\\", string.Empty) + ") " +
                                EngineHelper.GetFileSizeString(localUsbDevice.AvailableFreeSpace) +
                                " free of " + EngineHelper.GetFileSizeString(localUsbDevice.TotalSize),
                                localUsbDevice));
                    }
                }
            }
            // Replacing the list with the results drops the placeholder; the list is empty here if
            // WMI failed.
            PhysicalDevices = localUsbDevices;
            if (PhysicalDevices.Count == 0)
            {
                // With no volumes, a placeholder with a null value built from 8324 is added and
                // selected; SetDiscInfoStatus and CanMoveToNextPage both treat it as no device.
                localUsbDevices.Add(new ViewModelItem<UsbInfo>(8324, null));
                CurrentPhysicalDevice = PhysicalDevices.ElementAt(0);
            }
            else if (previouslySelectedDeviceId != null)
            {
                // see if we can find disk that matches this one
                var previousDev = PhysicalDevices.FirstOrDefault(usbDev => usbDev.Value.Id == previouslySelectedDeviceId);
                // A drive with several volumes shares one Id, so the first listed volume of that
                // drive is the one reselected.
                if (previousDev != null)
                {
                    CurrentPhysicalDevice = previousDev;
                }
                else
                {
                    // The earlier device is gone, so the first listed volume is selected.
                    CurrentPhysicalDevice = PhysicalDevices.ElementAt(0);
                }
            }
            else
            {
                CurrentPhysicalDevice = PhysicalDevices.ElementAt(0);
            }
        }

        public override void OnShowPage()
        {
            // Paired with the removal in OnHidePage, so showing the page again never leaves two
            // handlers attached.
            EventAggregator.OnDevicesRefreshed += RefreshUSBDevices;
            // Refresh is virtual, so a subclass override runs here instead of RefreshUSBDevices.
            Refresh();
            base.OnShowPage();
        }

        public override void OnHidePage()
        {
            EventAggregator.OnDevicesRefreshed -= RefreshUSBDevices;
            base.OnHidePage();
        }

        public override bool CanMoveToNextPage(bool resetErrorState = true, bool notifyLinkedModel = true)
        {
            // A null selection or a placeholder blocks the move; with WMI working the error uses
            // 8324, otherwise 8799 with description 8800.
            if (CurrentPhysicalDevice == null || CurrentPhysicalDevice.Value == null)
            {
                if (IsWmiAvailiable)
                {
                    ErrorText.TranslationId = 8324;
                    ErrorMessageImage = MessageBoxImage.Error;
                }
                else
                {
                    ErrorText.TranslationId = 8799;
                    ErrorMessageImage = MessageBoxImage.Error;
                    ErrorDescription.TranslationId = 8800;
                }

                return false;
            }

            // A volume that is not ready, or whose DriveFormat is neither FAT32 nor NTFS compared
            // case-insensitively, switches formatting on and disables the option, so the label
            // checks below run for it and the panel is recomputed.
            if (CurrentPhysicalDevice.Value.IsReady == false || (CurrentPhysicalDevice.Value.DriveFormat.ToLower() != "fat32" && CurrentPhysicalDevice.Value.DriveFormat.ToLower() != "ntfs"))
            {
                IsFormatting = true; // pendrive wasn't formatted
                IsFormatingEnabled = false; // so we don't allow to disable it
            }

            if (IsFormatting)
            {
                // Validators returns 0 for an accepted label and otherwise a translation id that
                // becomes the error text.
                int id = Validators.ValidateVHDLabel(DriveLabel);
                if (id != 0)
                {
                    ErrorMessageImage = MessageBoxImage.Error;
                    ErrorText.TranslationId = id;

                    return false;
                }

                // Choosing FAT32 for a volume larger than this total size is refused with a
                // warning image rather than an error.
                if (FileSystem == HDDFS.FAT32 && CurrentPhysicalDevice.Value.TotalSize > 34340000000)
                {
                    ErrorMessageImage = MessageBoxImage.Warning;
                    ErrorText.TranslationId = 8789;

                    return false;
                }

                // Label limits depend on the file system: at most 32 characters for NTFS and 11
                // for FAT32, so a 12-character label passes for NTFS but fails for FAT32.
                if (FileSystem == HDDFS.NTFS && DriveLabel.Count() > 32)
                {
                    ErrorMessageImage = MessageBoxImage.Error;
                    ErrorText.TranslationId = 8715;

                    return false;
                }

                if (FileSystem == HDDFS.FAT32 && DriveLabel.Count() > 11)
                {
                    ErrorMessageImage = MessageBoxImage.Error;
                    ErrorText.TranslationId = 8716;

                    return false;
                }
            }

            // Only reached when every page check passes; the base class decides the final answer,
            // with both flags passed through.
            return base.CanMoveToNextPage(resetErrorState, notifyLinkedModel);
        }

        #region IDeviceGraphicalInfo Members
        public DiscInfoPanelStatus InfoPanelStatus
        {
            get { return _discInfoPanelStatus; }
            // The setter has no equality check, so every assignment re-announces all panel
            // properties.
            set { _discInfoPanelStatus = value; RefreshDeviceGraphicalInfo(); }
        }

        /// <summary>
        /// The panel's values are computed properties with no setters, so the view only re-reads
        /// them when these notifications are raised.
        /// </summary>
        public void RefreshDeviceGraphicalInfo()
        {
            OnPropertyChanged("VisibilityNoDeviceFill");
            OnPropertyChanged("VisibilityEmptyDeviceFill");
            OnPropertyChanged("VisibilityUsedSpaceFill");
            OnPropertyChanged("VisibilityPlannedSpaceFill");
            OnPropertyChanged("VisibilityExceededSpaceFill");
            OnPropertyChanged("VisibilityLegend");
            OnPropertyChanged("VisibilityFreeSpaceLegend");
            OnPropertyChanged("VisibilityUsedSpaceLegend");
            OnPropertyChanged("VisibilityPlannedSpaceLegend");
            OnPropertyChanged("VisibilityExceededSpaceLegend");
            OnPropertyChanged("PlannedSpacePercentage");
            OnPropertyChanged("UsedSpacePercentage");
            OnPropertyChanged("AvailableSpaceStr");
            OnPropertyChanged("UsedSpaceStr");
            OnPropertyChanged("PlannedSpaceStr");
            OnPropertyChanged("ExceededSpaceStr");
            OnPropertyChanged("MediaTypeStr");
            OnPropertyChanged("MediaSizeStr");
            OnPropertyChanged("FileSystemStr");
            OnPropertyChanged("DT10YouAreUsingSpaceStr");
        }

        /// <summary>
        /// Checks run in order: no device, then empty or formatting with nothing planned, then
        /// exceeded, planned, used; when no branch applies, InfoPanelStatus keeps its old value.
        /// Example: total 8 GB, free 6 GB, not formatting, nothing planned gives UsedSpace 2 GB,
        /// ExceededSpace 0 + 2 - 8 below zero, and UsedSpaceShow.
        /// </summary>
        protected virtual void SetDiscInfoStatus()
        {
            if (CurrentPhysicalDevice == null ||
                CurrentPhysicalDevice.Value == null ||
                CurrentPhysicalDevice.DisplayName == Localization.GetString(8324))
            {
                InfoPanelStatus = DiscInfoPanelStatus.NoDisc;
                FreeSpace = 0;
                UsedSpace = 0;
            }
            else
            {
                var currentDevice = CurrentPhysicalDevice.Value;
                FreeSpace = currentDevice.AvailableFreeSpace;
                if(IsFormatting)
                {
                    // Formatting will wipe the volume, so its current contents are not counted as
                    // used.
                    UsedSpace = 0;
                }
                else
                {
                    UsedSpace = currentDevice.TotalSize - FreeSpace;
                }
                if (currentDevice.AvailableFreeSpace == currentDevice.TotalSize || IsFormatting)
                {
                    //Empty and Unformatted state
                    if (PlannedSpace == 0)
                    {
                        InfoPanelStatus = DiscInfoPanelStatus.EmptyDiscShow;
                        return;
                    }
                }

                // Exceeded wins over planned: total 8 GB, used 2 GB and planned 7 GB gives 7 + 2 -
                // 8 = 1 GB over, so only the exceeded state shows.
                if (ExceededSpace > 0)
                {
                    InfoPanelStatus = DiscInfoPanelStatus.ExceededSpaceShow;
                }
                else
                {
                    if (PlannedSpace > 0)
                    {
                        InfoPanelStatus = DiscInfoPanelStatus.PlannedShow;
                    }
                    else
                    {
                        if (PlannedSpace == 0 && UsedSpace > 0)
                        {
                            InfoPanelStatus = DiscInfoPanelStatus.UsedSpaceShow;
                        }
                    }
                }
            }
        }

        public Visibility VisibilityFinalized
        {
            get { return Visibility.Collapsed; }
        }

        public Visibility VisibilityNoDeviceFill
        {
            get { return InfoPanelStatus == DiscInfoPanelStatus.NoDisc ? Visibility.Visible : Visibility.Hidden; }
        }

        /// <summary>
        /// The empty-drive fill shows in the empty, used and planned states, and is hidden for
        /// NoDisc and ExceededSpaceShow.
        /// </summary>
        public Visibility VisibilityEmptyDeviceFill
        {
            get
            {
                if (InfoPanelStatus == DiscInfoPanelStatus.EmptyDiscShow || InfoPanelStatus == DiscInfoPanelStatus.UsedSpaceShow ||
                    InfoPanelStatus == DiscInfoPanelStatus.PlannedShow)
                {
                    return Visibility.Visible;
                }
                else
                {
                    return Visibility.Hidden;
                }
            }
        }

        public Visibility VisibilityUsedSpaceFill
        {
            get
            {
                //Dont show UsedSpaceFillRow when disc wasnt formatted and since the quick format doesnt actually 
                //erase the disc, we have to consider it to the graphic bar
                if (InfoPanelStatus == DiscInfoPanelStatus.UsedSpaceShow || (InfoPanelStatus == DiscInfoPanelStatus.PlannedShow && !IsFormatting))
                {
                    return Visibility.Visible;
                }
                else
                {
                    return Visibility.Hidden;
                }
            }
        }

        public Visibility VisibilityPlannedSpaceFill
        {
            get
            {
                if (InfoPanelStatus == DiscInfoPanelStatus.PlannedShow)
                {
                    return Visibility.Visible;
                }
                else
                {
                    return Visibility.Hidden;
                }
            }
        }

        public Visibility VisibilityExceededSpaceFill
        {
            get
            {
                if (InfoPanelStatus == DiscInfoPanelStatus.ExceededSpaceShow)
                {
                    return Visibility.Visible;
                }
                else
                {
                    return Visibility.Hidden;
                }
            }
        }

        public Visibility VisibilityLegend
        {
            get
            {
                // Only IsWizardUnlocked shows the legend, although FullyUnlocked alone is enough
                // for RefreshUSBDevices to list devices.
                return Wizard.IsWizardUnlocked ? Visibility.Visible : Visibility.Collapsed;
            }
        }

        public Visibility VisibilityFreeSpaceLegend
        {
            get
            {
                return Visibility.Visible;
            }
        }

        public Visibility VisibilityUsedSpaceLegend
        {
            get
            {
                return Visibility.Visible;
            }
        }

        public Visibility VisibilityPlannedSpaceLegend
        {
            get
            {
                return Visibility.Visible;
            }
        }

        public Visibility VisibilityExceededSpaceLegend
        {
            get
            {
                return Visibility.Visible;
            }
        }

        public string MediaTypeStr
        {
            get
            {
                if (CurrentPhysicalDevice == null || CurrentPhysicalDevice.Value == null)
                {
                    return null;
                }

                if (CurrentPhysicalDevice.Value.FriendlyName != null)
                {
                    return CurrentPhysicalDevice.Value.FriendlyName;
                }
                else
                {
                    return "USB Unknown";
                }
            }
        }

        public string MediaSizeStr
        {
            get 
            {
                if (CurrentPhysicalDevice == null || CurrentPhysicalDevice.Value == null)
                {
                    return null;
                }

                // MaxSpace is the selected volume's TotalSize.
                return EngineHelper.GetFileSizeString(MaxSpace);
            }
        }

        public string FileSystemStr
        {
            get 
            {
                if (CurrentPhysicalDevice == null || CurrentPhysicalDevice.Value == null)
                {
                    return null;
                }

                // This is the format the volume reports now, which can differ from the FileSystem
                // picked for formatting.
                return CurrentPhysicalDevice.Value.DriveFormat;
            }
        }

        public virtual string AvailableSpaceStr
        {
            get { return EngineHelper.GetFileSizeString(AvailableSpace); }
        }

        public virtual string PlannedSpaceStr
        {
            get { return EngineHelper.GetFileSizeString(PlannedSpace); }
        }

        public virtual string ExceededSpaceStr
        {
            get
            {
                // A negative value means room is left over, so it is shown as a size of 0.
                if (ExceededSpace < 0)
                    return EngineHelper.GetFileSizeString(0);
                else
                    return EngineHelper.GetFileSizeString(ExceededSpace);
            }
        }

        public virtual string UsedSpaceStr
        {   
            get { return EngineHelper.GetFileSizeString(UsedSpace); }
        }

        public long AvailableSpace
        {
            get
            {
                // if should have formatted but didn't yet, we consider all space avaiable, because the files will be deleted
                long availSpace = (IsFormatting ? MaxSpace : FreeSpace) - PlannedSpace;
                // Clamped at zero: 3 GB free with 5 GB planned gives -2 GB, which is shown as 0.
                if (availSpace <= 0)
                    return 0;
                return availSpace;
            }
        }

        /// <summary>
        /// The setter has no equality check, and the field is stored before SetDiscInfoStatus runs
        /// because that method reads PlannedSpace.
        /// </summary>
        public virtual long PlannedSpace
        {
            get
            {
                return _plannedSpace; 
            }
            set
            {
                _plannedSpace = value;

                SetDiscInfoStatus();

                OnPropertyChanged("PlannedSpace");
                OnPropertyChanged("PlannedSpaceStr");

                OnPropertyChanged("ExceededSpace");
                OnPropertyChanged("ExceededSpaceStr");

                OnPropertyChanged("AvailableSpace");
                OnPropertyChanged("AvailableSpaceStr");
                OnPropertyChanged("DT10YouAreUsingSpaceStr");
            }
        }

        public virtual long ExceededSpace
        {
            get
            {
                // Positive when the plan does not fit; while formatting, UsedSpace is 0, so only
                // the plan is compared with the total size.
                return PlannedSpace + UsedSpace - MaxSpace;
            }
        }

        public long FreeSpace
        {
            get { return _freeSpace; }
            set
            {
                if (_freeSpace == value)
                    return;

                _freeSpace = value;

                OnPropertyChanged("FreeSpace");
                OnPropertyChanged("AvailableSpaceStr");
                OnPropertyChanged("DT10YouAreUsingSpaceStr");
            }
        }

        public long UsedSpace
        {
            get
            { return _usedSpace; }
            set
            {
                if (_usedSpace == value)
                    return;

                _usedSpace = value;

                OnPropertyChanged("UsedSpace");
                OnPropertyChanged("UsedSpaceStr");
                OnPropertyChanged("DT10YouAreUsingSpaceStr");
            }
        }

        public long MaxSpace
        {
            get
            {
                // Returns 0 with no real device; the percentages below only divide by it when a
                // device is selected.
                if (CurrentPhysicalDevice != null && CurrentPhysicalDevice.Value != null)
                {
                    return CurrentPhysicalDevice.Value.TotalSize;
                }
                else
                {
                    return 0;
                }
            }
        }

        public double PlannedSpacePercentage
        {
            get
            {
                if (CurrentPhysicalDevice != null && CurrentPhysicalDevice.Value != null)
                {
                    // The planned segment is stacked after used space: used 2 GB plus planned 1 GB
                    // of 8 GB gives 37.5.
                    return (PlannedSpace + (double)UsedSpace) / MaxSpace * 100;
                }
                else
                {
                    return 0;
                }
            }
        }

        public double UsedSpacePercentage
        {
            get
            {
                if (CurrentPhysicalDevice != null && CurrentPhysicalDevice.Value != null)
                {
                    // Used 2 GB of an 8 GB volume gives 25.
                    return (double)UsedSpace / MaxSpace * 100;
                }
                else
                {
                    return 0;
                }
            }
        }

        public string DT10YouAreUsingSpaceStr
        {
            // Localized template 8978 gets the space that will be in use and the total; while
            // formatting only the plan counts, otherwise used plus planned.
            get { return String.Format(Localization.GetString(8978), EngineHelper.GetFileSizeString((IsFormatting ? PlannedSpace : UsedSpace + PlannedSpace)), EngineHelper.GetFileSizeString(MaxSpace)); }
        }

        #endregion IDeviceInfoGraphicalInfo
    }
}
