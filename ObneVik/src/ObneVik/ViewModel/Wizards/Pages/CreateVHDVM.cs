/*
 * Wizard page view model that collects the settings for creating a virtual hard disk image: file
 * path, size and unit, dynamic or fixed allocation, file system, HDDTD value, label and mount
 * options. The constructor loads defaults from Settings and builds a unique .vhd path in the
 * configured folder; OnShowPage rebuilds that path after a finished operation. While the page is
 * shown, a one-second DispatcherTimer re-raises NextIsEnabled so bindings query it again.
 * CanMoveToNextPage checks the path, size and label rules. MoveNextPageCommandExecute checks the
 * license and feature state, forces the extension, creates the folder and file, and makes the name
 * unique before the base moves on.
 */
using System;
using System.Linq;
using System.IO;
using System.Windows;
using System.Windows.Input;
using static DotNetCommon.BaseAppCore;
using ObneVik.ViewModel.Interfaces;
using ObneVik.ViewModel.Wizards.Base;
using ObneVik.ViewModel.Wizards.Pages.Base;
using Microsoft.Win32;
using ObneVik.Utils;
using System.Windows.Threading;
using DotNetCommon.Utils;
using JalraLia.NET.Common.Utils.Clases;

namespace ObneVik.ViewModel.Wizards.Pages
{
    class CreateVHDVM : DTWizardPageBaseVM, IBrowseImageFileModel, ISizeSelectionControls, IDriveFormatting
    {

#region fields
        private SizeMeasurement _sizeMeasurement;
        private HDDFS _FileSystem;
        private HDDTD _vHD_MBR;
        private string _imagePath;
        private string _vHDLabel;
        private bool _dynamicIsChecked;
        /// <summary>
        /// Set opposite to _dynamicIsChecked only by the constructor. The two setters do not update
        /// each other.
        /// </summary>
        private bool _fixedIsChecked;
        private uint _size;
        private bool _isFormatting;
        private bool _mountAsRemovable;
        private bool _mountAsFixedHdd;
        private bool _isMountAfterCreation;

        private RelayCommand _browse;

        // Timer for refreshing the NextIsEnabled property
        private DispatcherTimer _refreshTimer;
#endregion

#region Properties
        /// <summary>
        /// Unlike FixedIsChecked, this setter does not raise NextIsEnabled; size validation is
        /// given FixedIsChecked.
        /// </summary>
        public bool DynamicIsChecked
        {
            get { return _dynamicIsChecked; }
            set
            {
                if (_dynamicIsChecked == value)
                    return;
                _dynamicIsChecked = value;
                OnPropertyChanged("DynamicIsChecked");
            }
        }


        public bool FixedIsChecked
        {
            get { return _fixedIsChecked; }
            set
            {
                if (_fixedIsChecked == value)
                    return;
                _fixedIsChecked = value;
                OnPropertyChanged("FixedIsChecked");
                OnPropertyChanged("NextIsEnabled");
            }
        }


        public bool IsMountAfterCreation
        {
            get { return _isMountAfterCreation; }
            set
            {
                if (_isMountAfterCreation == value)
                    return;
                _isMountAfterCreation = value;
                OnPropertyChanged("IsMountAfterCreation");
                OnPropertyChanged("NextIsEnabled");
            }
        }


        public bool MountAsRemovable
        {
            get { return _mountAsRemovable; }
            set
            {
                if (_mountAsRemovable == value)
                    return;
                _mountAsRemovable = value;
                OnPropertyChanged("MountAsRemovable");
                OnPropertyChanged("NextIsEnabled");
            }
        }


        public bool MountAsFixedHDD
        {
            get { return _mountAsFixedHdd; }
            set
            {
                if (_mountAsFixedHdd == value)
                    return;
                _mountAsFixedHdd = value;
                OnPropertyChanged("MountAsFixedHDD");
                OnPropertyChanged("NextIsEnabled");
            }
        }

        /// <summary>
        /// Checked in CanMoveToNextPage by IsVHDSizeValid, which also receives FixedIsChecked.
        /// </summary>
        public uint Size
        {
            get { return _size; }
            set
            {
                if (_size == value)
                    return;
                _size = value;
                OnPropertyChanged("Size");
                OnPropertyChanged("NextIsEnabled");
            }
        }

        /// <summary>
        /// Always true, so this page never disables size selection.
        /// </summary>
        public bool IsSizeSelectionEnabled
        {
            get
            {
                return true;
            }
        }

        public SizeMeasurement SizeMeasurement
        {
            get { return _sizeMeasurement; }
            set
            {
                if (value == _sizeMeasurement)
                    return;
                _sizeMeasurement = value;
                OnPropertyChanged("SizeMeasurement");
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

        public HDDTD VHD_MBR
        {
            get { return _vHD_MBR; }
            set
            {
                if (_vHD_MBR == value)
                    return;
                _vHD_MBR = value;
                OnPropertyChanged("VHD_MBR");
                OnPropertyChanged("NextIsEnabled");
            }
        }

        public string ImagePath
        {
            get
            {
                return _imagePath;
            }

            set
            {
                if (value == _imagePath)
                    return;
                _imagePath = value;
                OnPropertyChanged("ImagePath");
                OnPropertyChanged("NextIsEnabled");
            }
        }

        public bool IsFormatting
        {
            get { return _isFormatting; }
            set
            {
                if (_isFormatting == value)
                    return;
                _isFormatting = value;
                OnPropertyChanged("IsFormatting");
                OnPropertyChanged("NextIsEnabled");
            }
        }

        public string DriveLabel
        {
            get { return _vHDLabel; }
            set
            {
                if (_vHDLabel == value)
                    return;
                _vHDLabel = value;
                OnPropertyChanged("DriveLabel");
                OnPropertyChanged("NextIsEnabled");
            }
        }

        /// <summary>
        /// Created on first read and then reused. BrowseCanExecute always returns true, so the
        /// command is always enabled.
        /// </summary>
        public ICommand BrowseCommand
        {
            get
            {
                return _browse ??
                       (_browse = new RelayCommand(Browse, BrowseCanExecute));
            }
        }
#endregion
#region Commands
        /// <summary>
        /// Opens a save dialog limited to .vhd files, with a filter such as the localized label
        /// plus " (*.vhd)|*.vhd". The current ImagePath seeds the folder, when that folder exists,
        /// and the file name. Cancelling leaves ImagePath unchanged.
        /// </summary>
        private void Browse()
        {
            SaveFileDialog saveFileDialog = new SaveFileDialog();
            string strCaption = ".vhd";
            string strFilter = Localization.GetString(64590);
            strFilter += " (*" + strCaption + ")|*" + strCaption;
            saveFileDialog.Filter = strFilter;
            FileInfo fi;
            try
            {
                // FileInfo throws for a null, empty or malformed path, and the catch then falls
                // back to the name NewVHD.vhd.
                fi = new FileInfo(ImagePath);
                if (fi.Directory != null && fi.Directory.Exists)
                    saveFileDialog.InitialDirectory = fi.Directory.FullName;
                saveFileDialog.FileName = fi.Name;
            }
            catch (Exception)
            {
                saveFileDialog.FileName = "NewVHD.vhd";
            }
            bool? result = saveFileDialog.ShowDialog();
            if (result == true)
            {
                ImagePath = saveFileDialog.FileName;
            }
        }

        private bool BrowseCanExecute()
        {
            return true;
        }
#endregion

#region Constructor
        /// <summary>
        /// The timer is only configured here. OnShowPage starts it and OnHidePage stops it, so
        /// refreshes happen only while the page is shown.
        /// </summary>
        public CreateVHDVM(DTWizardBase wizard)
            : base(wizard)
        {
            // Create DispatcherTimer for refreshing the NextIsEnabled property
            _refreshTimer = new DispatcherTimer();
            _refreshTimer.Tick += (sender, args) => OnPropertyChanged("NextIsEnabled");
            _refreshTimer.Interval = new TimeSpan(0, 0, 1);
            // Set initial selected property values
            ImagePath = Settings.VHDCustomFolder;
            // Stored integers are cast straight to the enums. The defaults are 2 for the unit and
            // the file system, and 1 for the HDDTD value.
            SizeMeasurement = (SizeMeasurement) Settings.GetValue("GuiNamespace", "VHDSizeMeasure", 2);
            try
            {
                // A stored size that Convert.ToInt64 cannot parse throws and falls back to 1000,
                // the same as the default string.
                Size = (uint)Convert.ToInt64(Settings.GetString("GuiNamespace", "VHDSize", "1000"));
            }
            catch (Exception)
            {
                Size = 1000;
            }
            DynamicIsChecked = Convert.ToBoolean(Settings.GetValue("GuiNamespace", "VHDDynamicState", 1));
            DriveLabel = Settings.GetString("GuiNamespace", "VHDLabel", "NewVHD");
            FileSystem = (HDDFS) Settings.GetValue("GuiNamespace", "HDDFS", 2);
            MountAsRemovable = Convert.ToBoolean(Settings.GetValue("GuiNamespace", "MountAsRemovable", 1));
            VHD_MBR = (HDDTD) Settings.GetValue("GuiNamespace", "HDDTD", 1);

            // Prevent file name conflict appending (x)
            ImagePath = EngineHelper.GetUniqueFileName(_imagePath + "NewVHD.vhd");

            // Each pair starts with exactly one member set, derived from the stored dynamic and
            // removable flags.
            FixedIsChecked = !DynamicIsChecked;
            MountAsFixedHDD = !MountAsRemovable;
            // Formatting and mounting after creation start on regardless of the stored settings.
            IsFormatting = true;
            IsMountAfterCreation = true;
            ErrorText.TranslationId = 0;
        }

        #endregion

#region implemeting virtual methods from base
        /// <summary>
        /// After a finished creation, the path is rebuilt from the configured folder so the next
        /// image does not reuse the last name. Clearing the flag keeps a user-edited path on later
        /// visits until another operation finishes.
        /// </summary>
        public override void OnShowPage()
        {
            if (CurrentPlannedOperationFinished)
            {
                ImagePath = Settings.VHDCustomFolder;
                // Prevent file name conflict appending (x)
                ImagePath = EngineHelper.GetUniqueFileName(ImagePath + "NewVHD.vhd");
                CurrentPlannedOperationFinished = false;
            }
            // Start refresh timer
            _refreshTimer.Start();
            base.OnShowPage();
        }

        public override void OnHidePage()
        {
            //Stop timer refreshing NextIsEnabled
            _refreshTimer.Stop();
            base.OnHidePage();
        }

        /// <summary>
        /// Always returns false without calling the base implementation.
        /// </summary>
        public override bool MovePrevPageCommandExecute()
        {
            return false;
        }

        /// <summary>
        /// Validation runs in order: path, then size with FixedIsChecked, then label rules only
        /// when formatting. The first failure sets its error and returns false. A 15-character
        /// label passes the NTFS limit of 32 but fails the FAT32 limit of 11.
        /// </summary>
        public override bool CanMoveToNextPage(bool resetErrorState = true, bool notifyLinkedModel = true)
        {

            // Avoid check form controls if wizard is locked
            if (!Wizard.IsWizardUnlocked && !Wizard.FullyUnlocked)
            {
                // A wizard that is neither unlocked nor fully unlocked skips every check and may
                // move on.
                return true;
            }


            // Check path params
            if (!WizardPageValidations.IsPathParamsValid(this))
            {
               return false;
            }

            // Check VHD size
            if (!WizardPageValidations.IsVHDSizeValid(this, FixedIsChecked))
            {
                return false;
            }


            // Check if drive label is correct
            if (IsFormatting)
            {
                // A nonzero result is the translation id of the error to show.
                int resId = Validators.ValidateVHDLabel(DriveLabel);
                if (resId != 0)
                {
                    ErrorMessageImage = MessageBoxImage.Error;
                    ErrorText.TranslationId = resId;
                    return false;
                }
                if (FileSystem == HDDFS.NTFS && DriveLabel.Count() > 32)
                {
                    ErrorMessageImage = MessageBoxImage.Error;
                    ErrorText.TranslationId = 8715;//"The volume label has more than 32 characters."
                    return false;
                }
                if (FileSystem == HDDFS.FAT32 && DriveLabel.Count() > 11)
                {
                    ErrorMessageImage = MessageBoxImage.Error;
                    ErrorText.TranslationId = 8716;//"The volume label has more than 11 characters." This is valid only for FAT32 due to limitations."
                    return false;
                }
            }
            // Not formatting is not a failure. An information message is set, and the base check
            // runs with resetErrorState false and the default notifyLinkedModel instead of the
            // caller's arguments.
            if (!IsFormatting)
            {
                
                ErrorText.TranslationId = 8717;//"Formatting has not been requested."
                ErrorDescription.TranslationId = 8718;//"To use the virtual hard drive it should be first formatted.");
                ErrorMessageImage = MessageBoxImage.Information;
                return base.CanMoveToNextPage(false);
            }

            return base.CanMoveToNextPage(resetErrorState, notifyLinkedModel);
        }

        /// <summary>
        /// The order is license check, feature check, .vhd extension, folder and file creation,
        /// then a unique name before the base moves on. A failed feature check or file creation
        /// stops the move.
        /// </summary>
        public override bool MoveNextPageCommandExecute()
        {
            m_License.CheckLicense();
            if (!Wizard.CheckFeatureState())
                return false;
            ImagePath = EngineHelper.AddChangeExtension(ImagePath, "vhd");
            
            // Create Folder and file
            if (!EngineHelper.TryCreateFolderAndFile(ImagePath))
            {
                return false;
            }

            // Prevent file name conflict appending (x)
            ImagePath = EngineHelper.GetUniqueFileName(ImagePath);
            return base.MoveNextPageCommandExecute();
        }
#endregion

    }
}
