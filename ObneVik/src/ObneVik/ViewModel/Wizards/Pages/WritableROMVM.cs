/*
 * Holds the settings for a new writable virtual drive: the image path, the emulated disc type, and
 * whether and under what name the image is added to the image catalog. The path starts as a unique
 * file name in the configured custom folder. Path changes raise NextIsEnabled because the path is
 * what CanMoveToNextPage validates. On Next the license and feature state are checked, the path is
 * given the MDX extension, and then the base page move runs.
 */
using System;
using System.Windows.Input;
using DotNetCommon.Utils;
using JalraLia.NET.Common.Utils.Clases;
using ObneVik.Utils;
using ObneVik.ViewModel.Interfaces;
using ObneVik.ViewModel.Wizards.Base;
using static DotNetCommon.BaseAppCore;

namespace ObneVik.ViewModel.Wizards.Pages
{
    /// <summary>
    /// The writable virtual drive page: the image file the drive writes to (an .mdx in the writable-drive folder at
    /// first), the kind of disc it emulates, and whether and where the image joins the image catalog.
    /// </summary>
    internal class WritableROMVM : DTWizardPageBaseVM, IBrowseImageFileModel
    {
        private const string ImageTypeStr = "MDX";
        private string _imagePath;
        private WritableDiscType _imageTargetDiscType = WritableDiscType.CD;
        private bool _shouldAddImageToIC = true;
        private string _imageNameInIC = "";

        public WritableROMVM(DTWizardBase wizard)
            : base(wizard)
        {
            // The folder setting and the file name are joined by plain concatenation, so the
            // folder value needs its trailing separator.
            _imagePath = EngineHelper.GetUniqueFileName(Settings.VirtualBurnerCustomFolder + "NewWritable.mdx", false);
        }

        public ICommand BrowseCommand => null;

        public string ImagePath
        {
            get { return _imagePath; }
            set
            {
                _imagePath = value;
                OnPropertyChanged("ImagePath");
                OnPropertyChanged("NextIsEnabled");
            }
        }

        public WritableDiscType ImageTargetDiscType
        {
            get { return _imageTargetDiscType; }
            set
            {
                _imageTargetDiscType = value;
                OnPropertyChanged("ImageTargetDiscType");
            }
        }

        public bool ShouldAddImageToIC
        {
            get { return _shouldAddImageToIC; }
            set
            {
                _shouldAddImageToIC = value;
                OnPropertyChanged("ShouldAddImageToIC");
            }
        }

        public string ImageNameInIC
        {
            get { return _imageNameInIC; }
            set
            {
                _imageNameInIC = value;
                OnPropertyChanged("ImageNameInIC");
            }
        }

        public string CurrentImageTypeStr => ImageTypeStr;

        /// <summary>Gives the image path the image type's extension.</summary>
        public void RefreshExtension()
        {
            // An empty path is left empty rather than being turned into a bare extension.
            if (!string.IsNullOrEmpty(_imagePath))
            {
                // Assigning through the ImagePath setter raises the ImagePath and NextIsEnabled
                // notifications, and the extension is given in lowercase as mdx.
                ImagePath = EngineHelper.AddChangeExtension(_imagePath, CurrentImageTypeStr.ToLower());
            }
        }

        public override bool CanMoveToNextPage(bool resetErrorState = true, bool notifyLinkedModel = true)
        {
            // When the wizard is neither unlocked nor fully unlocked, Next is allowed without the
            // path check, but the license and feature checks in MoveNextPageCommandExecute still
            // run.
            if (!Wizard.IsWizardUnlocked && !Wizard.FullyUnlocked)
            {
                return true;
            }
            return WizardPageValidations.IsPathParamsValid(this) && base.CanMoveToNextPage(resetErrorState, notifyLinkedModel);
        }

        public override bool MoveNextPageCommandExecute()
        {
            // The license check runs before the feature check; a failed feature check returns
            // false, so the page stays and its path is left unchanged.
            m_License.CheckLicense();
            if (!Wizard.CheckFeatureState())
            {
                return false;
            }
            // The extension is fixed just before moving on, so a path the user typed with another
            // extension still ends up as an MDX file name.
            RefreshExtension();
            return base.MoveNextPageCommandExecute();
        }
    }
}
