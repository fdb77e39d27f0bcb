using System.Linq;
using System.Windows.Input;
using JalraLia.NET.Common.Utils.Clases;
using ObneVik.ViewModel.ImageCatalog.Base;

namespace ObneVik.ViewModel.ImageCatalog.Items
{
    /// <summary>The backup list's job that opens the main window's backup wizard.</summary>
    public partial class BackupListViewModel
    {
        private RelayCommand _editCommand;

        public ICommand EditCommand => _editCommand ?? (_editCommand = new RelayCommand(Edit, () => SelectedItems.Count == 1));

        /// <summary>Opens the backup wizard on the task.</summary>
        private void Edit()
        {
            ObneVik.ViewModel.SortableObservableCollection<ItemModel> tasks = new ObneVik.ViewModel.SortableObservableCollection<ItemModel>();
            tasks.AddRange(_rootItem.ListChildren);
            MainWindow.DTLiteUltraMainWindowVM.Instance.HomeHost.Model.CreateBackupWizard(tasks, SelectedItems.Last());
        }
    }
}
