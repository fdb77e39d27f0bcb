/*
 * Builds a data-disc project for a wizard page. It keeps an engine-side node tree (ProjectTree)
 * and the displayed FSTreeModel (fsTree) in step as items are added, imported, moved, removed,
 * renamed or marked as boot. It also tracks a multi-item selection through SelectedItems,
 * CurrentNode and PreviousNode. SetAdvancedPage reloads or resets the project for the current
 * device; it runs on page show, erase changes, device refreshes and Clear All. Planned disc space
 * moves through ChangeProgress, which hands the update to OnProgressChanged when that is set. File
 * adding and image import start worker threads that hand UI and tree work to the main dispatcher,
 * and MoveNextPageCommandExecute and CanMoveToNextPage check size, file-system and password limits
 * before the wizard advances.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using ObneVik.View.SecondaryWindows;
using JalraLia.NET.Common.Utils.Clases;
using ObneVik.ViewModel.Wizards.Base;
using ObneVik.ViewModel.Wizards.Pages.Base;
using Microsoft.Win32;
using JalraLia.NET.Common.View.SecondaryWindows.DTMessageBox;
using JalraLia.NET.Common.View.SecondaryWindows.WaitDialog;
using ObneVik.Utils;

namespace ObneVik.ViewModel.Wizards.Pages
{
    internal class BurnDataDiscVM : DataAudioDeviceSelectionVM
    {
        #region Constants

        /// <summary>
        /// 2^32 bytes is the hard per-file limit on any file system other than UDF in
        /// MoveNextPageCommandExecute; 2^31 bytes only triggers a yes/no warning there.
        /// </summary>
        private const Int64 SIZE_4GB = 4294967296;
        private const Int64 SIZE_2GB = 2147483648;

        #endregion

        #region Fields

        /// <summary>
        /// Each _isDescending flag holds the direction for the next sort call and is flipped after
        /// every sort, so repeated clicks alternate. The _showDirection flags decide which column's
        /// arrow getter returns an icon instead of null.
        /// </summary>
        private bool _isDescendingName = false;
        private bool _isDescendingSize = false;
        private bool _showDirectionName = false;
        private bool _showDirectionSize = false;
        private bool _isBootable;

        /// <summary>
        /// Built in the constructor over ProjectTree, so both trees describe the same project;
        /// MoveItem and RemoveItem change them side by side.
        /// </summary>
        public FSTreeModel fsTree;
        public readonly EngineLib.ITree ProjectTree;

        /// <summary>
        /// CurrentNode is the focused item. PreviousNode is the anchor for shift-range selection
        /// and is updated only by SelectItem, DeSelectItem's reselect and SelectItemShiftMode's
        /// fallback.
        /// </summary>
        private FSItem _currentNode;
        private FSItem _previousNode;

        /// <summary>
        /// Usually this page itself, passed in by OnShowPage, OnAfterEraseChanged and the
        /// device-refresh handler.
        /// </summary>
        private DeviceInfo _advancedPage;
        /// <summary>
        /// The three _prev fields are snapshots taken at the end of SetAdvancedPage. _prevLabel
        /// feeds the Clear All checks, _prevNeedErase feeds IsProtectDataEnabled and the tooltip,
        /// and _prevDeviceId detects a device change. Starting at "" means a first call with no
        /// device (deviceId "") does not clear the project.
        /// </summary>
        private bool _prevNeedErase;
        private String _prevLabel;
        private String _prevDeviceId = "";
        private bool _allowDrop;

        private ImageSource _smallPageIco;

        /// <summary>
        /// Handed to FSTreeModel in the constructor; the wrapper starts out holding null.
        /// </summary>
        public ObneVik.Utils.Wrapper<FrameworkElement> ElementToReturnFocusTo = new ObneVik.Utils.Wrapper<FrameworkElement>(null);

        #region Button Icons

        // These ImageSource objects are cached to avoid binding to uri every time we need them,
        // since Pack URIs are very slow!
        private readonly ImageSource _sortDescendingIconSource = Application.Current.TryFindResource("Descending") as ImageSource;
        private readonly ImageSource _sortAscendingIconSource = Application.Current.TryFindResource("Ascending") as ImageSource;
        private ImageSource _bootImageCheck;

        #endregion

        #region Commands

        private RelayCommand _createFolderCommand;
        private RelayCommand _addFilesCommand;
        private RelayCommand _importFromImageCommand;
        private RelayCommand _removeCommand;
        private RelayCommand _renameCommand;
        private RelayCommand _clearAllCommand;
        private RelayCommand _markAsBootCommand;

        #endregion

        /// <summary>
        /// Items currently marked. SelectAll and DeSelectAll replace the whole list rather than
        /// editing it, so never keep a reference to an old list instance.
        /// </summary>
        public List<FSItem> SelectedItems = new List<FSItem>();

        #endregion

        #region Properties

        /// <summary>
        /// bSelected marks the single focused item, while IsMarked marks membership in
        /// SelectedItems. The setter moves bSelected from PreviousNode to the new value but leaves
        /// IsMarked alone, so earlier picks stay in the selection.
        /// </summary>
        public FSItem CurrentNode
        {
            get
            {
                return _currentNode;
            }
            set
            {
                if (_currentNode == value)
                {
                    return;
                }
                _currentNode = value;
                OnPropertyChanged("CurrentNode");
                // Setting null only raises one notification and changes no item flags.
                if (_currentNode != null)
                {
                    _currentNode.bSelected = true;
                    if (PreviousNode != null)
                    {
                        PreviousNode.bSelected = false;
                    }
                    OnPropertyChanged("CurrentNode");
                    OnPropertyChanged("IsMarkedAsBoot");
                }
            }
        }

        public FSItem PreviousNode
        {
            get
            {
                return _previousNode;
            }
            set
            {
                if (_previousNode == value)
                {
                    return;
                }
                _previousNode = value;
            }
        }

        public bool AllowDrop
        {
            get
            {
                return _allowDrop;
            }
            set
            {
                _allowDrop = value;
                OnPropertyChanged("AllowDrop");
            }
        }

        public DeviceInfo AdvancedPage
        {
            get
            {
                return _advancedPage;
            }
            set
            {
                _advancedPage = value;
                OnPropertyChanged("AdvancedPage");
            }
        }

        /// <summary>
        /// False when there is no current node; otherwise it reports that node's inline-rename
        /// state.
        /// </summary>
        public Boolean IsTreeInEditMode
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

        public Boolean IsBootable
        {
            get
            {
                return _isBootable;
            }
            // SetNextButtonText and NextButtonStyleKey both branch on IsBootable, so the button
            // text and style are refreshed here together with the protect-data binding.
            set
            {
                if (_isBootable == value)
                {
                    return;
                }
                _isBootable = value;
                OnPropertyChanged("IsBootable");
                OnPropertyChanged("IsProtectDataChecked");
                SetNextButtonText();
                OnPropertyChanged("NextButtonStyle");
            }
        }

        public Visibility VisibilityBootableControls
        {
            get
            {
                // Boot-related controls are collapsed for WriteProtectedData projects only.
                if (Wizard.WizardType == ProjectType.WriteProtectedData)
                {
                    return Visibility.Collapsed;
                }
                return Visibility.Visible;
            }
        }

        public ImageSource BootImageCheck
        {
            get
            {
                return _bootImageCheck;
            }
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

        #endregion

        #region Commands' logic

        public System.Windows.Input.ICommand CreateFolderCommand
        {
            get
            {
                if (_createFolderCommand == null)
                {
                    // Commands are created lazily on first access and then cached for the life of
                    // the page.
                    _createFolderCommand = new RelayCommand(() =>
                    {
                        CreateFolder();
                    });
                }
                return _createFolderCommand;
            }
        }

        /// <summary>
        /// The parent is captured into item before DeSelectAll runs, because DeSelectAll sets
        /// CurrentNode to null. With nothing focused, the folder goes under fsTree.Root[0].
        /// </summary>
        private void CreateFolder()
        {
            FSItem item = fsTree.Root[0];// By default we add a new folderto the root if there is no currently selected to or CDRom.
            if (CurrentNode != null)
            {
                CurrentNode.bSelected = false;
                CurrentNode.IsMarked = false;
                item = CurrentNode;// If a folder or CDRom is currently selected, new folder node will be placed in it
                DeSelectAll();
            }
            // The new folder gets localized string 5172 as its name and starts in edit mode so the
            // user can type a name at once. SelectItem then makes it the focused, marked item.
            FSItem newNode = fsTree.CreateFolder(item, Localization.GetString(5172));
            item.IsExpanded = true;
            newNode.bSelected = true;
            newNode.IsExpanded = true;
            newNode.IsEditing = true;
            SelectItem(newNode);
        }

        public System.Windows.Input.ICommand AddFilesCommand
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

        private void AddFiles()
        {
            // A null collection means the dialog was cancelled. The overload called next does its
            // work on a worker thread, so items may still be arriving after this method returns.
            StringCollection files = ObneVik.Utils.EngineHelper.ShowOpenDialog(BaseApp.langManager.GetString(4042) + "(*.*)|*.*||", BaseApp.langManager.GetString(8367));
            if (files != null)
            {
                AddFiles(files);
            }
            // Drop and Next are re-enabled whether or not files were chosen.
            AllowDrop = true;
            NextIsEnabled = true;
            OnPropertyChanged("NextIsEnabled");
        }

        private Boolean CanAddFiles
        {
            get
            {
                return true;
            }
        }

        public System.Windows.Input.ICommand ImportFromImageCommand
        {
            get
            {
                // Same lazy caching as the other commands, written with the null-coalescing
                // assignment form.
                return _importFromImageCommand ?? (_importFromImageCommand = new RelayCommand(ImportFromImage, () => CanImportFromImage));
            }
        }

        private void ImportFromImage()
        {
            // The filter lists every disc image type except audio ones, and CheckFileExists
            // rejects names that do not exist.
            var openFileDialog = new OpenFileDialog
            {
                Filter = ObneVik.Utils.EngineHelper.GetReadImageMask(Utils.ImagesType.AllDiscImagesExcludeAudio),
                CheckFileExists = true
            };

            // Drop is disabled while the modal dialog is open and turned back on afterwards.
            AllowDrop = false;
            var result = openFileDialog.ShowDialog();

            // ShowDialog returns bool?, and result == true already implies a value is present.
            if (result == true && result != null)
            {
                // The import runs through a separate thread, so this method returns before the
                // tree has been filled.
                OnImageImport(openFileDialog.FileName);
            }

            AllowDrop = true;
            NextIsEnabled = true;
            OnPropertyChanged("NextIsEnabled");
        }

        private Boolean CanImportFromImage
        {
            get
            {
                return true;
            }
        }

        public System.Windows.Input.ICommand RemoveItemCommand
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

        private void RemoveItem()
        {
            // With nothing selected the method returns without asking and without refreshing
            // command states.
            if (SelectedItems.Count == 0)
            {
                return;
            }
            if (DTMessageBox.Show(Wizard.WizardWindow, Localization.GetString(526), MessageBoxButton.YesNo, MessageBoxImage.Question)
                == MessageBoxResult.Yes)
            {
                // The size before deletion is kept so the freed amount can be taken off the
                // planned space afterwards.
                Int64 prevSize = fsTree.ProjectSize;
                // The item to focus afterwards is found from the last selected or marked item in
                // the flattened list. If that item is the last entry, the loop walks backwards to
                // the nearest item that is neither marked nor selected, stopping at index 0.
                // Otherwise the entry right after it is used. Example: [root, A, B, C] with only B
                // marked focuses C, and with only C marked it focuses B.
                FSItem itemToSelect = fsTree.GetAllItems().Last(x => x.bSelected || x.IsMarked); // To select the correct new node to delete
                var itemToSelectIndex = fsTree.GetAllItems().ToList().IndexOf(itemToSelect);
                if (itemToSelectIndex == fsTree.GetAllItems().ToList().Count - 1)
                {
                    while ((itemToSelect.IsMarked || itemToSelect.bSelected) && itemToSelectIndex > 0)
                    {
                        itemToSelectIndex -= 1;
                        itemToSelect = fsTree.GetAllItems().ToList().ElementAt(itemToSelectIndex);
                    }
                    itemToSelect = fsTree.GetAllItems().ToList().ElementAt(itemToSelectIndex);
                }
                else
                {
                    itemToSelect = fsTree.GetAllItems().ToList().ElementAt(itemToSelectIndex + 1);
                }
                // Each marked item is removed from the tree. A boot-marked item first goes through
                // MarkItemAsBoot, and IsBootable then copies that item's flag as it stands after
                // the call.
                var itemsToUnmark = fsTree.GetAllItems(false).Where(item => item.IsMarked).ToList();
                itemsToUnmark.ForEach(item =>
                {
                    if (item.IsMarkedAsBoot)
                    {
                        // Also unmark as boot (remove boot image from image)
                        fsTree.MarkItemAsBoot(item);
                        IsBootable = item.IsMarkedAsBoot;
                    }
                    fsTree.Remove(item);
                });
                fsTree.GetAllItems().ToList()[0].bSelected = false;
                // If the chosen neighbour still exists after removal, it becomes the only
                // selection.
                if (fsTree.GetAllItems().ToList().IndexOf(itemToSelect) >= 0)
                {
                    SelectItem(itemToSelect, true);
                    CurrentNode = itemToSelect;
                }
                else
                {
                    //select upper
                    if (SelectedItems.Count > 0)
                    {
                        // Fallback: a node is picked from the removed list, and the IndexOf check
                        // below then clears focus and selection if that node is no longer in the
                        // tree.
                        CurrentNode = itemsToUnmark.ElementAt(SelectedItems.Count - 1);
                    }
                    // selected item is deleted, so choose something else:
                    if (fsTree.GetAllItems().ToList().IndexOf(CurrentNode) < 0)
                    {
                        CurrentNode = null;
                        DeSelectAll();
                    }
                }
                // prevSize now holds the bytes freed. For example, 700 before and 500 after gives
                // 200, which is subtracted from PlannedSpace because add is false.
                prevSize -= fsTree.ProjectSize;
                ChangeProgress(false, prevSize);
            }
            // Command states are refreshed whether the user answered Yes or No.
            OnCanExecuteButtonsChanged();
        }

        private Boolean CanRemoveItem
        {
            get
            {
                // Allowed for a focused non-root node with a non-empty selection, or for any
                // selection of two or more items, even one that includes the root.
                return (CurrentNode != null && CurrentNode != fsTree.Root[0] && SelectedItems.Count > 0)
                    || (SelectedItems.Count > 1);
            }
        }

        public System.Windows.Input.ICommand RenameItemCommand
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

        private void RenameItem()
        {
            // RenameItem first makes the focused node the only selection, then switches it into
            // inline edit mode.
            if (CurrentNode != null)
            {
                SelectItem(CurrentNode, true);
                CurrentNode.IsEditing = true;
            }
        }

        private Boolean CanRename
        {
            get
            {
                // Needs a focused node and at least one selected item.
                return (CurrentNode != null) && (!(SelectedItems.Count < 1));
            }
        }

        public System.Windows.Input.ICommand ClearAllCommand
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

        private void ClearAll()
        {
            if (DTMessageBox.Show(Wizard.WizardWindow, Localization.GetString(8079), MessageBoxButton.YesNo,
                MessageBoxImage.Question) == MessageBoxResult.Yes)
            {
                // After clearing, SetAdvancedPage reloads device content in Continue mode, or
                // otherwise assigns a fresh label.
                Clear();
                SetAdvancedPage(AdvancedPage);
            }
        }

        private Boolean CanClearAll
        {
            get
            {
                // Clear All is enabled when the project has content or the root label differs from
                // the one saved by the last SetAdvancedPage. ClearAllDisabled returns the
                // opposite.
                var newLabel = fsTree.Root[0].FileName;
                if (ProjectIsChanged() || !(newLabel == _prevLabel))
                {
                    return true;
                }
                return false;
            }
        }

        public System.Windows.Input.ICommand MarkAsBootCommand
        {
            get
            {
                return _markAsBootCommand ?? (_markAsBootCommand = new RelayCommand(MarkAsBoot, CanMarkAsBoot));
            }
        }

        private void MarkAsBoot()
        {
            if (CurrentNode != null)
            {
                // IsBootable copies the node's flag after the call, so it stays correct whether
                // the call marked or unmarked the node.
                fsTree.MarkItemAsBoot(CurrentNode);
                IsBootable = CurrentNode.IsMarkedAsBoot;
            }
        }

        private Boolean CanMarkAsBoot()
        {
            // Only a focused non-root file can be a boot image, and not while password protection
            // is checked.
            return !IsProtectDataChecked
                   && CurrentNode != null
                   && CurrentNode != fsTree.Root[0]
                   && !CurrentNode.isFolder;
        }
        #endregion

        #region Public

        public void SetAdvancedPage(DeviceInfo page)
        {
            // The page is stored even when null; a null page stops here without touching the
            // trees.
            AdvancedPage = page;
            if (page == null)
            {
                return;
            }
            // deviceId stays "" when no physical device is chosen, so leaving the device unset
            // twice does not count as a change.
            String deviceId = "";
            if (AdvancedPage.CurrentPhysicalDevice != null && AdvancedPage.CurrentPhysicalDevice.Value != null)
            {
                deviceId = AdvancedPage.CurrentPhysicalDevice.Value.GetDeviceId();
            }

            WaitDialog.ShowDialogStatic(Localization.GetString(8081));

            // Imported nodes are always dropped first. The whole project, including user-added
            // items, is cleared only when the device differs from the previous call.
            ProjectTree.DeleteAllImported();

            if (_prevDeviceId != deviceId)
            {
                Clear();
            }

            if (AdvancedPage.CurrentProjectContinuationMode == BaseApp.ProjectContinuationMode.Continue
                && AdvancedPage.CurrentPhysicalDevice != null
                && AdvancedPage.CurrentPhysicalDevice.Value != null)
            {
                var mediaMgr = BaseApp.daemonEngine.GetMediaManager();
                // b is passed by reference as the call requires and is not read afterwards.
                Byte b = 0;
                // The replace handler is parented to the wizard window so any name-clash prompt
                // during device import appears over it.
                EngineLib.IReplaceItemEvents pIReplaceEvent = new CReplaceOptions(Wizard.WizardWindow);
                mediaMgr.ImportTreeFromDevice(ProjectTree, AdvancedPage.CurrentPhysicalDevice.Value, pIReplaceEvent, ref b);
                // In Continue mode the root label comes from the label read off the device.
                fsTree.Root[0].FileName = ProjectTree.Label;

                ProjectTree.GetRootNodeList(out var rootNodeList);
                rootNodeList.GetFullSize(out _, out _, out _, out _);
                DisplayTree();
            }
            else
            {
                ProjectTree.DeleteAllImported();
                ProjectTree.GetRootNodeList(out var rootNodeList);
                // Only nodes the user added remain at this point, and their logical size becomes
                // the planned space directly. For example, 300 MB added before switching to a new
                // session gives PlannedSpace = 300 MB.
                rootNodeList.GetFullSize(out var logicalSize, out _, out _, out _);
                PlannedSpace = logicalSize;
                fsTree.Root[0].FileName = fsTree.NewLabel();
                DisplayTree();
            }

            // Snapshots for CanClearAll, IsProtectDataEnabled and device-change detection on the
            // next call.
            _prevLabel = fsTree.Root[0].FileName;
            _prevNeedErase = AdvancedPage.NeedErase;
            _prevDeviceId = deviceId;

            WaitDialog.TryCloseWaitDialog();
        }

        /// <summary>
        /// An empty root list means unchanged. A non-zero full size means changed. A project whose
        /// total is zero still counts as changed if HasPlannedItems finds a zero-size planned node,
        /// such as a single new empty folder.
        /// </summary>
        public bool ProjectIsChanged()
        {
            ProjectTree.GetRootNodeList(out var rootNodeList);
            int i = 0;
            rootNodeList.Count(out i);
            if (i == 0)
            {
                return false;
            }
            Int64 ul = 0;
            Int64 pdisksize = 0;
            UInt32 sectors = 0;
            UInt32 clusters = 0;
            rootNodeList.GetFullSize(out pdisksize, out ul, out sectors, out clusters);
            if (pdisksize != 0)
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
        /// Determines if there are some planned files in disc.
        /// </summary>
        /// <param name="rootNodeList"></param>
        /// <returns></returns>
        private bool HasPlannedItems(EngineLib.INodeList rootNodeList)
        {
            // Depth-first search. A node counts only if it is not burnt, imported or picked up and
            // its logical size is 0; the caller's GetFullSize already covers sized nodes. Child
            // lists are searched even under imported nodes.
            rootNodeList.Count(out var count);
            for (var i = 0; i < count; i++)
            {
                rootNodeList.GetItem(i, out var node);
                if (!node.Burnt && !node.Imported && !node.PickedUp)
                {
                    node.GetSize(out var logicalSize, out _);
                    if (logicalSize == 0)
                    {
                        return true;
                    }
                }
                node.GetNodeList(out var nl);
                if (nl != null && HasPlannedItems(nl))
                {
                    return true;
                }
            }
            return false;
        }

        public bool ClearAllDisabled()
        {
            // ClearAllDisabled applies the same test as CanClearAll with the result inverted.
            var newLabel = fsTree.Root[0].FileName;
            if (ProjectIsChanged() || newLabel != _prevLabel)
            {
                return false;
            }
            return true;
        }

        public override bool CanClose(bool silent)
        {
            var message = Localization.GetString(4056);
            // A changed project prompts unless silent; No keeps the wizard open. Yes or silent
            // clears and closes.
            if (ProjectIsChanged())
            {
                if (!silent && DTMessageBox.Show(Wizard.WizardWindow, message, MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.No)
                {
                    return false;
                }
                Clear();
                return true; // Close wizard
            }

            // An unchanged project is still cleared in New mode; in any other mode it is left as
            // it is.
            if (AdvancedPage != null && AdvancedPage.CurrentProjectContinuationMode == BaseApp.ProjectContinuationMode.New)
            {
                Clear();
            }
            return true; // Close wizard
        }

        public override bool MoveNextPageCommandExecute()
        {
            // Checks run in this order: empty project, capacity, then per-file size. Each failure
            // shows a message and stops the move.
            if (!ProjectIsChanged())
            {
                if (AdvancedPage.IsBurnMode)
                {
                    DTMessageBox.Show(Wizard.WizardWindow, Localization.GetString(8236), MessageBoxButton.OK, MessageBoxImage.Hand);
                    return false;
                }
                DTMessageBox.Show(Wizard.WizardWindow, Localization.GetString(8364), MessageBoxButton.OK, MessageBoxImage.Hand);
                return false;
            }

            // Over capacity stops a burn or USB write outright. When writing an image, the user
            // may accept an oversized image.
            if (ExceededSpace > 0 || !CheckAvailableDiscSpace())
            {
                if (AdvancedPage.IsBurnMode || AdvancedPage.IsUsbMode == true)
                {
                    DTMessageBox.Show(Wizard.WizardWindow, Localization.GetString(4438), MessageBoxButton.OK, MessageBoxImage.Hand);
                    return false;
                }
                var strTooMutch = Localization.GetString(8704);
                // Any exception while formatting, including one caused by a missing target disc
                // type, leaves the plain unformatted text.
                try
                {
                    strTooMutch = String.Format(Localization.GetString(8704), AdvancedPage.ImageTargetDiscType.DisplayName);
                }
                catch (Exception)
                { }
                if (DTMessageBox.Show(Wizard.WizardWindow, strTooMutch, MessageBoxButton.YesNo, MessageBoxImage.Question)
                    == MessageBoxResult.Yes)
                {
                    // Accepting returns true here, which skips the file-size checks, the label
                    // copy and base.MoveNextPageCommandExecute.
                    return true;
                }
                return false;
            }

            var maxFileSize = fsTree.GetMaxFileSize();
            // Outside UDF, a file larger than 4294967296 bytes blocks the move. A file of exactly
            // 4294967296 bytes passes this check but is over the 2 GB threshold, so it gets the
            // warning below.
            if (AdvancedPage.CurrentFileSystem.Value != EngineLib.DiskFileSystemType.fsUDF && maxFileSize > SIZE_4GB)
            {
                DTMessageBox.Show(Wizard.WizardWindow, Localization.GetString(8157), MessageBoxButton.OK, MessageBoxImage.Hand);
                return false;
            }

            String msg = null;
            if (AdvancedPage.CurrentFileSystem.Value != EngineLib.DiskFileSystemType.fsUDF && maxFileSize > SIZE_2GB)
            {
                msg = Localization.GetString(8158);
            }
            if (msg != null && DTMessageBox.Show(Wizard.WizardWindow, msg, MessageBoxButton.YesNo, MessageBoxImage.Question) != MessageBoxResult.Yes)
            {
                return false;
            }

            // The root name may have been edited in the displayed tree, so it is copied into the
            // engine tree before the base step runs.
            ProjectTree.Label = fsTree.Root[0].FileName;
            return base.MoveNextPageCommandExecute();
        }

        protected override void OnAfterEraseChanged()
        {
            OnPropertyChanged("NeedErase");
            // Changing the erase option reloads the project for the device and refreshes
            // _prevNeedErase before the base handler and PostUpdateDiscInfo run.
            SetAdvancedPage(this);
            base.OnAfterEraseChanged();

            if (PostUpdateDiscInfo != null)
            {
                PostUpdateDiscInfo();
            }
        }

        public void Clear()
        {
            // Selection is cleared first, then the engine tree, then the displayed tree. The boot
            // flag and erase snapshot are reset, and planned space is overwritten with 0 through
            // ChangeProgress.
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

            // For EditDataImage the linked options page is cleared too; the cast assumes that page
            // is an EditImageAdvancedOptionsVM.
            if (Wizard.WizardType == ProjectType.EditDataImage && LinkedViewModelVM != null)
            {
                ((EditImageAdvancedOptionsVM)LinkedViewModelVM).Clear();
            }
        }

        public void DisplayTree()
        {
            // Rebuilds the display from the sorted engine tree and empties SelectedItems;
            // CurrentNode is not reset here. The root label always comes from the engine label.
            ProjectTree.SortTree();
            ProjectTree.GetRootNodeList(out var rootNodeList);
            fsTree.RemoveAll();
            SelectedItems.Clear();
            fsTree.DisplayTree(null, rootNodeList);
            fsTree.Root[0].FileName = ProjectTree.Label;
        }

        public void SortTreeBySize()
        {
            // The flag is passed as the direction to apply and flipped only after notifying, so
            // the next click reverses the order. The other column's arrow is hidden.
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

        public void OnImageImport(string fileName)
        {
            // The thread is started and not waited on, so callers continue while the import runs.
            var thread = new System.Threading.Thread(() => OnImageImportThread(fileName));
            thread.Start();
        }

        public void OnImageImportThread(string fileName)
        {
            EngineLib.DiskFileSystemType fileSystem;
            int bAdditionalInfoPresent;
            EngineLib.IMediaManager spMediaManager = null;
            String mainText = null;
            // The wait dialog and media manager are set up on the main dispatcher. Values assigned
            // there (mainText, spMediaManager) are read by the later dispatcher calls, so the code
            // relies on these calls finishing in order.
            ThreadHelper.ExecuteInMainDispatcher(() =>
            {
                mainText = Localization.GetString(8081) + "...";
                WaitDialog.ShowDialogStatic(mainText, null, null, false, true, null);
                spMediaManager = BaseApp.daemonEngine.GetMediaManager();
            });

            // The first attempt uses an empty password; a password prompt appears only if the
            // engine refuses access.
            String bsPassword = String.Empty;
            EngineLib.MediaType mediaType = EngineLib.MediaType.dtMediaTypeUnknown;
            CReplaceOptions replaceOptions = new CReplaceOptions(BaseApp.m_MainWnd);

            ThreadHelper.ExecuteInMainDispatcher(() =>
            {
                if (spMediaManager != null)
                {
                    try
                    {
                        // On UnauthorizedAccessException the user is asked for a password and the
                        // import is retried. A successful retry sets bsPassword to null and a null
                        // answer from the prompt also ends the loop. Any other exception is
                        // swallowed, so the tree is still redisplayed below.
                        spMediaManager.ImportTree(fileName, ProjectTree, bsPassword, replaceOptions, out fileSystem,
                            out bAdditionalInfoPresent, out mediaType);
                    }
                    catch (UnauthorizedAccessException)
                    {
                        WaitDialog.TryCloseWaitDialog();
                        bsPassword = DevicePasswordRequest.RequestPassword();
                        while (bsPassword != null)
                        {
                            ThreadHelper.ExecuteInMainDispatcher(() =>
                            {
                                if (spMediaManager != null)
                                {
                                    try
                                    {
                                        WaitDialog.ShowDialogStatic(mainText, null, null, false, true, null);
                                        spMediaManager.ImportTree(fileName, ProjectTree, bsPassword, replaceOptions, out fileSystem,
                                            out bAdditionalInfoPresent, out mediaType);
                                        bsPassword = null;
                                    }
                                    catch (UnauthorizedAccessException)
                                    {
                                        WaitDialog.TryCloseWaitDialog();
                                        bsPassword = DevicePasswordRequest.RequestPassword();
                                    }
                                }
                            });
                        }
                    }
                    catch (Exception)
                    { }
                }
            });
            ThreadHelper.ExecuteInMainDispatcher(() =>
            {
                // Only the create-data-image wizard takes its target disc type from the imported
                // media family.
                if (Wizard is CreateDataImageWizard)
                {
                    switch (mediaType)
                    {
                        // Unknown media leaves the target type as it was, and any media type not
                        // listed throws ArgumentOutOfRangeException inside this dispatcher action.
                        case EngineLib.MediaType.dtMediaTypeUnknown:
                            break;
                        case EngineLib.MediaType.dtMediaTypeCDROM:
                        case EngineLib.MediaType.dtMediaTypeCD_R:
                        case EngineLib.MediaType.dtMediaTypeCD_RW:
                            AdvancedPage.ImageTargetDiscType = AdvancedPage.AvailableTargetDiscTypes.FirstOrDefault(itdt => itdt.Value == BaseApp.DiscType.CD);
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
                            Int64 projectSize = 0;
                            ThreadHelper.ExecuteInMainDispatcher(() =>
                            {
                                projectSize = fsTree.ProjectSize;
                            });
                            // DVD-family media picks dual-layer DVD when the project is larger
                            // than DVD_4448_MB_IN_BYTES, and single-layer DVD otherwise.
                            if (projectSize > DVD_4448_MB_IN_BYTES)
                            {
                                AdvancedPage.ImageTargetDiscType = AdvancedPage.AvailableTargetDiscTypes.FirstOrDefault(itdt => itdt.Value == BaseApp.DiscType.DVD_DL);
                            }
                            else
                            {
                                AdvancedPage.ImageTargetDiscType = AdvancedPage.AvailableTargetDiscTypes.FirstOrDefault(itdt => itdt.Value == BaseApp.DiscType.DVD);
                            }

                            break;
                        case EngineLib.MediaType.dtMediaTypeBDROM:
                        case EngineLib.MediaType.dtMediaTypeBD_R:
                        case EngineLib.MediaType.dtMediaTypeBD_RE:
                        case EngineLib.MediaType.dtMediaTypeHD_DVD_ROM:
                        case EngineLib.MediaType.dtMediaTypeHD_DVD_RAM:
                        case EngineLib.MediaType.dtMediaTypeHD_DVD_R:
                        case EngineLib.MediaType.dtMediaTypeHD_DVD_RW:
                            AdvancedPage.ImageTargetDiscType = AdvancedPage.AvailableTargetDiscTypes.FirstOrDefault(itdt => itdt.Value == BaseApp.DiscType.BD);
                            break;
                        default: throw new ArgumentOutOfRangeException();
                    }
                }
                DisplayTree();
                // The progress delta is measured against m_PrevProjectSize. For example, 100 MB
                // before and 600 MB after adds 500 MB to the planned space.
                ChangeProgress(true, fsTree.ProjectSize - m_PrevProjectSize);

                // A boot image carried in by the import turns IsBootable on; its absence does not
                // turn it off.
                ProjectTree.GetBootImage(out var boot);
                if (boot != null)
                {
                    IsBootable = true;
                }
            });
            ThreadHelper.ExecuteInMainDispatcher(WaitDialog.TryCloseWaitDialog);
        }

        public ImageSource SortNameDirectionImageSource
        {
            get
            {
                // Returns null when the last sort was by the other column, which hides this arrow.
                if (!_showDirectionName)
                {
                    return null;
                }
                // Descending - downward direction
                return _isDescendingName
                           ? _sortDescendingIconSource
                           : _sortAscendingIconSource;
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
                // Descending - downward direction
                return _isDescendingSize
                           ? _sortDescendingIconSource
                           : _sortAscendingIconSource;
            }
        }

        public FSTreeModel FileSystem
        {
            get
            {
                return fsTree;
            }
        }

        /// <summary>
        /// Baseline for size deltas. AddFiles sets it at the start, and the local path of
        /// ChangeProgress sets it after each update.
        /// </summary>
        private Int64 m_PrevProjectSize;

        /// <summary>
        /// Adds item to root
        /// </summary>
        /// <param name="fileNames"></param>
        public void AddFiles(StringCollection fileNames)
        {
            // Files go under CurrentNode when one is focused, otherwise under fsTree.Root[0]. The
            // file system is passed to fsTree before adding, and a cancellable wait dialog is
            // shown before the worker thread starts.
            m_PrevProjectSize = fsTree.ProjectSize;
            string message = Localization.GetString(523);
            var featureInfo = Localization.GetString(5005);
            fsTree.SetFileSystem(AdvancedPage.CurrentFileSystem.Value);

            WaitDialog.ShowDialogStatic(message, featureInfo, buttonCancel_Click, false);

            var thread = new System.Threading.Thread(() =>
            {
                FSItem root = fsTree.Root[0];
                if (CurrentNode != null)
                {
                    root = CurrentNode;
                }

                AddReplaceResult rslt = AddReplaceResult.NotDefined;
                // The work runs on a worker thread. Sorting the target folder and updating
                // progress are sent to the main dispatcher, and the wait dialog is closed from the
                // worker.
                fsTree.AddFiles(root, fileNames, ref rslt);
                if (root.isFolder)
                {
                    root.IsExpanded = true;
                    ThreadHelper.ExecuteInMainDispatcher(() =>
                    {
                        root.SortByName(false);
                    });
                }
                ThreadHelper.ExecuteInMainDispatcher(() =>
                {
                    ChangeProgress(true, fsTree.ProjectSize - m_PrevProjectSize);
                });

                WaitDialog.TryCloseWaitDialog();
            });
            thread.Start();
        }

        private void buttonCancel_Click(object sender, RoutedEventArgs e)
        {
            // Cancelling only sets WaitDialog.CancelationPending; this page does not read the flag
            // itself.
            WaitDialog.CancelationPending = true;
        }

        /// <summary>
        /// Moves items to folder.
        /// </summary>
        /// <param name="sources">The items to move.</param>
        /// <param name="target">An item to which items are moved.</param>
        public void MoveItem(List<FSItem> sources, FSItem target)
        {
            // target - node, where items are moved
            EngineLib.INodeList nl;
            // Items are moved into the target's own node list, or into the root list when the
            // target has no engine node.
            if (target.fsItem != null)
            {
                target.fsItem.GetNodeList(out nl);
            }
            else
            {
                ProjectTree.GetRootNodeList(out nl);
            }
            if (nl != null)
            {
                // rslt starts as None, so the first clash always asks. A ReplaceAll or LeaveAll
                // answer then applies to every later clash without asking again.
                var rslt = AddReplaceResult.None;
                EngineLib.INode bln;
                foreach (var node in sources)
                {
                    nl.FindNode(node.fsItem.Name, out bln);
                    if (bln != null)
                    {
                        // A clashing folder is renamed to a unique name and moved as well, so the
                        // two folders' contents are never merged.
                        if (node.fsItem.Type == EngineLib.NodeType.dtFolder)
                        {
                            // rename node if the name is taken:
                            node.FileName = ObneVik.Utils.EngineHelper.GetUniqueFolderName(nl, node.FileName);
                        }
                        else
                        {
                            switch (rslt)
                            {
                                case AddReplaceResult.ReplaceAll:
                                case AddReplaceResult.LeaveAll:
                                    break;
                                default:
                                    rslt = AddReplaceDialog.Show(Wizard.WizardWindow, node.FileName, false);
                                    break;
                            }
                            if (rslt == AddReplaceResult.None)
                            {
                                // This break leaves the foreach, so a dismissed dialog stops all
                                // remaining sources from moving.
                                break;
                            }
                            if (rslt == AddReplaceResult.Leave || rslt == AddReplaceResult.LeaveAll)
                            {
                                // Leave or LeaveAll skips only this source; it stays where it was.
                                continue;
                            }
                            foreach (var item in target.Children)
                            {
                                if (item.fsItem == bln)
                                {
                                    target.Children.Remove(item);
                                    // The loop exits right after the removal, so Children is not
                                    // enumerated again after it has been changed. The clashing
                                    // engine node is then deleted so the move can take its place.
                                    break;
                                }
                            }
                            ProjectTree.DeleteNode(bln);
                        }
                    }
                    // Both trees are moved together to keep the displayed tree matching the engine
                    // tree. Afterwards the target becomes the only selected, focused node.
                    ProjectTree.MoveNode(node.fsItem, nl);
                    fsTree.MoveNode(node, target);
                }
                DeSelectAll();
                target.bSelected = true;
                CurrentNode = target;
            }
        }

        #endregion

        #region Private

        /// <summary>
        /// Only Remove, Rename and Clear All are refreshed here; the other commands keep their
        /// CanExecute state until refreshed elsewhere.
        /// </summary>
        public void OnCanExecuteButtonsChanged()
        {
            ((RelayCommand)RemoveItemCommand).OnCanExecuteChanged();
            ((RelayCommand)RenameItemCommand).OnCanExecuteChanged();
            ((RelayCommand)ClearAllCommand).OnCanExecuteChanged();
        }

        public override void SetNextButtonText()
        {
            // Precedence: a locked wizard first, then a protected or bootable project, then
            // non-bootable BurnData, then the base text.
            if (!Wizard.IsWizardUnlocked)
            {
                _nextButtonText.TranslationId = 9120; //Proceed
                return;
            }
            if (Wizard.WizardType == ProjectType.WriteProtectedData || IsBootable)
            {
                _nextButtonText.TranslationId = 8459; // "Burn boot disc"
                return;
            }
            if (Wizard.WizardType == ProjectType.BurnData && !IsBootable)
            {
                _nextButtonText.TranslationId = 8479; //"Proceed without boot image or MBR"
                return;
            }
            base.SetNextButtonText();
        }

        protected override string NextButtonStyleKey
        {
            get
            {
                // Orange matches the case where the button text warns about going on without a
                // boot image; every other case is green.
                if (Wizard.WizardType == ProjectType.BurnData && !IsBootable)
                {
                    return "ButtonOrange";
                }
                return "ButtonGreen";
            }
        }

        public void SelectAll()
        {
            // Replaces SelectedItems with every item GetAllItems(true) returns, marks them all and
            // focuses the first one, or null if the list is empty.
            SelectedItems = fsTree.GetAllItems(true).ToList();
            SelectedItems.ForEach(item => item.IsMarked = true);
            CurrentNode = SelectedItems.FirstOrDefault();
            OnCanExecuteButtonsChanged();
        }

        public void DeSelectAll(bool resetCurrentNode = true)
        {
            // The list is reused as scratch space to clear the mark, focus and edit flags on every
            // item, then emptied. Passing false keeps CurrentNode for shift-range selection.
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

        public void DeSelectItem(FSItem item)
        {
            if (item != null)
            {
                // Unfocuses and unmarks the item, then reselects PreviousNode, which adds
                // PreviousNode to SelectedItems again; a null PreviousNode does nothing.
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

        public void SelectItem(FSItem item, Boolean isSingleSelection = false)
        {
            if (item == null)
            {
                return;
            }
            // DeSelectAll sets CurrentNode to null, so in single-selection mode PreviousNode is
            // not moved forward below.
            if (isSingleSelection)
            {
                DeSelectAll();
            }

            // Example: selecting A and then B without single mode leaves PreviousNode = A, still
            // marked but without bSelected, and B as CurrentNode with both flags set.
            if(PreviousNode != null)
            {
                PreviousNode.bSelected = false;
            }

            if(CurrentNode != null)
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

        public void SelectOrDeselectItem(FSItem item)
        {
            if (item != null)
            {
                // Ctrl-click toggle. Deselecting clears the item's flags and list entry but leaves
                // CurrentNode and PreviousNode unchanged.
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

        public void SelectItemShiftMode(FSItem item, Boolean ctrlShiftSelectionMode = false)
        {
            // Shift-clicking the anchor itself makes it the only selection, so the range walk
            // below always has two distinct ends.
            if (PreviousNode == item)
            {
                SelectItem(item, true);
                return;
            }
            if (!ctrlShiftSelectionMode)
            {
                // A plain shift-click replaces the selection; ctrl+shift adds the range to the
                // existing one. CurrentNode is kept in both cases.
                DeSelectAll(false);
            }

            if (PreviousNode == null)
            {
                // With no anchor, the second entry of the flattened list is used, or the first
                // when the list has only one entry.
                var allItems = fsTree.GetAllItems().ToList();
                if (allItems.Count > 1)
                {
                    PreviousNode = allItems[1];
                }
                else
                {
                    PreviousNode = allItems[0];
                }
            }

            Boolean isFirstItem = false;

            // The setter moves bSelected to the clicked item, but PreviousNode is not changed, so
            // further shift-clicks extend from the same anchor.
            CurrentNode = item;
            CurrentNode.bSelected = true;

            // Marks the items between the clicked item and the anchor, in flattened order,
            // starting at whichever comes first. Example: [root, A, B, C, D] with anchor B and a
            // click on D marks B, C and D, then returns at D.
            foreach (var child in fsTree.GetAllItems())
            {
                if (!isFirstItem && (child == item || child == PreviousNode))
                {
                    isFirstItem = true;

                    child.IsMarked = true;
                    if (!SelectedItems.Contains(child))
                    {
                        SelectedItems.Add(child);
                    }
                    continue;
                }

                if (isFirstItem)
                {
                    child.IsMarked = true;

                    if (!SelectedItems.Contains(child))
                    {
                        SelectedItems.Add(child);
                    }

                    if (child == item || child == PreviousNode)
                    {
                        return;
                    }
                }
            }
        }

        public bool CheckAvailableDiscSpace()
        {
            // Uses a strict comparison, so PlannedSpace exactly equal to MaxSpace counts as not
            // fitting.
            return PlannedSpace < MaxSpace;
        }

        private void ChangeProgress(bool add, Int64 size, bool owerwrite = false)
        {
            // When OnProgressChanged is set, it gets the whole update and m_PrevProjectSize is not
            // refreshed here. Otherwise overwrite wins over add, and add wins over subtract. For
            // example, Clear's call (false, 0, true) sets PlannedSpace to 0.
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
                PlannedSpace += size;
            }
            else
            {
                PlannedSpace -= size;
            }
            m_PrevProjectSize = fsTree.ProjectSize;
            OnPropertyChanged("CurrentUsedSpace");
            OnPropertyChanged("CurrentUsedSpaceStr");
            OnPropertyChanged("CurrentExceededSpace");
            OnPropertyChanged("CurrentExceededSpaceStr");
        }

        /// <summary>
        /// Arguments are add, size and overwrite, in the same order ChangeProgress receives them.
        /// </summary>
        public System.Action<Boolean, Int64, Boolean> OnProgressChanged;

        #endregion

        #region IDeviceInfo Members

        public Boolean IsBurnMode
        {
            get
            {
                // Reads and writes AdvancedPage directly, so AdvancedPage must be set before this
                // is used.
                return AdvancedPage.IsBurnMode;
            }
            set
            {
                AdvancedPage.IsBurnMode = value;
            }
        }

        public Boolean IsUsbMode
        {
            get
            {
                return AdvancedPage.IsUsbMode;
            }
        }

        public Boolean IsProtectDataChecked
        {
            get
            {
                return _isProtectDataChecked;
            }
            set
            {
                if (_isProtectDataChecked == value)
                {
                    return;
                }
                _isProtectDataChecked = value;
                OnPropertyChanged("IsProtectDataChecked");
            }
        }

        public Boolean IsProtectDataEnabled
        {
            get
            {
                // Enabled only for a non-bootable project where erase was chosen at the last
                // SetAdvancedPage or the disc has no used space, for example a blank disc with
                // UsedSpace 0.
                return !IsBootable
                    && (_prevNeedErase || UsedSpace <= 0);
            }
        }

        private String _isProtectedDisabledTooltip;
        public String IsProtectedDisabledTooltip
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
                OnPropertyChanged("IsProtectedDisabledTooltip");
            }
        }

        private String _password;
        public String Password
        {
            get => _password;
            set
            {
                if (_password == value) return;

                // Next-button availability depends on the password fields, so NextIsEnabled is
                // re-raised on every change.
                _password = value;
                OnPropertyChanged("Password");
                OnPropertyChanged("NextIsEnabled");
            }
        }

        private String _passwordConfirm;
        public String PasswordConfirm
        {
            get => _passwordConfirm;
            set
            {
                if (_passwordConfirm == value) return;

                _passwordConfirm = value;
                OnPropertyChanged("PasswordConfirm");
                OnPropertyChanged("NextIsEnabled");
            }
        }

        private Boolean _isProtectDataChecked;

        private void OnPostUpdateDiscInfo()
        {
            // Tooltip precedence matches the two conditions of IsProtectDataEnabled: used space
            // without erase first, then a bootable project, otherwise no tooltip. The enabled
            // state is re-raised after the tooltip is set.
            if (!_prevNeedErase && UsedSpace > 0)
            {
                IsProtectedDisabledTooltip = Localization.GetString(8694);
            }
            else if (IsBootable)
            {
                IsProtectedDisabledTooltip = Localization.GetString(8693);
            }
            else
            {
                IsProtectedDisabledTooltip = null;
            }
            OnPropertyChanged("IsProtectDataEnabled");
        }

        #endregion

        public override void OnShowPage()
        {
            // The tree is reloaded for the current device before the panel, disc info and status
            // are refreshed; the base handler runs last.
            SetAdvancedPage(this);
            if (AdvancedPage != null)
            {
                AdvancedPage.AdvancedPanelFireVisibilityPropertiesChanged();
                if (AdvancedPage.PostUpdateDiscInfo != null)
                {
                    AdvancedPage.PostUpdateDiscInfo();
                }
            }

            SetDiscInfoStatus();
            RefreshDeviceGraphicalInfo();
            base.OnShowPage();
        }

        public override void OnHidePage()
        {
            base.OnHidePage();
        }

        public override bool CanMoveToNextPage(bool resetErrorState = true, bool notifyLinkedModel = true)
        {
            // While the wizard is neither unlocked nor fully unlocked, the page always allows
            // moving on without checking anything.
            if (!Wizard.IsWizardUnlocked && !Wizard.FullyUnlocked)
                return true;

            // With protection checked, an empty password is reported before a mismatch, each with
            // its own message id and icon, and the base checks are skipped.
            if (IsProtectDataChecked)
            {
                // Prevent empty password
                if (String.IsNullOrEmpty(Password))
                {
                    ErrorText.TranslationId = 4706; // An empty password is forbidden;
                    ErrorMessageImage = MessageBoxImage.Exclamation;
                    return false;
                }

                // Check if password and confirmation match
                if (Password != PasswordConfirm)
                {
                    ErrorText.TranslationId = 4201; // "The password and its confirmation don't match";
                    ErrorMessageImage = MessageBoxImage.Hand;
                    return false;
                }
            }

            return base.CanMoveToNextPage(resetErrorState, notifyLinkedModel);
        }

        #region Ctor

        public BurnDataDiscVM(DTWizardBase wizard, Boolean isBurnMode = true, Boolean isEditMode = false) : base(wizard, isBurnMode, isEditMode)
        {
            AllowDrop = true;
            // ProjectTree must exist first because fsTree is built over it.
            ProjectTree = BaseApp.daemonEngine.CreateFilesTree();
            fsTree = new FSTreeModel(ProjectTree, Wizard.WizardWindow, ElementToReturnFocusTo);

            if (Wizard.WizardType == ProjectType.BurnData)
            {
                PageName.TranslationId = 8899; //; "Burn data disc";
                SmallPageIco = Application.Current.TryFindResource("IcoSmallBurnData") as ImageSource;
                // For BurnData the tooltip is set once here and the handler is then registered so
                // later disc-info updates refresh it.
                OnPostUpdateDiscInfo();
                PostUpdateDiscInfo = OnPostUpdateDiscInfo;
            }
            else if (Wizard.WizardType == ProjectType.WriteProtectedData)
            {
                PageName.TranslationId = 8850; // "Data disc with password";
                SmallPageIco = Application.Current.TryFindResource("IcoSmallWriteProtectedData") as ImageSource;
            }
            else
            {
                PageName.TranslationId = 8890; // "Edit image with data disc";
                SmallPageIco = Application.Current.TryFindResource("IcoSmallEditImage") as ImageSource;
            }

            if (Wizard.WizardType == ProjectType.EditDataImage)
            {

                // EditDataImage already got 8890 in the else branch above; this replaces the name
                // but keeps the edit-image icon.
                PageName.TranslationId = 9030; //"Edit data image";
            }

            if (Wizard.WizardType == ProjectType.BurnData ||
                Wizard.WizardType == ProjectType.WriteProtectedData)
            {
                // Burn and protected-data pages reload the project through SetAdvancedPage
                // whenever the device list is refreshed.
                ObneVik.Utils.EventAggregator.OnDevicesRefreshed += () => { SetAdvancedPage(this); };
            }
        }

        #endregion
    }
}
