/*
 * Backs the wizard page that copies a physical disc to a target drive, either directly drive to
 * drive or through a temporary image file. It keeps its own list of source drives alongside the
 * target list from the DeviceInfo base. That list starts with a single placeholder entry and is
 * filled by a one-shot timer one second later; after that, device-change events keep it current.
 * CopyOnFly, ClearOnFinish, FinalizeEnabled and TempFileEnabled are coupled: the enabled getters
 * also reset the values that depend on them, so the allowed combinations are enforced when
 * bindings re-read these getters after notifications. CanMoveToNextPage reports problems through
 * error fields, and MoveNextPageCommandExecute repeats the key checks with message boxes.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;
using ObneVik.Utils;
using ObneVik.View.SecondaryWindows;
using ObneVik.ViewModel.Wizards.Base;
using ObneVik.ViewModel.Wizards.Pages.Base;
using System.Threading;
using Microsoft.Win32;
using EngineLib;
using ObneVik.ViewModel.Interfaces;

using System.Windows.Forms;
using DotNetCommon.Utils;
using JalraLia.NET.Common.Utils.Clases;
using JalraLia.NET.Common.View.SecondaryWindows.DTMessageBox;


namespace ObneVik.ViewModel.Wizards.Pages
{
    class CopyDiscVM : DeviceInfo, IBrowseImageFileModel
    {
        /// <summary>
        /// Source drive list exposed through SourcePhysicalDevices. It is created on the first
        /// OnShowPage and can be replaced by a new sorted instance, so a property notification must
        /// follow any rebuild.
        /// </summary>
        protected ObservableCollection<ViewModelItemIPhysicalDevice> SourcePhysicalDevicesCollection;
        protected ViewModelItemIPhysicalDevice currentSourcePhysicalDevice;

        /// <summary>
        /// One-shot timer: each start makes it fire OnTimer after one second, and OnDeviceRefresh
        /// stops it.
        /// </summary>
        private DispatcherTimer timer;

        public ObservableCollection<ViewModelItemIPhysicalDevice> SourcePhysicalDevices
        {
            get { return SourcePhysicalDevicesCollection; }
        }

        /// <summary>
        /// A non-null selection whose Value is null is a placeholder entry; only a real drive
        /// updates CurrentSourceDiscType. The notifications make bindings re-read the speed, Next,
        /// on-the-fly and finalize state, which all depend on the source drive.
        /// </summary>
        public ViewModelItemIPhysicalDevice CurrentSourcePhysicalDevice
        {
            get { return currentSourcePhysicalDevice; }
            set
            {
                if (currentSourcePhysicalDevice == value) return;
                currentSourcePhysicalDevice = value;
                if (value != null && currentSourcePhysicalDevice.Value != null)
                {
                    CurrentSourceDiscType = currentSourcePhysicalDevice.Value.GetDeviceInfo(0).GetDiskTypeStr();
                }
                OnPropertyChanged("SpeedEnabled");
                OnPropertyChanged("NextIsEnabled");
                OnPropertyChanged("CurrentSourcePhysicalDevice");
                OnPropertyChanged("CopyOnFlyEnabled");
                OnPropertyChanged("FinalizeEnabled");
            }
        }

        #region CopyOnFly
        int copyOnFly;
        public int CopyOnFly
        {
            get { return copyOnFly; }
            set
            {
                // Turning on-the-fly on saves ClearOnFinish so it can be restored when turned off,
                // and forces a single copy. ClearOnFinish itself is zeroed by the TempFileEnabled
                // getter when that property is re-read.
                if (copyOnFly == value) return;
                copyOnFly = value;
                if (copyOnFly == 1)
                {
                    prevClearOnFinish = ClearOnFinish;
                    NumberOfCopies = "1";
                }
                else
                {
                    ClearOnFinish = prevClearOnFinish;
                }
                OnPropertyChanged("CopyOnFly");
                OnPropertyChanged("FinalizeEnabled");
                OnPropertyChanged("TempFileEnabled");
                OnPropertyChanged("NextIsEnabled");
            }
        }

        /// <summary>
        /// The getter has a side effect: when source and target resolve to the same device id, it
        /// resets CopyOnFly to 0. A missing drive counts as an empty id, so with neither drive
        /// selected both ids are empty, they match, and copying on the fly is switched off.
        /// </summary>
        public bool CopyOnFlyEnabled
        {
            get
            {
                string sourceDeviceId = "";
                string targetDeviceId = "";

                if (CurrentPhysicalDevice != null && CurrentPhysicalDevice.Value != null)
                {
                    targetDeviceId = CurrentPhysicalDevice.Value.GetDeviceId();
                }

                if (CurrentSourcePhysicalDevice != null && CurrentSourcePhysicalDevice.Value != null)
                {
                    sourceDeviceId = CurrentSourcePhysicalDevice.Value.GetDeviceId();
                }

                if (targetDeviceId == sourceDeviceId)
                {
                    CopyOnFly = 0;
                    return false;
                }
                else
                {
                    return true;
                }
            }
        }

        #endregion
        #region Finalize
        public override bool FinalizeEnabled
        {
            get
            {
                // On-the-fly copying to a rewritable disc forces Finalize off and disables the
                // option; every other case leaves Finalize untouched and enabled.
                if (CopyOnFlyEnabled && CopyOnFly == 1 && EngineHelper.IsRWDisc(CurrentDiskType))
                {
                    base.Finalize = false;
                    return false;
                }
                return true;
            }
        }
        #endregion  

        #region ClearOnFinish
        int clearOnFinish;
        /// <summary>
        /// Value to restore when on-the-fly copying is turned off; it is written only when
        /// CopyOnFly becomes 1.
        /// </summary>
        int prevClearOnFinish;
        public int ClearOnFinish
        {
            get { return clearOnFinish; }
            set
            {
                if (clearOnFinish == value) return;
                clearOnFinish = value;

                OnPropertyChanged("ClearOnFinish");
            }
        }
        #endregion

        #region TempFileEnabled

        public bool TempFileEnabled
        {
            get 
            {
                // When copying on the fly, the getter clears ClearOnFinish and reports the
                // temp-file controls as disabled.
                if(CopyOnFly == 1)
                {
                    ClearOnFinish = 0;
                    return false;
                }
                return true; 
            }
        }

        #endregion

        #region NumberOfCopies
        private string _numberOfCopies = "1";
        public string NumberOfCopies
        {
            get { return _numberOfCopies; }
            set
            {
                if (_numberOfCopies == value)
                    return;

                _numberOfCopies = value;
                OnPropertyChanged("NumberOfCopies");
            }
        }

        /// <summary>
        /// Parses the text box value. Text that is not an unsigned integer, such as "abc" or "-2",
        /// yields 0, which MoveNextPageCommandExecute rejects because at least one copy is
        /// required.
        /// </summary>
        public uint GetNumberOfCopies()
        {
            uint copies;
            return uint.TryParse(NumberOfCopies, out copies) ? copies : 0;
        }
        #endregion

        private IDiskCopyParameters discCopyParameters;

        public CopyDiscVM(DTWizardBase wizard) : 
            base(wizard, true)
        {
            // The engine fills in the disk-copy parameter object for this page.
            BaseApp.daemonEngine.GetMediaManager().CreateDiskCopyParameters(out discCopyParameters);

            // The temporary image defaults to Image.mdx in the TEMP folder. When TEMP is unset or
            // does not exist, a Temp folder under local application data is used instead, and
            // either path is then passed through GetUniqueFileName.
            imagePath = Environment.GetEnvironmentVariable("TEMP");
            if (imagePath == null || !Directory.Exists(imagePath))
            {
                imagePath = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
                imagePath += "\\Temp\\Image.mdx";
            }
            else
                imagePath += "\\Image.mdx";

            imagePath = EngineHelper.GetUniqueFileName(imagePath);
            // The field is set directly, so clearing the temp image on finish is on by default
            // without a change notification.
            clearOnFinish = 1;

            timer = new DispatcherTimer();
            timer.Interval = new TimeSpan(0, 0, 1);
            timer.Tick += OnTimer;
        }

        /// <summary>
        /// Rebuilds both drive lists. The current source drive is saved in prevDevice and
        /// bForceRefresh is set, so the next source scan asks the engine to rescan. The source list
        /// is reset to the placeholder, the base refreshes the targets, and the timer fills in real
        /// source drives one second later. While the wizard is locked, only the target collection
        /// is created.
        /// </summary>
        public void RefreshAllDevices()
        {
            if (CurrentSourcePhysicalDevice != null && CurrentSourcePhysicalDevice.Value != null)
            {
                prevDevice = CurrentSourcePhysicalDevice.Value;
                bForceRefresh = true;
            }

            if (physicalDevicesCollection == null)
            {
                physicalDevicesCollection = new ObservableCollection<ViewModelItemIPhysicalDevice>();
            }

            if (!Wizard.IsWizardUnlocked && !Wizard.FullyUnlocked)
            {
                return;
            }

            SourcePhysicalDevicesCollection.Clear();

            SourcePhysicalDevicesCollection.Add(new ViewModelItemIPhysicalDevice(4210, null));

            CurrentSourcePhysicalDevice = SourcePhysicalDevicesCollection.ElementAt(0);

            OnPropertyChanged("SourcePhysicalDevices");
            OnPropertyChanged("CurrentSourcePhysicalDevice");

            RefreshDevices();

            timer.Start();
        }

        void OnTimer(object sender, EventArgs e)
        {
            OnDeviceRefresh();
        }

        void OnDeviceRefresh()
        {
            if (!Wizard.IsWizardUnlocked && !Wizard.FullyUnlocked)
            {
                return;
            }

            SourcePhysicalDevicesCollection.Clear();
            CreateSourcePhysicalDevices();

            OnPropertyChanged("SourcePhysicalDevices");

            // Removing the handler before adding it keeps a single subscription from this page,
            // however often this method runs.
            BaseApp.deviceChangedEvent -= OnSourceDeviceChanged;
            BaseApp.deviceChangedEvent += OnSourceDeviceChanged;

            timer.Stop();
        }

        public override bool MovePrevPageCommandExecute()
        {
            return false;
        }

        public override void OnHidePage()
        {
            // Unsubscribed while hidden so that device changes do not rebuild the source list;
            // OnDeviceRefresh subscribes again after the page is shown.
            BaseApp.deviceChangedEvent -= OnSourceDeviceChanged;
            base.OnHidePage();
        }

        public override void OnShowPage()
        {
            timer.Start();
            
            // The source list exists only after the first show. The placeholder is assigned to the
            // field directly, bypassing the setter's disc-type lookup and notifications, so the
            // two notifications are raised by hand.
            if(SourcePhysicalDevicesCollection == null)
            {
                SourcePhysicalDevicesCollection = new ObservableCollection<ViewModelItemIPhysicalDevice>();
                SourcePhysicalDevicesCollection.Add(new ViewModelItemIPhysicalDevice(4210, null));

                currentSourcePhysicalDevice = SourcePhysicalDevicesCollection.ElementAt(0);

                OnPropertyChanged("SourcePhysicalDevices");
                OnPropertyChanged("CurrentSourcePhysicalDevice");
            }


            base.OnShowPage();
        }

        /// <summary>
        /// Speed is offered only when both drives are real and different and the base allows it;
        /// choosing the same drive for source and target disables it.
        /// </summary>
        public override bool IsSpeedEnabled
        {
            get
            {
                if (CurrentPhysicalDevice == null || CurrentPhysicalDevice.Value == null ||
                    CurrentSourcePhysicalDevice == null || CurrentSourcePhysicalDevice.Value == null ||
                    (CurrentPhysicalDevice.Value.GetDeviceId() == CurrentSourcePhysicalDevice.Value.GetDeviceId()) ||
                    !base.IsSpeedEnabled)
                {
                    return false;
                }

                return true;
            }
        }

        /// <summary>
        /// Validation without dialogs: failures set translation ids and an icon and return false,
        /// while a locked wizard returns true without checks. A null source selection fails without
        /// a message, and the placeholder entry with a null Value shows the no-device text.
        /// </summary>
        public override bool CanMoveToNextPage(bool resetErrorState = true, bool notifyLinkedModel = true)
        {
            if (Wizard.IsWizardUnlocked || Wizard.FullyUnlocked)
            {
                if (WizardPageValidations.IsBurnToDiscValid(this))

                {
                    if (CurrentSourcePhysicalDevice == null)
                    {
                        return false;
                    }
                    if (CurrentSourcePhysicalDevice.Value == null)
                    {
                        ErrorText.TranslationId = 8324;
                        ErrorMessageImage = System.Windows.MessageBoxImage.Hand;
                        return false;
                    }
                    DiskType discType = CurrentSourcePhysicalDevice.Value.GetDeviceInfo(0).GetDiskType();
                    if (discType == DiskType.dtNO_MEDIA ||
                        discType == DiskType.dtUNKNOWN)
                    {
                        if (CurrentSourcePhysicalDevice.Value != null)
                        {
                            ErrorText.TranslationId = 8719;
                            ErrorMessageImage = System.Windows.MessageBoxImage.Warning;
                        }
                        else
                        {
                            ErrorText.TranslationId = 0;
                        }
                        return false;
                    }

                    if (CurrentDiskType == DiskType.dtNO_MEDIA ||
                        CurrentDiskType == DiskType.dtUNKNOWN)
                    {
                        return false;
                    }

                    // Runs only when a temporary image will be written. The whole source media
                    // size is the planned space for the FAT32 and free-space checks, and the image
                    // folder must exist and must not be on an optical drive.
                    if (CopyOnFly == 0 || !CopyOnFlyEnabled)
                    {
                        long plannedSpace = 0;
                        IDeviceInfo di = CurrentSourcePhysicalDevice.Value.GetDeviceInfo(0);
                        if (di != null)
                        {
                            IMediaInfo mi = di.GetMediaInfo();
                            if (mi != null)
                            {
                                plannedSpace = mi.GetSize();
                            }
                        }

                        int fat32 = Validators.ValidateFat32DestinationImageSize(ImagePath, plannedSpace);
                        if (fat32 != 0)
                        {
                            ErrorText.TranslationId = fat32;
                            ErrorMessageImage = System.Windows.MessageBoxImage.Warning;
                            return false;
                        }

                        if (Validators.ValidateDestinationPartitionAvailiableSpace(ImagePath, plannedSpace) != 0)
                        {
                            ErrorText.TranslationId = 8687;
                            ErrorDescription.TranslationId = 8730;
                            ErrorMessageImage = System.Windows.MessageBoxImage.Warning;
                            return false;
                        }

                        var dir = System.IO.Path.GetDirectoryName(ImagePath);
                        if (!string.IsNullOrEmpty(dir))
                        { 
                            if (!System.IO.Directory.Exists(dir))
                            { 
                                ErrorText.TranslationId = 8797;
                                return false;
                            }
                        }

                        try
                        {
                            // An unusable root, such as the empty root of a relative path, makes
                            // DriveInfo throw; that case gets the same message as a CD-ROM
                            // location.
                            System.IO.DriveInfo di2 = new System.IO.DriveInfo(System.IO.Path.GetPathRoot(imagePath));
                            if (di2.DriveType == System.IO.DriveType.CDRom)
                            {
                                ErrorText.TranslationId = 8797;
                                return false;
                            }
                        }
                        catch (Exception)
                        {
                            ErrorText.TranslationId = 8797;
                            return false;
                        }
                    }

                    if (CurrentSourcePhysicalDevice.Value.GetDeviceInfo(0).GetDiskIsBlank() == 1)
                    {
                        ErrorText.TranslationId = 8308;
                        ErrorMessageImage = System.Windows.MessageBoxImage.Warning;
                        return false;
                    }

                    // Sources with more than one track are rejected.
                    if (CurrentSourcePhysicalDevice.Value.GetDeviceInfo(0).GetMediaInfo().GetTracksNum() > 1)
                    {
                        ErrorText.TranslationId = 8346;
                        ErrorMessageImage = System.Windows.MessageBoxImage.Hand;
                        return false;
                    }

                    if (CurrentPhysicalDevice.Value.GetDeviceInfo(0).GetDiskIsCD() != 1 &&
                        EngineHelper.IsAudioCD(CurrentSourcePhysicalDevice.Value.GetDeviceInfo(0)))
                    {
                        ErrorText.TranslationId = 8732;
                        ErrorDescription.TranslationId = 8257;
                        ErrorMessageImage = System.Windows.MessageBoxImage.Warning;
                        return false;
                    }

                    // The local sourceDiskType holds the destination drive's simple disc type and
                    // targetDiskType holds the source drive's; the error description is formatted
                    // with the source drive's type.
                    string sourceDiskType = CurrentPhysicalDevice.Value.GetDeviceInfo(0).GetSimpleDiskTypeStr();
                    string targetDiskType = CurrentSourcePhysicalDevice.Value.GetDeviceInfo(0).GetSimpleDiskTypeStr();
                    if (targetDiskType != sourceDiskType)
                    {
                        ErrorText.TranslationId = 8733;
                        ErrorDescription.TranslationId = 8734;
                        ErrorDescription.FormatString = targetDiskType;
                        ErrorMessageImage = System.Windows.MessageBoxImage.Warning;
                        return false;
                    }

                    return base.CanMoveToNextPage(resetErrorState, notifyLinkedModel);
                }
                return false;
            }
            return true;
        }

        /// <summary>
        /// Runs on Next. It rechecks the license and feature state, then repeats the key checks.
        /// Most failures show a message box, while missing media and an invalid copy count only set
        /// ErrorText.
        /// </summary>
        public override bool MoveNextPageCommandExecute()
        {
            BaseApp.m_License.CheckLicense();
            if (!Wizard.CheckFeatureState())
            {
                return false;
            }

            if(CurrentSourcePhysicalDevice == null || CurrentSourcePhysicalDevice.Value == null)
            {
                return false;
            }

            DiskType discType = CurrentSourcePhysicalDevice.Value.GetDeviceInfo(0).GetDiskType();
            if (discType == DiskType.dtNO_MEDIA ||
                discType == DiskType.dtUNKNOWN ||
                CurrentDiskType == DiskType.dtNO_MEDIA ||
                CurrentDiskType == DiskType.dtUNKNOWN)
            {
                if(CurrentPhysicalDevice.Value != null && CurrentSourcePhysicalDevice.Value != null)
                {
                    ErrorText.TranslationId = 4386;
                }
                else
                {
                    ErrorText.TranslationId = 0;
                }
                return false;
            }

            // A copy count of 0 comes both from an explicit 0 and from text that does not parse.
            if(GetNumberOfCopies() < 1)
            {
                ErrorText.TranslationId = 9202;
                return false;
            }

            if (CurrentSourcePhysicalDevice.Value.GetDeviceInfo(0).GetDiskIsBlank() == 1)
            {
                DTMessageBox.Show(Wizard.WizardWindow, Localization.GetString(8308),
                               MessageBoxButton.OK,
                               MessageBoxImage.Warning);
                return false;
            }

            // audio CD onto a non-CD disc
            if (CurrentPhysicalDevice.Value.GetDeviceInfo(0).GetDiskIsCD() != 1 &&
               EngineHelper.IsAudioCD(CurrentSourcePhysicalDevice.Value.GetDeviceInfo(0)))
            {
                DTMessageBox.Show(Wizard.WizardWindow, Localization.GetString(8257),
                                MessageBoxButton.OK,
                                MessageBoxImage.Warning);
                return false;
            }

            // multi-track
            if (CurrentSourcePhysicalDevice.Value.GetDeviceInfo(0).GetMediaInfo().GetTracksNum() > 1)
            {
                DTMessageBox.Show(Wizard.WizardWindow, Localization.GetString(8346),
                               MessageBoxButton.OK,
                               MessageBoxImage.Hand);
                return false;
            }

            string sourceDiskType = CurrentPhysicalDevice.Value.GetDeviceInfo(0).GetSimpleDiskTypeStr();
            string targetDiskType = CurrentSourcePhysicalDevice.Value.GetDeviceInfo(0).GetSimpleDiskTypeStr();
            if (targetDiskType != sourceDiskType)
            {
                string text = string.Format(Localization.GetString(8360), targetDiskType);
                DTMessageBox.Show(Wizard.WizardWindow, text,
                       MessageBoxButton.OK,
                       MessageBoxImage.Hand);
                return false;
            }

            return base.MoveNextPageCommandExecute();
        }

        /// <summary>
        /// Engine device-change callback. The body runs synchronously on the page's dispatcher
        /// because it changes bound collections. When no real source is selected, a full refresh
        /// runs first.
        /// </summary>
        private void OnSourceDeviceChanged(string deviceId, bool IsVirtual, IntPtr context)
        {
            CurrDispatcher.Invoke(DispatcherPriority.Normal,
                                    new ThreadStart(() =>
                                        {
                                            if (CurrentSourcePhysicalDevice == null || CurrentSourcePhysicalDevice.Value == null)
                                            {
                                                // no devices was inserted before and now is something...
                                                RefreshAllDevices();
                                            }
                                            UpdateSourcePhysicalDeviceCollection();
                                            GetSourceDeviceInfo();
                                            OnPropertyChanged("SpeedEnabled");
                                        }));
        }

        private void GetSourceDeviceInfo()
        {
            if (CurrentSourcePhysicalDevice == null || CurrentSourcePhysicalDevice.Value == null)
                return;

            IDeviceInfo di = currentSourcePhysicalDevice.Value.GetDeviceInfo(0);
            CurrentSourceDiscType = di.GetDiskTypeStr();                      
        }

        /// <summary>
        /// Rebuilds the source list from the engine and keeps the selection by device id, skipping
        /// drives with an empty model name. If the selected drive is gone, the selection becomes
        /// null, which blocks Next without a message. Unlike CreateSourcePhysicalDevices, this path
        /// does not sort.
        /// </summary>
        private void UpdateSourcePhysicalDeviceCollection()
        {
            if (!Wizard.IsWizardUnlocked && !Wizard.FullyUnlocked)
            {
                return;
            }
            if (CurrentSourcePhysicalDevice == null || CurrentSourcePhysicalDevice.Value == null)
                return;

            var currentId = CurrentSourcePhysicalDevice.Value.GetId();

            IPhysicalDeviceCollection pDevices = BaseApp.daemonEngine.GetDeviceManager().GetPhysicalDevices();
            int deviceCount = pDevices.GetCount();

            SourcePhysicalDevicesCollection.Clear();

            ViewModelItemIPhysicalDevice selectedDevice = null;
            for (int i = 0; i < deviceCount; ++i)
            {
                IPhysicalDevice pD = pDevices.GetItem(i);
                if (pD.GetDeviceInfo(0).GetModel() != "")
                {
                    ViewModelItemIPhysicalDevice item = new ViewModelItemIPhysicalDevice(EngineHelper.GetPhysicalDeviceName(pD), pD);
                    SourcePhysicalDevicesCollection.Add(item);

                    if (item.Value.GetId() == currentId)
                    {
                        selectedDevice = item;
                    }
                }
            }

            CurrentSourcePhysicalDevice = selectedDevice;
            OnPropertyChanged("SourcePhysicalDevices");
        }


        /// <summary>
        /// Re-raises the properties that depend on CurrentDiskType when the target disc type
        /// changes.
        /// </summary>
        public override void OnCurrentDiscTypeChanged()
        {
            OnPropertyChanged("SpeedEnabled");
            OnPropertyChanged("CopyOnFlyEnabled");
            OnPropertyChanged("FinalizeEnabled");
        }

        #region ImagePath
        private string imagePath;
        #endregion

        public string ImagePath
        {
            get { return imagePath; }
            set
            {
                if (value == imagePath) return;
                imagePath = value;
                // Every assignment, including a folder chosen in Browse, is passed through
                // GetUniqueFileName before being stored; the equality check compares the incoming
                // value with the stored path.
                imagePath = EngineHelper.GetUniqueFileName(imagePath);
                OnPropertyChanged("ImagePath");
                OnPropertyChanged("NextIsEnabled");
            }
        }

        #region BrowseCommand
        RelayCommand _browse;

        public ICommand BrowseCommand
        {
            get
            {
                return _browse ??
                       (_browse = new RelayCommand(Browse, BrowseCanExecute));
            }
        }

        /// <summary>
        /// Only the folder is chosen; the current file name is kept and joined with one backslash.
        /// For example, choosing D:\ gives D:\Image.mdx and choosing D:\Images gives
        /// D:\Images\Image.mdx.
        /// </summary>
        private void Browse()
        {
            FolderBrowserDialog dlg = new FolderBrowserDialog();
            if (dlg.ShowDialog() == DialogResult.OK)
            {
                string fileName = Path.GetFileName(ImagePath);
                if (dlg.SelectedPath.Substring(dlg.SelectedPath.Length - 1) == "\\")
                {
                    ImagePath = dlg.SelectedPath + fileName;
                }
                else
                {
                    ImagePath = dlg.SelectedPath + "\\" + fileName;
                }
            }
            dlg.Dispose();
        }

        private bool BrowseCanExecute()
        {
            return true;
        }
        #endregion
        
        /// <summary>
        /// Appends engine drives to the source list, forcing an engine rescan when bForceRefresh
        /// was set by RefreshAllDevices, and selects the first drive by display name. With no
        /// drives, a placeholder with a null device is selected and the disc-type text shows the
        /// no-device message.
        /// </summary>
        private void CreateSourcePhysicalDevices()
        {
            IDeviceManager dm = BaseApp.daemonEngine.GetDeviceManager();

            if (dm == null)
                return;

            if(bForceRefresh)
            {
                dm.RefreshDevices(1);
            }

            IPhysicalDeviceCollection devices = dm.GetPhysicalDevices();

            int count = devices.GetCount();
            for (int i = 0; i < count; ++i)
            {
                IPhysicalDevice device = devices.GetItem(i);
                IDeviceInfo dInfo = device.GetDeviceInfo(0);
                dInfo.GetDeviceWriteFormats();
                if (dInfo.GetModel() != "")
                {
                    SourcePhysicalDevicesCollection.Add(new ViewModelItemIPhysicalDevice(EngineHelper.GetPhysicalDeviceName(device), device));
                }
            }

            // sort by name
            SourcePhysicalDevicesCollection = new ObservableCollection<ViewModelItemIPhysicalDevice>(
                from device in SourcePhysicalDevicesCollection orderby device.DisplayName select device
            );

            // Sorting builds a new collection instance, so the caller's SourcePhysicalDevices
            // notification is what makes the view pick up the new list.
            if (SourcePhysicalDevicesCollection.Count != 0)
                CurrentSourcePhysicalDevice = SourcePhysicalDevicesCollection[0];
            else
            {
                string wrongText = Localization.GetString(8324);
                SourcePhysicalDevicesCollection.Add(new ViewModelItemIPhysicalDevice(8324, null));

                CurrentSourcePhysicalDevice = SourcePhysicalDevicesCollection.ElementAt(0);
                CurrentSourceDiscType = wrongText;
            }
        }

        #region CurrentSourceDiscType
        private string _currentSourceDiscType;
        /// <summary>
        /// Changes here re-trigger CopyOnFlyEnabled and FinalizeEnabled, whose getters can also
        /// reset CopyOnFly and Finalize.
        /// </summary>
        public string CurrentSourceDiscType
        {
            get
            {
                return _currentSourceDiscType;
            }
            set
            {
                if(_currentSourceDiscType == value)
                    return;

                _currentSourceDiscType = value;
                OnPropertyChanged("CurrentSourceDiscType");
                OnPropertyChanged("CopyOnFlyEnabled");
                OnPropertyChanged("FinalizeEnabled");
            }
        }

        #endregion

        /// <summary>
        /// Refreshing this page rebuilds both the source and the target drive lists.
        /// </summary>
        public override void Refresh()
        {
            RefreshAllDevices();
        }
    }
}
