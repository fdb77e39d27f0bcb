/*
 * Backs a wizard page that sets up a memory-backed disk. It holds the chosen size and unit, file
 * system and label, and optionally a .vhd path to sync with, and it decides whether the wizard may
 * advance. CanMoveToNextPage runs its checks in a fixed order. For a sync image that already
 * exists, it replaces the size with the image's own size and turns off size selection and
 * formatting. A DispatcherTimer runs between OnShowPage and OnHidePage and calls Refresh every
 * second, so the chart properties re-read live memory figures. Every size comparison first turns
 * Size into MiB with Size * 1024^((int)SizeMeasurement - 2), then compares it with the MiB memory
 * readings.
 */
using System;
using System.ComponentModel;
using System.IO;
using ObneVik.ViewModel.Wizards.Pages.Base;
using System.Windows;
using static DotNetCommon.BaseAppCore;
using EngineLib;
using System.Windows.Input;
using Microsoft.Win32;
using System.Windows.Threading;
using System.Management;
using ObneVik.Utils;
using ObneVik.ViewModel.Wizards.Base;
using ObneVik.Interfaces;
using ObneVik.ViewModel.Interfaces;
using System.Linq;
using DotNetCommon.Utils;
using JalraLia.NET.Common.Utils.Clases;

namespace ObneVik.ViewModel.Wizards.Pages
{
    /// <summary>
    /// Serves as the page's binding source and also feeds the memory chart through
    /// IDeviceGraphicalInfo; the chart members read memory anew on each get rather than caching it.
    /// </summary>
    internal class CreateRAMDiscVM : DTWizardPageBaseVM, IDeviceGraphicalInfo, INotifyPropertyChanged,
                                            IBrowseImageFileModel, ISizeSelectionControls, IDriveFormatting
    {
        #region Private fields
        SizeMeasurement _sizeMeasurement;
        HDDFS _FileSystem;

        string _driveLabel;
        bool _isFormatting;

        /// <summary>
        /// Counted in units of _sizeMeasurement; the two together give the disk size.
        /// </summary>
        uint _size;

        bool _isSizeSelectionEnabled;

        private string _freeRAMString;

        #region DT40 variables (next pages)

        bool _isSyncVHD; //Sync VHD (Real time sync - saving physical)


        #endregion

        string _imagePath;
        bool _syncVhdExists;
        bool _syncVHDRealTime;
        #endregion

        #region Public properties
        public string DriveLabel
        {
            get { return _driveLabel; }
            set
            {
                if (_driveLabel != value)
                {
                    _driveLabel = value;
                    OnPropertyChanged("DriveLabel");
                    OnPropertyChanged("NextIsEnabled");
                }
            }
        }

        public uint Size
        {
            get { return _size; }
            set
            {
                if (_size != value)
                {
                    _size = value;
                    OnPropertyChanged("Size");
                    OnPropertyChanged("NextIsEnabled");
                }
            }
        }

        public bool IsSizeSelectionEnabled
        {
            get { return _isSizeSelectionEnabled; }
            set
            {
                if (_isSizeSelectionEnabled != value)
                {
                    _isSizeSelectionEnabled = value;
                    OnPropertyChanged("IsSizeSelectionEnabled");
                }
            }
        }   

        public string FreeRAMString
        {
            get { return _freeRAMString; }
            set
            {
                if (_freeRAMString != value)
                {
                    _freeRAMString = value;
                    OnPropertyChanged("FreeRAMString");
                }
            }
        }

        public bool IsFormatting
        {
            get { return _isFormatting; }
            set
            {
                if (_isFormatting != value)
                {
                    _isFormatting = value;
                    OnPropertyChanged("IsFormatting");
                }
            }
        }

        public SizeMeasurement SizeMeasurement
        {
            get { return _sizeMeasurement; }
            set
            {
                if (value != _sizeMeasurement)
                {
                    _sizeMeasurement = value;
                    OnPropertyChanged("SizeMeasurement");
                    OnPropertyChanged("NextIsEnabled");
                }
            }
        }

        #region DT40 Properties

        public bool IsNTFSFormat
        {
            get { return FileSystem == HDDFS.NTFS; }
            set
            {
                // The early return skips a redundant write when the flag already matches the
                // current file system; the setter only ever picks NTFS or FAT32.
                if (value && FileSystem == HDDFS.NTFS || !value && FileSystem == HDDFS.FAT32) return;
                if (value) FileSystem = HDDFS.NTFS;
                else FileSystem = HDDFS.FAT32;
                OnPropertyChanged("IsNTFSFormat");
            }
        }

        public bool IsFAT32Format
        {
            get { return FileSystem == HDDFS.FAT32; }
            set
            {
                // Mirror of IsNTFSFormat: true selects FAT32 and false selects NTFS, so the two
                // flags work as a radio pair over one FileSystem value.
                if (!value && FileSystem == HDDFS.NTFS || value && FileSystem == HDDFS.FAT32) return;
                if (!value) FileSystem = HDDFS.NTFS;
                else FileSystem = HDDFS.FAT32;
                OnPropertyChanged("IsFAT32Format");
            }
        }

        public HDDFS FileSystem
        {
            get { return _FileSystem; }
            set
            {
                if (_FileSystem != value)
                {
                    _FileSystem = value;
                    OnPropertyChanged("FileSystem");
                    OnPropertyChanged("NextIsEnabled");
                }
            }
        }

        public long FreeRAM
        {
            // Read from PerformanceInfo on every get, so two reads within one validation pass can
            // differ slightly.
            get { return PerformanceInfo.GetPhysicalAvailableMemoryInMiB(); }
        }

        public long TotalRAM
        {
            get { return PerformanceInfo.GetTotalMemoryInMiB(); }
        }

        public long ReccommendedRAM
        {
            // Seventy percent of current free memory, truncated: 4000 MiB free gives 2800. Used as
            // the default size and as the soft limit in CanMoveToNextPage.
            get { return (long)(0.7 * FreeRAM); }
        }

        public bool IsSyncVHD
        {
            get { return _isSyncVHD; }
            set
            {
                if (_isSyncVHD != value)
                {
                    _isSyncVHD = value;
                    OnPropertyChanged("IsSyncVHD");
                    // FormatVisibility depends on this flag and on SyncVHDExists, so it is
                    // re-raised whenever either changes.
                    OnPropertyChanged("FormatVisibility");
                    OnPropertyChanged("NextIsEnabled");
                }
            }
        }

        public string ImagePath
        {
            get { return _imagePath; }
            set
            {
                if (_imagePath != value)
                {
                    _imagePath = value;
                    OnPropertyChanged("ImagePath");
                    OnPropertyChanged("NextIsEnabled");
                }
            }
        }

        public bool SyncVHDExists
        {
            get { return _syncVhdExists; }
            set
            {
                if (_syncVhdExists != value)
                {
                    _syncVhdExists = value;
                    OnPropertyChanged("SyncVHDExists");
                    OnPropertyChanged("FormatVisibility");
                }
            }
        }

        public bool SyncVHDRealTime        {
            get { return _syncVHDRealTime; }
            set
            {
                if (_syncVHDRealTime != value)
                {
                    _syncVHDRealTime = value;
                    OnPropertyChanged("SyncVHDRealTime");
                }
            }
        }

        public Visibility FormatVisibility
        {
            get
            {
                // Format options are hidden only when syncing to an image that already exists,
                // because CanMoveToNextPage then turns formatting off and takes the size from the
                // file.
                if (IsSyncVHD && SyncVHDExists)
                {
                    return Visibility.Collapsed;
                }
                else
                {
                    return Visibility.Visible;
                }
            }
        }

        ICommand _browse;
        public ICommand BrowseCommand
        {
            get { return _browse ?? (_browse = new RelayCommand(Browse, BrowseCanExecute)); }
        }

        #endregion

        #endregion

        #region Private funcions

        void Browse()
        {
            SaveFileDialog saveFileDialog = new SaveFileDialog();
            saveFileDialog.Title = Localization.GetString(UID.UID_0102_002);
            saveFileDialog.FileName = ImagePath;
            string imgExtension = ".vhd";
            string filter = Localization.GetString(UID.UID_0102_003);
            filter = filter + " (*" + imgExtension + ")|*" + imgExtension;
            saveFileDialog.Filter = filter;
            // Existing names are accepted with no overwrite prompt, because an existing image is a
            // valid sync target; CanMoveToNextPage detects it later.
            saveFileDialog.CheckFileExists = false;
            saveFileDialog.OverwritePrompt = false;
            try
            {
                // FileInfo throws on an empty or malformed ImagePath; the catch then offers a
                // default file name instead.
                FileInfo folderPath = new FileInfo(ImagePath);
                if (folderPath.Directory != null && folderPath.Directory.Exists)
                {
                    saveFileDialog.InitialDirectory = folderPath.Directory.FullName;
                }
                saveFileDialog.FileName = folderPath.Name;
            }
            catch (Exception)
            {
                saveFileDialog.FileName = "NewSyncVHD.vhd";
            }

            // ShowDialog returns a nullable bool, and only an explicit OK updates ImagePath, so
            // cancelling keeps the old path.
            if (saveFileDialog.ShowDialog() == true)
            {
                ImagePath = saveFileDialog.FileName;
            }
        }

        /// <summary>
        /// Browse Command - Can Execute
        /// </summary>
        /// <returns>Boolean - Can Execute / Can't Execute</returns>
        private bool BrowseCanExecute()
        {
            return true;
        }
        #endregion;

        #region Constructors

        DispatcherTimer _refreshTimer;

        public CreateRAMDiscVM(DTWizardBase wizard): base(wizard)
        {
            _refreshTimer = new DispatcherTimer();
            // Each tick runs Refresh, which re-raises the chart properties; the timer only starts
            // when the page is shown.
            _refreshTimer.Tick += (sender, args) => { Refresh();};
            _refreshTimer.Interval = new TimeSpan(0, 0, 1);

            IsFormatting = true;

            // The saved file system is read as an integer and cast to HDDFS, with 2 as the default
            // when no setting exists.
            FileSystem = (HDDFS)Settings.GetValue("GuiNamespace", "RAMFS", 2);
            SizeMeasurement = SizeMeasurement.MB;
            // Size is assigned after the unit is set to MB, so the recommended MiB figure is
            // stored in the matching unit.
            Size = (uint)ReccommendedRAM;

            RefreshRAMHintString();

            // The invariant culture keeps the number free of locale-specific formatting.
            FreeRAMString = ReccommendedRAM.ToString(System.Globalization.CultureInfo.InvariantCulture) + " " +
                            Localization.GetString(UID.DT40WP5_FREERAM_STRING);
            DriveLabel = Settings.GetString("GuiNamespace", "RAMLabel", "DT10Ram");
        }
        #endregion

        #region Overrided Functions
        public override bool CanMoveToNextPage(bool resetErrorState = true, bool notifyLinkedModel = true)
        {
            // When the wizard is neither unlocked nor fully unlocked, all validation is skipped
            // and the page allows moving on.
            if (!Wizard.IsWizardUnlocked && !Wizard.FullyUnlocked) return true;

            #region Validations

            if (IsSyncVHD)
            {
                // Path checks come first, so a bad path returns before any file is inspected.
                if (!WizardPageValidations.IsPathParamsValid<CreateRAMDiscVM>(this)) return false;

                if (Validators.ValidateDestinationImagePath(ImagePath) != (int)UID.NOERROR)
                {
                    ErrorText.TranslationName = UID.DT40WP2_ERR_INCORRECT_PATH;
                    ErrorMessageImage = MessageBoxImage.Exclamation;
                    return false;
                }
                
                try
                {
                    FileInfo fi = new FileInfo(ImagePath);
                    // Whether the chosen file exists decides the mode: an existing image is synced
                    // as it is, while a missing one will be sized and formatted by the user.
                    SyncVHDExists = fi.Exists;

                    if (SyncVHDExists)
                    {
                        IsSizeSelectionEnabled = false;
                        IsFormatting = false;

                        //Checks if the image selected is locked or not (already in use)
                        //in that case, it can not be used, exits and show error
                        if (EngineHelper.IsImageInUse(fi.FullName))
                        {
                            ErrorMessageImage = MessageBoxImage.Exclamation;
                            ErrorText.TranslationName = UID.DT40WP7_SETUPSVHD_WARNING1;
                            ErrorDescription.TranslationName = UID.DT40WP7_SETUPSVHD_MSG_INFO_INUSE;
                            return false;
                        }

                        IImageInfo imageInfo;
                        daemonEngine.GetImageInfo(fi.FullName, out imageInfo);
                        imageInfo.RefreshValidation(1);

                        // The image's file size replaces the user's size, rounded up to whole MiB:
                        // 10,485,761 bytes divide to just over 10, and Ceiling gives 11.
                        double multiplier = Math.Pow(1024, 2);
                        _size = (uint)Math.Ceiling(imageInfo.FileSize / multiplier);
                        _sizeMeasurement = SizeMeasurement.MB;

                        // The backing fields are written directly, and only Size and
                        // SizeMeasurement are raised, so the setters' NextIsEnabled notification
                        // does not fire from inside this check.
                        OnPropertyChanged("Size");
                        OnPropertyChanged("SizeMeasurement");
                    }
                    else
                    {
                        IsSizeSelectionEnabled = true;
                        IsFormatting = true;
                    }
                }
                catch (Exception)
                {
                    // An existing image that cannot be read stops the page with formatting left
                    // off; any other failure falls back to treating the target as a new image with
                    // size selection and formatting on.
                    if (File.Exists(ImagePath))
                    {
                        IsSizeSelectionEnabled = false;
                        IsFormatting = false;
                        ErrorText.TranslationName = UID.DT40WP2_ERR_INCORRECT_PATH;
                        ErrorMessageImage = MessageBoxImage.Exclamation;
                        return false;
                    }
                    IsSizeSelectionEnabled = true;
                    IsFormatting = true;
                }

                // Size validation runs after the size may have been replaced from the existing
                // image.
                if (!WizardPageValidations.IsVHDSizeValid<CreateRAMDiscVM>(this, true))
                    return false;
            }
            else
            {
                IsSizeSelectionEnabled = true;
                IsFormatting = true;
            }

            // The chart is refreshed here so it shows the size that may just have been loaded from
            // the image.
            RefreshDeviceGraphicalInfo();

            // The minimum is 12 MiB: with MB selected, a Size of 11 gives 11 < 12 and is rejected.
            if (Size * Math.Pow(1024, (int)SizeMeasurement - 2) < 12)
            {
                ErrorMessageImage = MessageBoxImage.Exclamation;
                ErrorText.TranslationName = UID.DT40WP5_MIN_SIZE_ALERT;
                return false;
            }

            // Label length limits apply only when the disk will be formatted; Count() counts
            // characters, so a 12-character label fails for FAT32 but passes for NTFS.
            if (IsFormatting)
            {
                if (FileSystem == HDDFS.FAT32 && DriveLabel.Count() > 11)
                {
                    ErrorMessageImage = MessageBoxImage.Error;
                    ErrorText.TranslationName = UID.DT40WP5_ERR_FAT32_MAX_LABEL;
                    return false;
                }

                if (FileSystem == HDDFS.NTFS && DriveLabel.Count() > 32)
                {
                    ErrorMessageImage = MessageBoxImage.Error;
                    ErrorText.TranslationName = UID.DT40WP5_ERR_NTFS_MAX_LABEL;
                    return false;
                }
            }

            // The general label check runs whether or not formatting is on, and its returned code
            // is used directly as the error text id.
            int validDriveLabel = Validators.ValidateVHDLabel(DriveLabel);
            if (validDriveLabel != (int)UID.NOERROR)
            {
                ErrorMessageImage = MessageBoxImage.Error;
                ErrorText.TranslationId = validDriveLabel;
                return false;
            }

            // Going over free memory is a hard stop, shown with an exclamation icon.
            if (Size * Math.Pow(1024, (int)SizeMeasurement - 2) > FreeRAM)
            {
                ErrorMessageImage = MessageBoxImage.Exclamation;
                ErrorText.TranslationName = UID.DT40WP5_RAM_EXCEED;
                ErrorDescription.TranslationName = UID.DT40WP5_RAM_RECOMMEND;
                return false;
            }

            // A size between the recommended 70% and all of free memory only warns. The error
            // texts are set first, then base runs with resetErrorState false, so the warning stays
            // while base decides the result.
            if (Size * Math.Pow(1024, (int)SizeMeasurement - 2) > ReccommendedRAM)
            {
                ErrorMessageImage = MessageBoxImage.Asterisk;
                ErrorText.TranslationName = UID.DT40WP5_RAM_EXCEED2;
                ErrorDescription.TranslationName = UID.DT40WP5_RAM_EXCEED3;
                return base.CanMoveToNextPage(false);
            }
            #endregion

            return base.CanMoveToNextPage(resetErrorState, notifyLinkedModel);
        }

        private void RefreshRAMHintString()
        {
        }

        public override void Refresh()
        {
            // Runs every second through the timer while the page is visible.
            RefreshRAMHintString();
            RefreshDeviceGraphicalInfo();
            base.Refresh();
        }

        public override void OnShowPage()
        {
            // Starting the timer here, and stopping it in OnHidePage, limits memory polling to the
            // time the page is on screen.
            _refreshTimer.Start();
            OnPropertyChanged("NextIsEnabled");
            base.OnShowPage();
        }

        public override void OnHidePage()
        {
            _refreshTimer.Stop();
            base.OnHidePage();
        }

        public override bool MoveNextPageCommandExecute()
        {
            // The license and feature state are checked before any folder or file is created.
            m_License.CheckLicense();
            if (!Wizard.CheckFeatureState())
                return false;

            if (IsSyncVHD)
            {
                // The extension is forced to .vhd before the folder and file are created, so the
                // stored path matches the created file.
                ImagePath = EngineHelper.AddChangeExtension(ImagePath, "vhd");
                if (!EngineHelper.TryCreateFolderAndFile(ImagePath))
                    return false;

                // An existing image keeps its path; only a new one is passed through
                // GetUniqueFileName.
                if (!SyncVHDExists)
                {
                    ImagePath = EngineHelper.GetUniqueFileName(ImagePath, false);
                }
            }
           
            return base.MoveNextPageCommandExecute();
        }
        #endregion

        #region IDeviceGraphicalInfo implementation
        public System.Windows.Visibility VisibilityFinalized
        {
            get
            {
                return System.Windows.Visibility.Collapsed;
            }
        }

        public System.Windows.Visibility VisibilityNoDeviceFill
        {
            get
            {
                return System.Windows.Visibility.Collapsed;
            }
        }

        public System.Windows.Visibility VisibilityEmptyDeviceFill
        {
            get
            {
                return System.Windows.Visibility.Visible;
            }
        }

        public System.Windows.Visibility VisibilityUsedSpaceFill
        {
            get
            {
                return System.Windows.Visibility.Visible;
            }
        }

        public System.Windows.Visibility VisibilityPlannedSpaceFill
        {
            get
            {
                return System.Windows.Visibility.Visible;
            }
        }

        public System.Windows.Visibility VisibilityExceededSpaceFill
        {
            get
            {
                // ExceededSpace is positive only when the plan is larger than free memory; Hidden,
                // unlike Collapsed, keeps the fill's layout space.
                if (ExceededSpace > 0)
                {
                    return System.Windows.Visibility.Visible;
                }
                else
                {
                    return System.Windows.Visibility.Hidden;
                }
            }
        }

        public System.Windows.Visibility VisibilityLegend
        {
            get
            {
                // The legend shows only in an unlocked wizard.
                if (!Wizard.IsWizardUnlocked) return System.Windows.Visibility.Collapsed;
                return System.Windows.Visibility.Visible;
            }
        }

        public System.Windows.Visibility VisibilityFreeSpaceLegend
        {
            get
            {
                return System.Windows.Visibility.Visible;
            }
        }

        public System.Windows.Visibility VisibilityUsedSpaceLegend
        {
            get
            {
                return System.Windows.Visibility.Visible;
            }
        }

        public System.Windows.Visibility VisibilityPlannedSpaceLegend
        {
            get
            {
                return System.Windows.Visibility.Visible;
            }
        }

        public System.Windows.Visibility VisibilityExceededSpaceLegend
        {
            get
            {
                return System.Windows.Visibility.Visible;
            }
        }

        public string MediaTypeStr
        {
            get
            {
                return "RAM";
            }
        }

        public string MediaSizeStr
        {
            get
            {
                // TotalRAM is in MiB, so it is multiplied by 1024 twice to give bytes for
                // GetFileSizeString.
                return " (" + EngineHelper.GetFileSizeString(TotalRAM * 1024 * 1024) + ")";
            }
        }

        public string FileSystemStr
        {
            get
            {
                return null;
            }
        }

        public virtual string AvailableSpaceStr
        {
            get
            {
                return AvailableSpace + " MB";
            }
        }

        public virtual string PlannedSpaceStr
        {
            get
            {
                return PlannedSpace + " MB";
            }
        }

        public virtual string ExceededSpaceStr
        {
            get
            {
                long exceededSpace = ExceededSpace;
                // ExceededSpace is negative when the plan fits in free memory, and the text then
                // shows 0.
                if (exceededSpace < 0)
                {
                    exceededSpace = 0;
                }
                return exceededSpace + " MB";
            }
        }

        public virtual string UsedSpaceStr
        {
            get
            {
                return UsedSpace + " MB";
            }
        }

        public DiscInfoPanelStatus InfoPanelStatus { get; set; }

        public long FreeSpace
        {
            // The setter discards writes; the value always comes from live free memory.
            get { return FreeRAM; }
            set { }
        }
        public virtual long MaxSpace
        {
            // Free plus used memory, taken from two separate readings, so it comes to about
            // TotalRAM.
            get { return FreeSpace + UsedSpace; }
        }

        public long AvailableSpace
        {
            get
            {
                long result;
                // Free memory left after the planned disk, clamped at 0: 4000 MiB free and a 1000
                // MB disk give 3000.
                result = (long)(FreeRAM - Size * Math.Pow(1024, (int)SizeMeasurement - 2));
                if (result < 0)
                {
                    result = 0;
                }
                return result;
            }
        }

        public long UsedSpace
        {
            // Total minus available physical memory, read fresh on each call.
            get { return TotalRAM - PerformanceInfo.GetPhysicalAvailableMemoryInMiB(); }
            set { }
        }

        public long PlannedSpace
        {
            get
            {
                return (long)(Size * Math.Pow(1024, (int)SizeMeasurement - 2));
            }
            set
            {
                // Stores the value unchanged in Size; SizeMeasurement is not touched.
                Size = (uint)value;
            }
        }

        public long ExceededSpace
        {
            get
            {
                // Positive by the amount the plan overruns free memory: a 5000 MB plan with 4000
                // MiB free gives 1000.
                return (long)(Size * Math.Pow(1024, (int)SizeMeasurement - 2) - FreeRAM);
            }
        }

        public double PlannedSpacePercentage
        {
            get
            {
                // The planned bar stacks on top of used memory: total 8000, free 5000 and planned
                // 1000 give (1000 + 3000) / 8000 * 100 = 50.
                return ((double)PlannedSpace + TotalRAM - FreeRAM) / TotalRAM * 100.0;
            }
        }

        public double UsedSpacePercentage
        {
            get
            {
                // Used share of total memory: total 8000 with 5000 available gives 37.5.
                return (double)((TotalRAM - (double)PerformanceInfo.GetPhysicalAvailableMemoryInMiB()) / TotalRAM * 100.0);
            }
        }

        public void RefreshDeviceGraphicalInfo()
        {
            // Raises every computed chart property so the bindings re-read live memory; it runs on
            // each timer tick and during validation.
            OnPropertyChanged("PlannedSpacePercentage");
            OnPropertyChanged("UsedSpacePercentage");
            OnPropertyChanged("AvailableSpaceStr");
            OnPropertyChanged("PlannedSpaceStr");
            OnPropertyChanged("ExceededSpaceStr");
            OnPropertyChanged("UsedSpaceStr");
            OnPropertyChanged("VisibilityExceededSpaceFill");
            OnPropertyChanged("DT10YouAreUsingSpaceStr");
        }

        public string DT10YouAreUsingSpaceStr
        {
            get
            {
                // If GetString throws, this fallback text remains; if only string.Format throws,
                // the unformatted localized template is returned.
                string result = "LOCALIZATION ERROR STRING BAD FORMAT";
                try
                {
                    result = Localization.GetString(UID.DT40WP5_YOUAREUSING);
                    // MaxSpace - UsedSpace comes to about FreeRAM, so this is the free memory left
                    // after the planned disk, shown as 0 when negative.
                    long availableSpace = MaxSpace - UsedSpace - PlannedSpace;
                    result = string.Format(result,
                        (availableSpace > 0 ? availableSpace.ToString() : "0") + " MB",
                        MaxSpace + " MB");
                }
                catch (Exception)
                {
                }
                return result;
            }
        }

        #endregion
    }
}
