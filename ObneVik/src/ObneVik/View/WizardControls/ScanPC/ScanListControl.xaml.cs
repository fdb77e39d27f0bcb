/*
 * Code-behind for a list of folders to scan, whose DataContext must be a ScanThisPCVM. Folders
 * arrive by dropping directories onto the list or through the view model's AddItem. They are
 * removed through the Delete key or the delete click handler, which call the view model's
 * DeleteItem and then move the selection to a neighbouring item. List selection is pushed to the
 * view model on every change. BaseApp flags refuse drag-over while the main window owns other
 * windows or a file dialog is marked open.
 */
using System.Linq;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using DotNetCommon;
using ObneVik.ViewModel.Wizards.Pages;

namespace ObneVik.View.WizardControls.ScanPC
{
    public partial class ScanListControl
    {
        #region Dependency properties
        public static readonly DependencyProperty TitleProperty = DependencyProperty.Register("Title", typeof(string), typeof(ScanListControl), new PropertyMetadata(null));
        #endregion

        #region Properties
        /// <summary>
        /// Title
        /// </summary>
        public string Title
        {
            get { return (string)GetValue(TitleProperty); }
            set { SetValue(TitleProperty, value); }
        }
        #endregion
        /// <summary>
        /// Hard cast: yields null when DataContext is null and throws InvalidCastException for any
        /// other type, so handlers that use it assume a ScanThisPCVM is bound.
        /// </summary>
        private ScanThisPCVM _dataContext
        {
            get
            {
                return (ScanThisPCVM)DataContext;
            }
        }
        #region Constructor
        public ScanListControl()
        {
            InitializeComponent();
        }
        #endregion
        private void lvSourceImageFile_PreviewDragOver(object sender, DragEventArgs e)
        {
            // Refuse drops while the main window owns any window or a file dialog is flagged open,
            // so a drop cannot change the list behind another window.
            if (BaseApp.m_MainWnd.OwnedWindows.Count != 0 || BaseApp.bFileDialogOpened)
            {
                e.Effects = DragDropEffects.None;
                // Marking the preview event handled stops it from routing further, so the effect
                // chosen here is the one reported.
                e.Handled = true;
                return;
            }
            e.Effects = DragDropEffects.Copy;
            e.Handled = true;
        }

        private void lvSourceImageFile_PreviewDrop(object sender, DragEventArgs e)
        {
            // Assumes the payload is a DataObject; of the dropped paths only those that exist as
            // directories are added, so dropped files are ignored.
            var listOfFiles = ((DataObject)e.Data).GetFileDropList();
            foreach (var item in listOfFiles)
            {
                try
                {
                    var dirInfo = new System.IO.DirectoryInfo(item);
                    if (dirInfo.Exists)
                    {
                        var newScanFolder = new ScanFolder(item, false);
                        // Duplicates are skipped only as far as Contains judges two ScanFolder
                        // instances equal.
                        if (!_dataContext.ScanFoldersCollection.Contains(newScanFolder))
                        {
                            _dataContext.ScanFoldersCollection.Add(newScanFolder);
                        }
                    }
                }
                catch (System.Exception)
                {
                    // A path that fails to be checked or added is skipped, and the remaining
                    // dropped paths are still processed.
                    continue;
                }
            }
        }

        private void SourceImageBrowseButton_Click(object sender, RoutedEventArgs e)
        {
            // The flag stays set while AddItem runs, which makes drag-over refuse drops during
            // that time.
            BaseApp.bFileDialogOpened = true;
            _dataContext.AddItem();
            BaseApp.bFileDialogOpened = false;
        }

        private void lvSourceImageFiles_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Delete && DataContext != null)
            {
                DeleteItemSelectLast();
            }
        }

        private void DeleteItem_Click(object sender, RoutedEventArgs e)
        {
            DeleteItemSelectLast();
        }

        private void DeleteItemSelectLast()
        {
            // Index of the item after the last selected one. Example: items [A,B,C] with B last
            // selected gives 1+1=2, so C is chosen. With C selected it gives 3, past the end, so
            // the last remaining item is taken after deletion. With nothing selected,
            // IndexOf(null) is -1, giving 0, the first item.
            var index = _dataContext.ScanFoldersCollection.IndexOf(_dataContext.SelectedItems.LastOrDefault()) + 1;
            ScanFolder selectNewItem = null;
            bool selectLast = false;
            if (index > _dataContext.ScanFoldersCollection.Count - 1)
            {
                selectLast = true;
            }
            else
            {
                // Captured before deletion because removing items shifts the indexes.
                selectNewItem = _dataContext.ScanFoldersCollection[index];
            }

            // Focus and reselection happen only when the view model reports that something was
            // deleted.
            if (_dataContext.DeleteItem())
            {
                lvSourceImageFiles.Focus();
                if (selectLast)
                {
                    // The last item is read after deletion, from the final contents; if the
                    // collection is now empty, nothing is selected.
                    selectNewItem = _dataContext.ScanFoldersCollection.LastOrDefault();
                }
                if (selectNewItem != null)
                {
                    lvSourceImageFiles.SelectedItem = selectNewItem;
                }
            }
        }

        private void lvSourceImageFiles_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // The null check guards the time before a view model is bound; afterwards the list's
            // whole current selection is passed to Select on every change.
            if (DataContext != null)
            {
                _dataContext.Select(lvSourceImageFiles.SelectedItems);
            }
        }

        private void lvSourceImageFiles_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Drops the existing selection on preview, before the list itself processes the click.
            lvSourceImageFiles.SelectedItems.Clear();
        }

        private void AddItem_OnClick(object sender, RoutedEventArgs e)
        {
            // Only moves keyboard focus to the list; nothing is added here.
            lvSourceImageFiles.Focus();
        }

        private void LvSourceImageFiles_OnMouseRightButtonDown(object sender, MouseButtonEventArgs e)
        {
            lvSourceImageFiles.Focus();
        }
    }
}
