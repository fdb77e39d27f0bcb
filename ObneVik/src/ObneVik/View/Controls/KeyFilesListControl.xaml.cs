/*
 * Collects key file paths into the view model's observable collection from two sources, a file
 * drop and the browse dialog. Both sources add paths on a worker thread while a wait dialog is
 * shown. Each add is sent back to the UI dispatcher, because the list view is bound to that
 * collection. Dropped folders are expanded recursively. The list view's selection is mirrored into
 * the view model, which removes the recorded entries when the user presses Delete, picks the
 * Remove menu item or clicks the Remove button. Drag-over refuses drops while the main window owns
 * other windows or the file dialog flag is set.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Collections.ObjectModel;
using Microsoft.Win32;
using ObneVik.ViewModel.SecondaryWindows;
using System.Collections.Specialized;
using ObneVik.ViewModel;
using ObneVik.View.SecondaryWindows;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using ObneVik.Utils;
using VisualTreeHelperExt = JalraLia.NET.Common.Utils.VisualTreeHelperExt;
using System.Linq;
using JalraLia.NET.Common.Utils;
using JalraLia.NET.Common.View.SecondaryWindows.WaitDialog;

namespace ObneVik.View.Controls
{
    /// <summary>
    /// Interaction logic for KeyFilesListControl.xaml
    /// View of KeyFilesList user control
    /// </summary>
    public partial class KeyFilesListControl : UserControl
    {
        /// <summary>
        /// This is null if the data context is replaced by another type; the constructor sets it,
        /// so the handlers rely on it being present.
        /// </summary>
        private KeyFilesListControlVM _dataContext { get { return DataContext as KeyFilesListControlVM; } }
        public KeyFilesListControl()
        {
            InitializeComponent();
            DataContext = new KeyFilesListControlVM();
        }

        /// <summary>
        /// Returns the view model's own collection instance, so callers see entries added after the
        /// call.
        /// </summary>
        public ObservableCollection<string> GetKeyFilesListCollection()
        {
            return _dataContext.KeyFilesItemsControlCollection;
        }
        private void lvKeyFileControl_PreviewDragOver(object sender, DragEventArgs e)
        {
            // Shows the no-drop cursor while a secondary window or the browse dialog is open.
            if (BaseApp.m_MainWnd.OwnedWindows.Count != 0 || BaseApp.bFileDialogOpened)
            {
                e.Effects = DragDropEffects.None;
                e.Handled = true;
                return;
            }
            e.Effects = DragDropEffects.Copy;
            e.Handled = true;
        }

        private void lvKeyFileControl_PreviewDrop(object sender, DragEventArgs e)
        {
            WaitDialog.ShowDialogStatic(Localization.GetString(523), null, null);
            // Paths are copied out on the UI thread, so the worker thread only touches this string
            // collection.
            var strCollection = ((DataObject)e.Data).GetFileDropList();
            Thread t = new Thread(delegate ()
            {
                foreach (string strData in strCollection)
                {
                    // A path that passes the validator is added unchanged; any other path is
                    // treated as a folder, and every file found inside it is validated one by one.
                    // A path that is neither a valid file nor an existing folder adds nothing.
                    if (DotNetCommon.Utils.Validators.ValidateDragNDropImage(strData))
                    {
                        ThreadHelper.ExecuteInMainDispatcher(delegate ()
                        {
                            _dataContext.KeyFilesItemsControlCollection.Add(strData);
                        }, true);
                    }
                    else
                    {
                        foreach (string strVal in AddImagesFromFolder(strData))
                        {
                            if (DotNetCommon.Utils.Validators.ValidateDragNDropImage(strVal))
                            {
                                ThreadHelper.ExecuteInMainDispatcher(delegate ()
                                {
                                    _dataContext.KeyFilesItemsControlCollection.Add(strVal);
                                }, true);
                            }
                        }
                    }
                }
                // The dialog is closed from the worker only after every add has been dispatched.
                WaitDialog.TryCloseWaitDialog();
            });

            t.Start();
        }

        /// <summary>
        /// Recursion puts the files of subfolders before the folder's own files: for a folder A
        /// holding a.txt and a subfolder B holding b.txt, the result is B\b.txt, then A\a.txt. A
        /// path that is not an existing directory yields an empty collection. No validation happens
        /// here.
        /// </summary>
        private StringCollection AddImagesFromFolder(string strData)
        {
            StringCollection newCollection = new StringCollection();
            DirectoryInfo dirInfolocal = new DirectoryInfo(strData);
            if (dirInfolocal.Exists)
            {
                List<FileInfo> imags = new List<FileInfo>();
                List<DirectoryInfo> fldrs;
                try
                {
                    imags = dirInfolocal.GetFiles().ToList();
                    fldrs = dirInfolocal.GetDirectories().ToList();
                }
                catch (System.UnauthorizedAccessException)
                {
                    // A folder that cannot be read contributes no files.
                    return newCollection;
                }
                foreach (DirectoryInfo fldr in fldrs)
                {
                    foreach (string e in AddImagesFromFolder(fldr.FullName))
                    {
                        newCollection.Add(e);
                    }
                }
                foreach (FileInfo img in imags)
                {
                    newCollection.Add(img.FullName);
                }
            }
            return newCollection;
        }

        private void KeyFileBrowseButton_Click(object sender, RoutedEventArgs e)
        {
            OpenFileDialog openDialog = new OpenFileDialog();
            // While this flag is set, drag-over rejects drops; it is cleared once ShowDialog
            // returns, possibly before the worker has finished adding.
            BaseApp.bFileDialogOpened = true;
            openDialog.Filter = "*.* |*.*";
            openDialog.CheckFileExists = true;
            openDialog.Multiselect = true;
            var result = openDialog.ShowDialog();
            if (result == true)
            {
                WaitDialog.ShowDialogStatic(Localization.GetString(523), null, null);
                Thread t = new Thread(delegate ()
                {
                    // Selected files are added without the drop validator, one blocking Invoke
                    // each, so the list keeps the dialog's order.
                    foreach (var str in openDialog.FileNames)
                    {
                        Application.Current.Dispatcher.Invoke(new ThreadStart(delegate ()
                        {
                            _dataContext.KeyFilesItemsControlCollection.Add(str);
                        }));
                    }
                    WaitDialog.TryCloseWaitDialog();
                });
                t.Start();

            }
            BaseApp.bFileDialogOpened = false;
        }

        private void lvKeyFilesControl_KeyDown(object sender, KeyEventArgs e)
        {
            // Deletes whatever the view model last recorded as selected, then refocuses the list
            // so a further Delete key still reaches this handler.
            if (e.Key == Key.Delete && DataContext != null)
            {
                _dataContext.RemoveItem();
                lvKeyFilesControl.Focus();
            }
        }

        private void DeleteItem_Click(object sender, RoutedEventArgs e)
        {
            if (DataContext != null)
            {
                _dataContext.RemoveItem();
                lvKeyFilesControl.Focus();
            }
        }

        private void lvKeyFilesControl_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (_dataContext != null)
            {
                // Passes the current selection so that RemoveItem knows which entries to remove.
                _dataContext.Select(lvKeyFilesControl.SelectedItems);
            }
        }

        private void lvKeyFilesControl_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Runs before the list view handles the press, so a left click replaces the selection
            // instead of extending it.
            lvKeyFilesControl.SelectedItems.Clear();
            _dataContext.DeSelectAll();
        }

        private void lvKeyFilesControl_PreviewMouseRightButtonDown(object sender, MouseButtonEventArgs e)
        {
            // A right click on empty space clears the selection, leaving nothing for Remove to act
            // on; a right click on an entry keeps the current selection.
            if (VisualTreeHelperExt.HitTestTreeViewItem(lvKeyFilesControl, e.GetPosition(lvKeyFilesControl)) == null)
            {
                lvKeyFilesControl.SelectedItems.Clear();
                _dataContext.DeSelectAll();
            }
        }

        private void lvKeyFilesControl_ContextMenuOpening(object sender, ContextMenuEventArgs e)
        {
        }
    }
}
