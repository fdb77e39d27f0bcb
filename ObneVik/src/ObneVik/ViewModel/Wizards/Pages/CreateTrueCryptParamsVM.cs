/*
 * Backs a wizard page that collects the settings for a new encrypted container image: path, size
 * and unit, drive label, file system, password, key files, cipher and hash. The constructor loads
 * defaults from Settings and fills the cipher and hash lists from the engine's crypt info,
 * preselecting the first entry of each. Nearly every setter also raises NextIsEnabled, which makes
 * the wizard re-query CanMoveToNextPage. A DispatcherTimer raises NextIsEnabled once a second
 * between OnShowPage and OnHidePage. The key-file list is edited through Select, RemoveItem and
 * RemoveAllItems, and turning KeyFilesEnable off empties it.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Management;
using System.Windows;
using System.Windows.Input;
using static DotNetCommon.BaseAppCore;
using ObneVik.Utils;
using DotNetCommon.Utils;
using ObneVik.ViewModel.Interfaces;
using ObneVik.ViewModel.Wizards.Base;
using ObneVik.ViewModel.Wizards.Pages.Base;
using EngineLib;
using Microsoft.Win32;
using ObneVik.View.Controls;
using System.Windows.Threading;
using System.IO;
using DotNetCommon.ViewModel.Base;
using JalraLia.NET.Common.Utils.Clases;

namespace ObneVik.ViewModel.Wizards.Pages
{
    /// <summary>
    /// Implements several page interfaces at once. The password part is fixed as mandatory:
    /// IsSetPasswordOptional is false, and the checked and enabled flags are always true, with
    /// setters that discard the value.
    /// </summary>
    class CreateTrueCryptParamsVM: DTWizardPageBaseVM, IPasswordSetModel, IBrowseImageFileModel, IDriveFormatting, ISizeSelectionControls
    {
        private SizeMeasurement _sizeMeasurement;
        private HDDFS _FileSystem;


        #region Properties

        private string _imagePath;
        private string _driveLabel;
        private uint _size;
        private bool _isFormatting;
        private bool _isMountAfterCreation;
        private string _password;
        private string _passwordConfirm;
        private bool _keyFilesEnable;
        private bool _isKeyFilesChecked;

        /// <summary>
        /// Holds the selected entry of _cryptAlgorithms. The constructor assigns it directly rather
        /// than through the setter, so no change notification is raised at that point.
        /// </summary>
        private ViewModelItem<int> _cryptAlgorithm;
        private ViewModelItem<int> _hashAlgorithm;

        /// <summary>
        /// These collections are created inline so the constructor can Add to them straight away,
        /// and so RemoveAllItems and CanRemoveItemAll never see null unless a caller assigns null
        /// through the setter.
        /// </summary>
        private ObservableCollection<ViewModelItem<int>> _cryptAlgorithms = new ObservableCollection<ViewModelItem<int>>();
        private ObservableCollection<ViewModelItem<int>> _hashAlgorithms = new ObservableCollection<ViewModelItem<int>>();
        private ObservableCollection<string> _keyFilesItemsCollection = new ObservableCollection<string>();
        #region INTERFACES IMPLEMENTATIONs
        public string DriveLabel
        {
            get { return _driveLabel; }
            set
            {
                // Every setter in this class returns early on an unchanged value, so bindings that
                // write back the same value raise no events.
                if (_driveLabel == value)
                    return;

                _driveLabel = value;
                OnPropertyChanged("DriveLabel");
                // Raising NextIsEnabled after each edit makes the Next button re-run
                // CanMoveToNextPage, which is where the label is validated.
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
        #endregion
        

        /// <summary>
        /// Always true, so the size controls are never disabled on this page.
        /// </summary>
        public bool IsSizeSelectionEnabled
        {
            get { return true; }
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

        public bool KeyFilesEnable
        {
            get { return _keyFilesEnable; }
            set
            {
                if (_keyFilesEnable == value)
                    return;

                _keyFilesEnable = value;
                // Clearing the list here means re-enabling key files always starts with an empty
                // list.
                if (!_keyFilesEnable)
                {
                    RemoveAllItems();
                }
                
                OnPropertyChanged("KeyFilesEnable");
                // IsKeyFilesChecked is computed from _keyFilesEnable, so it has to be notified
                // together with KeyFilesEnable.
                OnPropertyChanged("IsKeyFilesChecked");
            }
        }

        public bool IsKeyFilesChecked
        {
            get { return _keyFilesEnable; } // there is no KeyFilesChecked checkbox, only KeyFilesEnable

        }

        public bool IsSetPasswordOptional
        {
            get
            {
                return false;
            }
        }

        public bool IsSetPasswordChecked
        {
            get
            {
                return true;
            }

            // Discards the value, so a checkbox bound two-way cannot turn the password off.
            set
            {
                
            }
        }

        public bool IsSetPasswordEnabled
        {
            get
            {
                return true;
            }

            set
            {
                
            }
        }
        


        public string Password
        {
            get
            {
                return _password;
            }
            set
            {
                if (value == _password)
                {
                    return;
                }

                _password = value;
                OnPropertyChanged("Password");
                OnPropertyChanged("NextIsEnabled");
            }
        }

        public string PasswordConfirm
        {
            get
            {
                return _passwordConfirm;
            }
            set
            {
                if (value == _passwordConfirm)
                {
                    return;
                }

                _passwordConfirm = value;
                OnPropertyChanged("PasswordConfirm");
                OnPropertyChanged("NextIsEnabled");
            }
        }

        public string IsSetPasswordCheckBoxTooltip
        {
            get
            {
                return null;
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

        /// <summary>
        /// Replacing the whole collection raises CryptAlgorithms. The selected CryptAlgorithm is
        /// left as it is, so it may not belong to the new list.
        /// </summary>
        public ObservableCollection<ViewModelItem<int>> CryptAlgorithms
        {
            get { return _cryptAlgorithms; }
            set
            {
                if(_cryptAlgorithms == value)
                    return;

                _cryptAlgorithms = value;
                OnPropertyChanged("CryptAlgorithms");
            }
        }

        public ObservableCollection<ViewModelItem<int>> HashAlgorithms
        {
            get { return _hashAlgorithms; }
            set
            {
                if (_hashAlgorithms == value)
                    return;

                _hashAlgorithms = value;
                OnPropertyChanged("HashAlgorithms");
            }
        }

        public ViewModelItem<int> CryptAlgorithm
        {
            get
            { return _cryptAlgorithm; }
            set
            {
                if (_cryptAlgorithm == value)
                    return;
                _cryptAlgorithm = value;
                OnPropertyChanged("CryptAlgorithm");
            }
        }

        public ViewModelItem<int> HashAlgorithm
        {
            get { return _hashAlgorithm; }
            set
            {
                if (_hashAlgorithm == value)
                    return;
                _hashAlgorithm = value;
                OnPropertyChanged("HashAlgorithm");
            }
        }

       public ObservableCollection<string> KeyFilesItemsCollection
        {
            get { return _keyFilesItemsCollection; }
            set
            {
                if (_keyFilesItemsCollection == value)
                    return;

                _keyFilesItemsCollection = value;
                OnPropertyChanged("KeyFilesItemsCollection");
            }
        }

        #endregion

        #region BrowseImage Command

        private RelayCommand _browse;

        public ICommand BrowseCommand
        {
            get
            {
                // Created lazily on first access and then reused, so every binding gets the same
                // command instance.
                return _browse ?? (_browse = new RelayCommand(Browse, BrowseCanExecute));
            }
        }

        /// <summary>
        /// Opens a save dialog seeded from the current ImagePath. ImagePath changes only when the
        /// user confirms.
        /// </summary>
        private void Browse()
        {
            SaveFileDialog dlg = new SaveFileDialog();
            string extension = ".tc";
            string filter = Localization.GetString(64591);
            // With a localized label L, the filter string becomes "L (*.tc)|*.tc", a single
            // file-type entry that shows only .tc files.
            filter += " (*" + extension + ")|*" + extension;
            dlg.Filter = filter;
            FileInfo file;
            try
            {
                // FileInfo throws for a null, empty or malformed path. The catch then falls back
                // to a default file name with no initial folder.
                file = new FileInfo(ImagePath);

                // The initial folder is used only when it already exists, so a path into a folder
                // not yet created opens the dialog at its default location.
                if (file.Directory != null && file.Directory.Exists)
                    dlg.InitialDirectory = file.Directory.FullName;

                dlg.FileName = file.Name;
            }
            catch (Exception)
            {
                dlg.FileName = "NewTrueCrypt.tc";
            }

            if (dlg.ShowDialog() == true)
            {
                ImagePath = dlg.FileName;
            }
        }

        private bool BrowseCanExecute()
        {
            return true;
        }
        #endregion
        /// <summary>
        /// Ticks once a second so the Next button state is re-evaluated periodically while the page
        /// is visible, even when no property changes.
        /// </summary>
        DispatcherTimer _refreshTimer;
        public CreateTrueCryptParamsVM(DTWizardBase wizard)
            : base(wizard)
        {
            _refreshTimer = new System.Windows.Threading.DispatcherTimer();
            _refreshTimer.Tick += delegate(object sender, EventArgs args)
            {
                OnPropertyChanged("NextIsEnabled");
            };
            _refreshTimer.Interval = new TimeSpan(0, 0, 1);

            // Reads the file-system choice as a stored number and casts it to HDDFS. The label
            // defaults to "NewImage" when no setting exists.
            FileSystem = (HDDFS)DotNetCommon.Utils.Settings.GetValue("GuiNamespace", "TCHDDFS", 2);
            DriveLabel = DotNetCommon.Utils.Settings.GetString("GuiNamespace", "TCLabel", "NewImage");
            // These go through the setters, so they raise change notifications during
            // construction.
            IsFormatting = true;
            IsMountAfterCreation = true;
            KeyFilesEnable = false;
            ErrorText.TranslationId = 0;
            
            #region CryptoParams
            ICryptInfo ctrInfo;
            // The engine fills ctrInfo. Each list is then built in the engine's index order, with
            // the engine-supplied name for display and the id as the value.
            daemonEngine.GetCryptInfo(out ctrInfo);
            for (int i = 0; i < ctrInfo.HashesCount; i++)
            {
                int id;
                string name;
                ctrInfo.GetHashInfo(i, out id, out name);
                _hashAlgorithms.Add(new ViewModelItem<int>(name, id));
            }

            for (int i = 0; i < ctrInfo.EncriptionAlgorithmsCount; i++)
            {
                int id;
                string name;
                ctrInfo.GetEncriptionAlgorithmInfo(i, out id, out name);
                _cryptAlgorithms.Add(new ViewModelItem<int>(name, id));
            }
            // Preselects the first cipher and hash. If the engine reports zero of either, indexing
            // [0] throws ArgumentOutOfRangeException and construction fails.
            _cryptAlgorithm = _cryptAlgorithms[0];
            _hashAlgorithm = _hashAlgorithms[0];
            #endregion
        }

        public override void OnShowPage()
        {
            // The timer starts before the base page logic runs, and OnHidePage stops it, so ticks
            // happen only while the page is shown.
            _refreshTimer.Start();
            base.OnShowPage();   
        }

        public override void OnHidePage()
        {
            _refreshTimer.Stop();
            base.OnHidePage();
        }

        /// <summary>
        /// Returns true without any checks unless the wizard is unlocked or fully unlocked.
        /// Otherwise, when formatting is on, the label is checked first by ValidateVHDLabel, where
        /// nonzero means failure and is used as the error's translation id. It is then checked
        /// against file-system length limits: 32 characters for NTFS and 11 for FAT32. For example,
        /// a 12-character label such as "MyBackupDisk" passes for NTFS but is rejected for FAT32.
        /// </summary>
        public override bool CanMoveToNextPage(bool resetErrorState = true, bool notifyLinkedModel = true)
        {
            if (!Wizard.IsWizardUnlocked && !Wizard.FullyUnlocked)
            {
                return true;
            }
            if (IsFormatting)
            {
                int isDriveLabelOk = Validators.ValidateVHDLabel(DriveLabel);
                if (isDriveLabelOk != 0)
                {
                    ErrorMessageImage = MessageBoxImage.Error;
                    ErrorText.TranslationId = isDriveLabelOk;
                    return false;
                }

                if (FileSystem == HDDFS.NTFS &&
                    DriveLabel.Count() > 32)
                {
                    ErrorMessageImage = MessageBoxImage.Error;
                    ErrorText.TranslationName = Errors.HorusMaxLabelLength32;
                    return false;
                }

                if (FileSystem == HDDFS.FAT32 &&
                    DriveLabel.Count() > 11)
                {
                    ErrorMessageImage = MessageBoxImage.Error;
                    ErrorText.TranslationName = Errors.HorusMaxLabelLength11;
                    return false;
                }
            }
            // When formatting is off, an error is set and the base check is called with
            // resetErrorState false, so the base is not asked to reset the error state just
            // written here.
            if (!IsFormatting)
            {
                ErrorText.TranslationName = Errors.HorusInputValueIsInvalid;
                ErrorDescription.TranslationName = Errors.HorusMustCheckFormatOption;
                ErrorMessageImage = MessageBoxImage.Asterisk;
                return base.CanMoveToNextPage(false);
            }

            return base.CanMoveToNextPage(resetErrorState, notifyLinkedModel);
        }

        public override bool MoveNextPageCommandExecute()
        {
            // The license check runs first. If the wizard's feature state check fails, navigation
            // stops before the base page moves on.
            m_License.CheckLicense();

            if (!Wizard.CheckFeatureState())
                return false;
            return base.MoveNextPageCommandExecute();
        }

        #region RemoveItem from ListView with multiselection

        /// <summary>
        /// Replaces the current selection with a copy of the view's selected items. Items that are
        /// not strings are stored as null.
        /// </summary>
        public void Select(IList selectedItems)
        {
            DeSelectAll();

            _selectedItems = new List<string>();
            foreach (var item in selectedItems)
            {
                _selectedItems.Add(item as string);
            }
        }

        public void DeSelectAll()
        {
            if (_selectedItems != null)
                _selectedItems.Clear();
        }

        System.Collections.Generic.List<string> _selectedItems;

        RelayCommand _removeCommand;
        public ICommand RemoveItemCommand
        {
            get { return _removeCommand ?? (_removeCommand = new RelayCommand(() => RemoveItem(), () => { return CanRemoveItem; }));  }
        }

        /// <summary>
        /// Iterates over a copy of the selection, so the loop is unaffected if Select or
        /// DeSelectAll clears or replaces _selectedItems while items are being removed.
        /// </summary>
        public void RemoveItem()
        {
            if (!CanRemoveItem)
                return;

            var removeItems = new List<string>();
            removeItems.AddRange(_selectedItems);


            foreach (var item in removeItems)
            {
                KeyFilesItemsCollection.Remove(item);
            }
            
        }

        /// <summary>
        /// Also serves as the command's CanExecute, so the Remove button is disabled until the view
        /// has passed a non-empty selection to Select.
        /// </summary>
        public bool CanRemoveItem
        {
            get {
                return _selectedItems != null && _selectedItems.Count != 0;
            }
        }

        #endregion
        #region RemoveAllItem from ListView

        RelayCommand _removeAllCommand;
        public ICommand RemoveAllItemsCommand
        {
            get { return _removeAllCommand ?? (_removeAllCommand = new RelayCommand(() => RemoveAllItems(), () => { return CanRemoveItemAll ; })); }
        }

        /// <summary>
        /// Called by the command and by KeyFilesEnable when key files are switched off. It only
        /// clears when there is something to clear.
        /// </summary>
        public void RemoveAllItems()
        {
            if (KeyFilesItemsCollection.Count > 0)
            {
                KeyFilesItemsCollection.Clear();
            }

        }

        public bool CanRemoveItemAll
        {
            get
            { return KeyFilesItemsCollection.Count > 0; }
        }

        #endregion

        /// <summary>
        /// Read by CreateTrueCryptVM.SetNextButtonText to choose between the create label and the
        /// plain Next label.
        /// </summary>
        private bool _isTrueCryptFirstPage;

        public bool IsTrueCryptFirstPage
        {
            get { return _isTrueCryptFirstPage; }
            set
            {
                if (_isTrueCryptFirstPage == value)
                    return;

                _isTrueCryptFirstPage = value;
                OnPropertyChanged("IsTrueCryptFirstPage");
            }
        }
    }
}
