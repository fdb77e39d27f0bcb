/*
 * Backs the backup tasks page with one root node, whose ListChildren hold the tasks, and a
 * separate SelectedItems list. Refresh rebuilds the tasks from the bus service's backup manager,
 * adds the network tasks, and then applies the saved column sort. It runs on construction and
 * every time the page is shown. The selection methods keep each item's IsSelectedInList flag
 * matching its membership in SelectedItems.
 */
using System;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows.Input;
using DotNetCommon.App;
using ElriNex;
using JalraLia.NET.Common.Utils.Clases;
using ObneVik.ViewModel.ImageCatalog.Base;
using ObneVik.ViewModel.ImageCatalog.Items.Base;

namespace ObneVik.ViewModel.ImageCatalog.Items
{
    /// <summary>The backup tasks page of the catalog: the tasks of this PC from the bus service's backup manager.</summary>
    public partial class BackupListViewModel : ListViewModel, IDisposable
    {
        private readonly BackupRootItem _rootItem = new BackupRootItem();
        private bool _isExpanded;
        private RelayCommand _openDestinationCommand;

        public BackupListViewModel()
        {
            Refresh();
        }

        public ObservableCollection<BaseBackupItem> SelectedItems { get; } = new ObservableCollection<BaseBackupItem>();

        public override ItemModel ItemsModel => _rootItem;

        public override ItemModel ParentItemsModel
        {
            get { return _rootItem; }
            // The root never changes, so assigning the shown node does nothing.
            set { }
        }

        public bool IsExpanded
        {
            get { return _isExpanded; }
            set { _isExpanded = value; OnPropertyChanged("IsExpanded"); }
        }

        /// <summary>
        /// A fixed key replaces the type-name default, so the saved sort is read and written under
        /// BackupSort.
        /// </summary>
        protected override string RegistrySaveKey => "BackupSort";

        /// <summary>
        /// The command is enabled only when exactly one task is selected, and that is the task
        /// OpenDestination uses.
        /// </summary>
        public ICommand OpenDestinationCommand => _openDestinationCommand ?? (_openDestinationCommand = new RelayCommand(OpenDestination, () => SelectedItems.Count == 1));

        /// <summary>Reads the tasks again from the backup manager.</summary>
        public void Refresh()
        {
            // The selection is cleared along with the list so that no selected item remains that
            // is no longer listed.
            _rootItem.ListChildren.Clear();
            SelectedItems.Clear();
            try
            {
                IDSBackupManager manager = DotNetCommon.BaseAppCore.BusService?.BackupManager;
                // With no bus service the manager is null and no local task is read. Otherwise
                // tasks are read by index up to TasksCount.
                for (int i = 0; manager != null && i < manager.TasksCount; i++)
                {
                    TBackupTaskParameters task;
                    manager.GetTaskParameters(i, out task);
                    _rootItem.ListChildren.Add(new BackupItem(task) { Parent = _rootItem });
                }
            }
            catch (COMException)
            {
                // After a COM failure the tasks read so far stay, and the network tasks and the
                // sort still run.
                DevicesViewModel.ServiceStopped();
            }
            AddNetworkTasks();
            InitFilteredImageCollection();
        }

        /// <summary>A task the backup wizard created or edited shows when the list is shown.</summary>
        public override void OnShow()
        {
            Refresh();
        }

        public void DeSelectAll()
        {
            foreach (BaseBackupItem item in SelectedItems)
                item.IsSelectedInList = false;
            SelectedItems.Clear();
        }

        public void SelectItem(BaseBackupItem item)
        {
            if (SelectedItems.Contains(item)) return;
            item.IsSelectedInList = true;
            SelectedItems.Add(item);
        }

        public void DeselectItem(BaseBackupItem item)
        {
            item.IsSelectedInList = false;
            SelectedItems.Remove(item);
        }

        public void UpdateListView(ItemModel item)
        {
            DeSelectAll();
            // Makes item the only selected task. Item must be a BaseBackupItem or the cast throws.
            SelectItem((BaseBackupItem)item);
        }

        private void OpenDestination()
        {
            // The destination path is handed to the shell to open.
            Process.Start(SelectedItems.Last().DestinationPath);
        }

        protected override IComparable SortKey(ItemModel item, SortBy sortBy)
        {
            BaseBackupItem task = (BaseBackupItem)item;
            switch (sortBy)
            {
                // State, LMT and Path map to the task's status, start time and destination. Any
                // other column, Size included, sorts by name.
                case SortBy.State: return task.TaskCurrentStatus;
                case SortBy.LMT: return task.StartDateTime;
                case SortBy.Path: return task.DestinationPath ?? "";
                default: return task.Name ?? "";
            }
        }

        public void Dispose()
        {
            DeSelectAll();
            _rootItem.ListChildren.Clear();
        }

        private class BackupRootItem : ItemModel
        {
            public BackupRootItem()
            {
                IsRoot = true;
                IsTreeItem = true;
                itemType = ItemType.Backup;
            }
        }
    }
}
