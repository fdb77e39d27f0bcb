/*
 * A WPF list control's code-behind that copies the list's selection into an ICListViewModel, opens
 * folder items or mounts images on double-click, and runs drag and drop both out of and into the
 * list. A left press records a start point and whether it landed on a draggable item, and a later
 * mouse move turns that into a drag once the system drag distance is passed, only in the Tree list
 * mode. Drag-enter handlers on the list and on each item set _currentDragDropEffects, which the
 * drag-over handlers repeat, and targetItem, which drag-leave and drop reset. Rubber-band
 * selection is attached on load and is cancelled whenever a drag of items starts.
 */
using JalraLia.NET.Common.Utils;
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;
using ObneVik.ViewModel.ImageCatalog;
using ObneVik.ViewModel.ImageCatalog.Items;
using ObneVik.ViewModel.ImageCatalog.Base;
using DotNetCommon;
using System.Threading;
using JalraLia.NET.Common.View.Controls;
using JalraLia.NET.Common.Interfaces;

namespace ObneVik.View.ImageCatalog
{
    /// <summary>
    /// Логика взаимодействия для ICItemListBox.xaml
    /// </summary>
    public partial class ICItemListBox : UserControl
    {
        /// <summary>
        /// Read from DataContext on every access, so it is null whenever DataContext is not an
        /// ICListViewModel.
        /// </summary>
        private ICListViewModel _dataContext => DataContext as ICListViewModel;
        /// <summary>
        /// Set when a selection change arrives with no view model bound; the next change that has a
        /// view model first clears the view model's selection, so it restarts from the deltas the
        /// list reports.
        /// </summary>
        private bool _bMustDeleteAll = false;
        /// <summary>
        /// Loaded can fire more than once for a UserControl, so this stops a second attachment; it
        /// stays false if AttachDragSelection returns null, and attaching is then tried again on
        /// the next Loaded.
        /// </summary>
        private bool _bDragSelectionAttached = false;

        public ICItemListBox()
        {
            InitializeComponent();
            // The catalog is reloaded every time the control becomes visible; becoming hidden does
            // nothing.
            IsVisibleChanged += delegate (object sender, DependencyPropertyChangedEventArgs e)
            {
                bool bIsVisible = (bool)e.NewValue;
                if (bIsVisible)
                {
                    // The new thread only hands LoadImageCatalog to
                    // ThreadHelper.ExecuteInMainDispatcher instead of calling it directly from
                    // this handler.
                    new Thread(delegate () { ThreadHelper.ExecuteInMainDispatcher(delegate () { _dataContext.LoadImageCatalog(); }, true); }).Start();
                }
            };
            Loaded += delegate (object s, RoutedEventArgs e)
            {
                if (_bDragSelectionAttached)
                    return;
                // Rubber-band selection over MainGrid for ListViewCatalog, with
                // GetICItemByMouseRect deciding which items lie inside the drawn rectangle.
                var dragControl = DragSelection.AttachDragSelection(
                    MainGrid, 
                    ListViewCatalog,
                    _dataContext,
                    GetICItemByMouseRect
                );
                if(dragControl != null)
                {
                    _bDragSelectionAttached = true;
                    // A drag of items cancels any pending rectangle selection, so the same press
                    // is not also treated as a selection drag.
                    OnDragNDropStarted += delegate
                    {
                        dragControl.CancelPendingDragSelection();
                    };
                }
            };
            // Gives the list keyboard focus once the main window has loaded, if the list is
            // visible then, so the shortcuts in ListBox_KeyDown work without a first click.
            DTLiteUltraBaseApp.m_MainWnd.Loaded += delegate (object sender, RoutedEventArgs args)
            {
                if (ListViewCatalog.IsVisible)
                {
                    ListViewCatalog.Focus();
                }
            };
            IsKeyboardFocusWithinChanged += OnIsKeyboardFocusWithinChanged;  
        }

        /// <summary>
        /// Only the change from focused to unfocused matters: the pending drag flag is dropped so a
        /// later move with the button held cannot start a drag from an old press.
        /// </summary>
        private void OnIsKeyboardFocusWithinChanged(object s, DependencyPropertyChangedEventArgs e)
        {
            if ((bool)e.OldValue && !(bool)e.NewValue)
            {
                bDragMouseClickOnAppropriateItem = false;
            }
        }

        /// <summary>
        /// Applies the list's selection deltas to the view model one item at a time, then notifies
        /// it once through OnSelectionChanged.
        /// </summary>
        void ListView_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (_dataContext != null)
            {
                if (_bMustDeleteAll)
                {
                    _dataContext.DeSelectAll();
                    _bMustDeleteAll = false;
                }
                foreach (ICItem item in e.AddedItems)
                {
                    _dataContext.SelectICItem(item);
                }
                foreach (ICItem item in e.RemovedItems)
                {
                    _dataContext.DeSelectICItem(item);
                }
                _dataContext.OnSelectionChanged();
                // If the list ends with nothing selected but the view model still holds items, its
                // collection is cleared so both agree on an empty selection.
                if(ListViewCatalog.SelectedItems.Count == 0)
                {
                    if(_dataContext.SelectedItems.Count != ListViewCatalog.SelectedItems.Count)
                    {
                        _dataContext.SelectedItems.Clear();
                    }
                }
            }
            else
            {
                _bMustDeleteAll = true;
            }
        }

        /// <summary>
        /// Right-button double-clicks are ignored, as are items being edited in place. A folder
        /// item (IsTreeItem) is opened in the list and marked expanded and selected in the tree;
        /// any other item is mounted through the view model.
        /// </summary>
        private void ListBoxItem_MouseDblClick(object sender, RoutedEventArgs e)
        {
            MouseEventArgs me = e as MouseEventArgs;
            if(me.RightButton == MouseButtonState.Pressed)
                return;
            ICItem item = (sender as ListBoxItem).Content as ICItem;
            // Clearing the flag stops the second click of the double-click from being read as the
            // start of a drag.
            bDragMouseClickOnAppropriateItem = false;
            if (item != null && !item.IsEditingInList)
            {
                if (item.IsTreeItem)
                {
                    (DataContext as ICListViewModel).UpdateListView(item);

                    item.IsExpanded = true;
                    (DataContext as ICListViewModel).IsExpanded = true;
                    item.IsSelectedInTree = true;
                }
                else
                {
                    (DataContext as ICListViewModel).MountImage();
                }
            }
        }

        public delegate void DragNDropStartedHandler();
        public event DragNDropStartedHandler OnDragNDropStarted;
        /// <summary>
        /// Raised just before a drag of list items begins; the constructor subscribes to it to
        /// cancel rubber-band selection.
        /// </summary>
        public void FireDragNDropStarted()
        {
            if (OnDragNDropStarted != null)
            {
                OnDragNDropStarted();
            }
        }

        /// <summary>
        /// Where the last left press happened, in list coordinates; it is null after the button is
        /// released, so moves without a press cannot start a drag.
        /// </summary>
        Point? dragStartEvalutionPoint = null;

        /// <summary>
        /// Records the press position and decides whether a following move may start a drag.
        /// </summary>
        private void ListViewCatalog_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            dragStartEvalutionPoint = e.GetPosition(ListViewCatalog);
            ListBoxItem item = VisualTreeHelperExt.FindParent<ListBoxItem>(e.OriginalSource as DependencyObject);
            if (item != null)
            {
                var ICItem = item.Content as ICItem;
                // A press on an item that is already part of a multi-selection, without Ctrl, is
                // swallowed so the whole selection survives for dragging; the left-button-up
                // handler reduces it to this item if no drag follows.
                if (ListViewCatalog.SelectedItems.Count > 1 && ListViewCatalog.SelectedItems.Contains(ICItem) && !KeysState.IsCtrlHold)
                {
                    e.Handled = true;
                }
                if (ICItem.IsEditingInList) // if in edit mode, turn of drag&drop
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
                // A press on empty space clears the list selection; on a single click the view
                // model's last selected item is also deselected directly.
                ListViewCatalog.UnselectAll();
                bDragMouseClickOnAppropriateItem = false;
                if (e.ClickCount == 1)
                {
                    var lastSelected = _dataContext.SelectedItems.LastOrDefault();
                    var prevItem = lastSelected as ICItem;
                    if (prevItem != null)
                    {
                        _dataContext.DeSelectICItem(prevItem);
                    }
                }
            }
        }

        /// <summary>
        /// A right press on empty space clears the selection, and a selection of exactly one item
        /// is cleared too, while a multi-selection is kept; the list then takes focus.
        /// </summary>
        private void ListViewCatalog_PreviewMouseRightButtonDown(object sender, MouseButtonEventArgs e)
        {
            var item = VisualTreeHelperExt.FindParent<ListBoxItem>(e.OriginalSource as DependencyObject);
            if (item == null)
            {
                ListViewCatalog.UnselectAll();
            }
            if (ListViewCatalog.SelectedItems.Count == 1)
            {
                ListViewCatalog.UnselectAll();
            }
            ListViewCatalog.Focus();
        }
        /// <summary>
        /// True after a left press on an item not in edit mode; cleared by presses elsewhere,
        /// double-clicks and focus loss. PreviewMouseMove requires it before starting a drag.
        /// </summary>
        bool bDragMouseClickOnAppropriateItem = false;
        /// <summary>
        /// A drag starts only with the left button held, a press on a draggable item, a recorded
        /// start point and the Tree list mode.
        /// </summary>
        private void ListViewCatalog_PreviewMouseMove(object sender, MouseEventArgs e)
        {
            if (e.LeftButton != MouseButtonState.Pressed)
            {
                return;
            }

            if (!bDragMouseClickOnAppropriateItem)
            {
                return;
            }
            if (!dragStartEvalutionPoint.HasValue)
            {
                return;
            }
            if ((DataContext as ICListViewModel).ListViewModelType != ListViewModelType.Tree)
            {
                return;
            }

            var currentPosition = e.GetPosition(ListViewCatalog);
            var diff = (dragStartEvalutionPoint.Value - currentPosition);
            // The drag begins once the pointer passes the system minimum drag distance on either
            // axis; with both minimums at 4, a press at (100,50) and a move to (103,55) starts
            // one, since the Y distance 5 is more than 4.
            if (Math.Abs(diff.X) > SystemParameters.MinimumHorizontalDragDistance || Math.Abs(diff.Y) > SystemParameters.MinimumVerticalDragDistance)
            {
                FireDragNDropStarted();
                var fileColl = new StringCollection();
                var selectedItems = new List<ItemModel>();
                // Every selected item travels as an ItemModel, but only non-folder items whose
                // image file exists add a file path.
                foreach (ICItem item in ListViewCatalog.SelectedItems)
                {
                    if (!item.IsTreeItem)
                    {
                        if (File.Exists(item.ImagePath))
                        {
                            fileColl.Add(item.ImagePath);
                        }
                    }
                    selectedItems.Add(item);
                }
                // The custom format marks the drag as coming from this list, and the drag-enter
                // handlers then check the "ItemModel" list; the file drop list lets other
                // applications receive the image files.
                var dataObject = new DataObject("DragAndDropInListView", fileColl);
                // With no selected items nothing is dragged, even though the drag was announced to
                // subscribers.
                if (selectedItems.Count > 0)
                {
                    if (fileColl.Count > 0)
                    {
                        dataObject.SetFileDropList(fileColl);
                    }
                    dataObject.SetData("ItemModel", selectedItems);
                    // DoDragDrop returns only when the drag ends, and only the Copy effect is
                    // offered.
                    DragDrop.DoDragDrop(ListViewCatalog, dataObject, DragDropEffects.Copy);
                }
            }
        }

        /// <summary>
        /// Effect chosen in the latest drag-enter handler; the drag-over handlers repeat it
        /// unchanged, so feedback is only recomputed on entering the list or an item.
        /// </summary>
        DragDropEffects _currentDragDropEffects;
        private void ListViewCatalog_DragOver(object sender, DragEventArgs e)
        {
            e.Effects = _currentDragDropEffects;
            e.Handled = true;
        }

        /// <summary>
        /// Drop target: ParentItemsModel on entering the list, the item under the pointer on
        /// entering an item; cleared on drag-leave and after every drop.
        /// </summary>
        ICItem targetItem;
        /// <summary>
        /// No drop is accepted while the main window owns another window or a file dialog is open;
        /// the effect then stays None.
        /// </summary>
        private void ListViewCatalog_OnDragEnter(object sender, DragEventArgs e)
        {
            _currentDragDropEffects = DragDropEffects.None;
            if (DTLiteUltraBaseApp.m_MainWnd.OwnedWindows.Count == 0 &&
                !BaseApp.bFileDialogOpened)
            {
                ListViewCatalog.Focus();
                targetItem = ((ICListViewModel)DataContext).ParentItemsModel as ICItem;
                BaseApp.TraceWrite("ListViewCatalog_OnDragEnter");
                // Items from this list are accepted only if every one passes DropIsAllowed against
                // the current folder; an empty list returns at once with the effect still None.
                if (e.Data.GetDataPresent("DragAndDropInListView"))
                {
                    var draggedItems = (List<ItemModel>)e.Data.GetData("ItemModel");
                    if (draggedItems.Count == 0)
                        return;
                    bool bSuccess = true;
                    foreach (ItemModel draggedItem in draggedItems)
                    {
                        if (!DropIsAllowed(targetItem, draggedItem))
                        {
                            bSuccess = false;
                            break;
                        }
                    }
                    if (bSuccess)
                    {
                        _currentDragDropEffects = DragDropEffects.Copy;
                    }
                }
                else if (((DataObject)e.Data).ContainsFileDropList())
                {
                    _currentDragDropEffects = DragDropEffects.Copy;
                }
                else if (e.Data.GetDataPresent("DragAndDropInTreeView"))
                {
                    var draggedItem = (ICBaseItem)e.Data.GetData("DragAndDropInTreeView");
                    if (ListViewCatalog.SelectedItem is ICItem)
                    {
                        if (((ICItem)ListViewCatalog.SelectedItem).IsTreeItem)
                        {
                            targetItem = ((ICItem)ListViewCatalog.SelectedItem);
                        }
                        else
                        {
                            targetItem = null;
                        }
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
        /// A null target accepts anything. Otherwise an item cannot go onto itself or its current
        /// parent, or, for a non-folder target, among its own siblings. Each child of the dragged
        /// item is checked recursively, so a target anywhere inside the dragged subtree is
        /// rejected: dragging folder A onto its child B fails when the loop finds B among A's
        /// children.
        /// </summary>
        private bool DropIsAllowed(ItemModel _target, ItemModel _dragged)
        {
            if (DTLiteUltraBaseApp.m_MainWnd.OwnedWindows.Count > 0 ||
                BaseApp.bFileDialogOpened)
            {
                return false;
            }
            if (_target == null)
            {
                return true;
            }
            if (_target == _dragged)
                return false;
            if (_dragged.Parent == _target)
                return false;
            if (!_target.IsTreeItem)
            {
                if (_dragged.Parent == _target.Parent)
                {
                    return false;
                }
            }
            for (int i = 0; i < _dragged.Children.Count; ++i)
            {
                if (_target == _dragged.Children[i])
                    return false;
                if (!DropIsAllowed(_target, _dragged.Children[i]))
                    return false;
            }
            return true;
        }

        /// <summary>
        /// Walks up the visual tree to the first element whose exact type is T, returning null if
        /// none is found; an element of a type derived from T does not match.
        /// </summary>
        private static DependencyObject VisualUpwardSearch<T>(DependencyObject source)
        {
            while (source != null && source.GetType() != typeof(T))
                source = VisualTreeHelper.GetParent(source);

            return source;
        }

        /// <summary>
        /// Entering an item also scrolls the list: within 45 units of its top the offset drops by
        /// 2, within 15 of its bottom it rises by 2; with ActualHeight 400, a pointer at Y 390 is
        /// past 385 and scrolls down. Each step needs the pointer to enter another item.
        /// </summary>
        private void ListViewItem_DragEnter(object sender, DragEventArgs e)
        {
            _currentDragDropEffects = DragDropEffects.None;
            if (DTLiteUltraBaseApp.m_MainWnd.OwnedWindows.Count == 0 &&
                !BaseApp.bFileDialogOpened)
            {
                Point position = e.GetPosition(ListViewCatalog);
                var scrollViewer = VisualUpwardSearch<ScrollViewer>(e.OriginalSource as DependencyObject) as ScrollViewer;
                if (scrollViewer != null)
                {
                    if (position.Y < 45)
                        scrollViewer.ScrollToVerticalOffset(scrollViewer.VerticalOffset - 2);
                    if (position.Y > ListViewCatalog.ActualHeight - 15)
                        scrollViewer.ScrollToVerticalOffset(scrollViewer.VerticalOffset + 2);
                }

                // The hovered item is selected and becomes the target; items being edited leave
                // the effect at None.
                ICItem item = (sender as ListBoxItem).Content as ICItem;
                if (item != null && !item.IsEditingInList)
                {
                    ListViewCatalog.SelectedItem = item;
                    targetItem = item;
                    if (e.Data.GetDataPresent("DragAndDropInListView"))
                    {
                        var draggedItems = (List<ItemModel>)e.Data.GetData("ItemModel");
                        if (draggedItems.Count == 0)
                            return;
                        bool bSuccess = true;
                        foreach(ItemModel draggedItem in draggedItems)
                        {
                            if (!DropIsAllowed(targetItem, draggedItem))
                            {
                                bSuccess = false;
                                break;
                            }
                        }
                        if (bSuccess)
                        {
                            _currentDragDropEffects = DragDropEffects.Copy;
                        }
                    }
                    else if (item.IsTreeItem)
                    {
                        if (e.Data.GetDataPresent("DragAndDropInTreeView"))
                        {
                            var draggedItem = (ICBaseItem)e.Data.GetData("DragAndDropInTreeView");
                            if (DropIsAllowed(targetItem, draggedItem))
                            {
                                _currentDragDropEffects = DragDropEffects.Copy;
                            }
                        }
                        else if (((DataObject)e.Data).ContainsFileDropList())
                        {
                            _currentDragDropEffects = DragDropEffects.Copy;
                        }
                    }
                }
            }
            e.Effects = _currentDragDropEffects;
            e.Handled = true;
        }

        /// <summary>
        /// Clearing the target lets a drop on empty list space fall back to ParentItemsModel in
        /// ListViewCatalog_Drop.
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
        /// Only external file drops are acted on: their paths go to the image catalog's AddImages
        /// with preserveLocation false. Every path ends with targetItem reset.
        /// </summary>
        private void ListViewCatalog_Drop(object sender, DragEventArgs e)
        {
            if (targetItem == null)
            {
                targetItem = (DataContext as ICListViewModel).ParentItemsModel as ICItem;
            }
            // Drags from this list also carry a file drop list, so without excluding their format,
            // moving items inside the list would add their files to the catalog again.
            if (e.Data is DataObject && !e.Data.GetDataPresent("DragAndDropInListView"))
            {
                if (((DataObject)e.Data).ContainsFileDropList())
                {
                    var fileColl = ((DataObject)e.Data).GetFileDropList();
                    if (fileColl.Count > 0)
                    {
                        bool preserveLocation = false;
                        CatalogListViewModel.Instance.imageCatalogVM.AddImages(fileColl, preserveLocation);
                        targetItem = null;
                        return;
                    }
                }
            }
            targetItem = null;
        }

        /// <summary>
        /// Releasing the button on a multi-selection without Ctrl or Shift reduces it to the
        /// released item, finishing the press that PreviewMouseLeftButtonDown swallowed; the new
        /// item is selected only in the view model.
        /// </summary>
        private void ListViewCatalog_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (ListViewCatalog.SelectedItems.Count > 1 && !KeysState.IsCtrlHold && !KeysState.IsShiftHold)
            {
                ListViewCatalog.UnselectAll();
                var item = VisualTreeHelperExt.FindParent<ListBoxItem>(e.OriginalSource as DependencyObject);
                if (item != null)
                {
                    _dataContext.SelectICItem(item.Content as ICItem);
                }
            }
            // Ends drag detection until the next left press.
            dragStartEvalutionPoint = null;
        }

        private void ListBox_KeyDown(object sender, KeyEventArgs e)
        {
            // Keys pressed with Alt arrive as Key.System with the real key in SystemKey, so k
            // holds the actual key either way.
            var k = e.Key == Key.System ? e.SystemKey : e.Key;
            if (Keyboard.IsKeyDown(Key.LeftCtrl) || Keyboard.IsKeyDown(Key.RightCtrl))
            {
                if (k == Key.F)
                {
                    (this.DataContext as ICListViewModel).ScanPC(null);
                    e.Handled = true;
                }
                else if (k == Key.I)
                {
                    (this.DataContext as ICListViewModel).AddImagesIC();
                    e.Handled = true;
                }
            }
            else if (k == Key.F5)
            {
                (this.DataContext as ICListViewModel).Refresh();
                e.Handled = true;
            }
        }

        /// <summary>
        /// Returns the items whose containers, mapped into list coordinates, intersect the given
        /// rectangle. Items with no generated container are skipped, so they cannot be picked this
        /// way.
        /// </summary>
        private List<object> GetICItemByMouseRect(Rect rectToSearch)
        {
            var itemList = new List<object>();
            foreach (var item in ListViewCatalog.Items)
            {
                var listBoxItem = ListViewCatalog.ItemContainerGenerator.ContainerFromItem(item) as ListBoxItem;
                if (listBoxItem == null)
                    continue;
                var elementTransform = listBoxItem.TransformToAncestor(ListViewCatalog);
                var elementBounds = elementTransform.TransformBounds(
                    new System.Windows.Rect(0, 0, listBoxItem.ActualWidth, listBoxItem.ActualHeight)
                );
                if (rectToSearch.IntersectsWith(elementBounds))
                {
                    var ICItem = item as ICItem;
                    itemList.Add(ICItem);
                }
            }
            return itemList;
        }
    }
}
