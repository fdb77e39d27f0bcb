/*
 * Drives a wizard page where the user builds a data project of files and folders to burn, write
 * protected, or turn into an image. Two trees are kept in step: ProjectTree is the engine's tree,
 * and fsTree is the display model built over it, which DisplayTree rebuilds from the engine tree
 * after imports. Commands add files, import from an image, remove, rename, clear and mark a boot
 * file. Selection lives in CurrentNode, PreviousNode and SelectedItems, mirrored in each item's
 * bSelected and IsMarked flags. Planned space is tracked through ChangeProgress using size deltas.
 * File adding and image import start worker threads, and image import hands its engine and UI work
 * back to the main dispatcher.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using ObneVik.View.SecondaryWindows;
using ObneVik.Utils;
using ObneVik.View;
using DotNetCommon.Utils;
using ObneVik.ViewModel.Interfaces;
using ObneVik.ViewModel.Wizards.Base;
using ObneVik.ViewModel.Wizards.Pages.Base;
using Microsoft.Win32;
using DotNetCommon.ViewModel.Base;
using JalraLia.NET.Common.Utils;
using JalraLia.NET.Common.Utils.Clases;
using JalraLia.NET.Common.View.SecondaryWindows.DTMessageBox;
using JalraLia.NET.Common.View.SecondaryWindows.WaitDialog;

namespace ObneVik.ViewModel.Wizards.Pages
{
    /// <summary>
    /// Page view model over DataAudioDeviceSelectionVM that also serves as the password model, the
    /// bootable-controls model and the selectable container for the project tree view.
    /// </summary>
    internal class WriteDataProjectVM : DataAudioDeviceSelectionVM, IPasswordSetModel, IBootableControls, ISelectableContainer
    {
        #region Members
        // if descending or ascending order
        private bool _isDescendingName = false;
        /// <summary>
        /// Direction passed to the next size sort; SortTreeBySize flips it after each call, so
        /// repeated clicks alternate.
        /// </summary>
        private bool _isDescendingSize = false;

        /// <summary>
        /// At most one of these is true after a sort; the icon getter of a column whose flag is
        /// false returns null.
        /// </summary>
        private bool _showDirectionName = false;
        private bool _showDirectionSize = false;

        /// <summary>
        /// Device id captured by the last UpdateProjectTree; stays empty when no physical device is
        /// selected.
        /// </summary>
        private string _prevDeviceId = "";

        private bool _isBootable;

        /// <summary>
        /// Start values for the boot settings. LoadSegment is kept as a hexadecimal string without
        /// prefix, the same form an imported image produces. The emulation default selects the
        /// matching entry in CreateEmulationTypesCollection.
        /// </summary>
        private static string _loadSegmentDefault = "7C0";
        private static uint _sectorsCountDefault = 1;
        private static EngineLib.TEmulationType _emuTypeDefault = EngineLib.TEmulationType.et144diskette;

        /// <summary>
        /// Display model built over ProjectTree in the constructor and shares the focus wrapper
        /// with the view.
        /// </summary>
        public FSTreeModel fsTree;

        /// <summary>
        /// Created once in the constructor and never replaced; Clear empties it with DeleteAll
        /// instead.
        /// </summary>
        public readonly EngineLib.ITree ProjectTree;

        private FSItem _currentNode;
        private FSItem _previousNode;
        /// <summary>
        /// NeedErase as read by the last UpdateProjectTree; Clear resets it to false.
        /// IsSetPasswordEnabled and OnPostUpdateDiscInfo use it to decide whether password
        /// protection may be offered.
        /// </summary>
        private bool _prevNeedErase;

        /// <summary>
        /// Root label as of the last UpdateProjectTree; CanClearAll and ClearAllDisabled treat a
        /// differing label as a change even when the tree is empty.
        /// </summary>
        private string _prevLabel;

        public delegate void SelectionChangedHandler();

        /// <summary>
        /// Raised by FireSelectionChanged; CreateFolder raises it on the main dispatcher about half
        /// a second after creating a folder.
        /// </summary>
        public event SelectionChangedHandler OnSelectionChanged;

        /// <summary>
        /// Does nothing when no handler is attached.
        /// </summary>
        public void FireSelectionChanged()
        {
            if (OnSelectionChanged != null)
            {
                OnSelectionChanged();
            }
        }

        /// <summary>
        /// 2^32 and 2^31 bytes, the per-file limits checked in MoveNextPageCommandExecute.
        /// </summary>
        private const long SIZE_4GB = 4294967296;
        private const long SIZE_2GB = 2147483648;

        /// <summary>
        /// Same wrapper instance is handed to FSTreeModel, so the model and this page share one
        /// reference; it starts out wrapping null.
        /// </summary>
        public Wrapper<FrameworkElement> ElementToReturnFocusTo = new Wrapper<FrameworkElement>(null);

        /// <summary>
        /// Setting a non-null node flags it bSelected and clears bSelected on PreviousNode, but
        /// does not update PreviousNode itself; SelectItem does that before assigning here.
        /// Example: select A, then B through SelectItem: PreviousNode becomes A, then this setter
        /// clears A.bSelected. Setting null only raises the notification and leaves all flags
        /// alone.
        /// </summary>
        public FSItem CurrentNode
        {
            get { return _currentNode; }
            set
            {
                if (_currentNode == value)
                {
                    return;
                }
                _currentNode = value;
                OnPropertyChanged("CurrentNode");
                if (_currentNode == null)
                {
                    return;
                }
                _currentNode.bSelected = true;
                if (PreviousNode != null)
                {
                    PreviousNode.bSelected = false;
                }

                OnPropertyChanged("CurrentNode");
                OnPropertyChanged("IsMarkedAsBoot");
            }
        }

        /// <summary>
        /// Serves as the anchor for shift selection and the fallback reselected by DeSelectItem; no
        /// change notification is raised.
        /// </summary>
        public FSItem PreviousNode
        {
            get { return _previousNode; }
            set
            {
                if (_previousNode == value)
                {
                    return;
                }
                _previousNode = value;
            }
        }

        private bool _allowDrop;

        /// <summary>
        /// Notifies on every set, even when the value is unchanged. ImportFromImage turns it off
        /// while its file dialog is open.
        /// </summary>
        public bool AllowDrop
        {
            get { return _allowDrop; }
            set
            {
                _allowDrop = value;
                OnPropertyChanged("AllowDrop");
            }
        }

        /// <summary>
        /// False when nothing is current.
        /// </summary>
        public bool IsTreeInEditMode
        {
            get
            {
                if (CurrentNode == null)
                {
                    return false;
                }
                return CurrentNode.IsEditing;
            }
        }

        /// <summary>
        /// Boot controls are hidden only for write-protected data wizards.
        /// </summary>
        public Visibility VisibilityBootableControls
        {
            get
            {
                return Wizard.WizardType == ProjectType.WriteProtectedData ? Visibility.Collapsed : Visibility.Visible;
            }
        }

        public ImageSource BootImageCheck
        {
            get { return _bootImageCheck; }
            set
            {
                if (_bootImageCheck == value)
                {
                    return;
                }
                _bootImageCheck = value;
                OnPropertyChanged("BootImageCheck");
            }
        }

        public ImageSource SmallPageIco
        {
            get
            {
                return _smallPageIco;
            }
            set
            {
                if (_smallPageIco == value)
                {
                    return;
                }
                _smallPageIco = value;
                OnPropertyChanged("SmallPageIco");
            }
        }

        /// <summary>
        /// Looked up once, when the view model is created; TryFindResource yields null when a key
        /// is absent, and the sort icons are then null.
        /// </summary>
        private readonly ImageSource _sortDescendingIconSource = Application.Current.TryFindResource("Descending") as ImageSource;
        private readonly ImageSource _sortAscendingIconSource = Application.Current.TryFindResource("Ascending") as ImageSource;

        private ImageSource _smallPageIco;
        private ImageSource _bootImageCheck;

        #region Add/Remove/Rename/Clear..

        private RelayCommand _createFolderCommand;

        /// <summary>
        /// Commands here are created on first access and then reused, so CanExecute refreshes
        /// through OnCanExecuteButtonsChanged reach the same instances the view bound to.
        /// </summary>
        public ICommand CreateFolderCommand
        {
            get
            {
                if (_createFolderCommand == null)
                {
                    _createFolderCommand = new RelayCommand(() => { CreateFolder(); });
                }
                return _createFolderCommand;
            }
        }

        /// <summary>
        /// Adds a "new folder" under the current node, or under the root entry when nothing is
        /// current, then opens it for renaming.
        /// </summary>
        private void CreateFolder()
        {
            //add item to the root if item is null
            FSItem item = fsTree.Root[0];
            // The current node is taken as the parent before DeSelectAll, because DeSelectAll sets
            // CurrentNode to null.
            if (CurrentNode != null)
            {
                CurrentNode.bSelected = false;
                CurrentNode.IsMarked = false;
                item = CurrentNode;
                DeSelectAll();
            }

            FSItem newFolder = fsTree.CreateFolder(item, Localization.GetString(MessagesId.NEW_FOLDER));
            item.IsExpanded = true;
            newFolder.bSelected = true;
            newFolder.IsExpanded = true;
            newFolder.IsEditing = true;
            // Selection goes through SelectItem so the new folder becomes CurrentNode and joins
            // SelectedItems.
            SelectItem(newFolder);

            // Hack for setting an edit box
            Thread work = new Thread(() =>
            {
                // Waits on a separate thread so the UI thread is not blocked. The event is then
                // raised through the main dispatcher, because handlers touch UI elements.
                Thread.Sleep(500);
                ThreadHelper.ExecuteInMainDispatcher(FireSelectionChanged);
            });
            work.Start();
        }

        private RelayCommand _addFilesCommand;

        public ICommand AddFilesCommand
        {
            get
            {
                if (_addFilesCommand == null)
                {
                    _addFilesCommand = new RelayCommand(() =>
                    {
                        AddFiles();
                    }, () => CanAddFiles);
                }
                return _addFilesCommand;
            }
        }

        /// <summary>
        /// A null result from the open dialog means it was cancelled and nothing is added. Files
        /// are added on a worker thread, so AllowDrop and NextIsEnabled are set here before the new
        /// files have arrived in the tree.
        /// </summary>
        private void AddFiles()
        {
            //Get file names
            StringCollection fileNames = EngineHelper.ShowOpenDialog(Localization.GetString(MessagesId.ALL_FILES) + "(*.*)|*.*||", Localization.GetString(MessagesId.ADD_FILES));

            //add files to tree if there are any
            if (fileNames != null)
            {
                AddFiles(fileNames);
            }

            AllowDrop = true;
            NextIsEnabled = true;
            OnPropertyChanged("NextIsEnabled");
        }

        private bool CanAddFiles
        {
            get
            {
                return true;
            }
        }

        private RelayCommand _importFromImageCommand;

        public ICommand ImportFromImageCommand
        {
            get
            {
                // Created lazily through the null-coalescing assignment, with a can-execute check
                // that is always true.
                return _importFromImageCommand ?? (_importFromImageCommand = new RelayCommand(ImportFromImage, () => CanImportFromImage));
            }
        }

        /// <summary>
        /// Drag and drop stays off while the dialog is open. The filter offers disc image types
        /// that exclude audio. OnImageImport starts its own thread, so this method returns before
        /// the import ends and turns drop back on either way.
        /// </summary>
        private void ImportFromImage()
        {
            var ofd = new OpenFileDialog();
            ofd.Filter = EngineHelper.GetReadImageMask(ObneVik.Utils.ImagesType.AllDiscImagesExcludeAudio);
            ofd.CheckFileExists = true;
            AllowDrop = false;
            bool? res = ofd.ShowDialog();
            if (res == true)
            {
                OnImageImport(ofd.FileName);
            }
            AllowDrop = true;
            NextIsEnabled = true;
            OnPropertyChanged("NextIsEnabled");
        }

        private bool CanImportFromImage
        {
            get
            {
                return true;
            }
        }

        private RelayCommand _removeCommand;

        public ICommand RemoveItemCommand
        {
            get
            {
                if (_removeCommand == null)
                {
                    _removeCommand = new RelayCommand(() =>
                    {
                        RemoveItem();
                    }, () => CanRemoveItem);
                }
                return _removeCommand;
            }
        }

        /// <summary>
        /// SelectAll and DeSelectAll both replace this list with a new instance, so callers should
        /// not keep a reference to it.
        /// </summary>
        public List<FSItem> SelectedItems = new List<FSItem>();


        /// <summary>
        /// Deletes every item flagged IsMarked after the user confirms. Before deleting, it picks a
        /// neighbouring item in the flattened tree to select afterwards, and then subtracts the
        /// removed size from the planned space.
        /// </summary>
        private void RemoveItem()
        {
            // With nothing selected it returns before the command states are refreshed.
            if (SelectedItems.Count == 0)
            {
                return;
            }
            if (DTMessageBox.Show(Wizard.WizardWindow, Localization.GetString(MessagesId.WANT_TO_DELETE_FILES), System.Windows.MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
            {
                // Project size before the deletion; the difference to the size afterwards is the
                // number of bytes removed.
                long prevSize = fsTree.ProjectSize;

                Func<FSItem, bool> selectedItms = x => x.bSelected || x.IsMarked;
                // Last selected or marked entry in the flattened tree, which includes the root
                // entry at index 0.
                FSItem lastSelectedNode = fsTree.GetAllItems(true).Last(selectedItms);

                int lastIndex = fsTree.GetAllItems(true).ToList().IndexOf(lastSelectedNode);
                // When the last selection is the final entry, the code walks backwards past every
                // selected entry to the nearest unselected one, stopping at index 0. Otherwise it
                // takes the entry just after it. Example: for [root, A, B, C] with C selected, the
                // walk moves from index 3 to B at index 2.
                if (lastIndex == fsTree.GetAllItems(true).ToList().Count - 1)
                {
                    while ((lastSelectedNode.IsMarked || lastSelectedNode.bSelected) && lastIndex > 0)
                    {
                        lastIndex--;
                        lastSelectedNode = fsTree.GetAllItems(true).ToList().ElementAt(lastIndex);
                    }
                    lastSelectedNode = fsTree.GetAllItems(true).ToList().ElementAt(lastIndex);
                }
                else
                {
                    lastSelectedNode = fsTree.GetAllItems(true).ToList().ElementAt(lastIndex + 1);
                }

                // If the chosen neighbour is a child of the first selected item, it would be
                // removed with its parent, so the code steps back one position.
                if (lastIndex - 1 > 0 && (lastSelectedNode.Parent.Equals(SelectedItems.First())))
                {
                    lastIndex--;
                    lastSelectedNode = fsTree.GetAllItems(true).ToList().ElementAt(lastIndex);
                }

                // Only IsMarked items are deleted; bSelected alone only affects the choice of
                // neighbour above.
                List<FSItem> nodesToDelete = fsTree.GetAllItems(false).Where(item => item.IsMarked).ToList();
                nodesToDelete.ForEach(item =>
                {
                    // Boot-marked items pass through MarkItemAsBoot before removal, and IsBootable
                    // follows the item's flag afterwards, so the page's bootable state stays in
                    // step with the tree.
                    if (item.IsMarkedAsBoot)
                    {
                        fsTree.MarkItemAsBoot(item);
                        IsBootable = item.IsMarkedAsBoot;
                    }
                    fsTree.Remove(item);
                });

                // The root entry is never deleted here; its highlight is cleared before the new
                // selection is applied.
                fsTree.GetAllItems(true).ToList().ElementAt(0).bSelected = false;
             

                // IndexOf returns -1 when the chosen neighbour went away with the deleted items.
                if (fsTree.GetAllItems(true).ToList().IndexOf(lastSelectedNode) >= 0)
                {
                    SelectItem(lastSelectedNode, true);
                    CurrentNode = lastSelectedNode;
                }
                else
                {
                    if (lastIndex - 1 > 0)
                    {
                        lastSelectedNode = fsTree.GetAllItems(true).ToList().ElementAt(lastIndex - 1);
                    }

                    if (SelectedItems.Count > 0)
                    {
                        CurrentNode = nodesToDelete.ElementAt(SelectedItems.Count - 1);
                    }

                    // If the fallback current node is no longer in the tree, the selection is
                    // cleared completely.
                    if (fsTree.GetAllItems(true).ToList().IndexOf(CurrentNode) < 0)
                    {
                        CurrentNode = null;
                        DeSelectAll();
                    }
                }

                // prevSize now holds the removed byte count. Example: 10 000 before and 7 500
                // after gives 2 500, subtracted from the planned space.
                prevSize -= fsTree.ProjectSize;
                ChangeProgress(false, prevSize);
            }
            OnCanExecuteButtonsChanged();
        }

        /// <summary>
        /// Enabled for a non-root current node with at least one selection, or whenever more than
        /// one item is selected, even if the root is among them.
        /// </summary>
        private bool CanRemoveItem
        {
            get
            {
                return ((CurrentNode != null && CurrentNode != fsTree.Root[0] && SelectedItems.Count > 0) || SelectedItems.Count > 1);
            }
        }

        private RelayCommand _renameCommand;

        public ICommand RenameItemCommand
        {
            get
            {
                if (_renameCommand == null)
                {
                    _renameCommand = new RelayCommand(() =>
                    {
                        RenameItem();
                    }, () => CanRename);
                }
                return _renameCommand;
            }
        }

        /// <summary>
        /// Makes the current node the only selection and puts it into edit mode; does nothing when
        /// no node is current.
        /// </summary>
        private void RenameItem()
        {
            if (CurrentNode != null)
            {
                SelectItem(CurrentNode, true);
                CurrentNode.IsEditing = true;
            }
        }

        private bool CanRename
        {
            get
            {
                return (CurrentNode != null && SelectedItems.Count >= 1);
            }
        }

        private RelayCommand _clearAllCommand;

        public ICommand ClearAllCommand
        {
            get
            {
                if (_clearAllCommand == null)
                {
                    _clearAllCommand = new RelayCommand(() =>
                    {
                        ClearAll();
                    }, () => CanClearAll);
                }
                return _clearAllCommand;
            }
        }

        /// <summary>
        /// After confirmation it empties both trees, then runs UpdateProjectTree. In continue mode
        /// that re-imports the device contents; otherwise it assigns a new label.
        /// </summary>
        private void ClearAll()
        {
            if (
                DTMessageBox.Show(
                    Wizard.WizardWindow,
                    Localization.GetString(MessagesId.CLEAR_FILES),
                    System.Windows.MessageBoxButton.YesNo,
                    MessageBoxImage.Question)
                == MessageBoxResult.Yes)
            {
                Clear();
                UpdateProjectTree();
            }
        }

        /// <summary>
        /// The inverse of ClearAllDisabled: enabled when the project has content or the root label
        /// was changed since the last UpdateProjectTree.
        /// </summary>
        private bool CanClearAll
        {
            get
            {
                string nodeLabel = fsTree.Root[0].FileName;
                if (ProjectIsChanged() || nodeLabel != _prevLabel)
                {
                    return true;
                }
                return false;
            }
        }

        private RelayCommand _markAsBootCommand;

        public ICommand MarkAsBootCommand
        {
            get { return _markAsBootCommand ?? (_markAsBootCommand = new RelayCommand(MarkAsBoot, CanMarkAsBoot)); }
        }

        /// <summary>
        /// IsBootable copies the node's boot flag after MarkItemAsBoot, and its setter refreshes
        /// password availability and the Next button.
        /// </summary>
        private void MarkAsBoot()
        {
            if (CurrentNode != null)
            {
                fsTree.MarkItemAsBoot(CurrentNode);
                IsBootable = CurrentNode.IsMarkedAsBoot;
            }
        }

        /// <summary>
        /// Only a non-root file can be marked, and only while password protection is off.
        /// IsSetPasswordEnabled requires the project not to be bootable, so the two options exclude
        /// each other.
        /// </summary>
        private bool CanMarkAsBoot()
        {
            return (!IsSetPasswordChecked) &&
                   (CurrentNode != null && CurrentNode != fsTree.Root[0] && !CurrentNode.isFolder);
        }

        private bool _isSetPasswordOptional;
        public bool IsSetPasswordOptional
        {
            get
            {
                return _isSetPasswordOptional;
            }
            set
            {
                if (_isSetPasswordOptional == value)
                {
                    return;
                }
                _isSetPasswordOptional = value;
                OnPropertyChanged("IsSetPasswordOptional");
            }
        }

        /// <summary>
        /// The getter has a side effect: when protection is not allowed it unchecks
        /// IsSetPasswordChecked. Allowed means not bootable, and either erasing was needed at the
        /// last update or UsedSpace is zero or less. It is re-evaluated when IsBootable changes and
        /// when OnPostUpdateDiscInfo notifies.
        /// </summary>
        public bool IsSetPasswordEnabled
        {
            get
            {
                bool enabled = !IsBootable && (_prevNeedErase || (UsedSpace <= 0));
                if (!enabled)
                {
                    IsSetPasswordChecked = false;
                }
                return enabled;
            }
        }

        private bool _isSetPasswordChecked;
        /// <summary>
        /// Also notifies NextIsEnabled, because the password parameters are validated in
        /// CanMoveToNextPage.
        /// </summary>
        public bool IsSetPasswordChecked
        {
            get
            {
                return _isSetPasswordChecked;
            }
            set
            {
                if (_isSetPasswordChecked == value)
                {
                    return;
                }
                _isSetPasswordChecked = value;
                OnPropertyChanged("IsSetPasswordChecked");
                OnPropertyChanged("NextIsEnabled");
            }
        }

        private string _password;
        /// <summary>
        /// OnShowPage resets this and PasswordConfirm to empty each time the page is shown; both
        /// notify NextIsEnabled.
        /// </summary>
        public string Password
        {
            get
            {
                return _password;
            }
            set
            {
                if (_password == value)
                {
                    return;
                }
                _password = value;
                OnPropertyChanged("Password");
                OnPropertyChanged("NextIsEnabled");
            }
        }
        
        private string _passwordConfirm;

        public string PasswordConfirm
        {
            get
            {
                return _passwordConfirm;
            }
            set
            {
                if (_passwordConfirm == value)
                {
                    return;
                }
                _passwordConfirm = value;
                OnPropertyChanged("PasswordConfirm");
                OnPropertyChanged("NextIsEnabled");
            }
        }

        private string _isProtectedDisabledTooltip;

        /// <summary>
        /// Set by OnPostUpdateDiscInfo to explain why the password option is disabled; null when it
        /// is allowed.
        /// </summary>
        public string IsSetPasswordCheckBoxTooltip
        {
            get
            {
                return _isProtectedDisabledTooltip;
            }
            set
            {
                if (_isProtectedDisabledTooltip == value)
                {
                    return;
                }
                _isProtectedDisabledTooltip = value;
                OnPropertyChanged("IsSetPasswordCheckBoxTooltip");
            }
        }

        /// <summary>
        /// A change refreshes password availability, the Next button text and the Next button
        /// style.
        /// </summary>
        public bool IsBootable
        {
            get
            {
                return _isBootable;
            }
            set
            {
                if (_isBootable == value)
                {
                    return;
                }
                _isBootable = value;
                OnPropertyChanged("IsBootable");
                OnPropertyChanged("IsSetPasswordEnabled");
                SetNextButtonText();
                OnPropertyChanged("NextButtonStyle");
            }
        }

        private uint _sectorsCount = _sectorsCountDefault;

        private string _loadSegment = _loadSegmentDefault;

        /// <summary>
        /// Hexadecimal string; an image import writes it with ToString("X"), for example 255
        /// becomes "FF". Changes notify NextIsEnabled because the bootable parameters are validated
        /// before moving on.
        /// </summary>
        public string LoadSegment
        {
            get
            {
                return _loadSegment;
            }
            set
            {
                if (_loadSegment == value)
                {
                    return;
                }
                _loadSegment = value;
                OnPropertyChanged("LoadSegment");
                OnPropertyChanged("NextIsEnabled");
            }
        }

        public uint SectorsCount
        {
            get
            {
                return _sectorsCount;
            }
            set
            {
                if (_sectorsCount == value)
                {
                    return;
                }
                _sectorsCount = value;
                OnPropertyChanged("SectorsCount");
                OnPropertyChanged("NextIsEnabled");
            }
        }

        private List<ViewModelItem<EngineLib.TEmulationType>> _emulationTypesCollection;

        /// <summary>
        /// Built on first access, which also selects the default emulation type.
        /// </summary>
        public List<ViewModelItem<EngineLib.TEmulationType>> EmulationTypesCollection
        {
            get
            {
                if (_emulationTypesCollection == null)
                {
                    CreateEmulationTypesCollection();
                }
                return _emulationTypesCollection;
            }
        }

        /// <summary>
        /// The order of these entries matters: OnImageImportThread maps the imported emulation type
        /// to positions 0 to 4, so adding or reordering entries shifts that mapping.
        /// </summary>
        private void CreateEmulationTypesCollection()
        {
            _emulationTypesCollection = new List<ViewModelItem<EngineLib.TEmulationType>>();

            _emulationTypesCollection.Add(new ViewModelItem<EngineLib.TEmulationType>(Localization.GetString(MessagesId.NONE), EngineLib.TEmulationType.etNoEmulation));
            _emulationTypesCollection.Add(new ViewModelItem<EngineLib.TEmulationType>(Localization.GetString(MessagesId.EMULATED_120_DISKETTE), EngineLib.TEmulationType.et120diskette));
            _emulationTypesCollection.Add(new ViewModelItem<EngineLib.TEmulationType>(Localization.GetString(MessagesId.EMULATED_144_DISKETTE), EngineLib.TEmulationType.et144diskette));
            _emulationTypesCollection.Add(new ViewModelItem<EngineLib.TEmulationType>(Localization.GetString(MessagesId.EMULATED_288_DISKETTE), EngineLib.TEmulationType.et288diskette));
            _emulationTypesCollection.Add(new ViewModelItem<EngineLib.TEmulationType>(Localization.GetString(MessagesId.EMULATED_HDD), EngineLib.TEmulationType.etHardDrive));

            // Writes the backing field directly, so no change notification is raised for the
            // initial choice.
            _currentEmulationType = _emulationTypesCollection.FirstOrDefault(baType => { return baType.Value == _emuTypeDefault; });
        }

        private ViewModelItem<EngineLib.TEmulationType> _currentEmulationType;

        public ViewModelItem<EngineLib.TEmulationType> CurrentEmulationType
        {
            get
            {
                return _currentEmulationType;
            }
            set
            {
                if (_currentEmulationType == value)
                {
                    return;
                }
                _currentEmulationType = value;
                OnPropertyChanged("CurrentEmulationType");
            }
        }

        #endregion

        #endregion
        #region Settings and logic
        /// <summary>
        /// Creates the engine tree and its display model, then picks the page title and icon by
        /// wizard type and builds the initial tree. Burn-data pages also run OnPostUpdateDiscInfo
        /// once and register it as the hook that runs after every tree update.
        /// </summary>
        public WriteDataProjectVM(DTWizardBase wizard, bool isBurnMode = true, bool isEditMode = false) : base(wizard, isBurnMode, isEditMode)
        {
            AllowDrop = true;

            ProjectTree = BaseApp.daemonEngine.CreateFilesTree();
            fsTree = new FSTreeModel(ProjectTree, Wizard.WizardWindow, ElementToReturnFocusTo);
            if (Wizard.WizardType == ProjectType.BurnData)
            {
                PageName.TranslationName = MessagesId.BURN_DATA;
                SmallPageIco = Application.Current.TryFindResource("IcoSmallBurnData") as ImageSource;
                OnPostUpdateDiscInfo();
                PostUpdateProjectTree = new Action(OnPostUpdateDiscInfo);
            }
            else if (Wizard.WizardType == ProjectType.WriteProtectedData)
            {
                PageName.TranslationName = MessagesId.WRITE_PROTECTED_DATA;
                SmallPageIco = Application.Current.TryFindResource("IcoSmallWriteProtectedData") as ImageSource;
            }
            else
            {
                PageName.TranslationName = MessagesId.EDIT_AUDIO_IMAGE;
                SmallPageIco = Application.Current.TryFindResource("IcoSmallEditImage") as ImageSource;
            }
            // Replaces the title set in the last branch above for edit-data-image wizards.
            if (Wizard.WizardType == ProjectType.EditDataImage)
            {
                PageName.TranslationName = MessagesId.EDIT_AUDIO_IMAGE_ADVANCED_OPTIONS;
            }
            if (Wizard.WizardType == ProjectType.BurnData || Wizard.WizardType == ProjectType.WriteProtectedData)
            {
                // Burn and write-protected pages rebuild their tree whenever the device list is
                // refreshed, because in continue mode the tree holds the selected device's
                // contents.
                EventAggregator.OnDevicesRefreshed += () => UpdateProjectTree();
            }
            UpdateProjectTree();
        }

        /// <summary>
        /// Passwords are cleared each time the page is shown, before the disc info panel and device
        /// graphics are refreshed.
        /// </summary>
        public override void OnShowPage()
        {
            Password = "";
            PasswordConfirm = "";
            SetDiscInfoPanelStatus();
            RefreshDeviceGraphicalInfo();
            base.OnShowPage();
        }

        /// <summary>
        /// Runs the checks in a fixed order and stops at the first failure. The order is: license
        /// and feature state, a non-empty project, free space, per-file size limits, and finally
        /// copying the label into the engine tree before the base page moves on.
        /// </summary>
        public override bool MoveNextPageCommandExecute()
        {
            BaseApp.m_License.CheckLicense();
            if (!Wizard.CheckFeatureState())
            {
                return false;
            }
            // Message text depends on whether the page burns or mounts.
            if (!ProjectIsChanged())
            {
                if (IsBurnMode)
                {
                    var message = Localization.GetString(MessagesId.ADD_FILES_TO_PROJECT);
                    DTMessageBox.Show(Wizard.WizardWindow, message, MessageBoxButton.OK, MessageBoxImage.Hand);
                }
                else
                {
                    var message = Localization.GetString(MessagesId.ADD_FILES_TO_MOUNT);
                    DTMessageBox.Show(Wizard.WizardWindow, message, MessageBoxButton.OK, MessageBoxImage.Hand);
                }
                return false;
            }
            else
            {
                // Space is exceeded when planned space is not below the maximum, or when the
                // exceeded value is positive. That value comes from the linked USB collection view
                // model when there is one, otherwise from this page.
                if (!CheckAvailableDiscSpace() ||
                    (!(LinkedParentVM is USBCollectionDeviceBaseVM) && ExceededSpace > 0) ||
                    (LinkedParentVM is USBCollectionDeviceBaseVM && (LinkedParentVM as USBCollectionDeviceBaseVM).ExceededSpace > 0))
                {
                    // Burning and USB writing refuse to continue; the remaining mode only asks for
                    // confirmation.
                    if (IsBurnMode || IsUsbMode)
                    {
                        var message = Localization.GetString(MessagesId.START_BURNING_WITH_REMOVE);
                        DTMessageBox.Show(Wizard.WizardWindow, message, MessageBoxButton.OK, MessageBoxImage.Hand);
                        return false;
                    }
                    else
                    {
                        var message = Localization.GetString(MessagesId.START_MOUNTING_WITH_REMOVE);
                        try
                        {
                            // Names the USB parent's device when this page has no device of its
                            // own, and the target disc type otherwise.
                            if (CurrentPhysicalDevice == null && LinkedParentVM != null && LinkedParentVM is USBCollectionDeviceBaseVM)
                            {
                                message = String.Format(Localization.GetString(MessagesId.START_MOUNTING_WITH_REMOVE),
                                    (LinkedParentVM as USBCollectionDeviceBaseVM).CurrentPhysicalDevice.DisplayName);
                            }
                            else
                            {
                                message = String.Format(Localization.GetString(MessagesId.START_MOUNTING_WITH_REMOVE),
                                    ImageTargetDiscType.DisplayName);
                            }
                        }
                        catch (Exception)
                        {
                        }
                        // Any answer other than Yes cancels the move.
                        if (
                            DTMessageBox.Show(Wizard.WizardWindow, message, MessageBoxButton.YesNo,
                                MessageBoxImage.Question) != MessageBoxResult.Yes)
                        {
                            return false;
                        }
                    }
                }

                long maxFileSize = fsTree.GetMaxFileSize();
                // USB targets formatted FAT32 reject any file strictly larger than 4 GiB. The
                // format name is compared in lower case.
                if (LinkedParentVM is USBCollectionDeviceBaseVM &&
                    (LinkedParentVM as USBCollectionDeviceBaseVM).CurrentPhysicalDevice.Value.DriveFormat.ToLower() == "fat32" &&
                    maxFileSize > SIZE_4GB)
                {
                    DTMessageBox.Show(Wizard.WizardWindow, Localization.GetString(MessagesId.FILE_TOO_BIG_FOR_FAT32),
                        MessageBoxButton.OK, MessageBoxImage.Hand);
                    return false;
                }

                // Outside UDF, a file over 4 GiB is rejected and a file over 2 GiB asks for
                // confirmation. Example: a 3 GiB file (3 221 225 472 bytes) passes the first test
                // and triggers the prompt.
                if (CurrentFileSystem.Value != EngineLib.DiskFileSystemType.fsUDF && maxFileSize > SIZE_4GB)
                {
                    DTMessageBox.Show(Wizard.WizardWindow, Localization.GetString(MessagesId.FILE_TOO_BIG),
                        MessageBoxButton.OK, MessageBoxImage.Hand);
                    return false;
                }

                MessagesId? messageId = null;
                if (CurrentFileSystem.Value != EngineLib.DiskFileSystemType.fsUDF && maxFileSize > SIZE_2GB)
                {
                    messageId = MessagesId.FILE_BIGGER_THAN_2G;
                }
                if (messageId != null)
                {
                    var messageResult =
                        DTMessageBox.Show(
                            Wizard.WizardWindow,
                            Localization.GetString(messageId.Value),
                            MessageBoxButton.YesNo,
                            MessageBoxImage.Question);
                    if (messageResult != MessageBoxResult.Yes)
                    {
                        return false;
                    }
                }

                // The label edited on the root entry is copied into the engine tree only at this
                // point.
                ProjectTree.Label = fsTree.Root[0].FileName;

                bool moveToNextPage = base.MoveNextPageCommandExecute();
                return moveToNextPage;
            }
        }

        /// <summary>
        /// Rebuilds the tree, which also refreshes the NeedErase snapshot used by the password
        /// controls, before the base handling runs.
        /// </summary>
        protected override void OnAfterEraseChanged()
        {
            UpdateProjectTree();
            base.OnAfterEraseChanged();
        }

        /// <summary>
        /// Rebuilds the project from the engine tree. In continue mode with a device present, the
        /// device's existing contents and label are imported; otherwise planned space is reset to
        /// the remaining nodes' size and a new label is created. Afterwards the label, erase flag
        /// and device id are saved, and the post-update hook runs.
        /// </summary>
        public void UpdateProjectTree()
        {
            string deviceId = "";
            if (CurrentPhysicalDevice != null && CurrentPhysicalDevice.Value != null)
            {
                deviceId = CurrentPhysicalDevice.Value.GetDeviceId();
            }
            WaitDialog.ShowDialogStatic(Localization.GetString(MessagesId.READ_IMPORTED_DEVICE));
            // Drops nodes brought in by a previous import so they are not duplicated; Clear uses
            // DeleteAll instead.
            ProjectTree.DeleteAllImported();
            if (CurrentProjectContinuationMode == BaseApp.ProjectContinuationMode.Continue &&
                CurrentPhysicalDevice != null && CurrentPhysicalDevice.Value != null)
            {
                EngineLib.IMediaManager mediaManager = BaseApp.daemonEngine.GetMediaManager();
                byte bAdditionalInfoPresent = 0;
                // Replace decisions raised by the engine during the import are handled with the
                // wizard window as owner.
                EngineLib.IReplaceItemEvents replaceOptions = new CReplaceOptions(Wizard.WizardWindow);
                mediaManager.ImportTreeFromDevice(ProjectTree, CurrentPhysicalDevice.Value, replaceOptions, ref bAdditionalInfoPresent);
                // The root entry takes the label read from the device.
                fsTree.Root[0].FileName = ProjectTree.Label;

                //Get project size
                EngineLib.INodeList rootLst;
                ProjectTree.GetRootNodeList(out rootLst);
                long pllTotalBytes;
                long pllRealSizeBytes = 0;
                uint puTotalSectors;
                uint puRealSizeSectors = 0;
                rootLst.GetFullSize(out pllRealSizeBytes, out pllTotalBytes, out puRealSizeSectors, out puTotalSectors);

                DisplayTree();
            }
            else
            {
                ProjectTree.DeleteAllImported();

                //Get project size
                EngineLib.INodeList rootLst;
                ProjectTree.GetRootNodeList(out rootLst);
                long pllTotalBytes;
                long pllRealSizeBytes = 0;
                uint puTotalSectors;
                uint puRealSizeSectors = 0;
                rootLst.GetFullSize(out pllRealSizeBytes, out pllTotalBytes, out puRealSizeSectors, out puTotalSectors);
                // Planned space is overwritten, not adjusted, with the real size of what is left.
                PlannedSpace = pllRealSizeBytes;
                fsTree.Root[0].FileName = fsTree.NewLabel();
                DisplayTree();
            }
            // Snapshots compared later by CanClearAll, ClearAllDisabled, IsSetPasswordEnabled and
            // OnPostUpdateDiscInfo.
            _prevLabel = fsTree.Root[0].FileName;
            _prevNeedErase = NeedErase;
            _prevDeviceId = deviceId;
            WaitDialog.TryCloseWaitDialog();
            // For burn-data pages this is OnPostUpdateDiscInfo, registered in the constructor.
            if (PostUpdateProjectTree != null)
            {
                PostUpdateProjectTree();
            }
        }

        /// <summary>
        /// False for an empty root list. True when the real size is non-zero, or when
        /// HasPlannedItems finds a user-added node. Example: a project holding only a new empty
        /// folder has real size 0 but still counts as changed.
        /// </summary>
        public bool ProjectIsChanged()
        {
            EngineLib.INodeList rootNodeList;
            ProjectTree.GetRootNodeList(out rootNodeList);
            int nCount = 0;
            rootNodeList.Count(out nCount);
            if (nCount == 0)
            {
                return false;
            }

            //Get project size
            long pllTotalBytes = 0;
            long pllRealSizeBytes = 0;
            uint puTotalSectors = 0;
            uint puRealSizeSectors = 0;

            rootNodeList.GetFullSize(out pllRealSizeBytes, out pllTotalBytes, out puRealSizeSectors, out puTotalSectors);
            if (pllRealSizeBytes != 0)
            {
                return true;
            }
            if (HasPlannedItems(rootNodeList))
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Depth-first search for a node that was not burnt, imported or picked up and whose
        /// planned size is 0, such as a new empty folder.
        /// </summary>
        private bool HasPlannedItems(EngineLib.INodeList rootNodeList)
        {
            int cnt;
            rootNodeList.Count(out cnt);
            for (int i = 0; i < cnt; i++)
            {
                EngineLib.INode node;
                rootNodeList.GetItem(i, out node);
                if (!node.Burnt && !node.Imported && !node.PickedUp)
                {
                    long realSize, plannedSize;
                    node.GetSize(out plannedSize, out realSize);
                    if (plannedSize == 0)
                    {
                        return true;
                    }
                }

                // Recursion continues into child lists whether or not the parent node qualified.
                EngineLib.INodeList children;
                node.GetNodeList(out children);
                if (children != null && HasPlannedItems(children))
                {
                    return true;
                }
            }

            return false;
        }


        /// <summary>
        /// Returns the inverse of CanClearAll.
        /// </summary>
        public bool ClearAllDisabled()
        {
            string nodeLabel = fsTree.Root[0].FileName;
            if (ProjectIsChanged() || nodeLabel != _prevLabel)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// A project with content asks before closing unless silent. Only a No answer keeps the
        /// page open; otherwise the project is cleared. An empty project is cleared only in
        /// new-project mode.
        /// </summary>
        public override bool CanClose(bool silent)
        {
            if (ProjectIsChanged())
            {
                var message = Localization.GetString(MessagesId.FORMAT_WILL_ERASE);
                if (!silent && DTMessageBox.Show(Wizard.WizardWindow, message, MessageBoxButton.YesNo, MessageBoxImage.Question) ==
                    MessageBoxResult.No)
                {
                    return false;
                }
                Clear();
                return true;
            }
            if (CurrentProjectContinuationMode == BaseApp.ProjectContinuationMode.New)
            {
                Clear();
            }
            return true;
        }

        /// <summary>
        /// In trial mode (neither unlock flag set) the page validations are skipped. Otherwise
        /// password, then bootable, then base checks must all pass.
        /// </summary>
        public override bool CanMoveToNextPage(bool resetErrorState = true, bool notifyLinkedModel = true)
        {
            if (!Wizard.IsWizardUnlocked && !Wizard.FullyUnlocked)
            {
                // Trial mode
                return true;
            }
            if (!WizardPageValidations.IsPasswordParamsValid(this))
            {
                return false;
            }
            if (!WizardPageValidations.IsBootableParamsValid(this))
            {
                return false;
            }
            return base.CanMoveToNextPage(resetErrorState, notifyLinkedModel);
        }

        /// <summary>
        /// Resets the page to an empty project. Planned space is overwritten with 0 through
        /// ChangeProgress, and edit-image wizards also clear the linked advanced options page.
        /// </summary>
        public void Clear()
        {
            DeSelectAll();

            if (ProjectTree != null)
            {
                ProjectTree.DeleteAll();
            }
            if (fsTree != null)
            {
                fsTree.RemoveAll();
                fsTree.ClearTree();
            }
            IsBootable = false;
            _prevNeedErase = false;
            ChangeProgress(false, 0, true);
            if (Wizard.WizardType == ProjectType.EditDataImage && LinkedViewModelVM != null)
            {
                ((EditImageAdvancedOptionsVM)(object)LinkedViewModelVM).Clear();
            }
        }

        /// <summary>
        /// Sorts the engine tree, rebuilds the display model from its root list and drops the
        /// selection list. CurrentNode is not reset here. The root label is taken back from the
        /// engine tree.
        /// </summary>
        public void DisplayTree()
        {
            ProjectTree.SortTree();

            EngineLib.INodeList rootNodeList;
            ProjectTree.GetRootNodeList(out rootNodeList);

            fsTree.RemoveAll();
            SelectedItems.Clear();
            fsTree.DisplayTree(null, rootNodeList);
            fsTree.Root[0].FileName = ProjectTree.Label;
        }

        /// <summary>
        /// Sorts with the current flag, shows only the size arrow, then flips the flag. Example:
        /// the first click passes false, and the flag becomes true for the next click.
        /// </summary>
        public void SortTreeBySize()
        {
            fsTree.SortBySize(_isDescendingSize);
            _showDirectionSize = true;
            _showDirectionName = false;
            OnPropertyChanged("SortSizeDirectionImageSource");
            OnPropertyChanged("SortNameDirectionImageSource");
            _isDescendingSize = !_isDescendingSize;
        }

        public void SortTreeByName()
        {
            fsTree.SortByName(_isDescendingName);
            _showDirectionName = true;
            _showDirectionSize = false;
            OnPropertyChanged("SortSizeDirectionImageSource");
            OnPropertyChanged("SortNameDirectionImageSource");
            _isDescendingName = !_isDescendingName;
        }

        /// <summary>
        /// Runs the import on a new thread; OnImageImportThread sends its UI and engine work to the
        /// main dispatcher.
        /// </summary>
        public void OnImageImport(string fileName, bool isImportDiscType = false)
        {
            Thread work = new Thread(() =>
                                     OnImageImportThread(fileName, isImportDiscType)
                                     );
            work.Start();
        }

        /// <summary>
        /// Imports an image file into the project tree in three dispatcher steps: show the wait
        /// dialog and get the media manager, import and update the page, then close the wait
        /// dialog.
        /// </summary>
        public void OnImageImportThread(string fileName, bool isImportDiscType)
        {
            EngineLib.DiskFileSystemType fileSystem;
            int bAdditionalInfoPresent;
            EngineLib.IMediaManager mediaManager = null;
            string mainText = null;
            ThreadHelper.ExecuteInMainDispatcher(() =>
            {
                mainText = Localization.GetString(MessagesId.READ_IMPORTED_DEVICE) + "...";
                WaitDialog.ShowDialogStatic(mainText, null, null, false, true);
                mediaManager = BaseApp.daemonEngine.GetMediaManager();
            });

            string bsPassword = string.Empty;
            EngineLib.MediaType mediaType = EngineLib.MediaType.dtMediaTypeUnknown;
            // Replace prompts during the import are owned by the main window, not the wizard
            // window.
            CReplaceOptions replaceOptions = new CReplaceOptions(BaseApp.m_MainWnd);

            ThreadHelper.ExecuteInMainDispatcher(() =>
            {
                // Size before the import; the delta passed to ChangeProgress after DisplayTree is
                // the imported amount.
                m_PrevProjectSize = fsTree.ProjectSize;
                // Without a media manager the import is skipped, but the tree is still redisplayed
                // below.
                if (mediaManager != null)
                {
                    try
                    {
                        mediaManager.ImportTree(fileName, ProjectTree, bsPassword, replaceOptions,
                                                    out fileSystem, out bAdditionalInfoPresent, out mediaType);
                    }
                    catch (UnauthorizedAccessException)
                    {
                        WaitDialog.TryCloseWaitDialog();
                        // An access error means the image is protected. The user is asked for a
                        // password, and cancelling (null) stops the whole import without
                        // redisplaying the tree.
                        bsPassword = DevicePasswordRequest.RequestPassword();
                        if (bsPassword == null)
                        {
                            return;
                        }
                        // Retries until an import succeeds, which ends the loop by setting the
                        // password to null, or until the user cancels.
                        while (bsPassword != null)
                        {
                            if (mediaManager != null)
                            {
                                try
                                {
                                    WaitDialog.ShowDialogStatic(mainText, null, null, false, true);
                                    mediaManager.ImportTree(fileName, ProjectTree, bsPassword, replaceOptions,
                                                                out fileSystem, out bAdditionalInfoPresent, out mediaType);
                                    bsPassword = null;
                                }
                                catch (UnauthorizedAccessException)
                                {
                                    WaitDialog.TryCloseWaitDialog();
                                    bsPassword = DevicePasswordRequest.RequestPassword();
                                    if (bsPassword == null)
                                    {
                                        return;
                                    }
                                }
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        // Any other import failure is shown to the user and ends the import.
                        WaitDialog.TryCloseWaitDialog();
                        DTMessageBox.Show(Wizard.WizardWindow, ex.Message, MessageBoxButton.OK, MessageBoxImage.Hand);
                        return;
                    }
                }

                // Only image-creation wizards asked to import the disc type adjust the target disc
                // type. Unknown media keeps the current choice; any media type not listed throws.
                if (Wizard is CreateDataImageWizard && isImportDiscType)
                {
                    switch (mediaType)
                    {
                        case EngineLib.MediaType.dtMediaTypeUnknown:
                            break;
                        case EngineLib.MediaType.dtMediaTypeCDROM:
                        case EngineLib.MediaType.dtMediaTypeCD_R:
                        case EngineLib.MediaType.dtMediaTypeCD_RW:
                            ImageTargetDiscType = AvailableTargetDiscTypes.FirstOrDefault(itdt => { return itdt.Value == BaseApp.DiscType.CD; });
                            break;
                        case EngineLib.MediaType.dtMediaTypeDVD_ROM:
                        case EngineLib.MediaType.dtMediaTypeDVD_RAM:
                        case EngineLib.MediaType.dtMediaTypeDVD_R:
                        case EngineLib.MediaType.dtMediaTypeDVD_RW:
                        case EngineLib.MediaType.dtMediaTypeDVDpR:
                        case EngineLib.MediaType.dtMediaTypeDVDpRW:
                        case EngineLib.MediaType.dtMediaTypeDDCD:
                        case EngineLib.MediaType.dtMediaTypeDDCD_R:
                        case EngineLib.MediaType.dtMediaTypeDDCD_RW:
                            // DVD-class media choose the dual-layer type when the project is
                            // larger than DVD_4448_MB_IN_BYTES.
                            if (fsTree.ProjectSize > DVD_4448_MB_IN_BYTES)
                            {
                                ImageTargetDiscType = AvailableTargetDiscTypes.FirstOrDefault(itdt => { return itdt.Value == BaseApp.DiscType.DVD_DL; });
                            }
                            else
                            {
                                ImageTargetDiscType = AvailableTargetDiscTypes.FirstOrDefault(itdt => { return itdt.Value == BaseApp.DiscType.DVD; });
                            }
                            break;
                        case EngineLib.MediaType.dtMediaTypeBDROM:
                        case EngineLib.MediaType.dtMediaTypeBD_R:
                        case EngineLib.MediaType.dtMediaTypeBD_RE:
                        case EngineLib.MediaType.dtMediaTypeHD_DVD_ROM:
                        case EngineLib.MediaType.dtMediaTypeHD_DVD_RAM:
                        case EngineLib.MediaType.dtMediaTypeHD_DVD_R:
                        case EngineLib.MediaType.dtMediaTypeHD_DVD_RW:
                            ImageTargetDiscType = AvailableTargetDiscTypes.FirstOrDefault(itdt => { return itdt.Value == BaseApp.DiscType.BD; });
                            break;
                        default:
                            throw new ArgumentOutOfRangeException();
                    }
                }
                DisplayTree();
                ChangeProgress(true, fsTree.ProjectSize - m_PrevProjectSize, false);

                EngineLib.INode item;
                // A boot image in the imported tree makes the project bootable and loads its
                // emulation type, load segment and sector count into the boot controls.
                ProjectTree.GetBootImage(out item);
                if (item != null)
                {
                    //Boot image is present
                    IsBootable = true;

                    //Set the boot params
                    EngineLib.TEmulationType emuType;
                    ushort pusLoadSegm, pusSectorsCount;
                    ProjectTree.GetBootParameters(out emuType, out pusLoadSegm, out pusSectorsCount);
                    // Each emulation type maps to its fixed position in EmulationTypesCollection;
                    // an unknown value throws.
                    switch (emuType)
                    {
                        case EngineLib.TEmulationType.etNoEmulation:
                            CurrentEmulationType = EmulationTypesCollection[0];
                            break;
                        case EngineLib.TEmulationType.et120diskette:
                            CurrentEmulationType = EmulationTypesCollection[1];
                            break;
                        case EngineLib.TEmulationType.et144diskette:
                            CurrentEmulationType = EmulationTypesCollection[2];
                            break;
                        case EngineLib.TEmulationType.et288diskette:
                            CurrentEmulationType = EmulationTypesCollection[3];
                            break;
                        case EngineLib.TEmulationType.etHardDrive:
                            CurrentEmulationType = EmulationTypesCollection[4];
                            break;
                        default:
                            throw new ArgumentOutOfRangeException();
                    }
                    LoadSegment = pusLoadSegm.ToString("X");
                    SectorsCount = pusSectorsCount;
                }
            });

            // Closes the wait dialog after the import finishes normally; the error paths above
            // close it themselves.
            ThreadHelper.ExecuteInMainDispatcher(WaitDialog.TryCloseWaitDialog);
        }
        #endregion

        #region Sorting
        /// <summary>
        /// Null until the tree has been sorted by name. After that it returns the ascending icon
        /// while the flag is false and the descending icon once it is true.
        /// </summary>
        public ImageSource SortNameDirectionImageSource
        {
            get
            {
                if (!_showDirectionName)
                {
                    return null;
                }
                if(!_isDescendingName)
                {
                    return _sortAscendingIconSource;
                }
                else
                {
                    return _sortDescendingIconSource;
                }
            }
        }

        public ImageSource SortSizeDirectionImageSource
        {
            get
            {
                if (!_showDirectionSize)
                {
                    return null;
                }
                if (!_isDescendingSize)
                {
                    return _sortAscendingIconSource;
                }
                else
                {
                    return _sortDescendingIconSource;
                }
            }
        }
        #endregion

        #region Files

        public FSTreeModel FileSystem
        {
            get { return fsTree; }
        }


        //Add file support
        public void AddFiles(StringCollection fileNames)
        {
            // Size before adding, used for the delta once the worker thread finishes.
            m_PrevProjectSize = fsTree.ProjectSize;

            string title = Localization.GetString(MessagesId.IMPORTING_FILES);
            string text = Localization.GetString(MessagesId.PLEASE_WAIT);
            // The tree model is given the selected file system before any files are added.
            fsTree.SetFileSystem(CurrentFileSystem.Value);
            // The wait dialog is opened here and closed by the worker thread when it finishes.
            WaitDialog.ShowDialogStatic(title, text, null, true);

            // Files go under the current node, or under the root entry when nothing is current.
            Thread work = new Thread(() =>
            {
                FSItem item = fsTree.Root[0];
                if (CurrentNode != null)
                {
                    item = CurrentNode;
                }

                // Starts undecided and is passed by reference so that replace choices can carry
                // over from one file to the next.
                AddReplaceResult result = AddReplaceResult.NotDefined;
                fsTree.AddFiles(item, fileNames, ref result);

                // A folder target is expanded and re-sorted ascending by name on the main
                // dispatcher.
                if(item.isFolder)
                {
                    item.IsExpanded = true;
                    ThreadHelper.ExecuteInMainDispatcher(()=>item.SortByName(false));
                }

                ThreadHelper.ExecuteInMainDispatcher(() => ChangeProgress(true, fsTree.ProjectSize - m_PrevProjectSize));
                WaitDialog.TryCloseWaitDialog();
            });
            work.Start();
        }

        /// <summary>
        /// Moves display items and their engine nodes into the target. Targets without an engine
        /// node use the engine root list. Name clashes are resolved per item: a folder is renamed
        /// to a unique name, while a file prompts to replace or skip. Afterwards the target becomes
        /// the current item.
        /// </summary>
        public void MoveItem(List<FSItem> sources, FSItem target)
        {
            EngineLib.INodeList plstDest;

            if (target.fsItem != null)
            {
                target.fsItem.GetNodeList(out plstDest);
            }
            else
            {
                ProjectTree.GetRootNodeList(out plstDest);
            }

            if (plstDest != null)
            {
                AddReplaceResult action = AddReplaceResult.None;

                foreach (FSItem item in sources)
                {
                    EngineLib.INode startFolder;
                    plstDest.FindNode(item.fsItem.Name, out startFolder);

                    if (startFolder != null)
                    {
                        if (item.fsItem.Type == EngineLib.ImageType.itFolder)
                        {
                            item.FileName = EngineHelper.GetUniqueFolderName(plstDest, item.FileName);
                        }
                        else
                        {
                            // Once ReplaceAll or LeaveAll is chosen, no further prompts are shown
                            // in this call.
                            if (action != AddReplaceResult.ReplaceAll && action != AddReplaceResult.LeaveAll)
                            {
                                action = AddReplaceDialog.Show(Wizard.WizardWindow, item.FileName, false);
                            }
                            // Cancelling the prompt stops all remaining moves; the target is still
                            // selected below.
                            if (action == AddReplaceResult.None)
                            {
                                break;
                            }
                            if (action == AddReplaceResult.Leave || action == AddReplaceResult.LeaveAll)
                            {
                                continue;
                            }

                            // A replaced file is taken out of the target's display children before
                            // its engine node is deleted, so both trees stay in step.
                            foreach (FSItem fSItem in target.Children)
                            {
                                if (fSItem.fsItem == startFolder)
                                {
                                    target.Children.Remove(fSItem);
                                    break;
                                }
                            }

                            ProjectTree.DeleteNode(startFolder);
                        }
                    }

                    ProjectTree.MoveNode(item.fsItem, plstDest);
                    fsTree.MoveNode(item, target);

                }

                DeSelectAll();
                target.bSelected = true;
                CurrentNode = target;
            }
        }

        #endregion

        /// <summary>
        /// Refreshes the enabled state of the remove, rename and clear-all commands only.
        /// </summary>
        public void OnCanExecuteButtonsChanged()
        {
            ((RelayCommand)RemoveItemCommand).OnCanExecuteChanged();
            ((RelayCommand)RenameItemCommand).OnCanExecuteChanged();
            ((RelayCommand)ClearAllCommand).OnCanExecuteChanged();
        }

        public IEnumerable<ISelectable> ISelectedItems
        {
            get { return SelectedItems; }
        }

        /// <summary>
        /// Marks every entry, the root included, and makes the first one current.
        /// </summary>
        public void SelectAll()
        {
            SelectedItems = fsTree.GetAllItems(true).ToList();
            SelectedItems.ForEach(item => item.IsMarked = true);
            CurrentNode = SelectedItems.FirstOrDefault();
            OnCanExecuteButtonsChanged();
        }

        public void DeSelectAll()
        {
            DeSelectAll(true);
        }

        /// <summary>
        /// Clears the flags on every entry in the tree, not just the listed ones, and leaves an
        /// empty list. Passing false keeps CurrentNode, as shift selection needs.
        /// </summary>
        public void DeSelectAll(bool resetCurrentNode)
        {
            SelectedItems = fsTree.GetAllItems(true).ToList();
            SelectedItems.ForEach(item => item.IsMarked = false);
            SelectedItems.ForEach(item => item.bSelected = false);
            SelectedItems.ForEach(item => item.IsEditing = false);
            SelectedItems.Clear();
            if (resetCurrentNode)
            {
                CurrentNode = null;
            }
            OnCanExecuteButtonsChanged();
        }

        /// <summary>
        /// Items that are not FSItem are ignored.
        /// </summary>
        public void DeSelectItem(ISelectable item)
        {
            var fsItem = item as FSItem;
            if (fsItem != null)
            {
                DeSelectItem(fsItem);
            }
        }
        
        /// <summary>
        /// After removing the item, PreviousNode is selected again and added back to the list;
        /// nothing happens when there is none.
        /// </summary>
        public void DeSelectItem(FSItem item)
        {
            if (item != null)
            {
                if (CurrentNode == item)
                {
                    CurrentNode = null;
                }
                item.IsMarked = false;
                item.bSelected = false;
                if (SelectedItems.Contains(item))
                {
                    SelectedItems.Remove(item);
                }
            }
            SelectItem(PreviousNode);
        }

        public void SelectItem(ISelectable item, bool isSingleSelection = false)
        {
            var fsItem = item as FSItem;
            if (fsItem != null)
            {
                SelectItem(fsItem, isSingleSelection);
            }
        }

        /// <summary>
        /// Order matters: optionally clear everything, unhighlight the old previous node, turn the
        /// current node into the previous one, then assign the new current. The item gets both
        /// flags, and the list never holds duplicates.
        /// </summary>
        public void SelectItem(FSItem item, bool isSingleSelection = false)
        {
            if (item == null)
            {
                return;
            }
            if (isSingleSelection)
            {
                DeSelectAll();
            }
            if (PreviousNode != null)
            {
                PreviousNode.bSelected = false;
            }
            if (CurrentNode != null)
            {
                PreviousNode = CurrentNode;
            }
            CurrentNode = item;
            item.bSelected = true;
            item.IsMarked = true;
            if (!SelectedItems.Contains(item))
            {
                SelectedItems.Add(item);
            }
        }

        /// <summary>
        /// Toggles one item, as for a ctrl-click; removing it does not change CurrentNode.
        /// </summary>
        public void SelectOrDeselectItem(FSItem item)
        {
            if (item != null)
            {
                if (SelectedItems.Contains(item))
                {
                    item.IsMarked = false;
                    item.bSelected = false;
                    if (SelectedItems.Contains(item))
                    {
                        SelectedItems.Remove(item);
                    }
                }
                else
                {
                    SelectItem(item);
                }
            }
        }

        /// <summary>
        /// Marks the inclusive range between the anchor (PreviousNode) and the clicked item, in
        /// flattened tree order. Example: for [root, A, B, C, D] with anchor B, a click on D marks
        /// B, C and D.
        /// </summary>
        public void SelectItemShiftMode(FSItem item, bool ctrlShiftSelectionMode = false)
        {
            // Clicking the anchor itself makes it the only selection.
            if (PreviousNode == item)
            {
                SelectItem(item, true);
                return;
            }
            if (!ctrlShiftSelectionMode)
            {
                // Without the ctrl modifier, earlier marks are cleared but the current node is
                // kept.
                DeSelectAll(false);
            }
            // With no anchor, the first entry after the root is used, or the root when it is the
            // only entry.
            if (PreviousNode == null)
            {
                var allItems = fsTree.GetAllItems(true).ToList();
                if (allItems.Count > 1)
                {
                    PreviousNode = allItems[1];
                }
                else
                {
                    PreviousNode = allItems[0];
                }
            }

            Boolean BShifEND = false;
            // The setter clears PreviousNode.bSelected, but the anchor keeps its IsMarked flag
            // from the loop.
            CurrentNode = item;
            CurrentNode.bSelected = true;

            // The first endpoint met starts the range, and the second one ends it.
            foreach (var fsItem in fsTree.GetAllItems(true))
            {
                if (BShifEND != true)
                {
                    if (fsItem == item || fsItem == PreviousNode)
                    {
                        BShifEND = true;
                        fsItem.IsMarked = true;
                        if (!SelectedItems.Contains(fsItem))
                        {
                            SelectedItems.Add(fsItem);
                        }
                        continue;
                    }
                }

                if (BShifEND == true)
                {
                    fsItem.IsMarked = true;
                    if (!SelectedItems.Contains(fsItem))
                    {
                        SelectedItems.Add(fsItem);
                    }
                    if (fsItem == item || fsItem == PreviousNode)
                    {
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Strictly below the maximum; equal sizes count as not enough space.
        /// </summary>
        public bool CheckAvailableDiscSpace()
        {
            return (PlannedSpace < MaxSpace);
        }

        /// <summary>
        /// When set, ChangeProgress hands every update to this delegate and skips its own space
        /// update and notifications.
        /// </summary>
        public Action<bool, long, bool> OnProgressChanged;

        private long m_PrevProjectSize;

        /// <summary>
        /// Overwrite replaces the planned space, add increases it, and otherwise it is reduced.
        /// Example: PlannedSpace 5 000 with add false and size 1 200 gives 3 800. The project size
        /// snapshot is then refreshed.
        /// </summary>
        private void ChangeProgress(bool add, long size, bool owerwrite = false)
        {
            if (OnProgressChanged != null)
            {
                OnProgressChanged(add, size, owerwrite);
                return;
            }
            if (owerwrite)
            {
                PlannedSpace = size;
            }
            else if (add)
            {
                PlannedSpace = PlannedSpace + size;
            }
            else
            {
                PlannedSpace = PlannedSpace - size;
            }
            m_PrevProjectSize = fsTree.ProjectSize;
            OnPropertyChanged("CurrentUsedSpace");
            OnPropertyChanged("CurrentUsedSpaceStr");
            OnPropertyChanged("CurrentExceededSpace");
            OnPropertyChanged("CurrentExceededSpaceStr");
        }

        /// <summary>
        /// Chooses the tooltip in priority order: a used disc that is not being erased, then a
        /// bootable project, otherwise none. It then re-notifies IsSetPasswordEnabled so its getter
        /// runs again, which may uncheck the option.
        /// </summary>
        private void OnPostUpdateDiscInfo()
        {
            if (_prevNeedErase == false && UsedSpace > 0)
            {
                IsSetPasswordCheckBoxTooltip = Localization.GetString(MessagesId.WRITE_PROTECTED_DISABLED);
            }
            else if (IsBootable == true)
            {
                IsSetPasswordCheckBoxTooltip = Localization.GetString(MessagesId.WRITE_PROTECTED_BOOTABLE_DISABLED);
            }
            else
            {
                IsSetPasswordCheckBoxTooltip = null;
            }

            OnPropertyChanged("IsSetPasswordEnabled");
        }
    }
}
