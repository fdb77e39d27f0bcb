/*
 * Passes the list's selection and navigation to the ISCSIListViewModel in DataContext. Selection
 * changes are forwarded item by item, removals before additions. Double-clicking an item whose
 * IsTreeItem is set, or pressing Up, clears the selection and then sets ParentItemsModel. Column
 * header clicks sort the list.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using ObneVik.ViewModel.ImageCatalog.Items;

namespace ObneVik.View.ImageCatalog
{
    /// <summary>The iSCSI page: the servers, or the targets of the server opened; the selection goes to the view model.</summary>
    public partial class DT10ISCSIItemListView : UserControl
    {
        public DT10ISCSIItemListView()
        {
            InitializeComponent();
        }

        /// <summary>
        /// The as cast gives null when DataContext is not an ISCSIListViewModel, and the handlers
        /// then do nothing.
        /// </summary>
        private ISCSIListViewModel Model => DataContext as ISCSIListViewModel;

        private void ListViewCatalog_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            foreach (ISCSIItem item in e.RemovedItems)
                Model?.DeSelectISCSIItem(item);
            foreach (ISCSIItem item in e.AddedItems)
                Model?.SelectISCSIItem(item);
        }

        /// <summary>A server opens: its targets are listed.</summary>
        private void ListViewCatalog_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            ISCSIItem item = ListViewCatalog.SelectedItem as ISCSIItem;
            if (Model != null && item != null && item.IsTreeItem)
            {
                // The selection is cleared before the shown level changes, as in Up_Click.
                Model.DeSelectAll();
                Model.ParentItemsModel = item;
            }
        }

        private void Up_Click(object sender, RoutedEventArgs e)
        {
            if (Model != null && Model.ParentItemsModel.Parent != null)
            {
                Model.DeSelectAll();
                Model.ParentItemsModel = Model.ParentItemsModel.Parent;
            }
        }

        private void ColumnHeader_Click(object sender, RoutedEventArgs e)
        {
            // Sort receives the header's Name, so headers are told apart by the names given to
            // them in the layout.
            GridViewColumnHeader header = sender as GridViewColumnHeader;
            if (header != null)
                Model?.Sort(header.Name);
        }
    }
}
