/*
 * Keeps the catalog list and its view model in step and handles the list's mouse, drag-and-drop
 * and keyboard input. Selection deltas from the list are passed to the view model as select and
 * deselect calls. Double-clicks open folders or mount images. A drag starts in PreviewMouseMove
 * only after PreviewMouseLeftButtonDown has recorded the press point and flagged that the press
 * landed on a row that is not being renamed. The enter handlers choose the drag effect once and
 * store it in _currentDragDropEffects, and the DragOver handlers only repeat it. targetItem, set
 * on enter, is the folder that Drop moves items into; when it is null, Drop falls back to the
 * folder currently shown.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using ObneVik.Utils;
using ObneVik.View.Controls;
using ObneVik.ViewModel.ImageCatalog.Base;
using ObneVik.ViewModel.ImageCatalog.Items;
using System.Linq;
using System.Collections.Specialized;
using JalraLia.NET.Common.Utils;
using DotNetCommon;
using ICRUIBaseItemModel = ObneVik.ViewModel.ImageCatalog.Items.ICItem;

namespace ObneVik.View.ImageCatalog
{
    public partial class DT10ICItemListView : UserControl
    {
        /// <summary>
        /// Cached on the first read of ScrollViewer and null until then.
        /// </summary>
        private ScrollViewer _scrollViewer;

        /// <summary>
        /// The list's first visual child is expected to be a Decorator that wraps the ScrollViewer.
        /// Visual children exist only after the template is applied, so read this only after the
        /// list has been laid out.
        /// </summary>
        public ScrollViewer ScrollViewer
        {
            get
            {
                if (_scrollViewer == null)
                {
                    var childDecorator = VisualTreeHelper.GetChild(ListViewCatalog, 0) as Decorator;
                    _scrollViewer = childDecorator.Child as ScrollViewer;
                }
                return _scrollViewer;
            }
        }

        /// <summary>
        /// Position of the last left-button press, in list coordinates; PreviewMouseMove measures
        /// the drag distance from this point.
        /// </summary>
        private Point prevPoint = new Point();
        
        /// <summary>
        /// While set, the next selection change first clears all selection in the view model. It is
        /// set at construction and whenever the DataContext is not an ICListViewModel.
        /// </summary>
        private bool bMustDeleteAll = false;
        /// <summary>
        /// True only while the current left press began on a row that is not being renamed; a drag
        /// can start only when it is true.
        /// </summary>
        private bool bDragMouseClickOnAppropriateItem = false;
        /// <summary>
        /// Folder a drop goes into. Enter handlers set it; DragLeave and Drop clear it.
        /// </summary>
        private ICItem targetItem;
        /// <summary>
        /// Effect chosen by the latest enter handler. Both DragOver handlers report this value as
        /// it is.
        /// </summary>
        private DragDropEffects _currentDragDropEffects = DragDropEffects.None;

        public DT10ICItemListView()
        {
            // Armed before any selection arrives, so the first selection change starts from a
            // cleared view model.
            bMustDeleteAll = true;
            InitializeComponent();
            // Reset here because every drag handler refuses drops while this flag is true.
            BaseApp.bFileDialogOpened = false;
            // Subscribes to the main window's Loaded event, not this control's, so focus and the
            // context menu are applied once the whole window is ready.
            BaseApp.m_MainWnd.Loaded += OnLoaded;
        }

        private void OnLoaded(object sender, RoutedEventArgs routedEventArgs)
        {
            // Focus is attempted only while the list is visible.
            if (ListViewCatalog.IsVisible == true)
            {
                ListViewCatalog.Focus();
            }
            // TryFindResource returns null when the key is missing, and the list is then left with
            // no context menu.
            ListViewCatalog.ContextMenu = TryFindResource("ICItemCM") as ContextMenu;
        }

        /// <summary>
        /// WPF reports selection as a delta, and this handler turns it into SelectICItem and
        /// DeSelectICItem calls, then calls OnSelectionChanged once per batch. For example,
        /// Ctrl-clicking B while A stays selected gives AddedItems {B} and no removals, so only
        /// SelectICItem(B) runs.
        /// </summary>
        private void ListView_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (this.DataContext is ICListViewModel)
            {
                if (bMustDeleteAll)
                {
                    (this.DataContext as ICListViewModel).DeSelectAll();
                    bMustDeleteAll = false;
                }

                if (e.AddedItems != null && e.AddedItems.Count > 0)
                {
                    foreach (var removedItem in e.AddedItems)
                    {
                        (this.DataContext as ICListViewModel).SelectICItem(removedItem as ICItem);
                    }
                }
                if (e.RemovedItems != null && e.RemovedItems.Count > 0)
                {
                    foreach (var removedItem in e.RemovedItems)
                    {
                        (this.DataContext as ICListViewModel).DeSelectICItem(removedItem as ICItem);
                    }
                }
                (this.DataContext as ICListViewModel).OnSelectionChanged();
            }
            else
            {
                // Re-armed so that the next ICListViewModel to arrive starts with all of its
                // selection cleared.
                bMustDeleteAll = true;
            }
        }

        private void ListViewItem_MouseDblClick(object sender, RoutedEventArgs e)
        {
            // A double-click with the right button held does nothing.
            if ((e as MouseEventArgs).RightButton == MouseButtonState.Pressed)
            {
                return;
            }
            else
            {
                var item = (sender as ListBoxItem).Content as ICItem;
                // A row being renamed ignores double-clicks, which leaves the clicks to its edit
                // box.
                if (item != null && item.IsEditingInList == false)
                {
                    // A folder row opens: the list shows its contents, and the row is expanded and
                    // selected in the tree. Any other row goes to MountImage, which is called
                    // without the item.
                    if (item.IsTreeItem == true)
                    {
                        (this.DataContext as ICListViewModel).UpdateListView(item);
                        item.IsExpanded = true;
                        (this.DataContext as ICListViewModel).IsExpanded = true;
                        item.IsSelectedInTree = true;
                    }
                    else
                    {
                        (this.DataContext as ICListViewModel).MountImage();
                    }
                }
            }
        }

        private void ListViewCatalog_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Saved for PreviewMouseMove, which measures the drag distance from this point.
            prevPoint = e.GetPosition(ListViewCatalog);

            // look who's sender
            if (((DependencyObject)e.OriginalSource).FindParent<ListViewItem>() != null)
            {
                var item = ((DependencyObject)e.OriginalSource).FindParent<ListViewItem>().Content as ICItem;

                // Without Ctrl, a press on a row inside a multi-row selection is swallowed so the
                // group stays selected and can be dragged as one. If no drag follows,
                // PreviewMouseLeftButtonUp collapses the selection to that row.
                if ((ListViewCatalog.SelectedItems.Count > 1 && ListViewCatalog.SelectedItems.Contains(item) && !KeysState.IsCtrlHold) == true)
                {
                    e.Handled = true;
                }

                // A row in rename mode must not start a drag.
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
                bDragMouseClickOnAppropriateItem = false;
                // A single click on empty space ends renaming of the last selected item and
                // deselects it.
                if (e.ClickCount == 1)
                {
                    var item = (this.DataContext as ICListViewModel).SelectedItems.LastOrDefault();
                    if ((item != null) && (item.IsEditingInList == true))
                    {
                        item.IsEditingInList = false;
                        item.IsSelectedInList = false;
                    }
                }
            }
        }

        private void ListViewCatalog_PreviewMouseRightButtonDown(object sender, MouseButtonEventArgs e)
        {
            // A right-click on empty space clears the selection, while a right-click on a row
            // keeps it. The list takes focus in both cases.
            if (((DependencyObject)e.OriginalSource).FindParent<ListViewItem>() == null)
            {
                ListViewCatalog.UnselectAll();
            }
            ListViewCatalog.Focus();
        }

        /// <summary>
        /// Starts a drag once the pointer has moved past the system drag threshold from the press
        /// point on either axis. For example, with a threshold of 4, moving from (100,50) to
        /// (103,56) gives diff (-3,-6), and |-6| &gt; 4 starts the drag.
        /// </summary>
        private void ListViewCatalog_PreviewMouseMove(object sender, MouseEventArgs e)
        {
            if (e.LeftButton == MouseButtonState.Pressed && bDragMouseClickOnAppropriateItem)
            {
                // Get the current mouse position
                Point mousePos = e.GetPosition(ListViewCatalog);
                Vector diff = prevPoint - mousePos;

                if (Math.Abs(diff.X) > SystemParameters.MinimumHorizontalDragDistance ||
                    Math.Abs(diff.Y) > SystemParameters.MinimumVerticalDragDistance)
                {
                    // Image files that exist on disk become a file drop list, so targets outside
                    // the catalog can receive copies. Every selected item, folder or not, goes
                    // under "ItemModel" for moves inside the catalog.
                    StringCollection selectedImages = new StringCollection();
                    List<ItemModel> selectedItems = new List<ItemModel>();
                    foreach (ICItem selectedIC in ListViewCatalog.SelectedItems)
                    {
                        if ((!selectedIC.IsTreeItem)&&(System.IO.File.Exists(selectedIC.ImagePath)))
                        {
                            selectedImages.Add(selectedIC.ImagePath);
                        }

                        selectedItems.Add(selectedIC);
                    }

                    // The "DragAndDropInListView" format marks the drag as coming from this list,
                    // and the drop handlers branch on it.
                    DataObject data = new DataObject("DragAndDropInListView", selectedImages);
                    // An empty selection starts no drag. DoDragDrop blocks until the drop or
                    // cancel and offers only Copy.
                    if (selectedItems.Count > 0)
                    {
                        if (selectedImages.Count > 0)
                        {
                            data.SetFileDropList(selectedImages);
                        }
                        data.SetData("ItemModel", selectedItems);

                        DragDrop.DoDragDrop(ListViewCatalog, data, DragDropEffects.Copy);
                    }
                }
            }
        }

        private void ListViewCatalog_DragOver(object sender, DragEventArgs e)
        {
            // Repeats the effect chosen when the drag entered.
            e.Effects = _currentDragDropEffects;
            e.Handled = true;
        }

        /// <summary>
        /// Runs when a drag enters the list as a whole. The default target is the folder currently
        /// shown. A drag from this list gets Copy only if every dragged item passes DropIsAllowed.
        /// An external file list always gets Copy. For a drag from the tree, the target is first
        /// adjusted to the selected row.
        /// </summary>
        private void ListViewCatalog_OnDragEnter(object sender, DragEventArgs e)
        {
            _currentDragDropEffects = DragDropEffects.None;

            // An owned window or an open file dialog keeps the effect at None.
            if ((BaseApp.m_MainWnd.OwnedWindows.Count == 0) && (!BaseApp.bFileDialogOpened))
            {
                ListViewCatalog.Focus();

                targetItem = ((ICListViewModel)DataContext).ParentItemsModel as ICItem;
                BaseApp.TraceWrite("ListViewCatalog_OnDragEnter");


                if (e.Data.GetDataPresent("DragAndDropInListView"))
                {
                    List<ItemModel> selectedItems = (List<ItemModel>)e.Data.GetData("ItemModel");
                    // An empty item list returns early without setting e.Effects or e.Handled.
                    if (selectedItems.Count != 0)
                    {
                        bool checkResult = true;

                        foreach (var item in selectedItems)
                        {
                            if (!DropIsAllowed(targetItem, item))
                            {
                                checkResult = false;
                                break;
                            }
                        }
                        if (checkResult)
                        {
                            _currentDragDropEffects = DragDropEffects.Copy;
                        }
                    }
                    else { return; }
                }
                else if (((DataObject)e.Data).ContainsFileDropList())
                {
                    _currentDragDropEffects = DragDropEffects.Copy;
                }
                else if (e.Data.GetDataPresent("DragAndDropInTreeView"))
                {
                    ICRUIBaseItemModel selectedItem = (ICRUIBaseItemModel)e.Data.GetData("DragAndDropInTreeView");
                    // For a drag from the tree, a selected folder row becomes the target, and a
                    // selected image row makes the target null, which DropIsAllowed accepts. With
                    // nothing selected, the shown folder stays the target.
                    if (ListViewCatalog.SelectedItem is ICItem)
                    {
                        if ((ListViewCatalog.SelectedItem as ICItem).IsTreeItem)
                        {
                            targetItem = ListViewCatalog.SelectedItem as ICItem;
                        }
                        else
                        {
                            targetItem = null;
                        }
                    }

                    if (!DropIsAllowed(targetItem, selectedItem))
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
        /// Decides whether _dragged may be dropped into _target. The checks run in order: an open
        /// modal window or file dialog refuses, a null target accepts, and then dropping onto
        /// itself, onto its own parent, or onto an image row in the same folder is refused. Finally
        /// every descendant is checked. For example, dragging folder F onto its grandchild H fails
        /// in the recursive call for F's child, where H is found among that child's children.
        /// </summary>
        private bool DropIsAllowed(ItemModel _target, ItemModel _dragged)
        {
            if ((BaseApp.m_MainWnd.OwnedWindows.Count > 0) || (BaseApp.bFileDialogOpened==true))
            {
                return false;
            }

            if (_target == null) 
            {
                return true; 
            }

            if (_target == _dragged) // if we are trying to drop to ourself
            {
                return false;
            }

            if (_dragged.Parent == _target) // if we are trying to drop to our parent
            {
                return false;
            }

            if ((_target.IsTreeItem == false) && (_dragged.Parent == _target.Parent))
                // means _target is on the same level as item and not on the top level
            {
                return false;
            }

            // Walks the whole subtree of the dragged item depth-first, so a folder can never be
            // dropped into any of its descendants. The recursion depth equals the depth of that
            // subtree.
            for (int i = 0; i < _dragged.Children.Count; i++)
            {
                if (_target == _dragged.Children[i]) // if we are trying to drop to our child
                {
                    return false;
                }

                if (!DropIsAllowed(_target, _dragged.Children[i]))
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Walks up visual parents until it finds an element whose exact type is T; subclasses of T
        /// do not match. Returns null when no such element exists.
        /// </summary>
        private static DependencyObject VisualUpwardSearch<T>(DependencyObject source)
        {
            while (source != null && source.GetType() != typeof(T))
                source = VisualTreeHelper.GetParent(source);

            return source;
        }

        /// <summary>
        /// Runs when a drag enters a single row. It scrolls near the edges, makes the row both the
        /// selection and the drop target, and sets the effect. Near the top, a pointer at y=30 is
        /// below 45, so the list scrolls up by 2. With a list 400 high, y=390 is above 385, so it
        /// scrolls down by 2. Scrolling happens only as the pointer crosses into a new row.
        /// </summary>
        private void ListViewItem_DragEnter(object sender, DragEventArgs e)
        {
            _currentDragDropEffects = DragDropEffects.None;

            if ((BaseApp.m_MainWnd.OwnedWindows.Count == 0) && (BaseApp.bFileDialogOpened == false))
            {
                Point p = e.GetPosition(ListViewCatalog);

                if (VisualUpwardSearch<ScrollViewer>(e.OriginalSource as DependencyObject) as ScrollViewer != null)
                {
                    ScrollViewer scrollViewer = VisualUpwardSearch<ScrollViewer>(e.OriginalSource as DependencyObject) as ScrollViewer;

                    if (p.Y < 45)
                    {
                        scrollViewer.ScrollToVerticalOffset(scrollViewer.VerticalOffset - 2);
                    }

                    if (p.Y > ListViewCatalog.ActualHeight - 15)
                    {
                        scrollViewer.ScrollToVerticalOffset(scrollViewer.VerticalOffset + 2);
                    }
                }

                var item = (sender as ListBoxItem).Content as ICItem;

                // A row being renamed cannot be a drop target.
                if (item != null && item.IsEditingInList == false)
                {
                    ListViewCatalog.SelectedItem = item;
                    targetItem = item;

                    if (e.Data.GetDataPresent("DragAndDropInListView"))
                    {
                        List<ItemModel> selectedItems = (List<ItemModel>)e.Data.GetData("ItemModel");
                        if (selectedItems.Count != 0)
                        {
                            bool checkResult = true;

                            foreach (var selectedItem in selectedItems)
                            {
                                if (!DropIsAllowed(targetItem, selectedItem))
                                {
                                    checkResult = false;
                                    break;
                                }
                            }
                            if (checkResult)
                            {
                                _currentDragDropEffects = DragDropEffects.Copy;
                            }
                        }
                        else { return; }
                    }
                    else
                        if (item.IsTreeItem)
                        {
                            if (e.Data.GetDataPresent("DragAndDropInTreeView"))
                            {
                                ICRUIBaseItemModel selectedItem = (ICRUIBaseItemModel)e.Data.GetData("DragAndDropInTreeView");
                                if (DropIsAllowed(targetItem, selectedItem))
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
            // Clearing the target makes Drop fall back to the shown folder when the pointer ends
            // on empty space.
            targetItem = null;
        }
        private void ListViewItem_DragOver(object sender, DragEventArgs e)
        {
            e.Effects = _currentDragDropEffects;
            e.Handled = true;
        }

        /// <summary>
        /// Applies the drop. External files are passed to AddImages with no target. Items dragged
        /// from this list are moved into targetItem only if it is a folder and is not one of the
        /// dragged items. A drag from the tree is checked again with DropIsAllowed and then moved
        /// the same way.
        /// </summary>
        private void ListViewCatalog_Drop(object sender, DragEventArgs e)
        {
            if (targetItem == null)
            {
                targetItem = (this.DataContext as ICListViewModel).ParentItemsModel as ICItem;
            }

            if (e.Data is DataObject)
            {
                // Drags from this list can also carry a file drop list, so their marker format is
                // checked first to keep internal moves from being added again as new images.
                if ((!e.Data.GetDataPresent("DragAndDropInListView") && (((DataObject)e.Data).ContainsFileDropList())))
                {
                    StringCollection fileNames = ((DataObject)e.Data).GetFileDropList();
                    if (fileNames.Count > 0)
                    {
                        (this.DataContext as ICListViewModel).AddImages(fileNames);
                        targetItem = null;
                        return;
                    }
                }

                if (e.Data.GetDataPresent("DragAndDropInListView"))
                {
                    List<ItemModel> dragItems = (List<ItemModel>)e.Data.GetData("ItemModel");
                    // The drag source gets None back from DoDragDrop.
                    e.Effects = DragDropEffects.None;

                    if (targetItem != null)
                    {
                        if (targetItem.IsTreeItem && !dragItems.Contains(targetItem))
                        {
                            (this.DataContext as ICListViewModel).MoveItem(dragItems, targetItem);
                        }
                    }
                    dragItems.Clear();
                    targetItem = null;
                }
                else if (e.Data.GetDataPresent("DragAndDropInTreeView"))
                {
                    List<ItemModel> dragItems = new List<ItemModel>();

                    e.Effects = DragDropEffects.None;

                    ItemModel dragItem = (ItemModel)e.Data.GetData("DragAndDropInTreeView");

                    if (!DropIsAllowed(targetItem, dragItem))
                    {
                        return;
                    }

                    dragItems.Add(dragItem);

                    if (targetItem != null)
                    {
                        if (targetItem.IsTreeItem && !dragItems.Contains(targetItem))
                        {
                            (this.DataContext as ICListViewModel).MoveItem(dragItems, targetItem);
                        }
                    }
                    dragItems.Clear();
                    // Reset so the next drag starts with no stale target.
                    targetItem = null;
                }
            }
            else
            {
                targetItem = null;
            }
        }

        /// <summary>
        /// On release with several rows selected and neither Ctrl nor Shift held, the selection
        /// collapses to the row under the pointer. This pairs with the press that was swallowed.
        /// Releasing over empty space leaves nothing selected.
        /// </summary>
        private void ListViewCatalog_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (ListViewCatalog.SelectedItems.Count > 1)
            {
                if ((!KeysState.IsCtrlHold) && (!KeysState.IsShiftHold))
                {
                    ListViewCatalog.UnselectAll();
                    if (((DependencyObject)e.OriginalSource).FindParent<ListViewItem>() != null)
                    {
                        ICItem item = ((DependencyObject)e.OriginalSource).FindParent<ListViewItem>().Content as ICItem;
                        item.IsSelectedInList = true;
                    }
                }
            }
        }

        /// <summary>
        /// After the context menu closes, scrolls into view the first child of the shown folder
        /// that is selected or being renamed. When there is none, nothing scrolls.
        /// </summary>
        private void ListViewCatalog_ContextMenuClosing(object sender, ContextMenuEventArgs e)
        {
            var selectedItem = (this.DataContext as ICListViewModel)
                .ParentItemsModel.ListChildren.FirstOrDefault(item => item.IsSelectedInList || item.IsEditingInList);

            foreach (var item in ListViewCatalog.Items)
            {
                if (selectedItem == item as ICRUIBaseItemModel)
                {
                    ListViewCatalog.ScrollIntoView(item);
                    break;
                }
            }
        }

        /// <summary>
        /// The header's x:Name must parse as a SortBy value, such as Name, Size, Format or Path.
        /// Any other name, or a click whose source is not the header itself, is ignored.
        /// </summary>
        private void ColumnHeader_Click(object sender, RoutedEventArgs e)
        {
            var header = e.OriginalSource as GridViewColumnHeader;
            if (header == null)
            {
                return;
            }
            SortBy sortBy;
            if (!Enum.TryParse(header.Name, out sortBy))
            {
                return;
            }

            (this.DataContext as ListViewModel).Sort(sortBy);
        }

        /// <summary>
        /// Обработка нажатия клавиш
        /// </summary>
        private void ListBox_KeyDown(object sender, KeyEventArgs e)
        {
            // With Alt held, WPF reports Key.System and puts the real key in SystemKey, so this
            // reads the actual key either way.
            var key = e.Key == Key.System ? e.SystemKey : e.Key;

            if (Keyboard.IsKeyDown(Key.LeftCtrl) || Keyboard.IsKeyDown(Key.RightCtrl))
            {
                // CTRL + F
                if (key == Key.F)
                {
                    (this.DataContext as ICListViewModel).ScanPC(null);
                    e.Handled = true;
                }

                // CTRL + I
                if (key == Key.I)
                {
                    (this.DataContext as ICListViewModel).AddImagesIC();
                    e.Handled = true;
                }
            }
            else if (key == Key.F5)
            {
                (this.DataContext as ICListViewModel).Refresh();
                e.Handled = true;
            }
        }
    }
}
