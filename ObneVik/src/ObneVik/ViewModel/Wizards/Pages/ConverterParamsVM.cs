/*
 * Runs a wizard page that collects one or more source images and the output settings for
 * converting them to MDX, MDS or ISO. Images enter the list through the ImagePath setter, which
 * asks the engine about each file and appends an ImageItem. List changes and most option setters
 * re-raise NextIsEnabled, so the view re-checks navigation. Choosing a format re-raises the option
 * availability getters, and those getters reset any option the format can't use. CanMoveToNextPage
 * validates the password, split, clear-sector, destination and free-space settings, and also drops
 * ISO from the format list when a source holds audio. MoveNextPageCommandExecute then checks the
 * licence and creates the destination folder.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows.Input;
using static DotNetCommon.BaseAppCore;
using ObneVik.ViewModel.Interfaces;
using ObneVik.ViewModel.Wizards.Base;
using ObneVik.ViewModel.Wizards.Pages.Base;
using System.Collections.ObjectModel;
using EngineLib;
using ObneVik.Utils;
using System.Windows;
using System.Windows.Forms;
using System.Collections;
using System.Collections.Specialized;
using System.IO;
using DotNetCommon.Utils;
using JalraLia.NET.Common.Utils.Clases;
using JalraLia.NET.Common.View.SecondaryWindows.DTMessageBox;

namespace ObneVik.ViewModel.Wizards.Pages
{
    /// <summary>
    /// One row of the source list. Path is the image file, Size is the engine's display string for
    /// its length, and lSize holds the same length in bytes for the split, FAT32 and free-space
    /// checks in CanMoveToNextPage.
    /// </summary>
    class ImageItem
    {
        public string Path { get; set; }
        public string Size { get; set; }
        public long lSize { get; set; }
        public ImageItem() { }
    }

    class ConverterParamsVM : DTWizardPageBaseVM, IPasswordSetModel, IClearSectorsControls, ISplitFileControls, IBrowseImageFileModel
    {
        /// <summary>
        /// Reading this while ISO is the format also sets IsCompressDataEnabled to 0, so
        /// compression can't stay on for ISO output. CurrentFormat re-raises this property, so the
        /// binding reads it again on each format change.
        /// </summary>
        public bool CompressImageAllowed
        {
            get
            {
                if (CurrentFormat == OutputFormat.ISO)
                {
                    IsCompressDataEnabled = 0;
                    return false;
                }
                else
                    return true;
            }
        }

        private ObservableCollection<ImageItem> _sourceItemsCollection;
        /// <summary>
        /// Created on first read, so it is never null. The constructor hooks CollectionChanged on
        /// it to re-raise NextIsEnabled.
        /// </summary>
        public ObservableCollection<ImageItem> SourceItemsCollection
        {
            get
            {
                if (_sourceItemsCollection == null)
                    _sourceItemsCollection = new ObservableCollection<ImageItem>();
                return _sourceItemsCollection;
            }
        }

        private string _imagePath;
        /// <summary>
        /// Acts as an add operation rather than a plain store. An empty value or a path already in
        /// the list is ignored; otherwise the file is looked up through the engine and appended to
        /// SourceItemsCollection if info comes back. The getter returns the last path accepted, not
        /// the selected row.
        /// </summary>
        public string ImagePath
        {
            get { return _imagePath; }
            set
            {
                // An empty string leaves both the field and the list unchanged and raises no
                // notifications.
                if (value == "")
                    return;

                // Duplicates are found by exact, case-sensitive string comparison against the
                // paths already listed.
                foreach(ImageItem i in SourceItemsCollection.ToList())
                {
                    if (i.Path == value)
                        return;
                }

                string ext = Path.GetDirectoryName(value);
                char slash = ext.ElementAt(ext.Length - 1);
                _imagePath = value;
                if (_imagePath != "")
                {
                    //ISCSI and FattenedVHD images can't be converted
                    if (Path.GetExtension(_imagePath).ToLower() == ".iscsi" || Path.GetExtension(_imagePath).ToLower() == ".vhd" || Path.GetExtension(_imagePath).ToLower() == ".tc")
                        return;

                    IImageInfo imgInfo;
                    // GetImageInfo can yield null, and a file without info is not added to the
                    // list.
                    BaseApp.daemonEngine.GetImageInfo(_imagePath, out imgInfo);
                    if (imgInfo != null
                        && imgInfo.ImageValidation == ImageValidation.ivNetImage)
                    {
                        // Images reported as ivNetImage get their validation refreshed before
                        // being added.
                        imgInfo.RefreshValidation(1);
                    }
                    if (imgInfo != null)
                        SourceItemsCollection.Add(new ImageItem() { Path = _imagePath, Size = EngineHelper.GetFileSizeString(imgInfo.FileSize), lSize = imgInfo.FileSize });
                }
                OnPropertyChanged("ImagePath");
                // NextIsEnabled is raised here as well as by CollectionChanged. The extension
                // filter above returns before either notification.
                OnPropertyChanged("NextIsEnabled");
            }
        }

        private string _destinationImagePath;
        /// <summary>
        /// An equal value returns early, so no notifications fire. The path itself is validated
        /// only later, in CanMoveToNextPage.
        /// </summary>
        public string DestinationImagePath
        {
            get { return _destinationImagePath; }
            set
            {
                if (_destinationImagePath == value)
                {
                    return;
                }
                _destinationImagePath = value;
                OnPropertyChanged("DestinationImagePath");
                OnPropertyChanged("NextIsEnabled");
            }
        }

        private RelayCommand _browse;
        public ICommand BrowseCommand
        {
            get
            {
                if (_browse == null)
                {
                    _browse = new RelayCommand(() => Browse(), () => BrowseCanExecute());
                }
                return _browse;
            }
        }

        /// <summary>
        /// Opens a WinForms folder picker that starts at the current destination. The chosen folder
        /// is written back through the property, so NextIsEnabled is re-raised; on cancel the
        /// destination stays unchanged.
        /// </summary>
        private void Browse()
        {

            FolderBrowserDialog dialog = new FolderBrowserDialog();
            dialog.SelectedPath = DestinationImagePath;

            if (dialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                DestinationImagePath = dialog.SelectedPath;
            }
            dialog.Dispose();
        }

        private bool BrowseCanExecute()
        {
            return true;
        }

        private OutputFormat _currentFormat;
        /// <summary>
        /// Changing the format re-raises the four availability getters. Each of those getters
        /// clears its own option when the new format disallows it, so the resets happen as the view
        /// reads them back.
        /// </summary>
        public OutputFormat CurrentFormat
        {
            get { return _currentFormat; }
            set
            {
                if (_currentFormat != value)
                {
                    _currentFormat = value;
                    OnPropertyChanged("CurrentFormat");
                    OnPropertyChanged("IsClearSectorsEnabled");
                    OnPropertyChanged("IsSetPasswordEnabled");
                    OnPropertyChanged("IsSplitFileEnabled");
                    OnPropertyChanged("CompressImageAllowed");
                }
            }
        }

        private ObservableCollection<OutputFormat> _outputFormats;
        /// <summary>
        /// Built lazily in the order MDX, MDS, ISO. CanMoveToNextPage may later remove ISO and add
        /// it back at the end.
        /// </summary>
        public ObservableCollection<OutputFormat> OutputFormats
        {
            get
            {
                if (_outputFormats == null)
                {
                    _outputFormats = new ObservableCollection<OutputFormat>();
                    _outputFormats.Add(OutputFormat.MDX);
                    _outputFormats.Add(OutputFormat.MDS);
                    _outputFormats.Add(OutputFormat.ISO);
                }
                return _outputFormats;
            }
        }

        /// <summary>
        /// Maps the format to a file extension. Any value other than ISO or MDS, including MDX,
        /// yields ".mdx".
        /// </summary>
        public string DestExtension
        {
            get
            {
                if (CurrentFormat == OutputFormat.ISO)
                    return ".iso";
                else if (CurrentFormat == OutputFormat.MDS)
                    return ".mds";
                else
                    return ".mdx";
                        
            }
        }

        private int _isCompressDataEnabled = 0;
        /// <summary>
        /// Held as an int, not a bool: 0 means off, and CompressImageAllowed forces 0 for ISO.
        /// </summary>
        public int IsCompressDataEnabled
        {
            get { return _isCompressDataEnabled; }
            set
            {
                if (_isCompressDataEnabled != value)
                {
                    _isCompressDataEnabled = value;
                    OnPropertyChanged("IsCompressDataEnabled");
                }
            }
        }

        /// <summary>
        /// As with compression, reading this for ISO clears IsSetPasswordChecked, which in turn
        /// re-raises NextIsEnabled.
        /// </summary>
        public bool IsSetPasswordEnabled
        {
            get
            {
                if (CurrentFormat == OutputFormat.ISO)
                {
                    IsSetPasswordChecked = false;
                    return false;
                }
                else
                    return true;
            }
        }

        private bool _isSetPasswordChecked;
        /// <summary>
        /// Raises NextIsEnabled because CanMoveToNextPage hands this page to the password
        /// validator, so the outcome can change with this flag.
        /// </summary>
        public bool IsSetPasswordChecked
        {
            get { return _isSetPasswordChecked; }
            set
            {
                if (_isSetPasswordChecked != value)
                {
                    _isSetPasswordChecked = value;
                    OnPropertyChanged("IsSetPasswordChecked");
                    OnPropertyChanged("NextIsEnabled");
                }
            }
        }

        private string _password;
        public string Password
        {
            get { return _password; }
            set
            {
                if (_password != value)
                {
                    _password = value;
                    OnPropertyChanged("Password");
                    OnPropertyChanged("NextIsEnabled");
                }
            }
        }

        private string _passwordConfirm;
        public string PasswordConfirm
        {
            get { return _passwordConfirm; }
            set
            {
                if (_passwordConfirm != value)
                {
                    _passwordConfirm = value;
                    OnPropertyChanged("PasswordConfirm");
                    OnPropertyChanged("NextIsEnabled");
                }
            }
        }

        public string IsSetPasswordCheckBoxTooltip
        {
            get
            {
                return null;
            }
        }

        public bool IsSetPasswordOptional
        {
            get
            {
                return true;
            }
        }

        /// <summary>
        /// Reading this for ISO clears IsClearSectorsChecked; the sector range itself is left as it
        /// is.
        /// </summary>
        public bool IsClearSectorsEnabled
        {
            get
            {
                if (CurrentFormat == OutputFormat.ISO)
                {
                    IsClearSectorsChecked = false;
                    return false;
                }
                else
                    return true;
            }
        }

        private bool _isClearSectorsChecked;
        public bool IsClearSectorsChecked
        {
            get { return _isClearSectorsChecked; }
            set
            {
                if (_isClearSectorsChecked != value)
                {
                    _isClearSectorsChecked = value;
                    OnPropertyChanged("IsClearSectorsChecked");
                }
            }
        }

        private uint _startSector;
        /// <summary>
        /// StartSector and EndSector are unsigned, so a negative value can't reach the
        /// clear-sectors validation.
        /// </summary>
        public uint StartSector
        {
            get { return _startSector; }
            set
            {
                if (StartSector != value)
                {
                    _startSector = value;
                    OnPropertyChanged("StartSector");
                }
            }
        }

        private uint _endSector;
        public uint EndSector
        {
            get { return _endSector; }
            set
            {
                if (_endSector != value)
                {
                    _endSector = value;
                    OnPropertyChanged("EndSector");
                }
            }
        }

        /// <summary>
        /// Splitting is offered only for MDS. For MDX and ISO, reading this clears
        /// IsSplitFileChecked.
        /// </summary>
        public bool IsSplitFileEnabled
        {
            get
            {
                if (CurrentFormat == OutputFormat.MDS)
                {
                    return true;
                }
                else
                {
                    IsSplitFileChecked = false;
                    return false;
                }
            }
        }

        private bool _isSplitFileChecked;
        public bool IsSplitFileChecked
        {
            get { return _isSplitFileChecked; }
            set
            {
                if (_isSplitFileChecked != value)
                {
                    _isSplitFileChecked = value;
                    OnPropertyChanged("IsSplitFileChecked");
                    OnPropertyChanged("NextIsEnabled");
                }
            }
        }

        private uint _splitSize;
        /// <summary>
        /// Split size in megabytes. CanMoveToNextPage multiplies it by 1024*1024 when it sizes each
        /// piece for the FAT32 check.
        /// </summary>
        public uint SplitSize
        {
            get { return _splitSize; }
            set
            {
                if (_splitSize != value)
                {
                    _splitSize = value;
                    OnPropertyChanged("SplitSize");
                    OnPropertyChanged("NextIsEnabled");
                }
            }
        }

        /// <summary>
        /// Seeds the destination from the custom images folder setting and the split options from
        /// the stored GUI settings. The CollectionChanged handler is attached last, after those
        /// settings are applied.
        /// </summary>
        public ConverterParamsVM(DTWizardBase wizard)
            : base(wizard)
        {
            string newImageName = "";
            ITreeItems treeItem;
            BaseApp.daemonEngine.GetImageCatalog().GetRootFolder(out treeItem);
            treeItem.GetUniqueName(System.IO.Path.GetFileNameWithoutExtension(ImagePath), out newImageName);

            // The destination and split values go through the property setters, so their change
            // notifications fire during construction.
            DestinationImagePath = Settings.ImagesCustomFolder;
            // Convert.ToBoolean turns the stored number into the flag: 0, the default, is false,
            // and any other value is true.
            IsSplitFileChecked = Convert.ToBoolean(Settings.GetValue("GuiNamespace", "ConvertSplit", 0));
            // The stored value is cast straight to uint. With the default 700, the split check
            // later works with 700 MB pieces.
            SplitSize = (uint)Settings.GetValue("GuiNamespace", "ConvertSplitSize", 700);
            SourceItemsCollection.CollectionChanged += SourceItemsCollection_CollectionChanged;
        }

        /// <summary>
        /// Any add, remove or clear on the source list makes the view re-query NextIsEnabled.
        /// </summary>
        void SourceItemsCollection_CollectionChanged(object sender, NotifyCollectionChangedEventArgs args)
        {
            OnPropertyChanged("NextIsEnabled");
        }

        /// <summary>
        /// Answers a back request on this page with false and does no other work.
        /// </summary>
        public override bool MovePrevPageCommandExecute()
        {
            return false;
        }

        /// <summary>
        /// Both password fields are blanked each time the page is shown, so a password must be
        /// typed again after leaving the page and returning.
        /// </summary>
        public override void OnShowPage()
        {
            Password = ""; //can't save passwords at the moment
            PasswordConfirm = "";
            base.OnShowPage();
        }

        /// <summary>
        /// Runs its checks in a fixed order and stops at the first failure, setting ErrorText,
        /// ErrorDescription and ErrorMessageImage for the view. The order is: the shared password,
        /// split and clear-sector validators, a non-empty source list, a FAT32 size check per
        /// image, the destination path form, and free space for the summed sizes. It also changes
        /// OutputFormats as a side effect, so the ISO option follows the source list only when this
        /// runs.
        /// </summary>
        public override bool CanMoveToNextPage(bool resetErrorState = true, bool notifyLinkedModel = true)
        {
            // When the wizard is neither unlocked nor fully unlocked, every check is skipped and
            // true is returned.
            if (!Wizard.IsWizardUnlocked && !Wizard.FullyUnlocked) return true;
            if (!WizardPageValidations.IsPasswordParamsValid(this)) return false;
            if (!WizardPageValidations.IsSplitParamsValid(this)) return false;
            if (!WizardPageValidations.IsClearSectorsParamsValid(this)) return false;

            // An empty source list fails with a warning before any per-image work.
            if (SourceItemsCollection == null || SourceItemsCollection.Count == 0)
            {
                ErrorText.TranslationId = 8727; //Please select an image file you would like to convert
                ErrorDescription.TranslationId = 5474; //Use the Browse button to select an image file on your drive
                ErrorMessageImage = MessageBoxImage.Warning;
                return false;
            }
            long totalSize = 0;
            bool containsAudio = false;
            foreach (ImageItem ii in SourceItemsCollection)
            {
                long sizeToBurn = ii.lSize;
                if (IsSplitFileChecked)
                    sizeToBurn = Math.Min(((long)SplitSize * 1024 * 1024), ii.lSize);
                // A non-zero result is itself the translation id of the message shown, so the
                // validator chooses the wording.
                int fatResult = Validators.ValidateFat32DestinationImageSize(DestinationImagePath, sizeToBurn);
                if (fatResult != 0)
                {
                    ErrorText.TranslationId = fatResult;
                    ErrorDescription.TranslationId = 8728; //The parameters of this process don't match the file system on the destination path. Please review the settings.
                    ErrorMessageImage = MessageBoxImage.Error;
                    return false;
                }
                else
                {
                    // totalSize adds the full image size even when splitting, because the pieces
                    // together still need that much room at the destination.
                    totalSize += ii.lSize;
                    IImageInfo imgInfo;
                    BaseApp.daemonEngine.GetImageInfo(ii.Path, out imgInfo);
                    // An image whose info or media info can't be read counts as having no audio.
                    IMediaInfo mdinfo = imgInfo != null ? imgInfo.GetMediaInfo() : null;
                    if (mdinfo != null)
                    {
                        if (mdinfo.GetAudioLen() > 0)
                            containsAudio = true;
                    }
                }
            }
            //Remove/Add ISO option
            if (containsAudio && OutputFormats.Contains(OutputFormat.ISO))
            {
                // When any source has audio, ISO is dropped from the choices and the format falls
                // back to the first remaining entry, which is MDX given the initial order.
                OutputFormats.Remove(OutputFormat.ISO);
                CurrentFormat = OutputFormats.FirstOrDefault();
            }
            else if (!containsAudio && !OutputFormats.Contains(OutputFormat.ISO))
            {
                // ISO comes back once no source has audio. Because it is appended, it returns at
                // the end of the list.
                OutputFormats.Add(OutputFormat.ISO);
            }

            try
            {
                // The FileInfo constructor and the index lookups below throw for a null, empty,
                // one-character or malformed path. The outer catch turns any such exception into
                // the same 8503 warning as a failed form check.
                System.IO.FileInfo fileInfo = new System.IO.FileInfo(DestinationImagePath);
                // A leading double backslash marks a UNC share, which has no drive letter, so it
                // is checked by asking whether the directory exists instead.
                if (DestinationImagePath[0] == '\\' && DestinationImagePath[1] == '\\')
                {
                    try
                    {
                        DirectoryInfo networkDir = new DirectoryInfo(DestinationImagePath);
                        if (!networkDir.Exists)
                        {
                            ErrorText.TranslationId = 4650; //The path to the specified image file could not be found. Please specify again.
                            ErrorMessageImage = MessageBoxImage.Warning;
                            return false;
                        }
                    }
                    catch (Exception)
                    {
                        ErrorText.TranslationId = 4650; //The path to the specified image file could not be found. Please specify again.
                        ErrorMessageImage = MessageBoxImage.Warning;
                        return false;
                    }
                }
                else if (!System.IO.Path.IsPathRooted(DestinationImagePath) ||
                         !DestinationImagePath.Contains(":\\") ||
                         (fileInfo.Directory != null) && !fileInfo.Directory.Root.Exists)
                {
                    // A local path must be rooted, contain a drive separator such as "D:\" and
                    // have a root that exists. For example, "\Images" and "D:Images" both fail
                    // here.
                    ErrorText.TranslationId = 8503;
                    ErrorMessageImage = MessageBoxImage.Warning;
                    return false;
                }
            }
            catch (Exception)
            {
                ErrorText.TranslationId = 8503;
                ErrorMessageImage = MessageBoxImage.Warning;
                return false;
            }

            // Free space is compared against the sum of full image sizes built up in the loop.
            if (Validators.ValidateDestinationPartitionAvailiableSpace(DestinationImagePath, totalSize) != 0)
            {
                ErrorText.TranslationId = 4438;
                ErrorDescription.TranslationId = 8730;
                ErrorMessageImage = MessageBoxImage.Warning;
                return false;
            }
            // The base class runs its own validation only after every check on this page has
            // passed.
            return base.CanMoveToNextPage(resetErrorState, notifyLinkedModel);
        }

        /// <summary>
        /// Re-checks the licence and feature state when the user moves on, then makes sure the
        /// destination folder exists before handing over to the base class. Any failure returns
        /// false.
        /// </summary>
        public override bool MoveNextPageCommandExecute()
        {
            BaseApp.m_License.CheckLicense();
            if (!Wizard.CheckFeatureState())
                return false;
            String destFolder = DestinationImagePath;
            // A trailing backslash is added when missing, so "D:\Images" becomes "D:\Images\" and
            // is passed on as a directory path.
            if (destFolder.Substring(destFolder.Length - 1, 1) != "\\")
                destFolder += "\\";
            if (!EngineHelper.TryCreateFolderAndFile(destFolder))
                return false;
            return base.MoveNextPageCommandExecute();
        }

        /// <summary>
        /// Mirror of the view's current selection; null until Select is first called.
        /// </summary>
        private List<ImageItem> _selectedItems;

        /// <summary>
        /// Replaces the stored selection with the items the view reports. Entries that are not
        /// ImageItem are stored as null by the as cast.
        /// </summary>
        public void Select(IList selectedItems)
        {
            DeSelectAll();
            _selectedItems = new List<ImageItem>();

            foreach (var item in selectedItems)
            {
                _selectedItems.Add(item as ImageItem);
            }
        }

        /// <summary>
        /// Empties the list in place rather than dropping it, so CanRemoveItem then reports false.
        /// </summary>
        public void DeSelectAll()
        {
            if (_selectedItems != null)
            {
                _selectedItems.Clear();
            }
        }

        private RelayCommand _removeCommand;
        public ICommand RemoveItemCommand
        {
            get
            {
                if (_removeCommand == null) _removeCommand = new RelayCommand(() => RemoveItem(), () => CanRemoveItem);
                return _removeCommand;
            }
        }

        /// <summary>
        /// Asks for confirmation, then removes each selected item from the source list. Every
        /// removal raises CollectionChanged and so re-raises NextIsEnabled.
        /// </summary>
        public void RemoveItem()
        {
            if (!CanRemoveItem)
                return;

            if (DTMessageBox.Show(Wizard.WizardWindow, Localization.GetString(526),
                            //Are you sure you want to remove the image?
                            MessageBoxButton.YesNo, MessageBoxImage.Question) != MessageBoxResult.Yes)
            {
                return;
            }
            // Works on a copy, so the loop is not affected if the view's selection handling calls
            // Select, which clears _selectedItems, while items are being removed.
            List<ImageItem> selectedItems = new List<ImageItem>();
            selectedItems.AddRange(_selectedItems);
            foreach (ImageItem es in selectedItems)
            {
                SourceItemsCollection.Remove(es);
            }
        }

        public bool CanRemoveItem
        {
            get
            {
                if (_selectedItems == null || _selectedItems.Count == 0) return false;
                return true;
            }
        }

        private RelayCommand _removeAllCommand;
        public ICommand RemoveAllItemsCommand
        {
            get
            {
                if (_removeAllCommand == null) _removeAllCommand = new RelayCommand(() => RemoveAllItems(), () => CanRemoveItemAll);
                return _removeAllCommand;
            }
        }

        /// <summary>
        /// Asks only when the list has items. Clear raises a single reset CollectionChanged.
        /// </summary>
        public void RemoveAllItems()
        {
            if (SourceItemsCollection.Count > 0 && DTMessageBox.Show(Wizard.WizardWindow, Localization.GetString(526),
                            //Are you sure you want to remove the image?
                            MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
            {

                SourceItemsCollection.Clear();
            }
        }

        public bool CanRemoveItemAll
        {
            get
            {
                if (SourceItemsCollection.Count == 0) return false;
                return true;
            }
        }
    }
}
