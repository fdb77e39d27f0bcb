/*
 * Code-behind for the backup source page (BackupSourceVM in DataContext). For a folder of this PC
 * it lists the folder's sub-folders each time SourcePath changes, keeping the ones already left
 * out, and hands the checked ones to FSExplorerTransportForVM. For a device it asks for the
 * opened category's folders when its list is first shown, opens a double-clicked folder, and
 * tells the model when the selection changes.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using ObneVik.ViewModel.NetworkDevices.Base;
using ObneVik.ViewModel.Wizards.Pages;

namespace ObneVik.View.DT10WizardPages
{
    public partial class BackupSourceView : UserControl
    {
        private BackupSourceVM _dataContext;

        public BackupSourceView()
        {
            InitializeComponent();
            Loaded += OnLoaded;
        }

        void OnLoaded(object sender, RoutedEventArgs routedEventArgs)
        {
            if (_dataContext != null)
                _dataContext.PropertyChanged -= DataContextOnPropertyChanged;
            _dataContext = (BackupSourceVM)DataContext;
            _dataContext.PropertyChanged += DataContextOnPropertyChanged;
            FillSubFolders();
            RequestCategoryFolders();
        }

        private void DataContextOnPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "SourcePath")
                FillSubFolders();
            else if (e.PropertyName == "IsChooseFilesAndNetDeviceFilesListVisible")
                RequestCategoryFolders();
        }

        private void FillSubFolders()
        {
            var excepted = _dataContext.FSExplorerTransportForVM.GetExceptedFileFolders();
            DirectoryInfo[] folders;
            try
            {
                folders = new DirectoryInfo(_dataContext.SourcePath).GetDirectories();
            }
            catch (Exception)
            {
                // No path, a path that is no folder, or one that cannot be read: nothing to leave out.
                folders = new DirectoryInfo[0];
            }
            subFoldersListBox.ItemsSource = folders;
            foreach (var folder in folders.Where(f => excepted.Contains(f.FullName)))
                subFoldersListBox.SelectedItems.Add(folder);
        }

        private void subFoldersListBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            _dataContext.FSExplorerTransportForVM.SetExceptionFolders(subFoldersListBox.SelectedItems.Cast<DirectoryInfo>().Select(f => f.FullName).ToList());
        }

        private void RequestCategoryFolders()
        {
            // The category's root, opened as a folder; the answer fills its Files.
            var category = _dataContext.SelectedCategory?.Value;
            if (_dataContext.IsChooseFilesAndNetDeviceFilesListVisible && category.Files.Count == 0)
                _dataContext.OpenFolderCommand.Execute(new BaseNetDeviceFileVM { Path = category.CategoryPath, FormattedPath = category.CategoryFormattedPath });
        }

        private void filesListBox_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            var file = ((ListBox)sender).SelectedItem as BaseNetDeviceFileVM;
            if (file != null && file.IsDirectory)
                _dataContext.OpenFolderCommand.Execute(file);
        }

        private void SelectUnselectAll_Click(object sender, RoutedEventArgs e)
        {
            _dataContext.SelectedCategory.Value.SelectUnselectAllCommand.Execute(null);
            UpdateSelection();
        }

        private void File_Click(object sender, RoutedEventArgs e)
        {
            _dataContext.SelectedCategory.Value.UpdateSelectedFilesDescription();
            UpdateSelection();
        }

        private void UpdateSelection()
        {
            _dataContext.UpdateSelectUnselectAllLocalizable();
            _dataContext.UpdateNextIsEnabled();
        }
    }
}
