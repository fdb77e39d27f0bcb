/*
 * Holds every wizard and catalog of the application, creating each list on first access, and
 * tracks which wizard and catalog are current. Wizards are found by their position in the list, so
 * the order in CreateWizards must match the fixed indexes used here (0 burn, 5 convert, 9 advanced
 * mount, 10 RAM disc, 11 bootable USB, 16/17 edit, 18 scan) and the numeric ProjectType values.
 * Setting CurrentWizard moves the active flag to the new wizard and raises a wizard-changed event.
 * IsHideWizardPanel shows the panel or, when hiding it, clears CurrentWizard. The Create methods
 * pick a wizard, usually check CanClose, reset it to its first page, pass it the given path, then
 * show the panel.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Windows;
using ObneVik.ViewModel.Wizards.Base;
using ObneVik.View.WizardPages;
using ObneVik.ViewModel.Wizards.Pages;
using System.Collections.Specialized;
using ObneVik.View.WizardCatalogs;
using JalraLia.NET.Common.Utils.Clases;
using ObneVik.Utils;

namespace ObneVik.ViewModel.Wizards
{
    /// <summary>
    /// Represents base application window model
    /// </summary>
    /// 
    public class DTWizardViewModel : NotifyPropertyChangedObject
    {
        #region Private fields

        /// <summary>
        /// All the wizards of application
        /// </summary>
        private List<DTWizardBase> _wizards;

        /// <summary>
        /// Currently displayed wizard
        /// </summary>
        private DTWizardBase _currentWizard;

        /// <summary>
        /// Wizard Catalogs
        /// </summary>
        private List<WizardCatalogBase> _wizardCatalogs;
        /// <summary>
        /// Selected catalog; setting it only raises a change notification.
        /// </summary>
        private WizardCatalogBase _currentWizardCatalog;

        /// <summary>
        /// Mark that specifies whether the wizard panel is single or united
        /// </summary>
        private bool _isHideWizardPanel;
  
        #endregion

        #region Properties

        /// <summary>
        /// The wizards of application
        /// </summary>
        public List<DTWizardBase> Wizards
        {
            get
            {
                // Lazy creation: every wizard is constructed the first time the list is read.
                if (_wizards == null)
                    CreateWizards();
                return _wizards;
            }
        }

        /// <summary>
        /// Currently displayed wizard
        /// </summary>
        public DTWizardBase CurrentWizard
        {
            get { return _currentWizard; }
            set
            {
                // Returning early on the same value avoids a duplicate change event and
                // notification.
                if (value == _currentWizard)
                    return;

                //Set flag that current wizard is inactive
                if (_currentWizard != null)
                    _currentWizard.IsCurrentWizardActive = false;

                // The previous wizard is marked inactive before it is replaced, so at most one
                // wizard carries the active flag.
                _currentWizard = value;

                //Set flag that current wizard is active And change StatusBar(#137)
                if (_currentWizard != null)
                {
                    _currentWizard.IsCurrentWizardActive = true;
                    // The event fires only for a non-null wizard; setting null raises just the
                    // property notification.
                    EventAggregator.FireWizardChanged(_currentWizard.WizardType.ToString());
                }

                OnPropertyChanged("CurrentWizard");
            }
        }

        /// <summary>
        /// Wizard Catalogs
        /// </summary>
        public List<WizardCatalogBase> WizardCatalogs
        {
            get
            {
                // Catalogs are created on first read, like the wizards.
                if (_wizardCatalogs == null)
                    CreateWizardCatalogs();

                return _wizardCatalogs;
            }
        }

        public WizardCatalogBase CurrentWizardCatalog
        {
            get { return _currentWizardCatalog; }
            set
            {
                if (value == _currentWizardCatalog)
                    return;
                _currentWizardCatalog = value;
                OnPropertyChanged("CurrentWizardCatalog");

            }
        }
        /// <summary>
        /// Marks that specifies whether the wizard panel is single or united
        /// </summary>
        public bool IsHideWizardPanel
        {
            get { return _isHideWizardPanel; }
            set
            {
                if (value == _isHideWizardPanel)
                    return;

                _isHideWizardPanel = value;
                // The current wizard's active flag is the inverse of the hidden state, so callers
                // set CurrentWizard before showing the panel.
                _currentWizard.IsCurrentWizardActive = !value;

                //remove binding to current wizard
                if (_isHideWizardPanel)
                    CurrentWizard = null;

                OnPropertyChanged("IsHideWizardPanel");
                // VisibilityWizardPanel is notified as well, so bindings re-read it whenever the
                // hidden state changes.
                OnPropertyChanged("VisibilityWizardPanel");
            }
        }
        #endregion

        #region Constructors
        public DTWizardViewModel()
        {
            // The panel starts hidden, with no wizard current.
            _isHideWizardPanel = true;
        }

        #endregion

        #region Public methods
        /// <summary>
        /// Sets the default project from image
        /// </summary>
        /// <param name="projectType">Desired project type</param>
        public void ActivateExistingWizard(ProjectType projectType)
        {
            // Indexes by the enum's integer value, so each ProjectType must equal its wizard's
            // list position; EraseDiscWizard sits at index 3.
            CurrentWizard = Wizards[(int)projectType];
            // A wizard already in progress keeps its page; only one never shown starts at page 0.
            if (CurrentWizard.CurrentPage == null)
            {
                CurrentWizard.CurrentPage = CurrentWizard.Pages[0];
            }
            IsHideWizardPanel = false;
        }

        /// <summary>
        /// Same as the overload above, but takes the wizard instance directly instead of looking it
        /// up by project type.
        /// </summary>
        public void ActivateExistingWizard(DTWizardBase wizard)
        {
            CurrentWizard = wizard;
            if (CurrentWizard.CurrentPage == null)
            {
                CurrentWizard.CurrentPage = CurrentWizard.Pages[0];
            }
            IsHideWizardPanel = false;
        }


        /// <summary>
        /// Sets the create image from path wizards
        /// </summary>
        /// <param name="imagePath">Path to the image</param>
        public void CreateBurnWizard(string imagePath)
        {
            // Index 0 is the BurnImageWizard instance created in CreateWizards.
            DTWizardBase burnImageWizard = Wizards[0];
            // If the wizard refuses to close, its current work is left untouched and only a
            // message is shown.
            if (burnImageWizard.CanClose())
            {
                CurrentWizard = burnImageWizard;
                // Unlike ActivateExistingWizard, this always restarts at the first page.
                CurrentWizard.CurrentPage = CurrentWizard.FirstPage;
                ((BurnImageVM)CurrentWizard.FirstPage.Model).ImagePath = imagePath;
                IsHideWizardPanel = false;
            }
            else
            {
                // Message 8825 has its {0} placeholder replaced with another localized string for
                // this wizard.
                DTMessageBox.Show(Localization.GetString(8825).Replace("{0}", Localization.GetString(8054)), MessageBoxButton.OK, MessageBoxImage.Exclamation);
            }
        }

        public void CreateScanThisPCWizard()
        {
            // Index 18 is ScanThisPCWizard.
            DTWizardBase scanThisPCWizard = Wizards[18];
            if (scanThisPCWizard.CanClose())
            {
                CurrentWizard = scanThisPCWizard;
                CurrentWizard.CurrentPage = CurrentWizard.FirstPage;
                IsHideWizardPanel = false;
            }
            else
            {
                DTMessageBox.Show(Localization.GetString(8825).Replace("{0}", Localization.GetString(9040)), MessageBoxButton.OK, MessageBoxImage.Exclamation);
            }

        }

        public void CreateConvertWizard(StringCollection imagesPath)
        {
            // Index 5 is ConverterWizard.
            DTWizardBase convertImageWizard = Wizards[5];
            if (convertImageWizard.CanClose())
            {
                CurrentWizard = convertImageWizard;
                CurrentWizard.CurrentPage = CurrentWizard.FirstPage;
                ((ConverterParamsVM)CurrentWizard.FirstPage.Model).SourceItemsCollection.Clear();
                // The source collection was cleared first, so only paths from this call are fed
                // through the ImagePath setter; an empty collection leaves no source items.
                foreach (string imagePath in imagesPath)
                {
                    //we use this form so that ImputTextBox.IsValueCorrrent property setter is called and validation is kept
                    ((ConverterParamsVM)CurrentWizard.FirstPage.Model).ImagePath = imagePath;
                }
                IsHideWizardPanel = false;
            }
            else
            {
                DTMessageBox.Show(Localization.GetString(8825).Replace("{0}", Localization.GetString(8602)), MessageBoxButton.OK, MessageBoxImage.Exclamation);
            }



        }
        public void CreateEditImageWizard(string imagePath)
        {
            EngineLib.IImageInfo imageInfo;
            // Image info is read before the CanClose check, so it is queried even when the wizard
            // then refuses to switch.
            BaseApp.daemonEngine.GetImageInfo(imagePath, out imageInfo);

            // Zero audio length selects index 16 (data image wizard built with true); otherwise
            // index 17 (audio image wizard built with true).
            DTWizardBase editImageWizard = imageInfo.GetMediaInfo().GetAudioLen() == 0
                ? Wizards[16]
                : Wizards[17];


            if (editImageWizard.CanClose())
            {
                CurrentWizard = editImageWizard;
                CurrentWizard.CurrentPage = CurrentWizard.FirstPage;

                // Exactly one of the two type checks matches the wizard chosen above.
                if (editImageWizard is CreateDataImageWizard)
                {
                    var createDataImageWizard = CurrentWizard as CreateDataImageWizard;
                    createDataImageWizard.WriteDataProjectVM.Clear();
                    createDataImageWizard.WriteDataProjectVM.OnImageImport(imagePath, true);
                    // The output path is the source path with its extension changed to the
                    // currently selected image type.
                    EditImageAdvancedOptionsVM editImageAdvancedOptionsVM = (EditImageAdvancedOptionsVM)CurrentWizard.CurrentPage.Model.LinkedViewModelVM;
                    editImageAdvancedOptionsVM.ImagePath = EngineHelper.AddChangeExtension(imagePath, editImageAdvancedOptionsVM.CurrentImageTypeStr);
                }

                if (editImageWizard is CreateAudioImageWizard)
                {
                    var createAudioImageWizard = CurrentWizard as CreateAudioImageWizard;
                    // Wraps the single path in a collection because AddFiles takes a collection.
                    var fileNames = new System.Collections.Specialized.StringCollection {imagePath};
                    createAudioImageWizard._audioProjectVM.Clear();
                    createAudioImageWizard._audioProjectVM.AddFiles(0, fileNames);

                    var editImageAdvancedOptionsVM = (EditImageAdvancedOptionsVM)CurrentWizard.CurrentPage.Model.LinkedViewModelVM;
                    editImageAdvancedOptionsVM.ImagePath = EngineHelper.AddChangeExtension(imagePath, editImageAdvancedOptionsVM.CurrentImageTypeStr);
                }
                IsHideWizardPanel = false;
            }
            else
            {
                DTMessageBox.Show(Localization.GetString(8825).Replace("{0}", Localization.GetString(8826)), MessageBoxButton.OK, MessageBoxImage.Exclamation);
            }
        }
         //Sets the advanced mount from path wizard page
         //param name="imagePath">Path to the image</param>
        public void CreateAdvancedMountWizard(string imagePath)
        {
            // Switches without a CanClose check, replacing whatever page this wizard was on.
            CurrentWizard = Wizards[9];
            CurrentWizard.CurrentPage = CurrentWizard.FirstPage;
            // OnShowPage runs explicitly before SetImagePath, so the page's show logic has run
            // before the path is set.
            CurrentWizard.OnShowPage(CurrentWizard.CurrentPage);
            var x = (AdvancedMountWizard)CurrentWizard;
            x.SetImagePath(imagePath);
            IsHideWizardPanel = false;
        }

        public void CreateRamWizard(string imagePath)
        {
            // Index 10 must be CreateRAMDiscWizard, or this cast throws InvalidCastException.
            var x = (CreateRAMDiscWizard)(Wizards[10]);
            CurrentWizard = x;
            IsHideWizardPanel = false;
            // The panel is shown before the RAM disc attempt, and no page is selected here.
            x.TryCreateRamSilent(imagePath);
        }
        /// <summary>
        /// Create a Bootable USB Wizard
        /// </summary>
        /// <param name="imagePath">Path to the image</param>
        public void CreateBootableUSBWizard(string imagePath)
        {
            // Index 11 is WriteBootImageToUSBWizard; the same show-then-set-path order as the
            // advanced mount wizard applies.
            CurrentWizard = Wizards[11];
            CurrentWizard.CurrentPage = CurrentWizard.FirstPage;
            CurrentWizard.OnShowPage(CurrentWizard.CurrentPage);
            var x = (WriteBootImageToUSBWizard)CurrentWizard;
            x.SetImagePath(imagePath);
            IsHideWizardPanel = false;
        }

        /// <summary>
        /// Closes current wizard if possible and shows corresponding message box
        /// </summary>
        /// <returns>True if request to close may be reduced</returns>
        public bool RequestClose()
        {
            // Reads the field, so wizards are not created just to be asked. All stops at the first
            // wizard that refuses, and later wizards are not asked.
            if (_wizards != null && _wizards.Count > 0) return _wizards.All(dtWizard => dtWizard.CanClose());
            // No wizards created yet means nothing blocks closing.
            return true;
        }

        /// <summary>
        /// Refreshes current wizard
        /// </summary>
        public void RefreshCurrentWizard()
        {
            // Requires a current wizard; with the panel hidden CurrentWizard is null.
            CurrentWizard.RefreshCurrentPage();
        }

        #endregion

        #region Private methods
        /// <summary>
        /// Creates the wizards of application
        /// </summary>
        private void CreateWizards()
        {
            // List order is the index contract used throughout this class: 14/15 are built with
            // false, while 16/17 are built with true and serve image editing.
            _wizards = new List<DTWizardBase> 
            { 
                new BurnImageWizard(this),
                new MakeDiscImageWizard(this),
                new CopyDiscWizard(this),
                new EraseDiscWizard(this),
                new CreateVHDWizard(this),
                new ConverterWizard(this),
                new BurnDataDiscWizard(this),
                new ProtectedDataWizard(this),
                new BurnAudioDiscWizard(this),
                new AdvancedMountWizard(this),
                new CreateRAMDiscWizard(this),
                new WriteBootImageToUSBWizard(this),
                new CreateTrueCryptImageWizard(this),
                new WritebleROMWizard(this),
                new CreateDataImageWizard(this, false),
                new CreateAudioImageWizard(this, false),
                new CreateDataImageWizard(this, true),
                new CreateAudioImageWizard(this, true),
                new ScanThisPCWizard(this),
                new AddDriveWizard(this)
            };
        }

        private void CreateWizardCatalogs()
        {
            // Catalogs are view objects, created once and kept for the object's lifetime.
            _wizardCatalogs = new List<WizardCatalogBase>
            {
                new NewImageCatalogView(),
                new VirtualHDDCatalogView(),
                new DiscBurnCatalogView(),
                new USBCatalogView(),
                new OtherItemsView()
            };
        }
        #endregion

    }
}
