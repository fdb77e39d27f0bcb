/*
 * Connects a catalog list of images and folders to an ICListViewModel: selection, double-click,
 * header clicks and shortcuts are passed to the view model, and drag-and-drop is handled in both
 * directions. The left-button down, mouse-move and mouse-up handlers share the drag fields: a
 * press on an item arms a drag, movement past the system threshold builds the drag data, and
 * release collapses a multi-selection. The drag-enter handlers decide a Copy or None effect once
 * into _currentDragDropEffects and targetItem, which the drag-over and drop handlers then reuse.
 * Rubber-band selection is attached on Loaded and is cancelled whenever a real drag begins.
 */
using JalraLia.NET.Common.Interfaces;
using JalraLia.NET.Common.View.Controls;
using JalraLia.NET.Common.Utils;
using ObneVik.ViewModel.ImageCatalog;
using ObneVik.ViewModel.ImageCatalog.Base;
using ObneVik.ViewModel.ImageCatalog.Items;
using DotNetCommon;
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

namespace ObneVik.View.ImageCatalog
{
    /// <summary>
    /// Логика взаимодействия для ICItemListView.xaml
    /// </summary>
    public partial class ICItemListView : UserControl
    {
        /// <summary>
        /// Cache for the list's inner ScrollViewer, filled on first read of the property below.
        /// </summary>
        ScrollViewer _scrollViewer = null;
        public ScrollViewer ScrollViewer
        {
            get {
                if (_scrollViewer == null)
                {
                    // The list's first visual child is taken to be a Decorator that holds the
                    // ScrollViewer, so the template must already be applied when this is first
                    // read. The result is cached, so the tree is walked only once.
                    var border = VisualTreeHelper.GetChild(ListViewCatalog, 0) as Decorator;
                    _scrollViewer = border.Child as ScrollViewer;
                }
                return _scrollViewer;
            }
        }


        /// <summary>
        /// Raised from the mouse-move handler as soon as a drag passes the threshold, before
        /// DoDragDrop starts.
        /// </summary>
        public delegate void DragNDropStartedHandler();
        public event DragNDropStartedHandler OnDragNDropStarted;
        public void FireDragNDropStarted()
        {
            if(OnDragNDropStarted != null )
            {
                OnDragNDropStarted();
            }
        }
        /// <summary>
        /// When true, the next SelectionChanged seen with an ICListViewModel first clears the
        /// model's whole selection, so the model starts in step with the list. It starts true and
        /// is set true again whenever selection changes while the DataContext is some other type.
        /// </summary>
        bool bMustDeleteAll;
        /// <summary>
        /// Null whenever the DataContext is not an ICListViewModel.
        /// </summary>
        ICListViewModel _dataContext => DataContext as ICListViewModel;

        public ICItemListView()
        {
            bMustDeleteAll = true;
            InitializeComponent();
            // Rubber-band selection is attached only once the visual tree exists, using
            // GetICItemByMouseRect as its hit test. A real drag then cancels any pending band
            // selection so the two gestures do not both act. The catalog is loaded after that.
            Loaded += (s, e) =>
            {
                var dragControl = DragSelection.AttachDragSelection(MainGrid, ListViewCatalog, _dataContext, GetICItemByMouseRect);
                if (dragControl != null)
                {
                    OnDragNDropStarted += () => dragControl.CancelPendingDragSelection();
                }
                _dataContext.LoadImageCatalog();
            };

            BaseApp.bFileDialogOpened = false;
            DTLiteUltraBaseApp.m_MainWnd.Loaded += OnLoaded;
        }

        /// <summary>
        /// Runs when the main window loads, not this control, so the context menu resource can be
        /// found through the full resource chain by then. Focus is only taken if the list is
        /// visible.
        /// </summary>
        private void OnLoaded(object sender, RoutedEventArgs routedEventArgs)
        {
            if(ListViewCatalog.IsVisible)
            {
                ListViewCatalog.Focus();
            }

            ListViewCatalog.ContextMenu = TryFindResource("ICItemCM") as ContextMenu;

            this.IsKeyboardFocusWithinChanged += OnIsKeyboardFocusWithinChanged;
        }


        private void OnIsKeyboardFocusWithinChanged(object s, DependencyPropertyChangedEventArgs e)
        {
            // Only a change from focused-within to not focused disarms a pending drag, so a later
            // mouse move after focus left the control cannot start one.
            if( (bool)e.OldValue && !(bool)e.NewValue)
            {
                bDragMouseClickOnAppropriateItem = false;
            }
        }

        /// <summary>
        /// Copies the list's selection changes into the view model item by item and then tells it
        /// the selection changed.
        /// </summary>
        private void ListView_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (DataContext is ICListViewModel)
            {
                if (bMustDeleteAll)
                {
                    (DataContext as ICListViewModel).DeSelectAll();
                    bMustDeleteAll = false;
                }

                if (e.AddedItems != null && e.AddedItems.Count > 0)
                {
                    foreach (ICItem item in e.AddedItems)
                    {
                        (DataContext as ICListViewModel).SelectICItem(item);
                    }
                }

                if (e.RemovedItems != null && e.RemovedItems.Count > 0)
                {
                    foreach (ICItem item in e.RemovedItems)
                    {
                        (DataContext as ICListViewModel).DeSelectICItem(item);
                    }
                }
                (DataContext as ICListViewModel).OnSelectionChanged();
                // Covers a list that is now empty while the model still holds items, for example
                // after UnselectAll from a click on empty space, so the model's list is emptied
                // too.
                if (ListViewCatalog.SelectedItems.Count == 0 && (DataContext as ICListViewModel).SelectedItems.Count != ListViewCatalog.SelectedItems.Count)
                {
                    (DataContext as ICListViewModel).SelectedItems.Clear();
                }
            }
            else
            {
                bMustDeleteAll = true;
            }
        }

        private void ListViewItem_MouseDblClick(object sender, RoutedEventArgs e)
        {
            // A double-click while the right button is held does nothing.
            if ((e as MouseEventArgs).RightButton == MouseButtonState.Pressed)
            {
                return;
            }

            var item = (sender as System.Windows.Controls.ListBoxItem).Content as ICItem;
            // Disarms the drag so the second click of the double-click cannot start one.
            bDragMouseClickOnAppropriateItem = false;
            if (item == null || item.IsEditingInList)
                return;

            // A folder is opened in the list and marked expanded and selected in the tree. Any
            // other item is mounted.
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
        #region DragAndDrop
        /// <summary>
        /// True only while the left button went down on an item that is not being edited.
        /// </summary>
        bool bDragMouseClickOnAppropriateItem;
        /// <summary>
        /// Pointer position at left-button down, in list coordinates. Set to null by a right-button
        /// press so no drag can start from it.
        /// </summary>
        Point? dragStartEvalutionPoint;
        /// <summary>
        /// Folder the current drag would drop into. Null means the current parent folder is used.
        /// </summary>
        ICItem targetItem;
        /// <summary>
        /// Effect chosen on drag enter and reported again on every drag-over.
        /// </summary>
        DragDropEffects _currentDragDropEffects = DragDropEffects.None;
        private void ListViewCatalog_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            dragStartEvalutionPoint = e.GetPosition(ListViewCatalog);

            if (((DependencyObject)e.OriginalSource).FindParent<System.Windows.Controls.ListViewItem>() != null)
            {
                ICItem item = (((DependencyObject)e.OriginalSource).FindParent<System.Windows.Controls.ListViewItem>()).Content as ICItem;

                // Pressing without Ctrl on an item that is already part of a multi-selection is
                // marked handled, so the list keeps the whole selection for a drag. The mouse-up
                // handler reduces it to one item if no drag happens.
                if (ListViewCatalog.SelectedItems.Count > 1 && ListViewCatalog.SelectedItems.Contains(item)
                    && !KeysState.IsCtrlHold)
                {
                    e.Handled = true;
                }
                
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
                // A press on empty space clears the list. On a single click the model's last
                // selected item is also deselected.
                ListViewCatalog.UnselectAll();
                bDragMouseClickOnAppropriateItem = false;
                if (e.ClickCount == 1)
                {
                    ICItem lastSelected = (DataContext as ICListViewModel).SelectedItems.LastOrDefault() as ICItem;
                    if (lastSelected != null)
                    {
                        _dataContext.DeSelectICItem(lastSelected);
                    }
                }
            }
        }

        private void ListViewCatalog_PreviewMouseRightButtonDown(object sender, MouseButtonEventArgs e)
        {
            // A press off any item, or with exactly one item selected, clears the selection. With
            // several items selected the selection is kept for the context menu.
            if (((DependencyObject)e.OriginalSource).FindParent<System.Windows.Controls.ListViewItem>() == null)
                ListViewCatalog.UnselectAll();
            if (ListViewCatalog.SelectedItems.Count == 1)
                ListViewCatalog.UnselectAll();
            ListViewCatalog.Focus();
            // Clearing the start point blocks the mouse-move handler from starting a drag.
            dragStartEvalutionPoint = null;
        }

        private void ListViewCatalog_PreviewMouseMove(object sender, MouseEventArgs e)
        {
            if (e.LeftButton == MouseButtonState.Pressed && bDragMouseClickOnAppropriateItem && dragStartEvalutionPoint != null)
            {
                Point mousePos = e.GetPosition(ListViewCatalog);
                Vector diff = dragStartEvalutionPoint.Value - mousePos;
                // A drag starts once either axis passes the system minimum. Example, with a
                // minimum of 4: moving from (100,50) to (103,56) gives |dx| 3 and |dy| 6, so the
                // drag starts.
                if (Math.Abs(diff.X) > SystemParameters.MinimumHorizontalDragDistance || Math.Abs(diff.Y) > SystemParameters.MinimumVerticalDragDistance)
                {
                    FireDragNDropStarted();
                    var fileList = new StringCollection();
                    var itemModelList = new List<ItemModel>();

                    foreach (ICItem item in ListViewCatalog.SelectedItems)
                    {
                        // Only non-folder items whose file exists go into the file list. Every
                        // selected item, folders included, goes into the item list.
                        if (!item.IsTreeItem && File.Exists(item.ImagePath))
                        {
                            fileList.Add(item.ImagePath);
                        }
                        itemModelList.Add(item);
                    }

                    // The "DragAndDropInListView" format marks the drag as coming from this list.
                    // The drag-enter handlers use it to tell internal drags from files dropped
                    // from outside.
                    DataObject dragObject = new DataObject("DragAndDropInListView", fileList);
                    //Надо передать список item'ов (ItemModel), так их удобнее обрабатывать

                    if (itemModelList.Count > 0)
                    {
                        // A file drop list is added only when there are real files, so other
                        // applications see files only in that case.
                        if (fileList.Count > 0)
                            dragObject.SetFileDropList(fileList);
                        dragObject.SetData("ItemModel", itemModelList);

                        // DoDragDrop blocks until the drop ends or is cancelled.
                        DragDrop.DoDragDrop(ListViewCatalog, dragObject, DragDropEffects.Copy);
                    }
                }
            }
        }

        private void ListViewCatalog_DragOver(object sender, DragEventArgs e)
        {
            // Reuses the effect chosen on enter so the cursor stays the same while moving.
            e.Effects = _currentDragDropEffects;
            e.Handled = true;
        }
        private void ListViewCatalog_OnDragEnter(object sender, DragEventArgs e)
        {
            // Starts at None and stays None while the main window owns another window or a file
            // dialog is open.
            _currentDragDropEffects = DragDropEffects.None;
            if (DTLiteUltraBaseApp.m_MainWnd.OwnedWindows.Count == 0 && !BaseApp.bFileDialogOpened)
            {
                ListViewCatalog.Focus();

                //сбрасываем товарищ. Т.к. ContainerFromItemRecursive выдаст item, если на него указывает мышь. Поэтому пристёгиваем к 
                //Parent, чтобы типо картинки добавлялись в текущую категорию
                targetItem = ((ICListViewModel)DataContext).ParentItemsModel as ICItem;
                BaseApp.TraceWrite("ListViewCatalog_OnDragEnter");

                // An internal drag may only drop in the file list view type, and every dragged
                // item must pass DropIsAllowed for the parent folder.
                if (e.Data.GetDataPresent("DragAndDropInListView"))
                {
                    List<ItemModel> draggedItemModels = (List<ItemModel>)e.Data.GetData("ItemModel");
                    if (draggedItemModels.Count == 0) return;

                    bool isAllowed = true;
                    //только в файловom листвью можно добавлять 
                    if ((DataContext as ICListViewModel).ListViewModelType != eItemViewType.file)
                        isAllowed = false;
                    else
                        foreach (var dragged in draggedItemModels)
                    {
                        if (!DropIsAllowed(targetItem, dragged))
                        {
                            isAllowed = false;
                            break;
                        }
                    }

                    if (isAllowed)
                        _currentDragDropEffects = DragDropEffects.Copy;
                }
                else if(((DataObject)e.Data).ContainsFileDropList())
                {
                    _currentDragDropEffects = DragDropEffects.Copy;
                }
                else if (e.Data.GetDataPresent("DragAndDropInTreeView"))
                {
                    ICBaseItem dragged = (ICBaseItem)e.Data.GetData("DragAndDropInTreeView");
                    // For a drag from the tree, the target is the selected item if it is a folder,
                    // otherwise null, which DropIsAllowed always accepts.
                    if (ListViewCatalog.SelectedItem is ICItem)
                    {
                        if ((ListViewCatalog.SelectedItem as ICItem).IsTreeItem)
                            targetItem = ListViewCatalog.SelectedItem as ICItem;
                        else
                            targetItem = null;
                    }

                    if (!DropIsAllowed(targetItem, dragged))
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
        /// Returns false while a dialog is open. A null target is always allowed. Otherwise the
        /// drop is rejected onto the item itself, onto its direct parent, onto a non-folder
        /// sibling, or onto any descendant.
        /// </summary>
        private bool DropIsAllowed(ItemModel _target, ItemModel _dragged)
        {
            if (DTLiteUltraBaseApp.m_MainWnd.OwnedWindows.Count > 0 || BaseApp.bFileDialogOpened)
                return false;

            //леве некуда
            if (_target == null) return true;
            //Не на себя
            if (_target == _dragged)
                return false;
            //Не на родителя
            if (_dragged.Parent == _target)
                return false;
            //если Item не объект, то нельзя тащить и на брата
            if (!_target.IsTreeItem && _dragged.Parent == _target.Parent)
                return false;
            //Если таргет - ребенок таскаемого объекта, то и нельзя
            for (int i = 0; i < _dragged.Children.Count; i++)
            {
                // The search recurses through all descendants, so each level is also checked by
                // the rules above. Example: dragging A, with child B and grandchild C, onto C: B
                // is not C, then the call for B finds C among its children and returns false.
                if (_target == _dragged.Children[i])
                    return false;
                else
                {
                    if (!DropIsAllowed(_target, _dragged.Children[i]))
                        return false;
                }
            }
            return true;
        }


        /// <summary>
        /// Walks visual parents until one has exactly the type T; subclasses do not match. Returns
        /// null if none is found.
        /// </summary>
        private static DependencyObject VisualUpwardSearch<T>(DependencyObject source)
        {
            while (source != null && source.GetType() != typeof(T))
                source = VisualTreeHelper.GetParent(source);

            return source;
        }
        private void ListViewItem_DragEnter(object sender, DragEventArgs e)
        {
            _currentDragDropEffects = DragDropEffects.None;

            if (DTLiteUltraBaseApp.m_MainWnd.OwnedWindows.Count == 0 && !BaseApp.bFileDialogOpened)
            {
                //Scroll in ListView
                Point point = e.GetPosition(ListViewCatalog);
                // Auto-scrolls by 2 units when an item is entered near an edge. Example: with a
                // list height of 300, a point at Y 290 is past 285 and scrolls down, and Y 30 is
                // under 45 and scrolls up.
                ScrollViewer scrollViewer = VisualUpwardSearch<ScrollViewer>(e.OriginalSource as DependencyObject) as ScrollViewer;
                if (scrollViewer != null)
                {
                    if (point.Y < 45)
                    {
                        scrollViewer.ScrollToVerticalOffset(scrollViewer.VerticalOffset - 2);
                    }
                    if (point.Y > ListViewCatalog.ActualHeight - 15)
                    {
                        scrollViewer.ScrollToVerticalOffset(scrollViewer.VerticalOffset + 2);
                    }
                }
                var item = (sender as System.Windows.Controls.ListBoxItem).Content as ICItem;
                if (item != null && !item.IsEditingInList)
                {
                    // The hovered item is selected and becomes the drop target, unless it is being
                    // edited.
                    ListViewCatalog.SelectedItem = item;
                    targetItem = item;

                    // Internal drags follow the same rules as the list-level enter handler, with
                    // the hovered item as the target.
                    if (e.Data.GetDataPresent("DragAndDropInListView"))
                    {
                        List<ItemModel> draggedItemModels = (List<ItemModel>)e.Data.GetData("ItemModel");
                        if (draggedItemModels.Count == 0) return;

                        bool isAllowed = true;
                        //только в файловом листвью можно добавлять 
                        if ((DataContext as ICListViewModel).ListViewModelType != eItemViewType.file)
                            isAllowed = false;
                        else
                            foreach (var dragged in draggedItemModels)
                            {
                                if (!DropIsAllowed(targetItem, dragged))
                                {
                                    isAllowed = false;
                                    break;
                                }
                            }

                        if (isAllowed)
                            _currentDragDropEffects = DragDropEffects.Copy;
                    }
                    else if (item.IsTreeItem)
                    {
                        if (e.Data.GetDataPresent("DragAndDropInTreeView"))
                        {
                            ICBaseItem dragged = (ICBaseItem)e.Data.GetData("DragAndDropInTreeView");
                            if (DropIsAllowed(targetItem, dragged))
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
        private void ListViewItem_DragLeave(object sender, DragEventArgs e)
        {
            e.Effects = _currentDragDropEffects;
            e.Handled = true;
            // Clearing the target makes Drop fall back to the current parent folder.
            targetItem = null;
        }
        private void ListViewItem_DragOver(object sender, DragEventArgs e)
        {
            e.Effects = _currentDragDropEffects;
            e.Handled = true;
        }
        private void ListViewCatalog_Drop(object sender, DragEventArgs e)
        {
            //на случай nДнДа из внешней папки
            if (targetItem == null)
            {
                targetItem = ((ICListViewModel)DataContext).ParentItemsModel as ICItem;
            }

            if (e.Data is System.Windows.DataObject)
            {
                // Only external file lists are handled here and added to the catalog. Drops
                // carrying the internal format do nothing in this handler.
                if (!e.Data.GetDataPresent("DragAndDropInListView") && ((DataObject)e.Data).ContainsFileDropList() )
                {
                    /// из проводника
                    StringCollection files = ((DataObject)e.Data).GetFileDropList();
                    if (files.Count > 0)
                    {
                        bool CreateNewIfRequired = false;
                        CatalogListViewModel.Instance.imageCatalogVM.AddImages(files, CreateNewIfRequired);
                        // а это чтобы курсор не был серый при входе в зону листвью первый раз
                        targetItem = null;
                    }
                }
            }
            else
            {
                targetItem = null;
            }
        }

        private void ListViewCatalog_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // Without Ctrl or Shift, releasing over a multi-selection leaves only the clicked item
            // selected in the view model. This completes the click that the left-button down
            // handler held back.
            if (ListViewCatalog.SelectedItems.Count > 1 && !KeysState.IsCtrlHold && !KeysState.IsShiftHold)
            {
                ListViewCatalog.UnselectAll();
                var selItem = (((DependencyObject)e.OriginalSource).FindParent<System.Windows.Controls.ListViewItem>());
                if (selItem != null)
                {
                    _dataContext.SelectICItem(selItem.Content as ICItem);
                }
            }
        }
        #endregion

        #region Context Menu
        private void ListViewCatalog_ContextMenuClosing(object sender, ContextMenuEventArgs e)
        {
            // Looks for the first child of the current folder that is selected or being edited,
            // then scrolls the matching list entry into view, stopping at the first match.
            var selectedItem = (DataContext as ICListViewModel).ParentItemsModel.ListChildren.FirstOrDefault(item => item.IsSelectedInList || item.IsEditingInList);

            foreach (object o in ListViewCatalog.Items)
            {
                if(selectedItem == (o as ICBaseItem))
                {
                    ListViewCatalog.ScrollIntoView(o);
                    return;
                }
            }
        }
        #endregion

        private void ColumnHeader_Click(object sender, RoutedEventArgs e)
        {
            // The header's x:Name is the sort key, so Name, Format, nSize or ImagePath is passed
            // to Sort. Clicks that did not come from a header itself are ignored.
            GridViewColumnHeader column = (e.OriginalSource as GridViewColumnHeader);
            if (column == null) return;
            (DataContext as ListViewModel).Sort(column.Name);
        }


        private void ListBox_KeyDown(object sender, KeyEventArgs e)
        {
            // With Alt held WPF reports Key.System, so the real key is read from SystemKey.
            Key key = e.Key == Key.System ? e.SystemKey : e.Key;
            if (System.Windows.Input.Keyboard.IsKeyDown(Key.LeftCtrl) || System.Windows.Input.Keyboard.IsKeyDown(Key.RightCtrl))
            {
                if (key == Key.F)
                {
                    (DataContext as ICListViewModel).ScanPC(null);
                    e.Handled = true;
                }
                else if (key == Key.I)
                {
                    (DataContext as ICListViewModel).AddImagesIC();
                    e.Handled = true;
                }
            }
            else
            {
                if (key == Key.F5)
                {
                    (DataContext as ICListViewModel).Refresh();
                    e.Handled = true;
                }
            }
        }

        /// <summary>
        /// Hit test for rubber-band selection: returns every item whose container, in list
        /// coordinates, intersects the given rectangle.
        /// </summary>
        private List<object> GetICItemByMouseRect(Rect rectToSearch)
        {
            List<object> result = new List<object>();
            foreach (object item in ListViewCatalog.Items)
            {
                // Items without a generated container, such as virtualized rows out of view,
                // return null and are skipped.
                ListBoxItem ListBoxItem = ListViewCatalog.ItemContainerGenerator.ContainerFromItem(item) as System.Windows.Controls.ListBoxItem;
                if (ListBoxItem is not null)
                {
                    Rect itemInfoRect = ListBoxItem.TransformToAncestor(ListViewCatalog).TransformBounds(new Rect(0, 0, ListBoxItem.ActualWidth, ListBoxItem.ActualHeight));
                    if (rectToSearch.IntersectsWith(itemInfoRect))
                    {
                        ICItem itemModel = item as ICItem;
                        result.Add(itemModel);
                    }
                }
            }
            return result;
        }
    }
}
