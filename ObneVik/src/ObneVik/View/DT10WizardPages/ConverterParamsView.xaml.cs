/*
 * Code-behind that turns user actions on the converter page into calls on the ConverterParamsVM
 * held in DataContext. Source images come either from a multi-select open-file dialog or from a
 * drop, where dropped folders are walked recursively. A background thread hands each candidate
 * path to the view model one at a time on the UI dispatcher while a wait dialog is shown. The
 * destination folder, password boxes, list selection and deletion, and advanced-panel toggles are
 * forwarded directly. Most handlers cast DataContext, so it must be a ConverterParamsVM before
 * they run.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Threading;
using System.Windows.Threading;
using System.Collections.Specialized;
using ObneVik.ViewModel.Wizards.Pages;
using ObneVik.Utils;
using ObneVik.View.Controls;
using ObneVik.View.SecondaryWindows;
using Microsoft.Win32;
using DotNetCommon.Utils;
using JalraLia.NET.Common.Utils;
using JalraLia.NET.Common.View.SecondaryWindows.WaitDialog;

namespace ObneVik.View.DT10WizardPages
{
    /// <summary>
    /// Interaction logic for ConverterParamsView.xaml
    /// </summary>
    public partial class ConverterParamsView : UserControl
    {
        public ConverterParamsView()
        {
            InitializeComponent();
        }

        #region Drag and Drop Images

        private void lvSourceImageFile_PreviewDragOver(object sender, DragEventArgs e)
        {
            // While the main window owns another window or a file dialog is open, the drag shows
            // the no-drop cursor, so nothing can be dropped behind a modal dialog.
            if ((BaseApp.m_MainWnd.OwnedWindows.Count != 0)
                || BaseApp.bFileDialogOpened
                )
            {
                e.Effects = DragDropEffects.None;
                e.Handled = true;
                return;
            }

            e.Effects = DragDropEffects.Copy;
            e.Handled = true;
        }

        private void lvSourceImageFile_PreviewDrop(object sender, DragEventArgs e)
        {
            WaitDialog.ShowDialogStatic(Localization.GetString(523));
            // The dropped paths are read here on the UI thread, before the worker starts.
            StringCollection strCollection = ((DataObject)e.Data).GetFileDropList();

            // Scanning and validation run off the UI thread so large folders don't freeze the
            // page, but every view-model assignment is marshalled back to the main dispatcher.
            Thread loadingThread = new Thread(() => {

                foreach (var strData in strCollection) {
                    // An entry that passes validation is assigned as is. Anything else is treated
                    // as a possible folder, and each file under it is validated on its own. For
                    // example, dropping folder F holding x.iso and subfolder S holding y.iso
                    // assigns S\y.iso, then F\x.iso.
                    if (Validators.ValidateDragNDropImage(strData))
                    {
                        Action act = () => { _dataContext.ImagePath = strData; };
                        ThreadHelper.ExecuteInMainDispatcher(act, true);
                    }
                    else
                    {
                        StringCollection folderCollection = AddImagesFromFolder(strData);

                        foreach (var str in folderCollection)
                        {
                            if (Validators.ValidateDragNDropImage(str))
                            {
                                Action act = () => { _dataContext.ImagePath = str; };
                                ThreadHelper.ExecuteInMainDispatcher(act, true);
                            }
                        }
                    }
                }

              
                // Runs only after every dropped entry, including whole folder trees, has been
                // processed.
                WaitDialog.TryCloseWaitDialog();
            });

            loadingThread.Start();
        }

        /// <summary>
        /// Returns the full paths of all files under strData at any depth. Subfolders are gathered
        /// before the folder's own files, so deeper files come first. A path that is not an
        /// existing directory, such as a plain file that failed validation, yields an empty
        /// collection.
        /// </summary>
        private StringCollection AddImagesFromFolder(string strData) {

            StringCollection stringCollection = new StringCollection();

            DirectoryInfo dir = new DirectoryInfo(strData);

            if (dir.Exists)
            {
                List<FileInfo> files = new List<FileInfo>();
                List<DirectoryInfo> subDir = new List<DirectoryInfo>();
                try
                {
                    files = dir.GetFiles().ToList();
                    subDir = dir.GetDirectories().ToList();
                }
                catch (UnauthorizedAccessException)
                {
                    // A folder that cannot be read contributes no files.
                    return stringCollection;
                }

                foreach (DirectoryInfo item in subDir)
                {
                    var colSubFolder = AddImagesFromFolder(item.FullName);
                    foreach (var str in colSubFolder) { stringCollection.Add(str); }
                }

                foreach (FileInfo item in files)
                {
                    stringCollection.Add(item.FullName);
                }
            }

            return stringCollection;
        }

        private void DestinationImageBrowseButton_Click(object sender, RoutedEventArgs e)
        {
            // The dialog opens at the current destination. Cancelling leaves the destination
            // unchanged.
            System.Windows.Forms.FolderBrowserDialog folderDialog = new System.Windows.Forms.FolderBrowserDialog();
            folderDialog.SelectedPath = _dataContext.DestinationImagePath;

            if ( folderDialog.ShowDialog() == System.Windows.Forms.DialogResult.OK ) {
                _dataContext.DestinationImagePath = folderDialog.SelectedPath;
            }
            folderDialog.Dispose();
        }

        private void SourceImageBrowseButton_Click(object sender, RoutedEventArgs e)
        {
            OpenFileDialog openDialog = new OpenFileDialog();
            // This flag is what the drag-over handler checks. It is cleared as soon as the dialog
            // closes, even while the loading thread may still be running.
            BaseApp.bFileDialogOpened = true;
            openDialog.Filter = EngineHelper.GetReadImageMask(ImagesType.AllDiscImages);
            openDialog.CheckFileExists = true;
            openDialog.Multiselect = true;

            if(openDialog.ShowDialog() == true)
            {
                WaitDialog.ShowDialogStatic(Localization.GetString(523));
            
                // Dispatcher.Invoke waits for each assignment, so the selected files reach the
                // view model one by one in dialog order.
                Thread loadingThread = new Thread(() => {
                    foreach (var name in openDialog.FileNames) {
                        Application.Current.Dispatcher.Invoke(new Action(() => { _dataContext.ImagePath = name; }));
                    }
                    WaitDialog.TryCloseWaitDialog();
                });
                loadingThread.Start();
            }
            BaseApp.bFileDialogOpened = false;
        }

        /// <summary>
        /// Re-reads DataContext on every use. A DataContext of another type makes the cast throw,
        /// which is why several handlers check for null first.
        /// </summary>
        private ConverterParamsVM _dataContext
        {
            get { return (ConverterParamsVM)this.DataContext; }
        }

        private void lvSourceImageFiles_KeyDown(object sender, KeyEventArgs e)
        {
            // Handle Delete Item.
            if (e.Key == Key.Delete)
            {
                // Focus goes back to the list so that repeated Delete presses keep acting on it.
                if (this.DataContext != null) {
                    _dataContext.RemoveItem();
                    lvSourceImageFiles.Focus();
                }
            }
        }

        private void DeleteItem_Click(object sender, RoutedEventArgs e)
        {
            _dataContext.RemoveItem();
            lvSourceImageFiles.Focus();
        }

        private void lvSourceImageFiles_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Keeps the view model's selection in step with the list on every change, including
            // the clear done on mouse down.
            if(this.DataContext != null) _dataContext.Select(this.lvSourceImageFiles.SelectedItems);
        }

        #endregion

        #region Left Advanced Panel

        /// <summary>
        /// The advanced-panel handlers hold no state of their own and just forward the click to the
        /// matching view-model change.
        /// </summary>
        private void AddToIC_MouseLeftButtonUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            _dataContext.IsAddToICEnabled = !_dataContext.IsAddToICEnabled;
        }

        private void ChangePassword_MouseLeftButtonUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            _dataContext.IsSetPasswordChecked = !_dataContext.IsSetPasswordChecked;
        }

        private void SplitSize_MouseLeftButtonUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            _dataContext.IsSplitFileChecked = !_dataContext.IsSplitFileChecked;
        }

        private void ClearSectors_MouseLeftButtonUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            _dataContext.IsClearSectorsChecked = !_dataContext.IsClearSectorsChecked;
        }
        #endregion

        #region Image Files List

        private void lvSourceImageFiles_PreviewMouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            // Clearing before the list handles the click makes a plain left click replace the
            // selection instead of adding to it.
            lvSourceImageFiles.SelectedItems.Clear();
        }

        private void lvSourceImageFiles_ContextMenuOpening(object sender, ContextMenuEventArgs e)
        {
            // Suppresses the context menu when nothing is selected, so Delete is offered only with
            // a selection.
            if (lvSourceImageFiles.SelectedItems.Count == 0)
            {
                e.Handled = true;
            }
        }
        #endregion     

        #region Password

        private void tbPassword_PasswordChanged(object sender, System.Windows.RoutedEventArgs e)
        {
            if(this.DataContext != null)
            {
                // The whole password text is pushed on every change. The confirmation goes to a
                // separate property.
                _dataContext.Password = tbPassword.Password;
            }
        }

        private void tbPassword_PasswordConfirmationChanged(object sender, System.Windows.RoutedEventArgs e)
        {
            if (this.DataContext != null)
            {
                _dataContext.PasswordConfirm = tbPasswordConfirm.Password;
            }
        }

        /// <summary>
        /// Wired to both Checked and Unchecked, so any toggle empties both boxes. Clearing a
        /// non-empty box raises PasswordChanged, which pushes the empty value. An already empty box
        /// raises no event, so its handler is called directly. Either way, the view model ends with
        /// empty values.
        /// </summary>
        private void chkProtectWithPassword_Checked(object sender, System.Windows.RoutedEventArgs e)
        {
            if (tbPassword.Password != string.Empty)
            {
                tbPassword.Password = string.Empty;
            }
            else
            {
                tbPassword_PasswordChanged(null, null);
            }

            if (tbPasswordConfirm.Password != string.Empty)
            {
                tbPasswordConfirm.Password = string.Empty;
            }
            else
            {
                tbPassword_PasswordConfirmationChanged(null, null);
            }
        }
        #endregion
    }
}
