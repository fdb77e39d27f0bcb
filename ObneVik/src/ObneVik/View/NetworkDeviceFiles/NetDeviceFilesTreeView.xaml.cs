/*
 * Code-behind for a network device's file list that accepts files dragged in from outside the
 * application. Drag-enter on the list or on an item computes the allowed effect and the target
 * item. The matching drag-over handlers repeat that effect. On drop, the file paths go to
 * NetDeviceCategory.SendFiles, with the target passed as the destination only when it is a
 * directory. Drag-enter on an item also scrolls the list when the pointer is near its top or
 * bottom edge.
 */
using System.Collections.Specialized;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using JalraLia.NET.Common.Utils;
using ObneVik.ViewModel.NetworkDeviceFiles.Base;
using ObneVik.ViewModel.NetworkDevices.Base;

namespace ObneVik.View.NetworkDeviceFiles
{
  /// <summary>
  /// Interaction logic for NetDeviceFilesTreeView.xaml
  /// </summary>
  public partial class NetDeviceFilesTreeView : BaseNetDeviceFilesListView
  {
    /// <summary>
    /// Decided at each drag-enter and repeated by every drag-over until the next enter.
    /// </summary>
    private DragDropEffects _currentDragDropEffects = DragDropEffects.None;
    /// <summary>
    /// Item under the pointer during a drag; cleared on drag-leave and on entering the list itself.
    /// </summary>
    private BaseNetDeviceFileVM targetItem = null;

    public NetDeviceFilesTreeView()
    {
      InitializeComponent();
      ListView = listView;
      _listViewGrid = MainGrid;
    }

    #region Drag'n'drop

    /// <summary>
    /// Walks up visual parents until one is exactly of type T, not a subclass, or returns null at
    /// the root.
    /// </summary>
    private static DependencyObject VisualUpwardSearch<T>(DependencyObject source)
    {
      while (source != null && source.GetType() != typeof(T))
        source = VisualTreeHelper.GetParent(source);

      return source;
    }

    private void listView_DragEnter(object sender, DragEventArgs e)
    {
      _currentDragDropEffects = DragDropEffects.None;

      // Only file-drop lists are accepted; any other data leaves the effect at None.
      if (((DataObject) e.Data).ContainsFileDropList())
      {
        _currentDragDropEffects = DragDropEffects.Copy;
        // без сброса не будет работать перетаскивание каталога в список
        targetItem = null;
        listView.SelectedItems.Clear();
      }

      e.Effects = _currentDragDropEffects;
      e.Handled = true;
    }

    private void listView_Drop(object sender, DragEventArgs e)
    {
      if (e.Data is DataObject && ((DataObject) e.Data).ContainsFileDropList())
      {
        StringCollection files = ((DataObject) e.Data).GetFileDropList();
        if (files.Count > 0)
        {
          var netDeviceCategory = DataContext as NetDeviceCategory;
          if (netDeviceCategory != null)
          {
            var filePaths = files.Cast<string>().ToArray();
            // Dropping on a file or on empty space passes a null destination.
            netDeviceCategory.SendFiles(filePaths,
                                        targetItem != null && targetItem.IsDirectory ? targetItem : null);
          }
        }
      }
    }

    private void listView_DragOver(object sender, DragEventArgs e)
    {
      e.Effects = _currentDragDropEffects;
      e.Handled = true;
    }


    private void ListViewItem_DragEnter(object sender, DragEventArgs e)
    {
      _currentDragDropEffects = DragDropEffects.None;

      Point currentPosition = e.GetPosition(listView);
      var scroll = (ScrollViewer) VisualUpwardSearch<ScrollViewer>(e.OriginalSource as DependencyObject);
      if (scroll != null)
      {
        // Within 45 px of the top the view scrolls up 2 units, and within 15 px of the bottom it
        // scrolls down 2; with an ActualHeight of 300, Y=290 exceeds 285 and scrolls down.
        if (currentPosition.Y < 45)
        {
          scroll.ScrollToVerticalOffset(scroll.VerticalOffset - 2);
        }
        if (currentPosition.Y > listView.ActualHeight - 15)
        {
          scroll.ScrollToVerticalOffset(scroll.VerticalOffset + 2);
        }
      }


      BaseNetDeviceFileVM target = (sender as ListBoxItem).Content as BaseNetDeviceFileVM;
      // Cleared before the check, so an item without a BaseNetDeviceFileVM leaves no stale target.
      targetItem = null;

      if (target != null)
      {
        targetItem = target;

        // Copy is allowed over any file item, but over a directory only when the data holds a file
        // list and the directory is not already being sent; a valid directory is selected as
        // highlight.
        if (!target.IsDirectory ||
             target.IsDirectory && ((DataObject) e.Data).ContainsFileDropList() && !target.IsBeingSent)
        {
          listView.SelectedItems.Clear();
          if (target.IsDirectory)
            (sender as ListBoxItem).IsSelected = true;

          _currentDragDropEffects = DragDropEffects.Copy;
        }
      }
      e.Effects = _currentDragDropEffects;
      e.Handled = true;
    }

    private void ListViewItem_DragOver(object sender, DragEventArgs e)
    {
      e.Effects = _currentDragDropEffects;
      e.Handled = true;
    }

    private void ListViewItem_DragLeave(object sender, DragEventArgs e)
    {
      e.Effects = _currentDragDropEffects;
      e.Handled = true;
      // After leaving an item the target stays null until another item's DragEnter sets it.
      targetItem = null;
    }

    #endregion
  }
}
