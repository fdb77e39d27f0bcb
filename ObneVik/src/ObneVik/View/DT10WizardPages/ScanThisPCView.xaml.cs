/*
 * Code-behind for the scan page, which edits the ScanThisPCVM folder list and the list of image
 * types to scan for. Folders come from drag and drop or the view model's AddItem, and are removed
 * with Delete or the context menu. The list's selection is passed to the view model before
 * deletion. Image types start with everything checked except IMG_FILE_DVD, and can be toggled one
 * at a time with Space or all together with one button.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using ObneVik.ViewModel.Wizards.Pages;
using DragDropEffects = System.Windows.DragDropEffects;
using DragEventArgs = System.Windows.DragEventArgs;

namespace ObneVik.View.DT10WizardPages
{
    /// <summary>
    /// Interaction logic for ScanThisPCView.xaml
    /// </summary>
    public partial class ScanThisPCView
    {
        public ScanThisPCView()
        {
            InitializeComponent();
            Loaded += IntegrationPageView_Loaded;
        }

        private void IntegrationPageView_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                // Runs on every Loaded event, so each time the page is shown the checks return to
                // all types except IMG_FILE_DVD. Any exception during the loop is swallowed.
                foreach (Preferences.ViewModel.ImageExtension item in lbExt.Items)
                {
                    if (item.FileType == DTLiteHelper.EngineInterop.ResultImageFileType.IMG_FILE_DVD)
                    {
                        item.Checked = false;
                    }
                    else
                    {
                        item.Checked = true;
                    }
                }
            }
            catch (System.Exception)
            {
            }
        }

        private void ListBox_PreviewKeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            if (e.Key == Key.Space)
            {
                // Space flips each selected type on its own, so a mixed selection stays mixed,
                // only reversed.
                foreach (Preferences.ViewModel.ImageExtension item in ((ListBox)sender).SelectedItems)
                {
                    item.Checked = !item.Checked;
                }
            }
        }

        #region Controls Events

        private void lvSourceImageFile_PreviewDragOver(object sender, DragEventArgs e)
        {
            // A drop is refused while the main window owns another window or a file dialog is
            // open.
            if (BaseApp.m_MainWnd.OwnedWindows.Count != 0 || BaseApp.bFileDialogOpened)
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
            var filenames = ((DataObject)e.Data).GetFileDropList();

            // Every dropped path becomes a ScanFolder, including paths already in the collection.
            foreach (var item in filenames)
            {
                _dataContext.ScanFoldersCollection.Add(new ScanThisPCVM.ScanFolder(item));
            }
        }

        private void SourceImageBrowseButton_Click(object sender, RoutedEventArgs e)
        {
            BaseApp.bFileDialogOpened = true;
            _dataContext.AddItem();
            BaseApp.bFileDialogOpened = false;
        }

        #endregion

        #region Helper Properties

        private ScanThisPCVM _dataContext
        {
            get { return (ScanThisPCVM)DataContext; }
        }

        #endregion

        #region KeyBoard Events

        private void lvSourceImageFiles_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Delete)
            {
                if (DataContext != null)
                {
                    _dataContext.DeleteItem();
                    lvSourceImageFiles.Focus();
                }
            }
        }


        #endregion 

        #region Context Menu Events
        private void DeleteItem_Click(object sender, RoutedEventArgs e)
        {
            _dataContext.DeleteItem();
            lvSourceImageFiles.Focus();
        }

        /// <summary>
        /// The view model gets the current selection here, and DeleteItem acts on it.
        /// </summary>
        private void lvSourceImageFiles_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            if (DataContext != null) 
                _dataContext.Select(lvSourceImageFiles.SelectedItems);
        }

        private void lvSourceImageFiles_PreviewMouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            // Clearing the selection before the click is processed means a left click leaves only
            // the clicked item selected.
            lvSourceImageFiles.SelectedItems.Clear();
        }

        private void lvSourceImageFiles_ContextMenuOpening(object sender, ContextMenuEventArgs e)
        {
            // The context menu is suppressed when nothing is selected, so its delete command
            // always has items to act on.
            if (lvSourceImageFiles.SelectedItems.Count == 0)
                e.Handled = true;
        }
        #endregion

        #region global checker
        /// <summary>
        /// The value the next Check All click applies. It starts true and flips after each click,
        /// so clicks alternate between checking and unchecking every type. The button caption
        /// changes to the opposite localized string each time.
        /// </summary>
        bool bCheckValue=true;
        private void btnCheckAll_Click(object sender, RoutedEventArgs e)
        {
            foreach (Preferences.ViewModel.ImageExtension item in lbExt.Items)
            {
                item.Checked = bCheckValue;
            }
            if (bCheckValue == true)
                btnCheckAll.Content = Localization.GetString(5086);
            else
                btnCheckAll.Content = Localization.GetString(5085);
            bCheckValue = !bCheckValue;
        }
        #endregion
    }
}
