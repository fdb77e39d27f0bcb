/*
 * Code-behind for a WPF list of image-catalog items that passes selection changes to an
 * ICListViewModel, mounts an image on double click, handles keyboard shortcuts and runs
 * drag-and-drop both inside the list and to or from other sources. A drag begins in
 * PreviewMouseLeftButtonDown, which records the press point and whether the press may start a
 * drag. PreviewMouseMove then builds a DataObject once the pointer has moved far enough. The
 * DragEnter handlers pick targetItem and compute _currentDragDropEffects, the DragOver handlers
 * replay that effect, and Drop uses the target and then clears it. DropIsAllowed holds the
 * recursive rule for which moves are valid, and the view model is read from DataContext each time
 * it is used.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Windows;
using System.IO;
using System.Windows.Media;
using System.Windows.Controls;
using System.Windows.Input;
using ObneVik;
using ObneVik.Utils;
using ObneVik.ViewModel.ImageCatalog.Items;
using ObneVik.ViewModel.ImageCatalog.Base;
using JalraLia.NET.Common.Utils;

namespace ObneVik.View.ImageCatalog
{
    /// <summary>
    /// Логика взаимодействия с файлами/каталогами в архиве образов (Раздел "Работа с образами" --> Главная)
    /// Queries interaction with files/directories in archive of images (Section "Image catalogue" - -> Main page)
    /// </summary>
    public partial class DT10ICItemMediumView
    {
        /// <summary>
        /// Casts DataContext on every access, so this yields null while DataContext is unset or is
        /// not an ICListViewModel.
        /// </summary>
        private ICListViewModel _dataContext
        {
            get
            {
                return DataContext as ICListViewModel;
            }
        }

        /// <summary>
        /// Set when a selection change arrives with no view model. On the next change that has one,
        /// the model's selection is cleared first, and then that event's added and removed items
        /// are applied.
        /// </summary>
        private bool _bMustDeleteAll;
        /// <summary>
        /// True only when the left button went down on a list item that is not being edited.
        /// PreviewMouseMove starts a drag only while this is set.
        /// </summary>
        private bool bDragMouseClickOnAppropriateItem;

        /// <summary>
        /// Position of the last left-button press, relative to ListViewCatalog. It is the origin
        /// for the drag-distance threshold.
        /// </summary>
        private Point prevPoint = new Point(0,0);

        /// <summary>
        /// Drop target shared by the drag handlers. The DragEnter handlers set it, while
        /// ListViewItem_DragLeave and the end of ListViewCatalog_Drop reset it to null.
        /// </summary>
        private ICItem targetItem;
        /// <summary>
        /// Effect decided in a DragEnter handler and reported again on every DragOver, so the
        /// per-move handlers do no checks of their own.
        /// </summary>
        private DragDropEffects _currentDragDropEffects;
        public DT10ICItemMediumView()
        {
            this.InitializeComponent();
            // Focuses the list on load so the shortcuts in ListBox_KeyDown work without a first
            // click.
            this.Loaded += (sender, args) => ListViewCatalog.Focus();
        }

        private void ListView_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (_dataContext!=null)
            {
                if (_bMustDeleteAll)
                {
                    _dataContext.DeSelectAll();
                    _bMustDeleteAll = false;
                }
                // Mirrors the list's selection into the view model item by item, then calls
                // OnSelectionChanged once after all updates.
                foreach (ICItem item in e.AddedItems)
                {
                    _dataContext.SelectICItem(item);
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

        private void ListBoxItem_MouseDblClick(object sender, RoutedEventArgs e)
        {
            // A double click made while the right button is held does nothing.
            if ((e as MouseEventArgs).RightButton == MouseButtonState.Pressed)
                return;
            var item=(sender as ListBoxItem).Content as ICItem;
            // An item in inline edit mode ignores double clicks. MountImage takes no argument, so
            // it works from the view model's state rather than from this item.
            if(item!=null && !item.IsEditingInList )
                _dataContext.MountImage();
        }

        private void Button_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {            
            // Marks the second press of a double click as handled, which stops it from routing
            // further as an ordinary press.
            if (e.ClickCount == 2)
            {
                e.Handled = true;
            }
        }

        private void ListViewCatalog_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Recorded for every press, including presses on empty space.
            prevPoint = e.GetPosition(ListViewCatalog);

            // Walks up from the element that was hit; null means the press landed on the list
            // background.
            var clickedLbi = VisualTreeHelperExt.FindParent<ListBoxItem>((DependencyObject)e.OriginalSource);
            if(clickedLbi!=null)
            {                
                ICItem clickedItem = clickedLbi.Content as ICItem;

                // Pressing inside a multi-selection without Ctrl is marked handled, so the
                // ListView keeps the whole group selected for dragging. PreviewMouseLeftButtonUp
                // then reduces the selection to one item if no drag takes place.
                if (ListViewCatalog.SelectedItems.Count > 1 &&
                    ListViewCatalog.SelectedItems.Contains(clickedItem) &&
                    !KeysState.IsCtrlHold)
                {
                    e.Handled = true;
                }

                // A press on an item that is being edited never starts a drag.
                if (clickedItem.IsEditingInList)
                {
                    bDragMouseClickOnAppropriateItem = false;
                    return;
                }

                bDragMouseClickOnAppropriateItem = true;                
            }
            else
            {                
                // A press on empty space clears the list selection and disables dragging.
                ListViewCatalog.SelectedItems.Clear();
                bDragMouseClickOnAppropriateItem = false;
                
                // On a single click, if the view model's last selected item is in edit mode, it
                // leaves edit mode and is unselected.
                if(e.ClickCount == 1)
                {
                
                    var currItem = (DataContext as ICListViewModel).SelectedItems.LastOrDefault();
                    if (currItem != null && currItem.IsEditingInList)
                    {
                        currItem.IsEditingInList = false;
                        currItem.IsSelectedInList = false;
                    }
                }                              
            }
        }

        private void ListViewCatalog_PreviewMouseRightButtonDown(object sender, MouseButtonEventArgs e)
        {            
            var clickedLbi = VisualTreeHelperExt.FindParent<ListBoxItem>((DependencyObject)e.OriginalSource);
            // A right click on the background clears the selection. Focus is taken in both cases
            // so later keys reach ListBox_KeyDown.
            if (clickedLbi == null)
                ListViewCatalog.UnselectAll();
            ListViewCatalog.Focus();
        }

        private void ListViewCatalog_PreviewMouseMove(object sender, MouseEventArgs e)
        {
            if (e.LeftButton != MouseButtonState.Pressed || !bDragMouseClickOnAppropriateItem)
                return;

            Point currentPosition = e.GetPosition(ListViewCatalog);
            Vector diff = prevPoint - currentPosition;

            // For example, if the vertical minimum is 4, moving from (100,50) to (103,56) gives
            // diff (-3,-6), and since 6 > 4 a drag starts.
            if (Math.Abs(diff.X) > SystemParameters.MinimumHorizontalDragDistance ||
                Math.Abs(diff.Y) > SystemParameters.MinimumVerticalDragDistance)
            {
                var fileList = new StringCollection();
                var icItems = new List<ItemModel>();
                foreach (ICItem item in ListViewCatalog.SelectedItems)
                {
                    // Only non-folder items whose image file exists add a path. Every selected
                    // item, folders included, goes into the item list.
                    if(!item.IsTreeItem && File.Exists(item.ImagePath))
                        fileList.Add(item.ImagePath);
                    icItems.Add(item);
                }
                
                // The "DragAndDropInListView" format marks a drag that started in this list, and
                // the drop handlers branch on it. The paths are also set as a file drop list when
                // there are any.
                var data = new DataObject("DragAndDropInListView", fileList);
                if (icItems.Count > 0)
                {
                    if (fileList.Count > 0)
                        data.SetFileDropList(fileList);
                    data.SetData("ItemModel", icItems);

                    // Only Copy is offered as an allowed effect.
                    DragDrop.DoDragDrop(ListViewCatalog, data, DragDropEffects.Copy);
                }
            }
        }

        private void ListViewCatalog_DragOver(object sender, DragEventArgs e)
        {
            e.Effects = _currentDragDropEffects;
            e.Handled = true;
        }

        private void ListViewCatalog_OnDragEnter(object sender, DragEventArgs e)
        {
            // Defaults to None, and stays None while the main window owns a window or a file
            // dialog is open.
            _currentDragDropEffects = DragDropEffects.None;

            if(BaseApp.m_MainWnd.OwnedWindows.Count == 0 && !BaseApp.bFileDialogOpened)
            {
                ListViewCatalog.Focus();
                // The default target is the folder the list is showing, so a drop on the
                // background goes there.
                targetItem = ((ICListViewModel)DataContext).ParentItemsModel as ICItem;
                BaseApp.TraceWrite("ListViewCatalog_OnDragEnter");
            
                // For an internal drag, Copy is allowed only if every dragged item passes
                // DropIsAllowed. An empty item list returns before e.Effects is set.
                if(e.Data.GetDataPresent("DragAndDropInListView"))
                {
                    var icItemsList = (List<ItemModel>)e.Data.GetData("ItemModel");
                    if(icItemsList.Count == 0) return;
                    bool allowed = true;
                    foreach(var icItem in icItemsList)
                        if(!DropIsAllowed(targetItem, icItem))
                        {
                            allowed = false;
                            break;
                        }
                    if(allowed) _currentDragDropEffects = DragDropEffects.Copy;
                }
                else if(((DataObject)e.Data).ContainsFileDropList())
                {
                    // File drops from outside are always accepted at list level.
                    _currentDragDropEffects = DragDropEffects.Copy;
                }
                else if(e.Data.GetDataPresent("DragAndDropInTreeView"))
                {
                    // For a tree-view drag, a selected folder item becomes the target. A selected
                    // non-folder item makes the target null, which DropIsAllowed accepts.
                    var source = (ICRUIBaseItemModel)e.Data.GetData("DragAndDropInTreeView");

                    if(ListViewCatalog.SelectedItem is ICItem)
                    {
                        if(((ICItem)ListViewCatalog.SelectedItem).IsTreeItem)
                            targetItem = ListViewCatalog.SelectedItem as ICItem;
                        else
                            targetItem = null;
                    }
                    if(!DropIsAllowed(targetItem, source))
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
        /// Returns false while a dialog is open and true for a null target. It also refuses when
        /// the target is the dragged item itself, is already its parent, or is a non-folder that
        /// shares the dragged item's parent.
        /// </summary>
        private bool DropIsAllowed(ItemModel _target, ItemModel _dragged)
        {
            if(BaseApp.m_MainWnd.OwnedWindows.Count > 0 || BaseApp.bFileDialogOpened) return false;
            if(_target == null) return true;
            if((object)_target == (object)_dragged) return false;
            if((object)_dragged.Parent == (object)_target)
                return false;
            if(!_target.IsTreeItem && (object)_dragged.Parent == (object)_target.Parent) return false;
            // Rejects a target that is any descendant of the dragged item. For example, dragging
            // folder A onto C, where C is a child of A's child B, fails inside the recursive call
            // for B.
            for(int i = 0; i < _dragged.Children.Count; i++)
            {
                if((object)_target == (object)_dragged.Children[i])
                    return false;
                if(!DropIsAllowed(_target, _dragged.Children[i]))
                    return false;
            }
            return true;
        }

        /// <summary>
        /// Climbs visual parents until a node's exact runtime type is T, so subclasses do not
        /// match. It returns null when no such node exists.
        /// </summary>
        private static DependencyObject VisualUpwardSearch<T>(DependencyObject source)
        {
            while (source != null && source.GetType() != typeof(T))
            {
                source = VisualTreeHelper.GetParent(source);
            }
            return source;
        }

        private void ListViewItem_DragEnter(object sender, DragEventArgs e)
        {
            _currentDragDropEffects = DragDropEffects.None;

            if (BaseApp.m_MainWnd.OwnedWindows.Count == 0 && !BaseApp.bFileDialogOpened)
            {
                // Auto-scrolls during a drag. Within 45 px of the top the list scrolls up by 2,
                // and within 15 px of the bottom it scrolls down by 2, once per DragEnter.
                Point p = e.GetPosition(ListViewCatalog);
                var scroll = VisualUpwardSearch<ScrollViewer>(e.OriginalSource as DependencyObject) as ScrollViewer;
                if (scroll != null)
                {
                    if (p.Y < 45)
                    {
                        scroll.ScrollToVerticalOffset(scroll.VerticalOffset - 2);
                    }
                    if (p.Y > ListViewCatalog.ActualHeight - 15)
                    {
                        scroll.ScrollToVerticalOffset(scroll.VerticalOffset + 2);
                    }
                }

                // The hovered item, unless it is being edited, becomes both the list selection and
                // the drop target.
                var targetLbi = (sender as ListBoxItem).Content as ICItem;
                if (targetLbi!=null && !targetLbi.IsEditingInList)
                {
                    ListViewCatalog.SelectedItem = targetLbi;
                    targetItem = targetLbi;
                    if (e.Data.GetDataPresent("DragAndDropInListView"))
                    {
                        var icItemsList = (List<ItemModel>)e.Data.GetData("ItemModel");
                        if (icItemsList.Count == 0) return;
                        bool allowed = true;
                        foreach (var icItem in icItemsList)
                            if (!DropIsAllowed(targetItem, icItem))
                            {
                                allowed = false;
                                break;
                            }
                        if (allowed) _currentDragDropEffects = DragDropEffects.Copy;
                    }
                    else if (targetLbi.IsTreeItem)
                    {                                                
                        if (e.Data.GetDataPresent("DragAndDropInTreeView"))
                        {                            
                            var source = (ICRUIBaseItemModel)e.Data.GetData("DragAndDropInTreeView");
                            
                            if (DropIsAllowed(targetItem, source))
                                _currentDragDropEffects = DragDropEffects.Copy;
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
            // With the target cleared, a drop that happens away from any item falls back to the
            // shown folder in ListViewCatalog_Drop.
            targetItem = null;
        }

        private void ListViewItem_DragOver(object sender, DragEventArgs e)
        {
            e.Effects = _currentDragDropEffects;
            e.Handled = true;
        }

        private void ListViewCatalog_Drop(object sender, DragEventArgs e)
        {
            if (targetItem == null)
                targetItem = (DataContext as ICListViewModel).ParentItemsModel as ICItem;
            
            var data = e.Data as DataObject;
            if (data != null)
            {
                // External files go to AddImages with only their paths; targetItem is not passed
                // along.
                if (!e.Data.GetDataPresent("DragAndDropInListView") &&
                    data.ContainsFileDropList())
                {
                    var fileList = data.GetFileDropList();
                    if (fileList.Count > 0)
                    {
                        (DataContext as ICListViewModel).AddImages(fileList);
                        targetItem = null;
                        return;
                    }
                }

                if (e.Data.GetDataPresent("DragAndDropInListView"))
                {
                    var icItemsList = (List<ItemModel>)e.Data.GetData("ItemModel");
                    e.Effects = DragDropEffects.None;
                            
                    // Moves only into a folder that is not itself among the dragged items. Effects
                    // is set to None before the move happens.
                    if(targetItem != null  && targetItem.IsTreeItem &&
                       !icItemsList.Contains(targetItem))                     
                        (DataContext as ICListViewModel).MoveItem(icItemsList, targetItem as ICItem);
                    // Empties the item list stored inside the drag data.
                    icItemsList.Clear();
                    targetItem = null;
                    return;
                }
                
                if (e.Data.GetDataPresent("DragAndDropInTreeView"))
                {
                    List<ItemModel> icItemsList = new List<ItemModel>();
                    e.Effects = DragDropEffects.None;
                    var icItem = (ItemModel) e.Data.GetData("DragAndDropInTreeView");
                    // Tree drags are checked again with DropIsAllowed at drop time.
                    if (!DropIsAllowed(targetItem, icItem))
                         return;
                    icItemsList.Add(icItem);
                    if (targetItem != null && targetItem.IsTreeItem &&
                        !icItemsList.Contains(targetItem))
                        (DataContext as ICListViewModel).MoveItem(icItemsList, targetItem);
                    icItemsList.Clear();
                    targetItem = null;
                }
                return;
            }
            // Reached only when the data is not a DataObject.
            targetItem = null;
        }
        
        private void ListViewCatalog_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {            
           // Finishes what PreviewMouseLeftButtonDown held back. Releasing without Ctrl or Shift
           // over a multi-selection clears it and reselects only the item under the pointer, using
           // IsSelectedInList. A release off any item leaves the selection empty.
           if (ListViewCatalog.SelectedItems.Count > 1  &&
              !KeysState.IsCtrlHold && !KeysState.IsShiftHold)
           {
               ListViewCatalog.UnselectAll();

               if (VisualTreeHelperExt.FindParent<ListViewItem>((DependencyObject)e.OriginalSource) != null)
               {
                   var item = VisualTreeHelperExt.FindParent<ListViewItem>((DependencyObject)e.OriginalSource).Content as ICItem;
                   item.IsSelectedInList = true;
               }
           }
        }

        private void ListBox_KeyDown(object sender, KeyEventArgs e)
        {
            // Alt combinations arrive as Key.System with the real key in SystemKey, so this keeps
            // shortcuts matching when Alt is also held.
            Key key = e.Key == Key.System ? e.SystemKey : e.Key;
            if (Keyboard.IsKeyDown(Key.LeftCtrl) || Keyboard.IsKeyDown(Key.RightCtrl))
            {
                if (key == Key.F)
                {
                    (DataContext as ICListViewModel).ScanPC(null);
                    e.Handled = true;
                    return;
                }

                if (key == Key.I)
                {
                    (DataContext as ICListViewModel).AddImagesIC();
                    e.Handled = true;
                    return;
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

        private void ListViewCatalog_OnIsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // Takes focus again whenever the list becomes visible.
            if (ListViewCatalog.IsVisible)
                ListViewCatalog.Focus();
        }
    }
}
