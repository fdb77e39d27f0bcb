/*
 * Collects the source of a backup task: either a local folder, which is checked for existence and
 * read rights and can carry a list of excluded subfolders, or a category and files on a network
 * device. Device work is asynchronous. Requests go out through
 * BaseDSServiceApp.networkDeviceManager, and replies return through the
 * IFileTransferBackupCreationEvents callbacks. Each callback drops events for other devices and
 * then runs its UI work on the main dispatcher. Existing task names are cached whenever the page
 * is initialized or reloaded, so a duplicate name can be rejected before moving on. While the
 * device is initializing task creation, WaitingForAuthorization blocks the Next step, and many
 * device errors close the wizard and return to the backup page.
 */
using JalraLia.NET.Common.Localization;
using JalraLia.NET.Common.Utils;
using JalraLia.NET.Common.Utils.Attributes.Validation;
using JalraLia.NET.Common.Utils.Clases;
using JalraLia.NET.Common.View.SecondaryWindows.DTMessageBox;
using JalraLia.NET.Common.View.SecondaryWindows.WaitDialog;
using DotNetCommon.App;
using DotNetCommon.FSExplorer;
using DotNetCommon.Structs;
using DotNetCommon.Utils;
using DotNetCommon.Utils.FileTransfer;
using DotNetCommon.ViewModel.Base;
using DotNetCommon.ViewModel.Wizards.Base;
using ObneVik.ViewModel.Wizards.Base;
using ObneVik.Utils;
using ObneVik.ViewModel.ImageCatalog;
using ObneVik.ViewModel.ImageCatalog.Items;
using ObneVik.ViewModel.ImageCatalog.Items.Base;
using ObneVik.ViewModel.NetworkDevices;
using ObneVik.ViewModel.NetworkDevices.Base;
using ObneVik.ViewModel.NetworkDeviceFiles.Base;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using System.Windows;
using System.Windows.Input;
using ElriNex;
using FileTransfer;

namespace ObneVik.ViewModel.Wizards.Pages
{
    /// <summary>
    /// Implements IDisposable so that the registration with the FileTransferHelper singleton and
    /// the device categories can be released; the IFSExplorerContainingVM side is met by exposing
    /// FSExplorerTransportForVM.
    /// </summary>
    public class BackupSourceVM : DTWizardPageBaseVM, IFSExplorerContainingVM, IFileTransferBackupCreationEvents, IDisposable
    {
        private string _sourcePath = null;
        /// <summary>
        /// This class only resets it to null, in SetInitialValues and LoadFieldStates; other code
        /// may set it through TmpNetworkEditSourcePath.
        /// </summary>
        private string _tmp_networkEditSourcePath = null;
        /// <summary>
        /// Starts false; CanMoveToNextPage sets it from the local directory check, and OnShowPage
        /// resets it to true.
        /// </summary>
        private bool _isSourcePathValid = false;

        private FSExplorerTransportForVM _fSExplorerTransportForVM = null;

        /// <summary>
        /// Cleared to null whenever the page is initialized or its field states are reloaded;
        /// nothing in this class reads it.
        /// </summary>
        public string TaskGUID;

        /// <summary>
        /// Static, so every instance shares it: SaveFieldStates stores the current selection, and
        /// LoadFieldStates looks it up again by its Value in a freshly filled list.
        /// </summary>
        private static ViewModelItem<NetDeviceCategory> saved_selectedCategory = null;

        private BackupTypeVM _backupTypeVM;
        private bool _isAllFiles;
        private bool _isChooseFiles;
        /// <summary>
        /// Filled only by OnBackupCategoriesGot; while it is empty, OnShowPage asks the device for
        /// categories.
        /// </summary>
        private ObservableCollection<ViewModelItem<NetDeviceCategory>> _netDeviceCategories = new ObservableCollection<ViewModelItem<NetDeviceCategory>>();
        private ViewModelItem<NetDeviceCategory> _selectedCategory;
        /// <summary>
        /// True from OnBackupCreationInitStarted until OnBackupCreationInitFinished or OnHidePage;
        /// while it is set, CanMoveToNextPage refuses and shows a wait message.
        /// </summary>
        private bool _waitingForAuthorization;

        private RelayCommand<BaseNetDeviceFileVM> _openFolder;
        private RelayCommand _browseSourcePath;

        public BackupTypeVM BackupTypeVM
        {
            get => _backupTypeVM;
            set => SetProperty(ref _backupTypeVM, value);
        }

        public bool IsNetworkDeviceTarget
        {
            // Reads straight through to BackupTypeVM, so that property must be assigned before the
            // view binds; the constructor re-raises it on each backup-source-device change event.
            get => BackupTypeVM.IsNetworkDeviceTarget;
        }

        /// <summary>
        /// When non-null, OnShowPage skips registering for backup creation events and OnHidePage
        /// skips removing the registration, so the two stay paired.
        /// </summary>
        public BaseBackupItem EditableBackupItem { get; set; }

        public string TmpNetworkEditSourcePath
        {
            get => _tmp_networkEditSourcePath;
            set
            {
                if (_tmp_networkEditSourcePath == value)
                    return;
                _tmp_networkEditSourcePath = value;
                OnPropertyChanged("TmpNetworkEditSourcePath");
            }
        }

        public string SourcePath
        {
            get => _sourcePath;
            set
            {
                // SetProperty returns true only when the value actually changes, so NextIsEnabled
                // is re-evaluated only then.
                if ( SetProperty(ref _sourcePath, value, "SourcePath"))
                {
                    OnPropertyChanged("NextIsEnabled");
                }
            }
        }

        public bool IsSourcePathValid
        {
            get => _isSourcePathValid;
            set
            {
                if (_isSourcePathValid == value)
                    return;
                _isSourcePathValid = value;
                OnPropertyChanged("IsSourcePathValid");
            }
        }

        public FSExplorerTransportForVM FSExplorerTransportForVM
        {
            get => _fSExplorerTransportForVM;
            set
            {
                if (_fSExplorerTransportForVM == value)
                    return;
                _fSExplorerTransportForVM = value;
                OnPropertyChanged("FSExplorerTransportForVM");
            }
        }

        public bool IsAllFiles
        {
            get => _isAllFiles;
            set
            {
                if (_isAllFiles == value)
                    return;
                // IsAllFiles and IsChooseFiles are separate flags and neither setter clears the
                // other; each raises the same set of visibility and NextIsEnabled notifications,
                // because CanMoveToNextPage reads IsChooseFiles.
                _isAllFiles = value;
                OnPropertyChanged("IsAllFiles");
                OnPropertyChanged("IsChooseFilesAndNetDeviceFilesListVisible");
                OnPropertyChanged("IsNetDeviceFilesListVisible");
                OnPropertyChanged("NextIsEnabled");
            }
        }

        public bool IsChooseFiles
        {
            get => _isChooseFiles;
            set
            {
                if (_isChooseFiles == value)
                    return;
                _isChooseFiles = value;
                OnPropertyChanged("IsChooseFiles");
                OnPropertyChanged("IsChooseFilesAndNetDeviceFilesListVisible");
                OnPropertyChanged("IsNetDeviceFilesListVisible");
                OnPropertyChanged("NextIsEnabled");
            }
        }

        /// <summary>
        /// False when no network device is selected, because the null-conditional chain falls back
        /// to false.
        /// </summary>
        public bool IsPhoneNetworkBackup => BackupTypeVM.SelectedNetworkDevice?.IsMobileDevice ?? false;

        public bool IsChooseFilesAndNetDeviceFilesListVisible => IsChooseFiles && IsNetDeviceFilesListVisible;

        public bool IsNetDeviceFilesListVisible
        {
            get
            {
                // The ?. chain makes Type nullable here, so a missing category or value hides the
                // list; gallery-like categories never show it either.
                if (SelectedCategory?.Value?.Type == null)
                    return false;
                return !SelectedCategory.Value.IsGalleryLike;
            }
        }

        public Localizable SelectUnselectAllLocalizable
        {
            // Shows no text without a category, the SelectingAll text when the category reports
            // all its files selected, and SelectAll otherwise.
            get => SelectedCategory == null ?
                        new Localizable() :
                        SelectedCategory.Value.IsAllFilesSelected ? 
                                new Localizable(DTLocalization.msgID.SelectingAll) : 
                                new Localizable(DTLocalization.msgID.SelectAll);
        }

        public ObservableCollection<ViewModelItem<NetDeviceCategory>> NetDeviceCategories
        {
            get => _netDeviceCategories;
            set => SetProperty(ref _netDeviceCategories, value);
        }

        public ViewModelItem<NetDeviceCategory> SelectedCategory
        {
            get => _selectedCategory;
            set
            {
                // The old item is captured before SetProperty overwrites the field, so its files
                // can still be deselected afterwards.
                var oldCategory = _selectedCategory;
                if (SetProperty(ref _selectedCategory, value, "SelectedCategory"))
                {
                    if (oldCategory != null)
                    {
                        // remove only if category is changed (selectedCategory here is for the previous set)
                        foreach (var oldFile in oldCategory.Value.Files)
                            oldFile.IsSelected = false;
                    }
                    if (_selectedCategory != null)
                    {
                        // Runs the new category's select/unselect-all command with no parameter as
                        // soon as it becomes current.
                        _selectedCategory?.Value.SelectUnselectAllCommand.Execute(null);
                        // Resets the opened location to the category root: the category name as
                        // display path, then CategoryPath and CategoryFormattedPath, the same
                        // triple OpenFolder builds for subfolders.
                        _selectedCategory.Value.OpenedPath = new NetworkDevicePath(_selectedCategory.Value.Name.Value, _selectedCategory.Value.CategoryPath, _selectedCategory.Value.CategoryFormattedPath);
                    }
                    OnPropertyChanged("IsNetDeviceFilesListVisible");
                    OnPropertyChanged("IsChooseFilesAndNetDeviceFilesListVisible");
                    OnPropertyChanged("SelectUnselectAllLocalizable");
                    OnPropertyChanged("NextIsEnabled");

                    // Fired last, after all dependent properties have been re-raised.
                    EventAggregator.FireBackupSourceCategoryChanged();
                }
            }
        }

        /// <summary>
        /// Lets code outside this class re-raise NextIsEnabled when state this class does not track
        /// changes, such as a file being picked.
        /// </summary>
        public void UpdateNextIsEnabled()
        {
            OnPropertyChanged("NextIsEnabled");
        }

        /// <summary>
        /// Counterpart of UpdateNextIsEnabled for the select-all caption, whose value depends on
        /// IsAllFilesSelected of the current category.
        /// </summary>
        public void UpdateSelectUnselectAllLocalizable()
        {
            OnPropertyChanged("SelectUnselectAllLocalizable");
        }

        public bool WaitingForAuthorization
        {
            get => _waitingForAuthorization;
            set
            {
                if (SetProperty(ref _waitingForAuthorization, value, "WaitingForAuthorization"))
                {
                    OnPropertyChanged("NextIsEnabled");
                }
            }
        }

        public ICommand OpenFolderCommand
        {
            // Created on first access and then reused, so every binding gets the same command
            // instance.
            get => _openFolder ?? (_openFolder = new RelayCommand<BaseNetDeviceFileVM>(OpenFolder));
        }

        private void OpenFolder(BaseNetDeviceFileVM file)
        {
            // Folder navigation is ignored with no category, in the contacts category and in
            // gallery-like categories, so only folder-style categories can be browsed.
            if (SelectedCategory?.Value == null || SelectedCategory.Value.Type == eFSCategory.FSCategoryContacts || SelectedCategory.Value.IsGalleryLike)
                return;
            if (BackupTypeVM.SelectedNetworkDevice != null)
            {
                try
                {
                    string openingPath;
                    // When both formatted paths exist, the category's formatted prefix is replaced
                    // by its display name. For example, a category "Photos" with
                    // CategoryFormattedPath "/sdcard/DCIM" and a file at "/sdcard/DCIM/Camera"
                    // gives "Photos/Camera". Replace changes every occurrence of the prefix, not
                    // only the leading one.
                    if (!String.IsNullOrWhiteSpace(SelectedCategory.Value.CategoryFormattedPath) && !String.IsNullOrWhiteSpace(file.FormattedPath))
                    {
                        openingPath = file.FormattedPath.Replace(SelectedCategory.Value.CategoryFormattedPath, SelectedCategory.Value.Name.Value);
                    }
                    else
                    {
                        // Without formatted paths, the raw device path is shown unchanged.
                        openingPath = file.Path;
                    }

                    // The opened path is set before the request so the location display updates at
                    // once; the folder contents arrive later in OnRequestFoldersFinished, which
                    // replaces the category's Files.
                    SelectedCategory.Value.OpenedPath = new NetworkDevicePath(
                                                                 openingPath,
                                                                 file.Path,
                                                                 file.FormattedPath);
                    
                    // Passes the device id, the folder to list and the category root;
                    // OnRequestFoldersStarted shows a wait dialog while the listing is produced.
                    BaseDSServiceApp.networkDeviceManager.RequestFolders(BackupTypeVM.SelectedNetworkDevice.Device.Id,
                                                                                 file.Path,
                                                                                 SelectedCategory.Value.CategoryPath);
                }
                catch (COMException e)
                {
                    // A COMException from the service manager is treated everywhere in this class
                    // as the service having stopped.
                    BaseDSServiceApp.OnServiceStopped();
                }
            }
        }

        public ICommand BrowseSourcePathCommand
        {
            get => _browseSourcePath ?? (_browseSourcePath = new RelayCommand(BrowseSourcePath));
        }

        private void BrowseSourcePath()
        {
            // The folder dialog opens at the current SourcePath.
            var newPath = DSUtils.BrowseFolder(SourcePath);
            // Clearing first makes the next assignment a real change, so bindings and
            // NextIsEnabled refresh even when the dialog returns the same path.
            SourcePath = "";
            SourcePath = newPath;
        }

        public BackupSourceVM(DTWizardBase wizard) : base(wizard)
        {
            // initialize FSExplorerTransportForVM
            FSExplorerTransportForVM = new FSExplorerTransportForVM();
            // Watches the transport so NextIsEnabled follows tree refreshes and each new tree view
            // gets a cancel handler.
            FSExplorerTransportForVM.PropertyChanged += FsExplorerTransportForVMOnPropertyChanged;

            // Subscribed with a method, so Dispose can remove it by reference later.
            EventAggregator.OnBackupSourceDeviceChanged += HandleBackupSourceDeviceChanged;
        }

        private void HandleBackupSourceDeviceChanged()
        {
            OnPropertyChanged(nameof(IsNetworkDeviceTarget));
        }

        public void Dispose()
        {
            // Suppressing finalization is done here because the managed cleanup has just run.
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        private bool disposed = false;

        protected virtual void Dispose(bool disposing)
        {
            // Makes repeated Dispose calls, and a finalizer after Dispose, do nothing.
            if (disposed)
                return;
            if (disposing)
            {
                // Removing the handler from the FileTransferHelper singleton stops device
                // callbacks from reaching this page; each category is then disposed, skipping null
                // entries.
                FileTransferHelper.Instance.RemoveBackupCreationEventHandler(this);
                EventAggregator.OnBackupSourceDeviceChanged -= HandleBackupSourceDeviceChanged;
                foreach (var item in NetDeviceCategories)
                    item?.Value?.Dispose();
            }

            // With disposing false, as from the finalizer, nothing is released and only the flag
            // is set.
            disposed = true;
        }

        // Use C# destructor syntax for finalization code.
        ~BackupSourceVM()
        {
            // Simply call Dispose(false).
            Dispose(false);
        }

        private void FsExplorerTransportForVMOnPropertyChanged(
            object s,
            System.ComponentModel.PropertyChangedEventArgs e)
        {
            // A refresh in progress blocks CanMoveToNextPage, so Next must be re-evaluated
            // whenever the flag flips.
            if (e.PropertyName == nameof(FSExplorerTransportForVM.IsTreeRefreshing))
            {
                OnPropertyChanged(nameof(NextIsEnabled));
            }
            else if (e.PropertyName == nameof(FSExplorerTransportForVM.FSExplorerTreeView))
            {
                // Each replacement tree view gets its own handler, so a cancelled initialization
                // of the tree clears the chosen source path.
                FSExplorerTransportForVM.FSExplorerTreeView.OnInitReinitCancelled += (sender, args) =>
                {
                    SourcePath = "";
                };
            }
        }

        public override void SetInitialValues()
        {
            base.SetInitialValues();
            // Task names are reloaded from the service before a name is chosen, so the suggestion
            // avoids tasks created since the last visit.
            CacheBackupTasks();
            // Starts from the fixed default in GetTaskName and asks for a name not already among
            // the cached task names.
            TaskName = DSUtils.GetUniqueNameForList(_allTaskNames.ToList(), GetTaskName());
            SourcePath = null;
            TmpNetworkEditSourcePath = null;
            TaskGUID = null;
        }

        protected override void LoadFieldStates()
        {
            base.LoadFieldStates();
            CacheBackupTasks();
            TaskName = DSUtils.GetUniqueNameForList(_allTaskNames.ToList(), GetTaskName());
            TaskGUID = null;
            SourcePath = null;
            TmpNetworkEditSourcePath = null;
            // Restores the previously saved category by comparing Values with ==; if no item
            // matches, the selection becomes null.
            SelectedCategory = NetDeviceCategories.FirstOrDefault(item => item.Value == saved_selectedCategory?.Value);
        }

        public override void SaveFieldStates()
        {
            base.SaveFieldStates();
            // Stores the whole item in the static field so that a later instance can restore the
            // selection.
            saved_selectedCategory = SelectedCategory;
        }

        public override void OnShowPage()
        {
            base.OnShowPage();
            // Setting false and then true forces a change notification even if the flag was
            // already true, which clears any invalid-path state shown from a previous visit.
            IsSourcePathValid = false;
            IsSourcePathValid = true;
            // Every time the page is shown, it starts in all-files mode.
            IsAllFiles = true;

            if (BackupTypeVM.SelectedNetworkDevice != null)
            {
                // Events are registered only for new tasks; OnHidePage removes the registration
                // under the same condition.
                if (EditableBackupItem == null)
                    FileTransferHelper.Instance.AddBackupCreationEventHandler(this);

                // Categories are requested only once per instance; the reply is handled in
                // OnBackupCategoriesGot.
                if (NetDeviceCategories.Count == 0)
                {
                    try
                    {
                        BaseDSServiceApp.networkDeviceManager.RequestBackupCategories(
                                    BackupTypeVM.SelectedNetworkDevice.Device.Id);
                    }
                    catch (COMException e)
                    {
                        BaseDSServiceApp.OnServiceStopped();
                        // Leaving here skips setting the wizard title, because the service is
                        // being treated as stopped.
                        return;
                    }
                }

                // A device backup uses the singular Source title, and a local folder uses Sources.
                Wizard.WizardNameLocalizable = new Localizable(DTLocalization.msgID.Source);
            }
            else
            {
                Wizard.WizardNameLocalizable = new Localizable(DTLocalization.msgID.Sources);
            }
        }

        public override void OnHidePage()
        {
            base.OnHidePage();
            // Mirrors the registration condition of OnShowPage. Moving on to the progress page,
            // the page stays registered and the wizard finishes the creation there, so the answer
            // reaches OnBackupTaskCreationFinished.
            if (BackupTypeVM.SelectedNetworkDevice != null && EditableBackupItem == null && !BaseApp.NextPressed)
                FileTransferHelper.Instance.RemoveBackupCreationEventHandler(this);
            if (BackupTypeVM.SelectedNetworkDevice != null && !BaseApp.NextPressed)
            {
                try
                {
                    // Every other time the page is hidden, the service is told that task creation
                    // on this device is finished; a COMException is not acted on here.
                    BaseDSServiceApp.networkDeviceManager.FinishBackupTaskCreation(BackupTypeVM.SelectedNetworkDevice.Device.Id);
                }
                catch (COMException e)
                {
                }
            }
            // Any wait dialog opened by the device callbacks is closed, and the authorization wait
            // is cleared, so returning to the page starts clean.
            WaitDialog.TryCloseWaitDialog();
            WaitingForAuthorization = false;
        }

        public override bool CanMoveToNextPage(bool resetErrorState = true, bool notifyLinkedModel = true)
        {
            // The checks run in order: authorization wait, source selection, folder tree refresh,
            // duplicate name, then the base checks. The first failure sets the error text and
            // returns false.
            if (WaitingForAuthorization)
            {
                ErrorMessageImage = MessageBoxImage.Information;
                ErrorText.TranslationName = DTLocalization.msgID.WarningWaitForAuthorization;
                return false;
            }
            if (BackupTypeVM.IsNetworkDeviceTarget)
            {
                // A device source needs a category whose SelectedFiles list exists.
                if (SelectedCategory?.Value?.SelectedFiles == null)
                    return false;
                // An empty selection fails only in choose-files mode for a non-gallery category,
                // so all-files mode and gallery-like categories pass with nothing picked.
                if (!SelectedCategory.Value.IsGalleryLike && SelectedCategory.Value.SelectedFiles.Count == 0 && IsChooseFiles)
                    return false;
            }
            else
            {
                // A local source must pass the directory check; the result is mirrored into
                // IsSourcePathValid for the view.
                if (!WizardPageValidations.IsDirectoryPathParamsValidAndExists(this, true, SourcePath))
                {
                    IsSourcePathValid = false;
                    return false;
                }
                IsSourcePathValid = true;
            }

            if (FSExplorerTransportForVM.IsTreeRefreshing)
            {
                ErrorMessageImage = MessageBoxImage.Information;
                ErrorText.TranslationName = DTLocalization.msgID.WarningWaitForFoldersToBeLoaded;
                return false;
            }
            // The typed name is trimmed before lookup, so " Backup task " collides with "Backup
            // task". The HashSet uses the default comparer, so the lookup is case-sensitive.
            if (_allTaskNames != null && _allTaskNames.Contains(_taskName.Trim()))
            {
                ErrorMessageImage = MessageBoxImage.Error;
                ErrorText.TranslationName = DTLocalization.msgID.ErrorBackupNameExists_title;
                ErrorDescription.TranslationName = DTLocalization.msgID.ErrorBackupNameExists_description;
                return false;
            }
            return base.CanMoveToNextPage(resetErrorState, notifyLinkedModel);
        }
        

        public override bool MoveNextPageCommandExecute()
        {
            // Read rights are checked only for local folders, and only when Next is executed;
            // returning false keeps the wizard on this page.
            if (!BackupTypeVM.IsNetworkDeviceTarget && !DSUtils.CheckUserReadRights(SourcePath))
            {
                return false;
            }
            return base.MoveNextPageCommandExecute();
        }

        public override bool MovePrevPageCommandExecute()
        {
            // Finishing task creation is queued on the main dispatcher, while the move back runs
            // right away on this call.
            ThreadHelper.ExecuteInMainDispatcher(() =>
            {
                if (BackupTypeVM.IsNetworkDeviceTarget && BackupTypeVM.SelectedNetworkDevice != null)
                {
                    try
                    {
                        BaseDSServiceApp.networkDeviceManager.FinishBackupTaskCreation(BackupTypeVM.SelectedNetworkDevice.Device.Id);
                    }
                    catch(COMException e)
                    {
                        BaseDSServiceApp.OnServiceStopped();
                    }
                }
            }, false);
            return base.MovePrevPageCommandExecute();
        }

        public string GetExceptionFoldersInbase64()
        {
            // Each excluded path is base64-encoded and followed by ';'. For example, two folders
            // give "A;B;" with A and B being their encodings, and SetExceptionFoldersInbase64
            // reverses this.
            StringBuilder sb = new StringBuilder("");
            foreach (string fileFolder in FSExplorerTransportForVM.GetExceptedFileFolders())
            {
                sb.Append(EngineHelper.StrToBase64(fileFolder) + ";");
            }

            // When the source is a whole volume, for example "D:\" where GetPathRoot returns the
            // same string, "D:\System Volume Information" is also excluded. The plain
            // concatenation relies on the root already ending with a separator.
            if ((string.Compare(Path.GetPathRoot(_sourcePath), _sourcePath, StringComparison.OrdinalIgnoreCase) == 0))
            {
                string systemVolumeInfoPath = _sourcePath + "System Volume Information";
                sb.Append(EngineHelper.StrToBase64(systemVolumeInfoPath) + ";");
            }
            return sb.ToString();
        }

        public void SetExceptionFoldersInbase64(string bsSourceExceptions)
        {
            // A null list leaves the current exclusions untouched.
            if (bsSourceExceptions == null) return;
            List<string> exceptedFileFolders = new List<string>();
            string[] buf = bsSourceExceptions.Split(';');
            foreach (string str in buf)
            {
                // Empty pieces, such as the one after the final ';', are skipped.
                if (!string.IsNullOrWhiteSpace(str))
                    exceptedFileFolders.Add(EngineHelper.Base64ToStr(str));
            }

            FSExplorerTransportForVM.SetExceptionFolders(exceptedFileFolders);
        }

        internal void CloseWizard()
        {
            // Sends a fixed wizard identifier as the changed-wizard event, then reports this
            // wizard's type as closed before switching the catalog to the backup page.
            EventAggregator.FireWizardChanged("IC");

            EventAggregator.FireWizardClosed(Wizard.WizardType.ToString());
            CatalogListViewModel.Instance.ShowBackupPage();
        }

        public void OnBackupCreationInitStarted(string devId)
        {
            // Events for any device other than the selected one are ignored.
            if (BackupTypeVM.SelectedNetworkDevice?.Device.Id != devId)
                return;

            ThreadHelper.ExecuteInMainDispatcher(() =>
            {
                // The dialog offers to continue the transfer in the background; choosing that
                // finishes task creation on the service, closes the dialog and closes the wizard.
                WaitDialog.ShowDialogStatic(DTLocalization.GetString(DTLocalization.msgID.FilesHaveBeenTransferedAlready),
                                            DTLocalization.GetString(DTLocalization.msgID.ContinueFilesTransferInBackground),
                                            new Action(() =>
                                            {
                                                // Finish saving in the background
                                                try
                                                {
                                                    BaseDSServiceApp.networkDeviceManager.FinishBackupTaskCreation(BackupTypeVM.SelectedNetworkDevice.Device.Id);
                                                }
                                                catch (COMException e)
                                                {
                                                    BaseDSServiceApp.OnServiceStopped();
                                                }
                                                
                                                WaitDialog.TryCloseWaitDialog();
                                                CloseWizard();
                                            }));
            });

            // Set on the calling thread right after the dialog is queued; it blocks Next until
            // OnBackupCreationInitFinished or OnHidePage clears it.
            WaitingForAuthorization = true;
        }

        public void OnBackupCreationInitFinished(string devId, string devName, int err)
        {
            if (BackupTypeVM.SelectedNetworkDevice?.Device.Id != devId)
                return;

            ThreadHelper.ExecuteInMainDispatcher(() =>
            {
                // Success and cancellation need no action here. Any other error closes the dialog,
                // shows the error, rewinds the wizard to its first page and closes it. For a full
                // or read-only device, the device list is refreshed first.
                switch ((FileTransfer.DTError)err)
                {
                    case FileTransfer.DTError.FT_SUCCESS:
                        {
                            break;
                        }
                    case FileTransfer.DTError.FT_OPERATION_CANCELLED:
                        break;
                    default:
                        {
                            WaitDialog.TryCloseWaitDialog();
                            DTMessageBox.Show(FileTransferHelper.GetErrorText((FileTransfer.DTError)err, devName),
                                MessageBoxButton.OK);
                            Wizard.MoveFirstCommand.Execute(null);
                            if (((FileTransfer.DTError)err == FileTransfer.DTError.FT_NOT_ENOUGH_SPACE) ||
                                ((FileTransfer.DTError)err == FileTransfer.DTError.FT_NETWORK_DEVICE_IS_READONLY)
                            )
                            {
                                BackupTypeVM.RefreshDevicesCommand.Execute(null);
                            }
                            CloseWizard();
                            break;
                        }
                }
            });

            // Cleared on the calling thread whatever the result, for the selected device only.
            WaitingForAuthorization = false;
        }

        public void OnBackupCategoriesGot(string devID, TFTCategoriesList catList, int err)
        {
            if (BackupTypeVM.SelectedNetworkDevice?.Device.Id != devID)
                return;
            ThreadHelper.ExecuteInMainDispatcher(() =>
            {
                // Any error shows a message naming the device and closes the whole wizard.
                if (err != (int)FileTransfer.DTError.FT_SUCCESS)
                {
                    DTMessageBox.Show(FileTransferHelper.GetErrorText((FileTransfer.DTError)err, BackupTypeVM?.SelectedNetworkDevice?.Device.Name),
                        MessageBoxButton.OK);
                    CloseWizard();
                }
                else
                {
                    // The list is rebuilt from scratch on each reply, so repeated replies do not
                    // duplicate categories.
                    NetDeviceCategories.Clear();

                    SerializableMap socketMap = new SerializableMap();
                    socketMap.LoadMap(catList.bsCatList);

                    // The reply holds a "count" entry plus one entry per category, keyed "0" to
                    // "count-1".
                    socketMap.GetValue("count", out string strCount);
                    int count = 0;
                    try
                    {
                        // A non-numeric count is caught and leaves count at 0, so no categories
                        // are added.
                        count = Convert.ToInt32(strCount);
                    }
                    catch (Exception ex) { }
                    for (int i = 0; i < count; i++)
                    {
                        socketMap.GetValue(i.ToString(), out string catString);
                        if (!String.IsNullOrEmpty(catString))
                        {
                            SerializableMap catMap = new SerializableMap();
                            catMap.LoadMap(catString);
                            NetDeviceCategory category = FileTransferUtils.ParseNetworkDeviceCategory(catString, BackupTypeVM.SelectedNetworkDevice.Device);
                            // VPA and backup-task categories are never offered as sources.
                            if (category.Type != eFSCategory.FSCategoryVPA && category.Type != eFSCategory.FSCategoryBackupTask)
                            {
                                var categoryVM = new ViewModelItem<NetDeviceCategory>(category.Name.Value, category);
                                NetDeviceCategories.Add(categoryVM);
                                // The first accepted category becomes the selection if none exists
                                // yet, which also runs the selection side effects.
                                if (SelectedCategory == null)
                                    SelectedCategory = categoryVM;
                            }
                        }
                    }

                    if (NetDeviceCategories.Count > 0)
                    {
                        // A selection left over from an earlier list is not among the new items
                        // after Clear, so it is replaced with the first category.
                        if (SelectedCategory == null || !NetDeviceCategories.Any(item => item == SelectedCategory))
                            SelectedCategory = NetDeviceCategories[0];
                    }

                    WaitDialog.TryCloseWaitDialog();
                }
            });
        }

        /// <summary>
        /// The page takes no action when task creation starts; it only has to satisfy the event
        /// interface.
        /// </summary>
        public void OnBackupTaskCreationStarted(string devId, string devName)
        {
        }

        public void OnBackupTaskCreationFinished(string devId, int err)
        {
            // The wait dialog is closed for any device before the device filter runs.
            ThreadHelper.ExecuteInMainDispatcher(() => 
            {
                WaitDialog.TryCloseWaitDialog();
            }, true);

            if (BackupTypeVM.SelectedNetworkDevice?.Device.Id != devId)
                return;
            // The answer to the finish asked on the progress page is the last one a hidden page hears.
            if (Wizard.CurrentPage?.Model != this)
                FileTransferHelper.Instance.RemoveBackupCreationEventHandler(this);

            ThreadHelper.ExecuteInMainDispatcher(() =>
            {
                // While authorization is pending, a failure only warns (silently on cancel), and
                // an AUTHORIZATION_OTHER error also rewinds to the first page. Otherwise success
                // closes the wizard.
                if (WaitingForAuthorization)
                {
                    switch ((FileTransfer.DTError)err)
                    {
                        case FileTransfer.DTError.FT_SUCCESS:
                            {
                                break;
                            }
                        default:
                            {
                                string caption = new Localizable(DTLocalization.msgID.Warning).Value;
                                if ((FileTransfer.DTError)err != FileTransfer.DTError.FT_OPERATION_CANCELLED)
                                    DTMessageBox.Show(FileTransferHelper.GetErrorText((FileTransfer.DTError)err, BackupTypeVM.SelectedNetworkDevice.Name),
                                                        caption, MessageBoxButton.OK);
                                if ((FileTransfer.DTError)err == FileTransfer.DTError.FT_AUTHORIZATION_OTHER)
                                {
                                    Wizard.MoveFirstCommand.Execute(null);
                                }
                                break;
                            }
                    }
                }
                else
                {
                    switch ((FileTransfer.DTError)err)
                    {
                        case FileTransfer.DTError.FT_SUCCESS:
                            CloseWizard();
                            break;
                        default:
                            {
                                string caption = new Localizable(DTLocalization.msgID.Warning).Value;
                                string text = FileTransferHelper.GetErrorText((FileTransfer.DTError)err, BackupTypeVM?.SelectedNetworkDevice?.Device.Name);
                                // For a full device, the three-button box decides the next step:
                                // Yes moves on to the next page, No closes the wizard, and any
                                // other result, including the default Cancel, leaves the page as
                                // it is.
                                if ((FileTransfer.DTError)err == FileTransfer.DTError.FT_NOT_ENOUGH_SPACE)
                                {
                                    MessageBoxResult result = DTMessageBox.Show(Application.Current.MainWindow, text, caption, MessageBoxButton.YesNoCancel, MessageBoxImage.None,"", false,0,MessageBoxResult.Cancel,
                                        DTLocalization.GetString(DTLocalization.msgID.Backup),
                                        DTLocalization.GetString(DTLocalization.msgID.Finish),
                                        DTLocalization.GetString(DTLocalization.msgID.ViewFreeSpace));
                                    if (result == MessageBoxResult.Yes)
                                        Wizard.MoveToNextPage(false);
                                    else if (result == MessageBoxResult.No)
                                        CloseWizard();
                                }
                                else if ((FileTransfer.DTError)err != FileTransfer.DTError.FT_OPERATION_CANCELLED)
                                    DTMessageBox.Show(text, caption, MessageBoxButton.OK);
                                // This authorization error closes the wizard after its message has
                                // been shown.
                                if ((FileTransfer.DTError)err == FileTransfer.DTError.FT_AUTHORIZATION_OTHER)
                                {
                                    CloseWizard();
                                }
                                break;
                            }
                    }
                }
            });
        }

        public void OnRequestFoldersStarted(string devId)
        {
            // Other devices' folder requests are ignored.
            if (BackupTypeVM.SelectedNetworkDevice?.Device.Id != devId)
                return;
            ThreadHelper.ExecuteInMainDispatcher(() =>
            {
                // The dialog's action rewinds the wizard to its first page on the main dispatcher.
                WaitDialog.ShowDialogStatic(DTLocalization.GetString(DTLocalization.msgID.ObtainingFoldersFromNetworkDevice),
                                            DTLocalization.GetString(DTLocalization.msgID.YouMayResumeFilesTransferProcessInSpy),
                                            new Action(() =>
                                            {
                                                ThreadHelper.ExecuteInMainDispatcher(() =>
                                                {
                                                    try
                                                    {
                                                        Wizard.MoveFirstCommand.Execute(null);
                                                    }
                                                    catch(COMException e)
                                                    {
                                                        BaseDSServiceApp.OnServiceStopped();
                                                    }
                                                });
                                            }));
            });
        }

        public void OnRequestFoldersFinished(string devId, TFSList list, int err)
        {
            ThreadHelper.ExecuteInMainDispatcher(() =>
            {
                // The dialog from OnRequestFoldersStarted is closed for any device, before the
                // device filter runs.
                WaitDialog.TryCloseWaitDialog();
            }, true);

            if (BackupTypeVM.SelectedNetworkDevice?.Device.Id != devId)
                return;

            ThreadHelper.ExecuteInMainDispatcher(() =>
            {
                switch ((FileTransfer.DTError)err)
                {
                    case FileTransfer.DTError.FT_SUCCESS:
                        {
                            // Without a current category, the listing is dropped.
                            if (SelectedCategory?.Value?.Files == null)
                                return;

                            // The reply's parent and structure strings become file items, which
                            // are sorted by category type, stored and pushed to the linked view.
                            var files = FileTransferUtils.ParseNetDeviceFiles(SelectedCategory.Value, list.bsParent, list.bsStructure);
                            SelectedCategory.Value.Files = FileTransferUtils.SortNetworkFiles(SelectedCategory.Value.Type, files);
                            SelectedCategory.Value._linkedView?.OnUpdatedContent();
                            
                            break;
                        }
                    // On this error, the category root is requested again, using CategoryPath as
                    // both the folder and the root.
                    case FileTransfer.DTError.FT_READONLY_LOOP_FAILURE: 
                        {
                            try
                            {
                                BaseDSServiceApp.networkDeviceManager.RequestFolders(BackupTypeVM.SelectedNetworkDevice.Device.Id,
                                                                                             SelectedCategory.Value.CategoryPath,
                                                                                             SelectedCategory.Value.CategoryPath);
                            }
                            catch (COMException e)
                            {
                                BaseDSServiceApp.OnServiceStopped();
                            }
                            break;
                        }
                    case FileTransfer.DTError.FT_OPERATION_DISABLED:
                        {
                            DTMessageBox.Show(FileTransferHelper.GetErrorText(((FileTransfer.DTError)err), BackupTypeVM.SelectedNetworkDevice.Device.Name));
                            // After the message, the first category is selected, which runs the
                            // SelectedCategory setter's reset and deselection steps.
                            SelectedCategory = NetDeviceCategories[0];
                            break;
                        }
                    default:
                        {
                            DTMessageBox.Show(FileTransferHelper.GetErrorText(((FileTransfer.DTError)err), BackupTypeVM.SelectedNetworkDevice.Device.Name));
                            // Any other error shows the message and rewinds the wizard to its
                            // first page.
                            Wizard.MoveFirstCommand.Execute(null);
                            break;
                        }
                }
            }, true);
        }

        /// <summary>
        /// The attribute carries the prompt and empty-name messages for TaskName; each real change
        /// re-raises NextIsEnabled.
        /// </summary>
        [zRequired(DTLocalization.msgID.PleaseNameThisTask, DTLocalization.msgID.NameCantBeEmpty)]
        public string TaskName
        {
            get => _taskName;
            set
            {
                if ( SetProperty(ref _taskName, value, "TaskName") )
                {
                    OnPropertyChanged("NextIsEnabled");
                }
            }
        }

        /// <summary>
        /// Null until CacheBackupTasks first runs, which is why CanMoveToNextPage checks it for
        /// null.
        /// </summary>
        private HashSet<string> _allTaskNames;
        private string _taskName;
        private SortableObservableCollection<BaseBackupItem> _backupTasks;


        private void CacheBackupTasks()
        {
            // Fresh collections on each call, so names of deleted tasks do not linger.
            _allTaskNames = new HashSet<string>();
            _backupTasks = new SortableObservableCollection<BaseBackupItem>();
            try
            {
                var backupTasks = BaseDSServiceApp.networkDeviceManager.GetBackupTasks();
                var parsedTasks = FileTransferUtils.ParseBackupTasks(backupTasks);
                foreach (var task in parsedTasks)
                {
                    // The HashSet ignores a repeated name, so duplicate task names on the service
                    // count once.
                    _allTaskNames.Add(task.bsName);
                    _backupTasks.Add(new NetworkBackupItem(task));
                }
            }
            catch (COMException e)
            {
                // On a COMException, the collections keep whatever was added before the failure.
                BaseDSServiceApp.OnServiceStopped();
            }
        }

        private string GetTaskName()
        {
            // The default base name is fixed and not localized; SetInitialValues and
            // LoadFieldStates make it unique.
            return "Backup task";
        }
    }
}
