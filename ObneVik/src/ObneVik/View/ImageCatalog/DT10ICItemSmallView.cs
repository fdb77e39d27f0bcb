/*
 * Code-behind for an image catalog list that passes WPF list selection to an ICListViewModel,
 * mounts an item on double-click, and runs drag and drop both out of and into the list. A left
 * press records a start point and whether it landed on a draggable item, and a later mouse move
 * packs the selected items into a DataObject as file paths plus item models. Drag-enter handlers
 * on the list and on each item work out an effect into a shared field and set targetItem. The
 * drag-over and drag-leave handlers only repeat that effect, and Drop reads targetItem and then
 * resets it. DropIsAllowed rules on moves of item models and refuses them while the main window
 * owns other windows or a file dialog is open.
 */
using System;
using System.CodeDom.Compiler;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Markup;
using System.Windows.Media;
using ObneVik.Dispatcher;
using ObneVik.Utils;
using ObneVik.ViewModel.ImageCatalog.Base;
using ObneVik.ViewModel.ImageCatalog.Items;
using JalraLia.NET.Common.Utils;

namespace ObneVik.View.ImageCatalog
{
    public partial class DT10ICItemSmallView : UserControl, IComponentConnector, IStyleConnector
    {
        /// <summary>
        /// Null whenever DataContext is not an ICListViewModel, for example before a context is
        /// bound.
        /// </summary>
        private ICListViewModel _dataContext
        {
            get { return DataContext as ICListViewModel; }
        }

        /// <summary>
        /// Set when a selection change arrives with no view model. The next change that finds one
        /// first calls DeSelectAll, then applies its added and removed items.
        /// </summary>
        private bool _bMustDeleteAll;
        /// <summary>
        /// True only when the last left press hit a list item that is not in list-editing mode.
        /// PreviewMouseMove starts a drag only while it is set.
        /// </summary>
        private bool bDragMouseClickOnAppropriateItem;
        /// <summary>
        /// Position of the last left press, relative to ListViewCatalog, used to measure how far
        /// the pointer has moved.
        /// </summary>
        private Point prevPoint;
        /// <summary>
        /// Drop target chosen during drag enter. When it is null, ListViewCatalog_Drop uses the
        /// view model's ParentItemsModel instead.
        /// </summary>
        private ICItem targetItem;
        /// <summary>
        /// Effect worked out on drag enter and returned unchanged by every drag-over and
        /// drag-leave, since those handlers do not look at the dragged data.
        /// </summary>
        private DragDropEffects _currentDragDropEffects;

        public DT10ICItemSmallView()
        {
            prevPoint = new Point();
            InitializeComponent();
            // Focus on load so keys reach ListBox_KeyDown without a click first.
            Loaded += (sender, args) => ListViewCatalog.Focus();
        }

        /// <summary>
        /// Passes the list's per-event change to the view model: added items are selected and
        /// removed ones deselected, then OnSelectionChanged is raised once for the whole event.
        /// </summary>
        private void ListView_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (_dataContext != null)
            {
                if (_bMustDeleteAll)
                {
                    _dataContext.DeSelectAll();
                    _bMustDeleteAll = false;
                }

                foreach (ICItem p in e.AddedItems)
                {
                    _dataContext.SelectICItem(p);
                }
                foreach (ICItem item in e.RemovedItems)
                {
                    _dataContext.DeSelectICItem(item);
                }
                _dataContext.OnSelectionChanged();
            }
            else
            {
                _bMustDeleteAll = true;
            }
        }

        /// <summary>
        /// Mounts the image through the view model unless the right button is down or the clicked
        /// item is in list-editing mode.
        /// </summary>
        private void ListBoxItem_MouseDblClick(object sender, RoutedEventArgs e)
        {
            MouseEventArgs meArgs = e as MouseEventArgs;
            if (meArgs.RightButton == MouseButtonState.Pressed)
            {
                return;
            }

            ListBoxItem lbi = sender as ListBoxItem;
            ICItem item = lbi.Content as ICItem;

            if (item != null)
            {
                if (!item.IsEditingInList)
                {
                    _dataContext.MountImage();
                }
            }
        }

        /// <summary>
        /// Marks the second press of a double click on an item's button as handled, so that
        /// handlers which skip handled events do not act on it.
        /// </summary>
        private void Button_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (e.ClickCount == 2)
            {
                e.Handled = true;
            }
        }

        /// <summary>
        /// A press on an item already in a multi-selection, without Ctrl, is marked handled so the
        /// group stays selected for a drag. PreviewMouseLeftButtonUp later narrows the selection if
        /// no drag took place.
        /// </summary>
        private void ListViewCatalog_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            prevPoint = e.GetPosition(ListViewCatalog);
            ListBoxItem listBoxItem = VisualTreeHelperExt.FindParent<ListBoxItem>((DependencyObject) e.OriginalSource);

            if (listBoxItem != null)
            {
                ICItem item = listBoxItem.Content as ICItem;
                if ((ListViewCatalog.SelectedItems.Count > 1) && (ListViewCatalog.SelectedItems.Contains(item)) && (!KeysState.IsCtrlHold))
                {
                    e.Handled = true;
                }

                // Items in editing mode cannot start a drag, which leaves mouse moves free for
                // text editing.
                if (item.IsEditingInList)
                {
                    bDragMouseClickOnAppropriateItem = false;
                }
                else
                {
                    bDragMouseClickOnAppropriateItem = true;
                }
            }
            else
            {
                // A press on empty space clears the selection. On a single click it also takes the
                // view model's last selected item out of editing and selection.
                ListViewCatalog.SelectedItems.Clear();
                bDragMouseClickOnAppropriateItem = false;
                if (e.ClickCount == 1)
                {
                    var dataContext = DataContext as ICListViewModel;
                    var editItem = dataContext.SelectedItems.LastOrDefault();
                    if ((editItem != null) && editItem.IsEditingInList)
                    {
                        editItem.IsEditingInList = false;
                        editItem.IsSelectedInList = false;
                    }
                }                
            }
        }

        private void ListViewCatalog_PreviewMouseRightButtonDown(object sender, MouseButtonEventArgs e)
        {
            ListBoxItem listBoxItem = VisualTreeHelperExt.FindParent<ListBoxItem>((DependencyObject) e.OriginalSource);

            // A right press on empty space drops the selection, and the list takes focus either
            // way.
            if (listBoxItem == null)
            {
                ListViewCatalog.UnselectAll();
            }

            ListViewCatalog.Focus();
        }

        private void ListViewCatalog_PreviewMouseMove(object sender, MouseEventArgs e)
        {
            // Nothing happens unless the left button is held and the press started on a draggable
            // item.
            if (e.LeftButton != MouseButtonState.Pressed || !bDragMouseClickOnAppropriateItem) return;

            Point currentPoint = e.GetPosition(ListViewCatalog);
            Vector vector = prevPoint - currentPoint;

            // The drag starts once either axis passes the system threshold. With a 4 pixel
            // minimum, a move of 5 pixels sideways and 0 down is enough.
            if (Math.Abs(vector.X) > SystemParameters.MinimumHorizontalDragDistance ||
                Math.Abs(vector.Y) > SystemParameters.MinimumVerticalDragDistance)
            {
                var filePathsCollection = new StringCollection();
                var itemsModelCollection = new List<ItemModel>();

                // Only existing files of non-tree items go into the path list, while every
                // selected item goes into the model list.
                foreach (ICItem item in ListViewCatalog.SelectedItems)
                {
                    if (!item.IsTreeItem && File.Exists(item.ImagePath))
                        filePathsCollection.Add(item.ImagePath);
                    itemsModelCollection.Add(item);
                }

                // The custom format both carries the path list and marks the drag as coming from
                // this list, and the drop handlers test for that first.
                var data = new DataObject("DragAndDropInListView", filePathsCollection);

                if (itemsModelCollection.Count > 0)
                {
                    if (filePathsCollection.Count > 0)
                        data.SetFileDropList(filePathsCollection);
                    data.SetData("ItemModel", itemsModelCollection);

                    // Only Copy is offered. DoDragDrop returns once the drag ends.
                    DragDrop.DoDragDrop(ListViewCatalog, data, DragDropEffects.Copy);
                }
            }
        }

        private void ListViewCatalog_DragOver(object sender, DragEventArgs e)
        {
            e.Effects = _currentDragDropEffects;
            e.Handled = true;
        }

        /// <summary>
        /// Drag enter on the list as a whole. The effect starts as None and the target defaults to
        /// the view model's ParentItemsModel.
        /// </summary>
        private void ListViewCatalog_OnDragEnter(object sender, DragEventArgs e)
        {
            _currentDragDropEffects = DragDropEffects.None;

            if (BaseApp.m_MainWnd.OwnedWindows.Count == 0 && !BaseApp.bFileDialogOpened)
            {
                ListViewCatalog.Focus();

                targetItem = ((ICListViewModel)DataContext).ParentItemsModel as ICItem;

                BaseApp.TraceWrite("ListViewCatalog_OnDragEnter");

                // An internal drag gets Copy only if each dragged model passes DropIsAllowed
                // against the target. An empty model list returns before e.Effects is written, so
                // the shared effect stays None.
                if (e.Data.GetDataPresent("DragAndDropInListView"))
                {
                    var itemsModel = (List<ItemModel>) e.Data.GetData("ItemModel");

                    if (itemsModel.Count == 0)
                        return;

                    bool isAllowedToCopy = true;
                    foreach (ItemModel item in itemsModel)
                    {
                        if (!DropIsAllowed(targetItem, item))
                        {
                            isAllowedToCopy = false;
                            break;
                        }
                    }

                    if (isAllowedToCopy)
                        _currentDragDropEffects = DragDropEffects.Copy;
                }
                else if (((DataObject) e.Data).ContainsFileDropList())
                {
                    _currentDragDropEffects = DragDropEffects.Copy;
                }
                else if (e.Data.GetDataPresent("DragAndDropInTreeView"))
                {
                    var draggedItem = (ICRUIBaseItemModel) e.Data.GetData("DragAndDropInTreeView");

                    if (ListViewCatalog.SelectedItem is ICItem)
                    {
                        if (((ICItem) ListViewCatalog.SelectedItem).IsTreeItem)
                            targetItem = ListViewCatalog.SelectedItem as ICItem;
                        else
                            targetItem = null;
                    }

                    if (!DropIsAllowed(targetItem, draggedItem))
                    {
                        _currentDragDropEffects = DragDropEffects.None;
                        e.Handled = true;
                        return;
                    }

                    _currentDragDropEffects = DragDropEffects.Copy;
                }
            }

            e.Effects = _currentDragDropEffects;
            e.Handled = true;
        }

        /// <summary>
        /// Recursive check that allows a null target and refuses a drop onto the dragged item
        /// itself, onto its parent, or next to a same-parent non-tree item. It also refuses any
        /// descendant and, through the recursion, repeats these checks for each descendant. For
        /// example, dragging A, which has a child B, onto B fails in the loop; onto B's child C it
        /// fails inside the call for B.
        /// </summary>
        private bool DropIsAllowed(ItemModel _target, ItemModel _dragged)
        {
            if (BaseApp.m_MainWnd.OwnedWindows.Count > 0 || BaseApp.bFileDialogOpened)
                return false;

            if (_target == null)
                return true;
            if (_target == _dragged)
                return false;

            if (_dragged.Parent == _target) return false;
            if (!_target.IsTreeItem && (_dragged.Parent == _target.Parent)) return false;

            for (int i = 0; i < _dragged.Children.Count; i++)
            {
                if (_target == _dragged.Children[i]) return false;
                if (!DropIsAllowed(_target, _dragged.Children[i])) return false;
            }

            return true;
        }

        /// <summary>
        /// Walks up visual parents until one has exactly type T, so subclasses of T do not match.
        /// Returns null when none is found.
        /// </summary>
        private static DependencyObject VisualUpwardSearch<T>(DependencyObject source)
        {
            while (source != null && source.GetType() != typeof (T))
                source = VisualTreeHelper.GetParent(source);

            return source;
        }

        /// <summary>
        /// Drag enter on a single item. It scrolls near the edges, then makes the item under the
        /// pointer both the selection and the target.
        /// </summary>
        private void ListViewItem_DragEnter(object sender, DragEventArgs e)
        {
            _currentDragDropEffects = DragDropEffects.None;

            if (BaseApp.m_MainWnd.OwnedWindows.Count == 0 && !BaseApp.bFileDialogOpened)
            {
                Point mousePoint = e.GetPosition(ListViewCatalog);
                var border = VisualUpwardSearch<ScrollViewer>(e.OriginalSource as DependencyObject) as ScrollViewer;
                if (border != null)
                {
                    // Within 45 pixels of the top it scrolls up 2, and within 15 pixels of the
                    // bottom it scrolls down 2. With ActualHeight 400, a pointer at Y 390 scrolls
                    // down. Scrolling happens once per item entered.
                    if (mousePoint.Y < 45)
                        border.ScrollToVerticalOffset(border.VerticalOffset - 2);
                    if (mousePoint.Y > (ListViewCatalog.ActualHeight - 15))
                        border.ScrollToVerticalOffset(border.VerticalOffset + 2);
                }                

                var lbi = sender as ListBoxItem;
                var item = lbi.Content as ICItem;
                if (item != null)
                {
                    if (!item.IsEditingInList)
                    {
                        ListViewCatalog.SelectedItem = item;
                        targetItem = item;

                        // An internal drag may target any non-editing item. Tree drags and file
                        // drops get Copy only over tree items, so over other items they stay None.
                        if (e.Data.GetDataPresent("DragAndDropInListView"))
                        {
                            var itemsModel = (List<ItemModel>)e.Data.GetData("ItemModel");

                            if (itemsModel.Count == 0)
                                return;

                            bool isAllowedToCopy = true;
                            foreach (ItemModel itm in itemsModel)
                            {
                                if (!DropIsAllowed(targetItem, itm))
                                {
                                    isAllowedToCopy = false;
                                    break;
                                }
                            }

                            if (isAllowedToCopy)
                                _currentDragDropEffects = DragDropEffects.Copy;
                        }
                        else if (item.IsTreeItem)
                        {
                            if (e.Data.GetDataPresent("DragAndDropInTreeView"))
                            {
                                var draggedItem = (ICRUIBaseItemModel)e.Data.GetData("DragAndDropInTreeView");
                                if (DropIsAllowed(targetItem, draggedItem))
                                    _currentDragDropEffects = DragDropEffects.Copy;
                            }
                            else if (((DataObject)e.Data).ContainsFileDropList())
                            {
                                _currentDragDropEffects = DragDropEffects.Copy;
                            }
                        }
                    }
                }
            }

            e.Effects = _currentDragDropEffects;
            e.Handled = true;
        }

        /// <summary>
        /// Leaving an item clears the target, so a drop on empty list space falls back to the
        /// parent model, while the last effect is kept.
        /// </summary>
        private void ListViewItem_DragLeave(object sender, DragEventArgs e)
        {
            e.Effects = _currentDragDropEffects;
            e.Handled = true;
            targetItem = null;
        }

        private void ListViewItem_DragOver(object sender, DragEventArgs e)
        {
            e.Effects = _currentDragDropEffects;
            e.Handled = true;
        }

        /// <summary>
        /// Resolves a null target to ParentItemsModel, then handles three cases in order: external
        /// files, internal list drags and tree drags.
        /// </summary>
        private void ListViewCatalog_Drop(object sender, DragEventArgs e)
        {
            if (targetItem == null)
                targetItem = ((DataContext as ICListViewModel).ParentItemsModel) as ICItem;

            if (e.Data is DataObject)
            {
                // Internal drags also carry a file list, so the custom format is excluded here to
                // keep them from being added again as new images through AddImages.
                if (!e.Data.GetDataPresent("DragAndDropInListView") && ((DataObject) e.Data).ContainsFileDropList())
                {
                    StringCollection filePathsCollection = ((DataObject) e.Data).GetFileDropList();
                    if (filePathsCollection.Count > 0)
                    {
                        (DataContext as ICListViewModel).AddImages(filePathsCollection);
                        targetItem = null;
                        return;
                    }
                }
                if (e.Data.GetDataPresent("DragAndDropInListView"))
                {
                    var itemsModel = (List<ItemModel>) e.Data.GetData("ItemModel");
                    e.Effects = DragDropEffects.None;
                    // Moves only onto a tree item that is not itself among the dragged models.
                    if ((targetItem != null) && targetItem.IsTreeItem && !itemsModel.Contains(targetItem))
                        (DataContext as ICListViewModel).MoveItem(itemsModel, targetItem);

                    itemsModel.Clear();
                    targetItem = null;
                    return;
                }
                if (e.Data.GetDataPresent("DragAndDropInTreeView"))
                {
                    var itemsModel = new List<ItemModel>();

                    e.Effects = DragDropEffects.None;

                    var draggedItem = (ItemModel) e.Data.GetData("DragAndDropInTreeView");
                    if (!DropIsAllowed(targetItem, draggedItem))
                        return;

                    itemsModel.Add(draggedItem);

                    // The list holds only draggedItem, so this refuses moving an item onto itself.
                    if ((targetItem != null) && targetItem.IsTreeItem && !itemsModel.Contains(targetItem))
                        ((ICListViewModel) DataContext).MoveItem(itemsModel, targetItem);

                    itemsModel.Clear();
                    targetItem = null;
                }
            }
            else
            {
                targetItem = null;
            }
        }

        private void ListViewCatalog_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // On release without Ctrl or Shift, a multi-selection that the press handler kept is
            // reduced to the released item by setting IsSelectedInList on its model.
            if (ListViewCatalog.SelectedItems.Count > 1 && !KeysState.IsCtrlHold && !KeysState.IsShiftHold)
            {
                ListViewCatalog.UnselectAll();

                ListViewItem listBoxItem = VisualTreeHelperExt.FindParent<ListViewItem>((DependencyObject) e.OriginalSource);

                if (listBoxItem != null)
                {
                    var item = listBoxItem.Content as ICItem;
                    item.IsSelectedInList = true;
                }
            }
        }

        private void ListBox_KeyDown(object sender, KeyEventArgs e)
        {
            // Alt combinations arrive as Key.System, so the real key is read from SystemKey.
            Key key = e.Key == Key.System ? e.SystemKey : e.Key;

            if (Keyboard.IsKeyDown(Key.LeftCtrl) || Keyboard.IsKeyDown(Key.RightCtrl))
            {
                if (key == Key.F)
                {
                    (DataContext as ICListViewModel).ScanPC(null);
                    e.Handled = true;
                }
                else if (key == Key.I) { (DataContext as ICListViewModel).AddImagesIC(); e.Handled = true; }
            }
            else if (key == Key.F5) { (DataContext as ICListViewModel).Refresh(); e.Handled = true; }
        }

        private void ListViewCatalog_OnIsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // Takes keyboard focus back each time the list becomes visible.
            if (ListViewCatalog.IsVisible)
            {
                ListViewCatalog.Focus();
            }
        }
    }
}
