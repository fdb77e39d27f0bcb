/*
 * Backs a wizard page where the user chooses either to edit an existing image or to create a new
 * one, and picks between a file-based and an audio file system. Each pair of flags starts from a
 * stored setting, with the second flag set to the negation of the first. Once the wizard is
 * unlocked, editing an existing image requires a non-blank path that passes
 * Validators.ValidateExistingImagePath before the page may advance. IsCurrentImageSimpleFileSystem
 * either asks the daemon engine about the existing image or falls back on the file-system choice.
 */
using System.Windows;

using DotNetCommon.Utils;
using ObneVik.ViewModel.Wizards.Base;
using ObneVik.ViewModel.Wizards.Pages.Base;

using ObneVik.Utils;

namespace ObneVik.ViewModel.Wizards.Pages
{
    internal class EditImageSelectModeVM : DTWizardPageBaseVM
    {
        string _imagePath;
        public string ImagePath
        {
            get { return _imagePath; }
            set
            {
                // There is no equality check here, so every assignment raises both notifications
                // and bindings re-read NextIsEnabled after each path change.
                _imagePath = value;
                OnPropertyChanged("ImagePath");
                OnPropertyChanged("NextIsEnabled");
            }
        }

        bool _editAnExistingImagecIsChecked;
        public bool EditAnExistingImagecIsChecked
        {
            get { return _editAnExistingImagecIsChecked; }
            set
            {
                if (_editAnExistingImagecIsChecked == value)
                {
                    return;
                }
                _editAnExistingImagecIsChecked = value;

                OnPropertyChanged("NextIsEnabled");
                OnPropertyChanged("EditAnExistingImagecIsChecked");
            }
        }

        bool _createNewImageIsChecked;
        public bool CreateNewImageIsChecked
        {
            get { return _createNewImageIsChecked; }
            set
            {
                if (_createNewImageIsChecked == value)
                {
                    return;
                }
                _createNewImageIsChecked = value;

                OnPropertyChanged("NextIsEnabled");
                OnPropertyChanged("CreateNewImageIsChecked");
            }
        }
        bool _fileFSIsChecked;

        public bool FileFSIsChecked
        {
            get { return _fileFSIsChecked; }
            set 
            {
                if (_fileFSIsChecked == value)
                {
                    return;
                }
                _fileFSIsChecked = value;
                OnPropertyChanged("FileFSIsChecked");
            }
        }

        bool _audioFSIsChecked;

        public bool AudioFSIsChecked
        {
            get { return _audioFSIsChecked; }
            set 
            {
                if (_audioFSIsChecked == value)
                {
                    return;
                }
                _audioFSIsChecked = value;
                OnPropertyChanged("AudioFSIsChecked");
            }
        }

        public bool IsCurrentImageSimpleFileSystem
        {
            get
            {
                bool simpleFileSystem = false;

                // An existing image is inspected through the engine; otherwise the FileFS choice
                // decides. With neither flag set, the result is false.
                if (EditAnExistingImagecIsChecked)
                {                    
                    simpleFileSystem = CheckExistingImageIsSimpleFileSystem();
                }
                else if (FileFSIsChecked)
                    simpleFileSystem = true;

                return simpleFileSystem;
            }
        }
        
        public EditImageSelectModeVM(DTWizardBase wizard)
            : base(wizard)
        {
            // Convert.ToBoolean maps a nonzero number to true and zero to false, and 1 is the
            // default passed to GetValue. After construction the edit flag is always the opposite
            // of the create flag.
            CreateNewImageIsChecked = System.Convert.ToBoolean(Settings.GetValue("GuiNamespace", "EditImageMode", 1));
            EditAnExistingImagecIsChecked = !CreateNewImageIsChecked;

            FileFSIsChecked = System.Convert.ToBoolean(Settings.GetValue("GuiNamespace", "EditImageMode", 1));
            AudioFSIsChecked = !FileFSIsChecked;
            
        }

        #region Override methods


        #region Commands

        public override bool MovePrevPageCommandExecute()
        {
            return false;
        }

        #endregion




        public override bool CanMoveToNextPage(bool resetErrorState = true, bool notifyLinkedModel = true)
        {
            // When neither unlock flag is set, the page allows moving on without running any of
            // the checks below.
            if (!(Wizard.IsWizardUnlocked || Wizard.FullyUnlocked))
            {
                return true;
            }

            if (EditAnExistingImagecIsChecked)
            {
                // A null, empty or whitespace-only path is rejected before the validator runs. The
                // page shows warning error text and refuses to advance.
                if (ImagePath == null || ImagePath.Trim() == "")
                {
                    ErrorText.TranslationId = 8724;
                    ErrorDescription.TranslationId = 8725;
                    ErrorMessageImage = MessageBoxImage.Warning;
                    return false;
                }

                var validationError = Validators.ValidateExistingImagePath(ImagePath);

                // The validator returns 0 for an acceptable path, and any other value is used
                // directly as the error text's translation id.
                if (validationError != 0)
                {
                    ErrorText.TranslationId = validationError;
                    ErrorDescription.TranslationId = 8728;
                    ErrorMessageImage = MessageBoxImage.Warning;
                    return false;
                }

            }

            // The base-class checks run only after this page's own checks pass.
            return base.CanMoveToNextPage(resetErrorState, notifyLinkedModel);
        }

        #endregion

        public bool CheckExistingImageIsSimpleFileSystem()
        {
            EngineLib.IImageInfo imageInfo;
            // GetImageInfo fills imageInfo through an out parameter. An audio length of 0 yields
            // true, and any other length yields false.
            BaseApp.daemonEngine.GetImageInfo(ImagePath, out imageInfo);
            var mediaInfo = imageInfo.GetMediaInfo();            
            return mediaInfo.GetAudioLen() == 0;
        }
    }
}
