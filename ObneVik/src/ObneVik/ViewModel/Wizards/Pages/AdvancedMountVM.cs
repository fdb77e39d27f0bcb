/*
 * Backs a wizard page where the user picks a disk or image file and a drive letter to mount it on.
 * Setting ImagePath, by typing or through BrowseCommand, sorts the file by extension into IsVHD or
 * IsImage and notifies the Next button. CanMoveToNextPage then validates the path and may write a
 * changed form of it back. SetInitialValues and LoadFieldStates both rebuild the list of free
 * drive letters and clear the path, so each entry to the page starts with an empty path while a
 * drive choice that is still free is kept.
 */
namespace ObneVik.ViewModel.Wizards.Pages
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Windows;
    using System.Windows.Input;
    using Microsoft.Win32;
    using JalraLia.NET.Common.Utils;
    using JalraLia.NET.Common.Utils.Clases;

    using DotNetCommon.Utils;
    using DotNetCommon.ViewModel.Base;
    using DotNetCommon.ViewModel.Wizards.Base;
    using EngineHelper = ObneVik.Utils.EngineHelper;
    using ObneVik.ViewModel.Interfaces;
using ObneVik.Utils;
using ObneVik.ViewModel.Wizards.Base;

    public class AdvancedMountVM : DTWizardPageBaseVM, IBrowseImageFileModel
    {
        /// <summary>
        /// The ImagePath setter recomputes both flags from the extension on every change and leaves
        /// at most one of them true.
        /// </summary>
        private bool _isImage;
        private bool _isVHD;
        private ViewModelItem<string> _currentDrive;
        private string _sourcePath;
        private RelayCommand _browse;
        private List<ViewModelItem<string>> _drivesCollection = new List<ViewModelItem<string>>();

        public string ImagePath
        {
            get
            {
                return _sourcePath;
            }

            set
            {
                if (_sourcePath == value)
                {
                    return;
                }

                _sourcePath = value;

                // Path.GetExtension gives null for a null path and an empty string for a name
                // without a dot, so both cases leave IsImage and IsVHD false.
                string ext = Path.GetExtension(_sourcePath);

                IsImage = false;
                IsVHD = false;
                if (!string.IsNullOrEmpty(ext))
                {
                    // These five container extensions count as virtual disks, compared
                    // case-insensitively; for example "D:\x.VMDK" sets IsVHD, while "D:\x.iso"
                    // falls through to IsImage.
                    if (ext.ToLower() == ".vhd"
                        || ext.ToLower() == ".tc"
                        || ext.ToLower() == ".hc"
                        || ext.ToLower() == ".vmdk"
                        || ext.ToLower() == ".vdi")
                    {
                        IsVHD = true;
                    }
                }

                if (!string.IsNullOrEmpty(ext) && !IsVHD)
                {
                    IsImage = true;
                }

                OnPropertyChanged("ImagePath");
                // Raising NextIsEnabled makes bindings re-query the Next button after each path
                // change.
                OnPropertyChanged("NextIsEnabled");
            }
        }

        public ICommand BrowseCommand
        {
            get
            {
                return _browse ?? (_browse = new RelayCommand(Browse, BrowseCanExecute));
            }
        }

        private void Browse()
        {
            OpenFileDialog dlgBrowseImg = new OpenFileDialog();
            dlgBrowseImg.CheckFileExists = true;
            // The cast requires the owning wizard to be an AdvancedMountWizard; a VHD conversion
            // project limits the filter to virtual-disk formats.
            if (((AdvancedMountWizard)Wizard).WizardType == ProjectType.VHDConvertProject)
            {
                dlgBrowseImg.Filter = EngineHelper.GetReadImageMask(ImagesType.VirtualDisk);
            }
            else
            {
                dlgBrowseImg.Filter = EngineHelper.GetReadImageMask(ImagesType.All);
            }

            // FileInfo throws on an empty path, which is the state right after SetInitialValues;
            // the exception is swallowed and the dialog opens at its default folder.
            try
            {
                var imgFile = new FileInfo(ImagePath);
                if (imgFile.Directory != null && imgFile.Directory.Exists)
                {
                    dlgBrowseImg.InitialDirectory = imgFile.Directory.FullName;
                }
            }
            catch (Exception)
            {
            }

            var openResult = dlgBrowseImg.ShowDialog();
            // ShowDialog returns a nullable bool; the path is assigned only on an explicit true,
            // and it goes through the classifying setter.
            if (openResult == true)
            {
                ImagePath = dlgBrowseImg.FileName;
            }
        }

        private bool BrowseCanExecute()
        {
            return true;
        }

        public bool IsImage
        {
            get
            {
                return _isImage;
            }

            set
            {
                if (_isImage == value)
                {
                    return;
                }

                _isImage = value;
                OnPropertyChanged("IsImage");
            }
        }

        public bool IsVHD
        {
            get
            {
                return _isVHD;
            }

            set
            {
                if (_isVHD == value)
                {
                    return;
                }

                _isVHD = value;
                OnPropertyChanged("IsVHD");
            }
        }

        public ViewModelItem<string> CurrentDrive
        {
            get
            {
                return _currentDrive;
            }

            set
            {
                if (_currentDrive == value)
                {
                    return;
                }

                _currentDrive = value;
                OnPropertyChanged("CurrentDrive");
            }
        }

        public List<ViewModelItem<string>> DrivesCollection
        {
            get
            {
                return _drivesCollection;
            }

            set
            {
                if (_drivesCollection == value)
                {
                    return;
                }

                _drivesCollection = value;
                OnPropertyChanged("DrivesCollection");
            }
        }

        public AdvancedMountVM(DTWizardBase wizard)
            : base(wizard)
        {
        }

        public void FillDriveLetters()
        {
            // At least one logical drive must be reported, because the first character of the
            // first entry is read and used as a lower bound below.
            var assignedLetters = Environment.GetLogicalDrives();
            var charA = assignedLetters[0][0];

            _drivesCollection.Clear();
            for (int i = 0; i < 26; i++)
            {
                var code = 65 + i;
                // This skips A, B and every letter up to and including the first reported drive;
                // with C:\ and D:\ reported, this test skips A to C, the next check skips D, and E
                // through Z are offered.
                if (code <= charA || code <= 66)
                {
                    continue;
                }

                var c = (char)code;
                if (!assignedLetters.Contains(char.ConvertFromUtf32(c) + @":\"))
                {
                    var letter = char.ConvertFromUtf32(c);
                    _drivesCollection.Add(new ViewModelItem<string>(letter + ":", letter));
                }
            }

            // A '-' entry is appended after the free letters, so the list is never empty and
            // FirstOrDefault below always returns an item.
            _drivesCollection.Add(new ViewModelItem<string>(233, "-"));

            if (CurrentDrive != null)
            {
                // Matching by Value keeps the earlier selection across refills while that letter
                // is still free; otherwise the first offered item is chosen.
                var retVal = _drivesCollection.FirstOrDefault(drive => drive.Value == CurrentDrive.Value);
                if (retVal != null)
                {
                    CurrentDrive = retVal;
                }
                else
                {
                    CurrentDrive = _drivesCollection.FirstOrDefault();
                }
            }
            else
            {
                CurrentDrive = _drivesCollection.FirstOrDefault();
            }

            // The list is changed in place, and the setter would return early for the same
            // reference, so the change is raised directly.
            OnPropertyChanged("DrivesCollection");
        }

        public override bool CanMoveToNextPage(bool resetErrorState = true, bool notifyLinkedModel = true)
        {
            // A null or whitespace-only path fails before validation, with fixed translation ids.
            if (ImagePath == null || ImagePath.Trim() == "")
            {
                ErrorText.TranslationId = 8724;
                ErrorDescription.TranslationId = 8725;
                ErrorMessageImage = MessageBoxImage.Exclamation;
                return false;
            }

            var path = ImagePath;
            // A nonzero result is itself used as the error text id; on success the validator may
            // rewrite path, which is stored back below.
            var operationResultCode = Validators.ValidateExistingImagePath(ImagePath, ref path, true);
            if (operationResultCode != 0)
            {
                ErrorText.TranslationId = operationResultCode;
                ErrorDescription.TranslationId = 8728;
                ErrorMessageImage = MessageBoxImage.Exclamation;
                return false;
            }

            // Reassigning reclassifies the extension and raises notifications only when the
            // validated path differs.
            ImagePath = path;

            return base.CanMoveToNextPage(resetErrorState, notifyLinkedModel);
        }

        public override void SetInitialValues()
        {
            base.SetInitialValues();
            FillDriveLetters();

            // Clearing a path that had a value also clears both type flags, since an empty string
            // has no extension.
            ImagePath = "";
        }

        protected override void LoadFieldStates()
        {
            base.LoadFieldStates();
            FillDriveLetters();

            ImagePath = "";
        }
    }
}
