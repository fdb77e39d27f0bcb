/*
 * A wizard page's view model that holds the output image settings: path, format, compression,
 * split size, password and boot parameters. The constructor fills defaults from Settings.
 * OnShowPage refreshes the path and copies boot data from a data-project wizard. Choosing a format
 * through CurrentImageType turns the compression, password and split options on or off and
 * rewrites the path's extension. Most setters also raise NextIsEnabled so the page re-checks
 * itself. CanMoveToNextPage runs the shared WizardPageValidations checks in a fixed order, and
 * MoveNextPageCommandExecute creates the target folder and file and recomputes a unique name
 * before the base class advances.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Windows.Data;
using System.Windows.Input;
using ObneVik.Utils;
using DotNetCommon.Utils;
using ObneVik.ViewModel.Interfaces;
using ObneVik.ViewModel.Wizards.Base;
using ObneVik.ViewModel.Wizards.Pages.Base;
using EngineLib;
using Microsoft.Win32;
using DotNetCommon.ViewModel.Base;
using JalraLia.NET.Common.Utils.Clases;

namespace ObneVik.ViewModel.Wizards.Pages
{
    /// <summary>
    /// Implements the four small interfaces so that the shared WizardPageValidations helpers can
    /// read the password, path, split and boot values from this object.
    /// </summary>
    internal class EditImageAdvancedOptionsVM : DTWizardPageBaseVM, IPasswordSetModel, IBrowseImageFileModel, ISplitFileControls, IBootableControls
    {
        /// <summary>
        /// Backing field for BrowseCommand, created on first access.
        /// </summary>
        private RelayCommand _browse;

        string _imagePath;
        int _compressImage;
        bool _isSplitFileChecked;
        uint _splitSize;
        bool _isSetPasswordChecked;
        string _password;
        string _passwordConfirm;
        bool _isSetPasswordEnabled;
        bool _isSplitFileEnabled;
        bool _compressImageEnabled;
        string _loadSegment;
        uint _sectorsCount;
        bool _isBootable;

        /// <summary>
        /// Builds a new Binding on every read and uses the current ImagePath text as the binding
        /// path, so it reflects the path only at the moment it is read.
        /// </summary>
        public Binding BrowsedFilePath => new Binding(ImagePath);


        public ICommand BrowseCommand
        {
            // The command is created once and then reused, so bindings always see the same
            // instance.
            get { return _browse ?? (_browse = new RelayCommand(Browse, BrowseCanExecute)); }
        }

        /// <summary>
        /// Opens a save dialog set up for the current image type. The filter comes from the type's
        /// extension. For example, with ImagePath "C:\Img\disc.iso" and MDS selected, the extension
        /// becomes ".mds" and the filter becomes the MDS description plus " (*.mds)|*.mds".
        /// </summary>
        void Browse()
        {
            var saveFileDialog = new SaveFileDialog();
            saveFileDialog.FileName = ImagePath;

            string extension = "";
            if (Path.HasExtension(saveFileDialog.FileName))
            {
                extension = Path.GetExtension(saveFileDialog.FileName);
                // Substring(1) drops the leading dot before comparing. The existing extension is
                // not lowered, so ".ISO" does not match "iso" and is replaced with the lower-case
                // type extension.
                if (extension.Substring(1) != CurrentImageTypeStr.ToLower())
                {
                    saveFileDialog.FileName = saveFileDialog.FileName.Substring(0, saveFileDialog.FileName.Length - extension.Length);
                    extension = "." + CurrentImageTypeStr.ToLower();
                    saveFileDialog.FileName += extension;
                }
            }
            else
            {
                // With no extension in the name, the name is left as it is and only the filter
                // uses the type's extension.
                extension = "." + CurrentImageTypeStr.ToLower();
            }

            string fileTypeDescription = "";
            // The description is a localized string picked by extension. An extension without a
            // case leaves it empty, so the filter holds only the pattern part.
            switch (extension)
            {
                case ".mdx":
                    fileTypeDescription = Localization.GetString(64518);
                    break;
                case ".mds":
                case ".mdf":
                    fileTypeDescription = Localization.GetString(64505);
                    break;
                case ".iso":
                    fileTypeDescription = Localization.GetString(64501);
                    break;
                case ".ape":
                    fileTypeDescription = Localization.GetString(64589);
                    break;
            }

            // Forms the single dialog filter entry in the "Description (*.ext)|*.ext" form.
            fileTypeDescription = fileTypeDescription + " (*" + extension + ")|*" + extension;

            saveFileDialog.Filter = fileTypeDescription;

            // The FileInfo constructor throws on an empty or malformed path. The catch then falls
            // back to a default file name and leaves InitialDirectory unset.
            try
            {
                var fileInfo = new System.IO.FileInfo(ImagePath);
                if (fileInfo.Directory != null)
                {
                    if (fileInfo.Directory.Exists)
                    {
                        saveFileDialog.InitialDirectory = fileInfo.Directory.FullName;
                    }
                }
                // Only the bare name goes into FileName, because the folder is passed through
                // InitialDirectory when it exists.
                saveFileDialog.FileName = fileInfo.Name;
            }
            catch (Exception)
            {
                saveFileDialog.FileName = "NewImage.mdx";
            }
            // ShowDialog returns a nullable bool, so only an explicit confirm updates ImagePath. A
            // cancel or close leaves the path unchanged.
            if (saveFileDialog.ShowDialog() == true)
            {
                ImagePath = saveFileDialog.FileName;
            }
        }

        /// <summary>
        /// Browsing is always allowed.
        /// </summary>
        bool BrowseCanExecute()
        {
            return true;
        }



        /// <summary>
        /// Compression level as an int. 0 is the value written whenever compression is reset or
        /// becomes unavailable.
        /// </summary>
        public int CompressImage
        {
            get { return _compressImage; }
            set
            {
                if (_compressImage == value)
                    return;
                _compressImage = value;
                OnPropertyChanged("CompressImage");
            }
        }
        /// <summary>
        /// Also notifies SplitSize and NextIsEnabled, so the size field and the Next button
        /// re-evaluate when splitting is toggled.
        /// </summary>
        public bool IsSplitFileChecked
        {
            get { return _isSplitFileChecked; }
            set
            {
                if (_isSplitFileChecked == value)
                    return;
                _isSplitFileChecked = value;
                OnPropertyChanged("IsSplitFileChecked");
                OnPropertyChanged("SplitSize");
                OnPropertyChanged("NextIsEnabled");
            }
        }

        public bool IsSplitFileEnabled
        {
            get { return _isSplitFileEnabled; }
            set
            {
                if (_isSplitFileEnabled == value)
                    return;
                _isSplitFileEnabled = value;
                OnPropertyChanged("IsSplitFileEnabled");
            }
        }

        /// <summary>
        /// Part size for splitting. The constructor reads it from settings with 700 as the given
        /// fallback, and Clear resets it to 700.
        /// </summary>
        public uint SplitSize
        {
            get { return _splitSize; }
            set
            {
                if (_splitSize == value)
                    return;
                _splitSize = value;
                OnPropertyChanged("SplitSize");
                OnPropertyChanged("NextIsEnabled");
            }
        }

        /// <summary>
        /// The password option is always reported as optional.
        /// </summary>
        public bool IsSetPasswordOptional => true;

        public bool IsSetPasswordEnabled
        {
            get { return _isSetPasswordEnabled; }
            set
            {
                if (_isSetPasswordEnabled == value)
                    return;
                _isSetPasswordEnabled = value;
                OnPropertyChanged("IsSetPasswordEnabled");
            }
        }

        public bool IsSetPasswordChecked
        {
            get { return _isSetPasswordChecked; }
            set
            {
                if (_isSetPasswordChecked == value)
                    return;
                _isSetPasswordChecked = value;
                OnPropertyChanged("IsSetPasswordChecked");
                OnPropertyChanged("NextIsEnabled");
            }
        }

        /// <summary>
        /// Password and PasswordConfirm both raise NextIsEnabled, so the Next button follows every
        /// keystroke. Both are emptied each time the page is shown.
        /// </summary>
        public string Password
        {
            get { return _password; }
            set
            {
                if (_password == value)
                    return;
                _password = value;
                OnPropertyChanged("Password");
                OnPropertyChanged("NextIsEnabled");
            }
        }

        public string PasswordConfirm
        {
            get { return _passwordConfirm; }
            set
            {
                if (_passwordConfirm == value)
                    return;
                _passwordConfirm = value;
                OnPropertyChanged("PasswordConfirm");
                OnPropertyChanged("NextIsEnabled");
            }
        }

        /// <summary>
        /// No tooltip is offered for the password checkbox.
        /// </summary>
        public string IsSetPasswordCheckBoxTooltip => null;

        public bool CompressImageEnabled
        {
            get { return _compressImageEnabled; }
            set
            {
                if (_compressImageEnabled == value)
                    return;
                _compressImageEnabled = value;
                OnPropertyChanged("CompressImageEnabled");
            }
        }

        /// <summary>
        /// Every change raises NextIsEnabled, because the path is checked by IsPathParamsValid and
        /// by the free-space check.
        /// </summary>
        public string ImagePath
        {
            get { return _imagePath; }

            set
            {
                if (_imagePath == value)
                    return;
                _imagePath = value;
                OnPropertyChanged("ImagePath");
                OnPropertyChanged("NextIsEnabled");
            }
        }

        /// <summary>
        /// Boot load segment kept as upper-case hex text without a prefix, matching what OnShowPage
        /// writes, so the default "7C0" has the same format.
        /// </summary>
        public string LoadSegment
        {
            get { return _loadSegment; }
            set
            {
                if (_loadSegment == value)
                    return;
                _loadSegment = value;
                OnPropertyChanged("LoadSegment");
                OnPropertyChanged("NextIsEnabled");
            }
        }

        /// <summary>
        /// Number of boot sectors to load. It defaults to 1 and is overwritten from the project's
        /// boot parameters when the image is bootable.
        /// </summary>
        public uint SectorsCount
        {
            get { return _sectorsCount; }
            set
            {
                if (_sectorsCount == value)
                    return;
                _sectorsCount = value;
                OnPropertyChanged("SectorsCount");
                OnPropertyChanged("NextIsEnabled");
            }
        }

        /// <summary>
        /// Raises no NextIsEnabled itself. The boot checks run in CanMoveToNextPage.
        /// </summary>
        public bool IsBootable
        {
            get { return _isBootable; }
            set
            {
                if (_isBootable == value)
                    return;
                _isBootable = value;
                OnPropertyChanged("IsBootable");
            }
        }


        /// <summary>
        /// Fills defaults in order. The path is built from the custom images folder plus
        /// "NewImage." and the type string. At this point _currentImageType is still null, so
        /// CurrentImageTypeStr yields "mdx".
        /// </summary>
        public EditImageAdvancedOptionsVM(DTWizardBase wizard)
            : base(wizard)
        {
            LoadSegment = "7C0";
            SectorsCount = 1;
            ImagePath = Settings.ImagesCustomFolder;
            ImagePath = EngineHelper.GetUniqueFileName(ImagePath + "NewImage." + CurrentImageTypeStr, false);
            // The settings read passes 0 and 700 as the third argument. Convert.ToBoolean turns
            // any nonzero stored split flag into true.
            CompressImage = Settings.GetValue("GuiNamespace", "EditCompress", 0);
            IsSplitFileChecked = Convert.ToBoolean(Settings.GetValue("GuiNamespace", "EditSplit", 0));
            SplitSize = (uint)Settings.GetValue("GuiNamespace", "EditSplitSize", 700);
            Password = PasswordConfirm = string.Empty;
        }

        /// <summary>
        /// IsBootable is copied only from a CreateDataImageWizard. For other wizards it keeps its
        /// earlier value.
        /// </summary>
        public override void OnShowPage()
        {
            if (Wizard is CreateDataImageWizard)
                IsBootable = ((CreateDataImageWizard)Wizard).WriteDataProjectVM.IsBootable;

            // After a finished operation, the path is rebuilt from the images folder and the flag
            // is cleared, so the reset happens once per finished operation.
            if (CurrentPlannedOperationFinished)
            {
                ImagePath = Settings.ImagesCustomFolder;
                ImagePath = EngineHelper.GetUniqueFileName(ImagePath + "NewImage." + CurrentImageTypeStr, false);
                CurrentPlannedOperationFinished = false;
            }

            // The cast to CreateDataImageWizard relies on IsBootable having been set from that
            // wizard type in the check above.
            if (IsBootable)
            {
                TEmulationType emulationType;
                ushort loadSegment;
                ushort sectorsToLoad;
                ((CreateDataImageWizard)Wizard).WriteDataProjectVM.ProjectTree.GetBootParameters(out emulationType, out loadSegment, out sectorsToLoad);

                // Maps the engine's emulation type to a list entry by index. This only works while
                // CreateEmulationTypesCollection adds items in this same order, and any other
                // value throws.
                switch (emulationType)
                {
                    case TEmulationType.etNoEmulation:
                        CurrentEmulationType = EmulationTypesCollection[0];
                        break;
                    case TEmulationType.et120diskette:
                        CurrentEmulationType = EmulationTypesCollection[1];
                        break;
                    case TEmulationType.et144diskette:
                        CurrentEmulationType = EmulationTypesCollection[2];
                        break;
                    case TEmulationType.et288diskette:
                        CurrentEmulationType = EmulationTypesCollection[3];
                        break;
                    case TEmulationType.etHardDrive:
                        CurrentEmulationType = EmulationTypesCollection[4];
                        break;
                    default:
                        throw new ArgumentOutOfRangeException();
                }

                // Formats the segment as upper-case hex, for example 1984 becomes "7C0".
                LoadSegment = loadSegment.ToString("X");
                SectorsCount = sectorsToLoad;
            }

            // Passwords are cleared on every showing, but IsSetPasswordChecked keeps its state.
            Password = "";
            PasswordConfirm = "";
            base.OnShowPage();
        }

        /// <summary>
        /// Setting CurrentImageType to the first entry (MDX) runs the enable-refresh and extension
        /// rewrite before the remaining options are reset. Reading AvailableImageTypes builds the
        /// list if it does not exist yet.
        /// </summary>
        public void Clear()
        {
            CurrentImageType = AvailableImageTypes.ElementAt(0);
            CompressImage = 0;
            SplitSize = 700;

            IsSplitFileChecked = false;
            IsSetPasswordChecked = false;
            Password = "";
            PasswordConfirm = "";
        }

        /// <summary>
        /// When the wizard is neither IsWizardUnlocked nor FullyUnlocked, every check is skipped
        /// and the page may always advance. Otherwise the checks run in order (password, path,
        /// boot, free space, split) and the first failure stops the rest from running.
        /// </summary>
        public override bool CanMoveToNextPage(bool resetErrorState = true, bool notifyLinkedModel = true)
        {
            if (!Wizard.IsWizardUnlocked && !Wizard.FullyUnlocked)
            {
                return true;
            }

            if (!WizardPageValidations.IsPasswordParamsValid(this))
            {
                return false;
            }

            if (!WizardPageValidations.IsPathParamsValid(this))
            {
                return false;
            }

            if (!WizardPageValidations.IsBootableParamsValid(this))
            {
                return false;
            }

            // Free space is checked against the planned size of the data project or the audio
            // project, depending on which wizard owns this page. Other wizards skip this check.
            if (Wizard is CreateDataImageWizard createDataImageWizard)
            {
                if (!WizardPageValidations.IsFileSaveAlowedSpaceValidation(this, createDataImageWizard.WriteDataProjectVM.PlannedSpace))
                {
                    return false;
                }
            }

            if (Wizard is CreateAudioImageWizard createAudioImageWizard)
            {
                if (!WizardPageValidations.IsFileSaveAlowedSpaceValidation(this, createAudioImageWizard._audioProjectVM.PlannedSpace))
                {
                    return false;
                }
            }
            if (!WizardPageValidations.IsSplitParamsValid(this))
            {
                return false;
            }

            return base.CanMoveToNextPage(resetErrorState, notifyLinkedModel);
        }

        /// <summary>
        /// If the folder and file cannot be created, the page stays put. Otherwise the path is
        /// passed through GetUniqueFileName again just before the base class advances.
        /// </summary>
        public override bool MoveNextPageCommandExecute()
        {
            if (!EngineHelper.TryCreateFolderAndFile(ImagePath))
            {
                return false;
            }

            ImagePath = EngineHelper.GetUniqueFileName(ImagePath, false);

            return base.MoveNextPageCommandExecute();
        }

        /// <summary>
        /// Rewrites ImagePath with its extension changed to CurrentImageTypeStr and passes it
        /// through GetUniqueFileName with true as the flag. For example, switching to ISO turns
        /// "NewImage.mdx" into "NewImage.iso" before that call.
        /// </summary>
        public void RefreshExtension()
        {
            ImagePath = EngineHelper.GetUniqueFileName(EngineHelper.AddChangeExtension(ImagePath, CurrentImageTypeStr), true);
        }

        /// <summary>
        /// Resulting states: MDX enables compression and password and disables and unchecks
        /// splitting. MDS enables all three. Any other type disables all three, resets compression
        /// to 0 and unchecks password and splitting. The first block leaves splitting untouched for
        /// MDX and MDS, and the two later checks settle it.
        /// </summary>
        void RefreshIsEnabledForAdvancedControls()
        {
            if (CurrentImageType.Value == MakeDiscImageAdvancedParamsVM.ImageType.MDX || CurrentImageType.Value == MakeDiscImageAdvancedParamsVM.ImageType.MDS)
            {
                CompressImageEnabled = true;
                IsSetPasswordEnabled = true;
            }
            else
            {
                CompressImageEnabled = false;
                CompressImage = 0;
                IsSetPasswordEnabled = false;
                IsSetPasswordChecked = false;

                IsSplitFileEnabled = false;
                IsSplitFileChecked = false;
            }

            if (CurrentImageType.Value == MakeDiscImageAdvancedParamsVM.ImageType.MDS)
            {
                IsSplitFileEnabled = true;
            }

            if (CurrentImageType.Value == MakeDiscImageAdvancedParamsVM.ImageType.MDX)
            {
                IsSplitFileEnabled = false;
                IsSplitFileChecked = false;
            }
        }

        /// <summary>
        /// Maps the selected type to its lower-case extension text. It returns "mdx" both for a
        /// null selection, as happens during construction, and for any type without a case.
        /// </summary>
        public string CurrentImageTypeStr
        {
            get
            {
                if (CurrentImageType == null)
                {
                    return "mdx";
                }

                switch (CurrentImageType.Value)
                {
                    case MakeDiscImageAdvancedParamsVM.ImageType.APE:
                        return "ape";
                    case MakeDiscImageAdvancedParamsVM.ImageType.ISO:
                        return "iso";
                    case MakeDiscImageAdvancedParamsVM.ImageType.MDS:
                        return "mds";
                    default:
                        return "mdx";
                }
            }
        }

        #region ImageType

        /// <summary>
        /// Built lazily by CreateAvailableImageTypes the first time AvailableImageTypes is read.
        /// </summary>
        ObservableCollection<ViewModelItem<MakeDiscImageAdvancedParamsVM.ImageType>> _availableImageTypes;
        ViewModelItem<MakeDiscImageAdvancedParamsVM.ImageType> _currentImageType;

        public ObservableCollection<ViewModelItem<MakeDiscImageAdvancedParamsVM.ImageType>> AvailableImageTypes
        {
            get
            {
                if (_availableImageTypes == null)
                    CreateAvailableImageTypes();
                return _availableImageTypes;
            }
        }

        /// <summary>
        /// A change of format runs RefreshIsEnabledForAdvancedControls and then RefreshExtension,
        /// so every format switch also rewrites ImagePath.
        /// </summary>
        public ViewModelItem<MakeDiscImageAdvancedParamsVM.ImageType> CurrentImageType
        {
            get
            {
                return _currentImageType;
            }
            set
            {
                if (_currentImageType == value)
                    return;

                _currentImageType = value;
                OnPropertyChanged("CurrentImageType");

                RefreshIsEnabledForAdvancedControls();
                RefreshExtension();
            }
        }

        /// <summary>
        /// The null guard makes repeated calls do nothing. ISO is offered only to
        /// CreateDataImageWizard, and the first entry (MDX) is set through the property setter so
        /// its refresh logic runs.
        /// </summary>
        void CreateAvailableImageTypes()
        {
            if (_availableImageTypes == null)
                _availableImageTypes = new ObservableCollection<ViewModelItem<MakeDiscImageAdvancedParamsVM.ImageType>>();
            else
                return;

            _availableImageTypes.Add(new ViewModelItem<MakeDiscImageAdvancedParamsVM.ImageType>(4523, MakeDiscImageAdvancedParamsVM.ImageType.MDX));
            _availableImageTypes.Add(new ViewModelItem<MakeDiscImageAdvancedParamsVM.ImageType>(5429, MakeDiscImageAdvancedParamsVM.ImageType.MDS));

            if (Wizard is CreateDataImageWizard)
                _availableImageTypes.Add(new ViewModelItem<MakeDiscImageAdvancedParamsVM.ImageType>(5428, MakeDiscImageAdvancedParamsVM.ImageType.ISO));

            CurrentImageType = _availableImageTypes.ElementAt(0);

            OnPropertyChanged("AvailableImageTypes");
        }
        #endregion

        #region EmulationType
        /// <summary>
        /// The order of this list is relied on by the index-based switch in OnShowPage.
        /// </summary>
        List<ViewModelItem<TEmulationType>> _emulationTypesCollection;
        ViewModelItem<TEmulationType> _currentEmulationType;

        public List<ViewModelItem<TEmulationType>> EmulationTypesCollection
        {
            get
            {
                if (_emulationTypesCollection == null)
                    CreateEmulationTypesCollection();
                return _emulationTypesCollection;
            }
        }

        void CreateEmulationTypesCollection()
        {
            _emulationTypesCollection = new List<ViewModelItem<TEmulationType>>();

            _emulationTypesCollection.Add(new ViewModelItem<TEmulationType>(8109, TEmulationType.etNoEmulation));
            _emulationTypesCollection.Add(new ViewModelItem<TEmulationType>(8110, TEmulationType.et120diskette));
            _emulationTypesCollection.Add(new ViewModelItem<TEmulationType>(8111, TEmulationType.et144diskette));
            _emulationTypesCollection.Add(new ViewModelItem<TEmulationType>(8112, TEmulationType.et288diskette));
            _emulationTypesCollection.Add(new ViewModelItem<TEmulationType>(8113, TEmulationType.etHardDrive));

            // Sets the default selection (index 1) straight into the field, so no change
            // notification is raised here.
            _currentEmulationType = _emulationTypesCollection[1];
        }

        /// <summary>
        /// Raises a change notification only when a different item is assigned.
        /// </summary>
        public ViewModelItem<TEmulationType> CurrentEmulationType
        {
            get
            {
                return _currentEmulationType;
            }
            set
            {
                if (_currentEmulationType == value)
                    return;

                _currentEmulationType = value;
                OnPropertyChanged("CurrentEmulationType");
            }
        }
        #endregion
    }
}
