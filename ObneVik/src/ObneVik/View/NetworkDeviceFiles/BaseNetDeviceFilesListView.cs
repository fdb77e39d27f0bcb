/*
 * Lists a network device's files in a WPF ListView and keeps the view model told which file items
 * are on screen. Once the ListView is assigned and loaded, scrolling and changes to the item
 * collection both call UpdateVisibleItems. That method compares the items now on screen with
 * _visibleItems, queues thumbnails and subscribes progress for files that appear, and reverses
 * both for files that leave. Mouse, keyboard and selection handlers turn input into commands on
 * the NetDeviceCategory held in DataContext. The ISelectableContainer members let drag selection
 * read and set selection through the item containers.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using JalraLia.NET.Common.Localization;
using JalraLia.NET.Common.Utils;
using ObneVik.View.Controls;
using ObneVik.ViewModel.Interfaces;
using ObneVik.ViewModel.NetworkDevices.Base;
using ObneVik.ViewModel.NetworkDeviceFiles;
using ObneVik.ViewModel.NetworkDeviceFiles.Base;

namespace ObneVik.View.NetworkDeviceFiles
{
    public class BaseNetDeviceFilesListView : UserControl, ISelectableContainer, INetDeviceFilesView
    {
        /// <summary>
        /// Files currently counted as on screen; UpdateVisibleItems keeps it in step so each file
        /// is queued and subscribed once when it appears and released once when it leaves.
        /// </summary>
        private List<BaseNetDeviceFileVM> _visibleItems = new List<BaseNetDeviceFileVM>();
        private ListView _listView;
        public ListView ListView {
            get => _listView;
            set {
                // Only the first non-null assignment takes effect and later ones are ignored, so
                // the Loaded handler below is attached at most once; assigning null leaves the
                // field unset.
                if (_listView == null) {
                    _listView = value;
                    if (value == null) {
                        return;
                    }

                    // The ScrollViewer exists only inside the ListView's template, so it is looked
                    // up after Loaded; removing the handler before adding it keeps a repeated
                    // Loaded from attaching it twice.
                    _listView.Loaded += (sender, e) => {
                        var scrollViewer = _listView.FindChild<ScrollViewer>();
                        if (scrollViewer != null) {
                            UpdateVisibleItems(scrollViewer);
                            scrollViewer.ScrollChanged -= ScrollViewer_ScrollChanged;
                            scrollViewer.ScrollChanged += ScrollViewer_ScrollChanged;
                        }
                    };
                }
            }
        }

        /// <summary>
        /// Set by subclasses; drag selection is attached to this grid on the first Loaded.
        /// </summary>
        protected Grid _listViewGrid;
        /// <summary>
        /// Loaded can fire again when the control re-enters the visual tree; this flag keeps drag
        /// selection and the collection-changed handler from being attached more than once.
        /// </summary>
        private bool _loadedHandlersAttached;

        public BaseNetDeviceFilesListView()
        {
            Loaded += (s, e) => {
                if (_loadedHandlersAttached) {
                    return;
                }
                _loadedHandlersAttached = true;
                // Drag selection finds items through GetItemByMousePoint; when a drag-and-drop
                // starts, any pending drag selection is cancelled.
                var dragControl = DragSelection.AttachDragSelection(_listViewGrid, ListView, this, GetItemByMousePoint);
                if (dragControl != null) {
                    OnDragNDropStarted += () => {
                        dragControl.CancelPendingDragSelection();
                    };
                }
                
                ((INotifyCollectionChanged)_listView.Items).CollectionChanged += ListView_CollectionChanged;
            };
        }

        private void ScrollViewer_ScrollChanged(object sender, ScrollChangedEventArgs e)
        {
            UpdateVisibleItems((ScrollViewer)sender);
        }

        /// <summary>
        /// Add, Replace and Reset jump to the top before recalculating, so the first items are the
        /// ones measured as visible after new content arrives; Remove and Move keep the scroll
        /// position.
        /// </summary>
        private void ListView_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            ScrollViewer scrollViewer = _listView.FindChild<ScrollViewer>();
            if (scrollViewer == null) { return; }

            if (e.Action == NotifyCollectionChangedAction.Add || e.Action == NotifyCollectionChangedAction.Replace)
            {
                scrollViewer.ScrollToTop();
            }
            else if (e.Action == NotifyCollectionChangedAction.Reset)
            {
                scrollViewer.ScrollToTop();
            }

            UpdateVisibleItems(scrollViewer);
        }
        
        /// <summary>
        /// The file whose item lies under the point (in ListView coordinates), or null on empty space.
        /// </summary>
        private ISelectable GetItemByMousePoint(Point point)
        {
            var hit = ListView.InputHitTest(point) as DependencyObject;
            return hit?.FindParent<ListBoxItem>()?.DataContext as ISelectable;
        }

        public delegate void DragNDropStartedHandler();

        /// <summary>
        /// Raised by FireDragNDropStarted; the constructor subscribes to it to cancel drag
        /// selection.
        /// </summary>
        public event DragNDropStartedHandler OnDragNDropStarted;
        
        public void FireDragNDropStarted()
        {
            OnDragNDropStarted?.Invoke();
        }

        /// <summary>
        /// Works in two passes: the first walks all items, adding a file to _visibleItems when its
        /// container intersects the viewport and removing it otherwise; the second checks
        /// _visibleItems again to drop files that are no longer in ListView.Items at all, as after
        /// a Reset. Example: with A and B on screen, scrolling so B and C show puts C in newVisible
        /// and A in newInvisible, and B causes no calls.
        /// </summary>
        protected void UpdateVisibleItems(ScrollViewer scrollViewer)
        {
            var newVisible = new List<BaseNetDeviceFileVM>();
            var newInvisible = new List<BaseNetDeviceFileVM>();
            
            // Forces layout so that newly generated containers have positions and sizes before
            // they are measured.
            ListView.UpdateLayout();
            foreach (BaseNetDeviceFileVM file in ListView.Items) {
                // ContainerFromItem returns null for items with no generated container, and such
                // items count as not visible.
                var container = (FrameworkElement)ListView.ItemContainerGenerator.ContainerFromItem(file);
                if (container != null && IsFullyOrPartiallyVisible(container, scrollViewer)) {
                    // Visible now
                    if (!_visibleItems.Contains(file)) {
                        _visibleItems.Add(file); // was not visible, now visible
                        
                        newVisible.Add(file);
                    }
                    continue;
                }
                
                // Not visible 
                if (_visibleItems.Contains(file)) {
                    _visibleItems.Remove(file); // was visible, not visible anymore

                    newInvisible.Add(file);
                }
            }

            // Iterates a copy because entries are removed from _visibleItems inside the loop.
            foreach (BaseNetDeviceFileVM file in _visibleItems.ToArray()) {
                var container = (FrameworkElement)ListView.ItemContainerGenerator.ContainerFromItem(file);
                if (container == null || !IsFullyOrPartiallyVisible(container, scrollViewer)) {
                    _visibleItems.Remove(file);
                    newInvisible.Add(file);
                }
            }

            // Each call is made only when there are changed files, and each receives them as an
            // array.
            if (newInvisible.Count > 0) {
                NetDevicesListViewModel.Instance.RemoveFromThumbnailsQueue(newInvisible.ToArray());
                NetDevicesListViewModel.Instance.UnSubscribeFromProgress(newInvisible.ToArray());
            }

            if (newVisible.Count > 0) {
                NetDevicesListViewModel.Instance.AddToThumbnailQueue(newVisible.ToArray());
                NetDevicesListViewModel.Instance.SubscribeToProgress(newVisible.ToArray());
            }
        }
        
        /// <summary>
        /// Maps the child's bounds into the viewer's coordinates and tests them against the
        /// viewer's own rectangle at the origin, so any overlap counts as visible.
        /// TransformToAncestor throws if the child is not a descendant of the viewer.
        /// </summary>
        private bool IsFullyOrPartiallyVisible(FrameworkElement child, FrameworkElement scrollViewer) {
            var checkRect
                = child.TransformToAncestor(scrollViewer).TransformBounds(new Rect(new Point(0, 0), child.RenderSize));
            var screenRect = new Rect(new Point(0, 0), scrollViewer.RenderSize);

            return screenRect.IntersectsWith(checkRect);
        }
        
        /// <summary>
        /// Copies the ListView's selection changes onto each file's IsSelected, then has the
        /// category refresh its description of the selected files; the cast requires a
        /// NetDeviceCategory as DataContext.
        /// </summary>
        protected void Selector_OnSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            NetDeviceCategory parent = (NetDeviceCategory) DataContext;
            foreach (var addedItem in e.AddedItems) {
                if (addedItem is BaseNetDeviceFileVM file) {
                    file.IsSelected = true;
                }
            }

            foreach (var removedItem in e.RemovedItems) {
                if (removedItem is BaseNetDeviceFileVM file) {
                    file.IsSelected = false;
                }
            }

            parent.UpdateSelectedFilesDescription();
        }

        /// <summary>
        /// A click outside any item clears the ListView selection unless Ctrl is held, and it
        /// clears the category's SelectedFiles in either case.
        /// </summary>
        protected void ListView_OnPreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (((DependencyObject)e.OriginalSource).FindParent<ListBoxItem>() == null) {
                if (!KeysState.IsCtrlHold) {
                    ListView.UnselectAll();
                }

                ((NetDeviceCategory)DataContext)?.SelectedFiles.Clear();
            }
        }
        /// <summary>
        /// Applies the left-button rule to right clicks on empty space.
        /// </summary>
        protected void ListView_OnPreviewMouseRightButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (((DependencyObject)e.OriginalSource).FindParent<ListBoxItem>() == null) {
                if (!KeysState.IsCtrlHold) {
                    ListView.UnselectAll();
                }
                
                ((NetDeviceCategory)DataContext)?.SelectedFiles.Clear();
            }
        }

        /// <summary>
        /// A disabled item ignores double-clicks; otherwise the file is handled as for Enter, and
        /// the event is marked handled.
        /// </summary>
        protected void ListViewItem_MouseDblClick(object sender, MouseButtonEventArgs e)
        {
            if (!(sender as ListViewItem).IsEnabled) return;

            var file = (sender as ListViewItem)?.Content as BaseNetDeviceFileVM;
            if (file == null) return;

            HandleItemDoubleClick(file);
            e.Handled = true;
        }

        /// <summary>
        /// Delete, Backspace, F5 and F2 run the category's remove, move-up, refresh and rename
        /// commands when they can execute. Held-key repeats are ignored for Backspace, F5 and F2
        /// but not for Delete, and only Delete marks the event handled.
        /// </summary>
        protected void ListView_PreviewKeyDown(object sender, KeyEventArgs e)
        {            
            if (e.Key == Key.Delete) {
                var viewModel = this.DataContext as NetDeviceCategory;
                if (viewModel == null) return;

                if (viewModel.RemoveSelectedFilesCommand.CanExecute(null)) {
                    viewModel.RemoveSelectedFilesCommand.Execute(null);
                }

                e.Handled = true;
            }
            else if (e.Key == Key.Back && !e.IsRepeat) {
                var viewModel = this.DataContext as NetDeviceCategory;
                if (viewModel == null) return;

                if (viewModel.MoveUpCommand.CanExecute(null)) {
                    viewModel.MoveUpCommand.Execute(null);
                }
            }
            else if (e.Key == Key.F5 && !e.IsRepeat) {
                var viewModel = this.DataContext as NetDeviceCategory;
                if (viewModel == null) return;

                if (viewModel.RefreshCommand.CanExecute(null)) {
                    viewModel.RefreshCommand.Execute(null);
                }
            }
            else if ((Keyboard.IsKeyDown(Key.LeftCtrl)
                      || Keyboard.IsKeyDown(Key.RightCtrl))) {
                var key = (e.Key == Key.System ? e.SystemKey : e.Key);

                if (key == Key.A) {
                    var viewModel = (NetDeviceCategory)DataContext;
                }
            }

            if (e.Key == Key.F2 && !e.IsRepeat) {
                var viewModel = this.DataContext as NetDeviceCategory;
                if (viewModel == null) return;

                if (viewModel.RenameFileCommand.CanExecute(null)) {
                    viewModel.RenameFileCommand.Execute(null);
                }
            }
        }

        /// <summary>
        /// Enter acts like a double-click only while at most one file is selected.
        /// </summary>
        protected void ListViewItem_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if(!(sender as ListViewItem).IsEnabled) return;
            
            var file = (sender as ListViewItem)?.Content as BaseNetDeviceFileVM;
            if (file == null) return;

            var viewModel = (NetDeviceCategory)DataContext;
            if (viewModel != null) {
                if (viewModel.SelectedFiles.Count > 1) return;
                
                if (e.Key == Key.Return) {
                    HandleItemDoubleClick(file);
                }
            }
        }

        /// <summary>
        /// A directory is opened as new content after the selection is cleared, so the old
        /// selection does not carry over; any other file goes through the open command, which
        /// receives no argument.
        /// </summary>
        protected void HandleItemDoubleClick(BaseNetDeviceFileVM file)
        {
            var viewModel = this.DataContext as NetDeviceCategory;
            if (viewModel == null) return;

            if (file.IsDirectory) {
                ListView.UnselectAll();
                viewModel.RequestContent(file);
            }
            else {
                if (viewModel.OpenFileCommand.CanExecute(null)) {
                    viewModel.OpenFileCommand.Execute(null);
                }
            }
        }
        
        /// <summary>
        /// Each menu item's header is the program's text named by the item (its x:Name).
        /// </summary>
        protected void ContextMenu_Opened(object sender, RoutedEventArgs e)
        {
            foreach (var item in ((ContextMenu)sender).Items.OfType<MenuItem>()) {
                item.Header = DTLocalization.GetString(item.Name);
            }
        }

        /// <summary>
        /// Scrolls back to the top; does nothing while the template's ScrollViewer cannot be found.
        /// </summary>
        public void OnUpdatedContent(){
            var scrollViewer = _listView.FindChild<ScrollViewer>();
            if (scrollViewer != null) {
                scrollViewer.ScrollToVerticalOffset(0);
            }
        }

        // ISelectableContainer: the files; their item containers carry the selection.
        public IEnumerable<ISelectable> ISelectedItems
        {
            get { return ListView.SelectedItems.OfType<ISelectable>().ToList(); }
        }

        /// <summary>
        /// Selection goes through the item container, so an item without a generated container
        /// stays unselected.
        /// </summary>
        public void SelectItem(ISelectable item, bool isSingleSelection = false)
        {
            if (ListView.ItemContainerGenerator.ContainerFromItem(item) is ListBoxItem container) {
                container.IsSelected = true;
            }
        }

        public void DeSelectItem(ISelectable item)
        {
            if (ListView.ItemContainerGenerator.ContainerFromItem(item) is ListBoxItem container) {
                container.IsSelected = false;
            }
        }

        /// <summary>
        /// Clears SelectedItems directly rather than going through containers, so files without
        /// generated containers are deselected too.
        /// </summary>
        public void DeSelectAll()
        {
            ListView.SelectedItems.Clear();
        }
    }
}
