/*
 * Code-behind for a list of backup items that copies the ListView's selection into a
 * BackupListViewModel through SelectItem and DeselectItem. The first selection change made while a
 * view-model is present clears that view-model's selection. Mouse handlers rework multi-selection:
 * a left press on an item already in a multi-selection, without Ctrl, is swallowed, and the later
 * release without Ctrl or Shift narrows the selection to the clicked item. A double click runs
 * OpenDestinationCommand, expanding tree items first. F5 refreshes the list, and a column header
 * click sorts it.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using JalraLia.NET.Common.Utils;
using ObneVik.ViewModel.ImageCatalog.Items;
using ObneVik.ViewModel.ImageCatalog.Items.Base;

namespace ObneVik.View.ImageCatalog
{
  /// <summary>
  /// Interaction logic for DT10FilesBackupView.xaml
  /// </summary>
  public partial class DT10FilesBackupItemListView : UserControl
  {
    /// <summary>
    /// When true, the next selection change that finds a view-model deselects everything in it
    /// first; it is reset to true whenever a selection change arrives with no BackupListViewModel
    /// as DataContext.
    /// </summary>
    private Boolean _bMustDeleteAll;

    /// <summary>
    /// Null whenever DataContext is missing or is not a BackupListViewModel.
    /// </summary>
    private BackupListViewModel _dataContext
    {
      get
      {
        return DataContext as BackupListViewModel;
      }
    }

    public DT10FilesBackupItemListView()
    {
      _bMustDeleteAll = true;
      InitializeComponent();
    }

    private void OnLoaded(object sender, RoutedEventArgs routedEventArgs)
    {
      if (ListViewCatalog.IsVisible)
        ListViewCatalog.Focus();

      // TryFindResource gives null for a missing key, and the as-cast then leaves the list with no
      // context menu.
      ListViewCatalog.ContextMenu = TryFindResource("FilesBackupItemCM") as ContextMenu;
    }

    private void ColumnHeader_Click(object sender, RoutedEventArgs e)
    {
      var headerClicked = e.OriginalSource as GridViewColumnHeader;
      if (headerClicked == null)
      {
        return;
      }
      // The header's Name, not its caption, is the key handed to the view-model's Sort.
      _dataContext.Sort(headerClicked.Name);
    }

    private void ListBox_KeyDown(object sender, KeyEventArgs e)
    {
      if (e.Key == Key.F5)
      {
        _dataContext.Refresh();
        e.Handled = true;
      }
    }

    private void ListViewCatalog_OnSelectionChanged(object sender, SelectionChangedEventArgs e)
    {
      if (_dataContext != null)
      {
        if (_bMustDeleteAll)
        {
          _dataContext.DeSelectAll();
          _bMustDeleteAll = false;
        }

        if ((e.AddedItems != null) && (e.AddedItems.Count > 0))
        {
          foreach (BaseBackupItem item in e.AddedItems)
          {
            _dataContext.SelectItem(item);
          }
        }

        if ((e.RemovedItems != null) && (e.RemovedItems.Count > 0))
        {
          foreach (BaseBackupItem item in e.RemovedItems)
          {
            _dataContext.DeselectItem(item);
          }
        }

        // If the control ends with nothing selected but the view-model still holds items that were
        // not reported as removed, both are brought to zero.
        if ((ListViewCatalog.SelectedItems.Count == 0) && (_dataContext.SelectedItems.Count != ListViewCatalog.SelectedItems.Count))
        {
          _dataContext.SelectedItems.Clear();
        }
      }
      else
        _bMustDeleteAll = true;

      // Marked handled so the selection change stops at this control.
      e.Handled = true;
    }

    private void ListViewCatalog_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
    {
      if (ListViewCatalog.SelectedItems.Count > 1)
      {
        // A plain click release over a multi-selection collapses it to the item under the pointer;
        // with Ctrl or Shift the selection is left as it is.
        if (!KeysState.IsCtrlHold && !KeysState.IsShiftHold)
        {
          ListViewCatalog.UnselectAll();
          var item = ((DependencyObject) e.OriginalSource).FindParent<ListViewItem>();
          if (item != null)
          {
            // UnselectAll has already raised SelectionChanged, which deselected the items in the
            // view-model, so only the clicked item is selected here.
            _dataContext.SelectItem(item.Content as BaseBackupItem);
          }
        }
      }
    }

    private void ListViewCatalog_PreviewMouseRightButtonDown(object sender, MouseButtonEventArgs e)
    {
      // A right click on empty space clears the selection.
      if (((DependencyObject) e.OriginalSource).FindParent<ListViewItem>() == null)
        ListViewCatalog.UnselectAll();

      // A single selection is also dropped, while two or more selected items are kept.
      if (ListViewCatalog.SelectedItems.Count == 1)
        ListViewCatalog.UnselectAll();
      ListViewCatalog.Focus();
    }

    private void ListViewCatalog_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
    {
      if (((DependencyObject) e.OriginalSource).FindParent<ListViewItem>() != null)
      {
        var item = ((DependencyObject) e.OriginalSource).FindParent<ListViewItem>().Content as BaseBackupItem;

        if (ListViewCatalog.SelectedItems.Count > 1)
          if (ListViewCatalog.SelectedItems.Contains(item) && !KeysState.IsCtrlHold)
          {
            // Swallowing the press keeps a multi-selection intact, so the button-up handler
            // decides whether to narrow it.
            e.Handled = true;
            return;
          }
      }
      else
      {
        // A click on empty space clears the control's selection; on a single click the
        // view-model's last selected item is also deselected, so with A and B selected, B is
        // removed.
        ListViewCatalog.UnselectAll();
        if (e.ClickCount == 1)
        {
          var selectedEntity = _dataContext.SelectedItems.LastOrDefault();
          if (selectedEntity != null)
            _dataContext.DeselectItem(selectedEntity);
        }
      }
    }

    private void ListViewItem_MouseDblClick(object sender, RoutedEventArgs e)
    {
      // Right-button double clicks are ignored.
      if (((MouseEventArgs)e).RightButton == MouseButtonState.Pressed)
        return;
      var item = (sender as ListBoxItem).Content as BaseBackupItem;
      // Items being edited in place are skipped, so a double click during an edit does not
      // navigate.
      if ((item != null) && (!item.IsEditingInList))
      {
        // For a tree item, the view-model's list is updated for it and it is expanded and selected
        // in the tree before the destination is opened.
        if (item.IsTreeItem)
        {
          _dataContext.UpdateListView(item);
          item.IsExpanded = true;
          _dataContext.IsExpanded = true;
          item.IsSelectedInTree = true;
        }
        _dataContext.OpenDestinationCommand.Execute(null);
      }
    }
  }
}
