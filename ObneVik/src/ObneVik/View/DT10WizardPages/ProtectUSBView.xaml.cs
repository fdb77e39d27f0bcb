/*
 * Code-behind for a wizard page that lets the user pick a device, set and confirm a password, and
 * build a file tree. Device and password input goes straight to the ProtectUSBVM data context,
 * while every tree operation goes through its linked WriteDataProjectVM, which owns the selection, the
 * current and previous node and the rename, move and add commands. Left presses on empty space
 * start a rubber-band selection that is tracked on MainGrid under mouse capture. Presses on items
 * are counted against a timer to tell a double click from a slow second click, which opens rename.
 * Item drags run DoDragDrop; the drop handlers only record the target, and the move happens in the
 * mouse-move handler after DoDragDrop returns.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using ObneVik.ViewModel.Wizards.Pages;
using System.Windows.Threading;
using System.Collections.Generic;
using ObneVik.Utils;
using System.Windows.Media;
using ObneVik.ViewModel;
using System.Linq;
using ObneVik.View.Controls;
using System.Timers;
using JalraLia.NET.Common.Utils;

namespace ObneVik.View.DT10WizardPages
{
    /// <summary>
    /// Логика взаимодействия для ProtectUSBView.xaml
    /// </summary>
    public partial class ProtectUSBView : UserControl
    {
        /// <summary>
        /// Distance in MainGrid coordinates that the pointer must travel from the press point
        /// before the rubber band appears, so small jitter during a click on empty space does not
        /// show a band.
        /// </summary>
        const int DragSelectionStartDistanceThreshold = 5;

        /// <summary>
        /// System.Timers timer whose Elapsed event runs on a pool thread, which is why
        /// EvaluateClicks hands its UI work to the main dispatcher.
        /// </summary>
        private Timer MouseDoubleClickTimer;
        /// <summary>
        /// Left presses on items inside one timer period: 1 after a single press, back to 0 on a
        /// second press, on any scroll, or when the timer elapses.
        /// </summary>
        private int _clickCounter;
        /// <summary>
        /// Armed when the mouse is released twice in a row on the same item; if still armed when
        /// the timer elapses, that item enters rename. A double click, an item drag or a
        /// rubber-band start disarms it.
        /// </summary>
        private bool _bEditModePending;
        /// <summary>
        /// Press point in MainGrid coordinates; the anchor of the rubber band and of its start
        /// threshold.
        /// </summary>
        private Point _prevMouseDownPoint;
        /// <summary>
        /// False while a press on empty space drives the rubber band, so TreeViewItem_MouseMove
        /// does not start an item drag; ApplyDragSelectionRect sets it back to true.
        /// </summary>
        private bool _allowTreeViewItemsDrag;
        /// <summary>
        /// Item under the previous left release; a release on the same item again arms rename.
        /// </summary>
        private FSItem _previousMouseUpSelectedItem;

        public ProtectUSBView()
        {
            InitializeComponent();
            // The interval is the system double-click time in milliseconds; AutoReset stays at its
            // default, so EvaluateClicks itself has to stop the timer.
            MouseDoubleClickTimer = new Timer(System.Windows.Forms.SystemInformation.DoubleClickTime);
            MouseDoubleClickTimer.Elapsed += new ElapsedEventHandler(EvaluateClicks);
            //подписка на событие, чтобы передать фокус в дереве
            DataContextChanged += (s, o) =>
            {
                // The tree is stored as the element to refocus only when the data context is
                // itself a WriteDataProjectVM; for any other context nothing is stored.
                if (DataContext is WriteDataProjectVM)
                    (DataContext as WriteDataProjectVM).ElementToReturnFocusTo.Value = treeView;
            };
            // Every device change closes the commands popup, so a menu opened for the old device
            // list does not stay open.
            BaseApp.deviceChangedEvent += HideContextMenu;
        }

        /// <summary>
        /// Both parameters are ignored; nothing happens when the resources hold no ContextMenu
        /// under the commandsPopup key.
        /// </summary>
        private void HideContextMenu(string s, bool b, IntPtr context)
        {
            var cm = this.Resources["commandsPopup"] as ContextMenu;
            if (cm != null)
            {
                // Invoke runs the close on the application's UI thread and blocks until it is
                // done, so the call works whichever thread raises the device event.
                System.Windows.Application.Current.Dispatcher.Invoke((System.Windows.Forms.MethodInvoker)delegate
                {
                    cm.IsOpen = false;
                });
            }
        }

        #region ColumnSizesChangeHandling
        /// <summary>
        /// Keeps the name column between 20 pixels and the tree width minus 20. With a 400 wide
        /// tree: dragging it to 10 gives 20; to 390 gives name 380 and size 20; to 300 with size
        /// 150 overflows (450 &gt; 400), so size shrinks to 100.
        /// </summary>
        private void GridViewColumnHeaderName_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            if (e.WidthChanged && treeView.Columns != null)
            {
                if (e.NewSize.Width < 20) treeView.Columns[0].Width = 20;
                else if (e.NewSize.Width > treeView.ActualWidth - 20) { treeView.Columns[0].Width = treeView.ActualWidth - 20; treeView.Columns[1].Width = 20; }
                else if (e.NewSize.Width + treeView.Columns[1].Width > treeView.ActualWidth)
                {
                    treeView.Columns[0].Width = e.NewSize.Width;
                    treeView.Columns[1].Width = treeView.ActualWidth - treeView.Columns[0].Width;
                }
            }
        }

        /// <summary>
        /// Keeps the size column at least 20 wide and no wider than the room left beside the name
        /// column. With tree 400 and name 300, dragging size to 150 gives Max(20, 100) = 100.
        /// </summary>
        private void GridViewColumnHeaderSize_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            if (e.WidthChanged && treeView.Columns != null)
            {
                if (e.NewSize.Width < 20) treeView.Columns[1].Width = 20;
                else if (e.NewSize.Width > treeView.ActualWidth - treeView.Columns[0].Width) treeView.Columns[1].Width = Math.Max(20, treeView.ActualWidth - treeView.Columns[0].Width);
            }
        }
        #endregion

        #region TreeView

        /// <summary>
        /// Current and previous node live in the view model, so what these handlers record is the
        /// same state the view model's commands act on.
        /// </summary>
        private FSItem CurrentSelectedItem
        {
            get { return _treeDataContext.CurrentNode; }
            set { _treeDataContext.CurrentNode = value; }
        }

        private FSItem PreviousSelectedItem
        {
            get { return _treeDataContext.PreviousNode; }
            set { _treeDataContext.PreviousNode = value; }
        }

        private bool IsTreeInEditMode
        {
            get { return _treeDataContext.IsTreeInEditMode; }
        }

        /// <summary>
        /// Starts rename on the view model's current node without touching the selection.
        /// </summary>
        private void SetCurrentItemInEditMode()
        {
            _treeDataContext.RenameItemCommand.Execute(null);
        }

        /// <summary>
        /// Selects the item with the same flag a plain unmodified click uses, so the rename command
        /// acts on it.
        /// </summary>
        private void SetItemInEditMode(FSItem fsItem)
        {
            _treeDataContext.SelectItem(fsItem, true);
            _treeDataContext.RenameItemCommand.Execute(null);
        }

        private void TreeViewItem_RequestBringIntoView(object sender, RequestBringIntoViewEventArgs e)
        {
        }
        #endregion

        /// <summary>
        /// Looked up on every access: every tree handler needs the DataContext to be a
        /// ProtectUSBVM, or the access throws NullReferenceException; it returns null when the
        /// linked view model is not a WriteDataProjectVM.
        /// </summary>
        private WriteDataProjectVM _treeDataContext
        {
            get { return (DataContext as ProtectUSBVM).LinkedViewModelVM as WriteDataProjectVM; }
        }

        #region DragOverHandling

        /// <summary>
        /// The point is in tree coordinates. Returns null when nothing, or nothing inside a
        /// TreeViewItem, is hit, or when the hit item's parent is a collapsed non-root folder.
        /// </summary>
        private FSItem GetFSItemByMousePoint(Point pointToSearch)
        {
            HitTestResult hitTestResult = treeView.HitTestTreeViewItem(pointToSearch);
            DependencyObject visualHit = null;
            if (hitTestResult != null) visualHit = treeView.HitTestTreeViewItem(pointToSearch).VisualHit;

            FSItem fsItem = GetFSItemFromTreeViewElement(visualHit);

            if (fsItem == null) return null;

            // Only the immediate parent is checked: an item counts when it is the root, has no
            // parent, or its parent is expanded or is the root.
            var IsVisible = fsItem.IsRoot || fsItem.Parent == null || fsItem.Parent.IsExpanded || fsItem.Parent.IsRoot;
            if (!IsVisible) return null;

            return fsItem;
        }

        /// <summary>
        /// Walks up the visual tree to the first TreeViewItem and stops there, returning its Header
        /// as FSItem; null if no container is found or its header is not an FSItem.
        /// </summary>
        private FSItem GetFSItemFromTreeViewElement(DependencyObject dependencyObject)
        {
            FSItem targetFSItem = null;
            while (dependencyObject != null)
            {
                if (dependencyObject is TreeViewItem)
                {
                    targetFSItem = (dependencyObject as TreeViewItem).Header as FSItem;
                    break;
                }
                dependencyObject = VisualTreeHelper.GetParent(dependencyObject);
            }
            return targetFSItem;
        }
        #endregion

        #region ScrollToSelected

        /// <summary>
        /// Uses the container that TreeViewItem_Selected stored in treeView.Tag. For the root it
        /// first scrolls the enclosing ScrollViewer to the top so the tree starts at its first row,
        /// then brings the item into view.
        /// </summary>
        private void OnTreeViewSelectionChanged()
        {
            TreeViewItem tvi = VisualUpwardSearch<TreeViewItem>(treeView.Tag as DependencyObject) as TreeViewItem;
            if (tvi != null)
            {
                if (((FSItem)tvi.Header).IsRoot)
                {
                    ScrollViewer s = VisualUpwardSearch<ScrollViewer>(tvi) as ScrollViewer;
                    if (s != null)
                        s.ScrollToHome();
                }
                tvi.BringIntoView();
            }
        }

        /// <summary>
        /// Handles the routed Selected event for every container; marking it handled stops ancestor
        /// containers from processing it again. Any exception, such as an OriginalSource that is
        /// not a TreeViewItem, is discarded and the handler does nothing.
        /// </summary>
        private void TreeViewItem_Selected(object sender, RoutedEventArgs e)
        {

            try
            {
                // Remembered for OnTreeViewSelectionChanged, which scrolls to this container.
                treeView.Tag = e.OriginalSource;

                FSItem fsiItem = (FSItem)((TreeViewItem)e.OriginalSource).Header;
                // Key.Next is Page Down and Key.Prior is Page Up. Only for page and Home/End moves
                // is the new item pushed into the view model's selection, with Shift+Ctrl, Shift
                // and Ctrl each passing a different mode; arrow keys only scroll.
                if (Keyboard.IsKeyDown(Key.Next) || Keyboard.IsKeyDown(Key.End) || Keyboard.IsKeyDown(Key.Prior) || Keyboard.IsKeyDown(Key.Home))
                {
                    if (KeysState.IsShiftHold) { if (KeysState.IsCtrlHold) _treeDataContext.SelectItemShiftMode(fsiItem, true); else _treeDataContext.SelectItemShiftMode(fsiItem, false); }
                    else if (KeysState.IsCtrlHold) { _treeDataContext.SelectItem(fsiItem, false); }
                    else _treeDataContext.SelectItem(fsiItem, true);
                }
                //Прокрутка ScrollBar (трогаем мышью либо стрелочками)
                if (Keyboard.IsKeyDown(Key.Down) || Keyboard.IsKeyDown(Key.Up) || Keyboard.IsKeyDown(Key.Next) || Keyboard.IsKeyDown(Key.End) || Keyboard.IsKeyDown(Key.Prior) || Keyboard.IsKeyDown(Key.Home))
                    OnTreeViewSelectionChanged();

                // Moving the selection ends any rename still open on the previously selected item.
                if (PreviousSelectedItem != null)
                    PreviousSelectedItem.IsEditing = false;

                e.Handled = true;
                // Refreshes the enabled state of the view model's buttons after the selection
                // change.
                _treeDataContext.OnCanExecuteButtonsChanged();
            }
            catch (Exception) { }
        }

        /// <summary>
        /// On a right release over an item outside the selection, that item is selected; over an
        /// item already selected, the multi-selection is kept and only the current node moves, so
        /// commands act on the clicked item. Over empty space the current node is cleared unless
        /// the raw hit still resolves to it.
        /// </summary>
        private void treeView_MouseRightButtonUp(object sender, MouseButtonEventArgs e)
        {
            FSItem fsItem = GetFSItemByMousePoint(e.GetPosition(treeView));

            if (fsItem != null)
            {
                if (!_treeDataContext.SelectedItems.Contains(fsItem)) _treeDataContext.SelectItem(fsItem, true);
                else
                {
                    PreviousSelectedItem = CurrentSelectedItem;
                    CurrentSelectedItem = fsItem;
                }

            }
            else
            {
                // InputHitTest can reach a container that GetFSItemByMousePoint rejected as
                // hidden; that item is then compared with the current node.
                IInputElement ie = treeView.InputHitTest(e.GetPosition(treeView));
                FSItem fsi = GetFSItemFromTreeViewElement((DependencyObject)ie);
                if (fsi != CurrentSelectedItem)
                {
                    PreviousSelectedItem = CurrentSelectedItem;
                    CurrentSelectedItem = null;
                }
            }
            _treeDataContext.OnCanExecuteButtonsChanged();
        }


        #endregion

        #region DragSelecting

        /// <summary>
        /// Clicks on expanders, scroll bars or the column header row return at once so those
        /// controls keep their normal behaviour.
        /// </summary>
        void TreeView_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            HitTestResult r = treeView.HitTest(e.GetPosition(treeView));
            if (r == null) return;
            DependencyObject currentElement;
            //Если клик по сроллбару, экспаандеру, иконке, либо заголовку - не переходим к обработке дерева
            for (currentElement = r.VisualHit; currentElement != null; currentElement = VisualTreeHelper.GetParent(currentElement))
            {
                if (currentElement is TreeListViewExpander || currentElement is System.Windows.Controls.Primitives.ScrollBar || currentElement is GridViewHeaderRowPresenter) return;
            }

            var pointRelativeToParentWindow = e.GetPosition(MainGrid);
            FSItem fsItem = GetFSItemByMousePoint(e.GetPosition(treeView));

            // On empty space without Shift or Ctrl the selection is cleared; with either held it
            // is kept, so the rubber band adds to it. Capturing the mouse on MainGrid lets the
            // band keep following the pointer outside the tree.
            if (fsItem == null)
            {
                //empty area
                if (KeysState.IsShiftHold == false && KeysState.IsCtrlHold == false)
                {
                    _treeDataContext.DeSelectAll(true);
                    PreviousSelectedItem = null;
                    _previousMouseUpSelectedItem = null;
                }
                _prevMouseDownPoint = e.GetPosition(MainGrid);
                isDraggingSelectionRect = true;
                _allowTreeViewItemsDrag = false;
                Mouse.Capture(MainGrid);
                return;
            }
            else
            {
                // A second press before the timer elapses counts as a double click: the timer
                // stops, pending rename is disarmed and the selection is left as the first press
                // set it.
                _clickCounter++;
                if (_clickCounter == 2) //double clicked
                {
                    MouseDoubleClickTimer.Stop();
                    _bEditModePending = false; _clickCounter = 0;
                    return;
                }
                //singe click here - result depends on keys state
                if (KeysState.IsCtrlHold && KeysState.IsShiftHold) { _treeDataContext.SelectItemShiftMode(fsItem, true); return; }
                if (KeysState.IsShiftHold) { _treeDataContext.SelectItemShiftMode(fsItem, false); return; }
                if (KeysState.IsCtrlHold) { _treeDataContext.SelectOrDeselectItem(fsItem); return; }
                // Pressing an item that is already selected passes false, so a multi-selection
                // survives and a following drag takes all of it.
                if (PreviousSelectedItem == null || !_treeDataContext.SelectedItems.Contains(fsItem)) _treeDataContext.SelectItem(fsItem, true);   //уже выделено и мы хотим перетащить - не выделяем
                else _treeDataContext.SelectItem(fsItem, false);
                PreviousSelectedItem = fsItem;
                // If no second press comes within the double-click time, EvaluateClicks resets the
                // count and opens rename if a release armed it.
                MouseDoubleClickTimer.Start();
                _clickCounter = 1;
            }
            // Only plain clicks get here; the Shift and Ctrl paths returned earlier, leaving the
            // press point and the drag flag as they were.
            _prevMouseDownPoint = e.GetPosition(MainGrid);
            _allowTreeViewItemsDrag = true;
        }

        /// <summary>
        /// A release while the rubber band is active only ends the band. Otherwise a release on
        /// empty space forgets the last released item, and a second release on the same item arms
        /// rename while the press's timer runs (not after a double-click stopped it).
        /// </summary>
        void TreeView_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (isDraggingSelectionRect)
            {
                ApplyDragSelectionRect();
                return;
            }
            var fsItem = GetFSItemByMousePoint(e.GetPosition(treeView));
            if (fsItem == null)
            {
                _previousMouseUpSelectedItem = null;
                return;
            }
            else
            {
                if (fsItem == _previousMouseUpSelectedItem)
                {
                    _bEditModePending = MouseDoubleClickTimer.Enabled;
                    return;
                }
            }
            // A plain release on the current item selects it again with the plain-click flag,
            // undoing the keep-the-selection choice made at press time when no drag followed.
            if (fsItem == CurrentSelectedItem && !KeysState.IsShiftHold && !KeysState.IsCtrlHold)
            {
                _treeDataContext.SelectItem(fsItem, true);
            }
            _previousMouseUpSelectedItem = fsItem;
        }

        /// <summary>
        /// Snaps the vertical offset to a whole number. Any scroll cancels click counting, so
        /// presses before and after a scroll are never taken as a double click.
        /// </summary>
        private void treeView_ScrollChanged(object sender, ScrollChangedEventArgs e)
        {
            (e.OriginalSource as ScrollViewer).ScrollToVerticalOffset((int)e.VerticalOffset);
            _clickCounter = 0; MouseDoubleClickTimer.Stop();
        }

        private void TreeViewItem_KeyDown(object sender, KeyEventArgs e)
        {
            // Page Up on the root is marked handled, so the selection does not change.
            if (e.Key == Key.Prior &&
                (treeView.SelectedItem is FSItem))
            {
                FSItem item = treeView.SelectedItem as FSItem;
                if (item.IsRoot) e.Handled = true;//No selected item changed
            }
        }
        #endregion

        #region DragAndDrop

        /// <summary>
        /// Current node at the moment a drag gesture began; restored when the drag ends without a
        /// drop.
        /// </summary>
        private FSItem prevDragSelected;
        /// <summary>
        /// Snapshot of the selection handed to DoDragDrop; non-null while an item drag from this
        /// tree is running, which the drop handlers use to tell it from dropped files.
        /// </summary>
        private List<FSItem> draggedItems;
        /// <summary>
        /// Drop target recorded by the drop handlers and consumed once DoDragDrop returns.
        /// </summary>
        private FSItem targetItem;
        /// <summary>
        /// Pointer position in tree coordinates when the left button was first seen held during a
        /// move.
        /// </summary>
        private Point prevPosition = new Point();
        /// <summary>
        /// True from the first move with the left button held until a move with it released.
        /// </summary>
        private bool dragPrepare = false;

        /// <summary>
        /// Recursive: false when the target is one of the items or any of their descendants.
        /// Dragging folder A with child B holding C onto C: A's children [B] pass, B's children [C]
        /// contain the target, so false. An empty list gives true.
        /// </summary>
        private bool IsDropEnabled(List<FSItem> source, FSItem target)
        {
            if (source.Contains(target)) return false; //Forbidden to drop item in himself
            for (int i = 0; i < source.Count; i++)
            {
                var list = source[i].Children.ToList(); //Not dynamic child list !!!
                if (!IsDropEnabled(list, target)) return false; //Forbidden to drop in children items
            }
            return true;
        }

        /// <summary>
        /// Returns the element itself or its nearest TreeViewItem ancestor; the walk stops with
        /// null at a parent that is not a UIElement.
        /// </summary>
        private TreeViewItem GetNearestContainer(UIElement element)
        {
            TreeViewItem container = element as TreeViewItem;
            while ((container == null) && (element != null))
            {
                element = VisualTreeHelper.GetParent(element) as UIElement;
                container = element as TreeViewItem;
            }
            return container;
        }

        /// <summary>
        /// Auto-scrolls 21 pixels per DragOver event when the pointer is within 45 pixels of the
        /// top (column header included) or 15 of the bottom. The item under the pointer is marked
        /// through bSelected and becomes the current node.
        /// </summary>
        private void treeView_DragOver(object sender, DragEventArgs e)
        {
            Point pointToWindow = e.GetPosition(treeView);
            ScrollViewer s = VisualUpwardSearch<ScrollViewer>(e.OriginalSource as DependencyObject) as ScrollViewer;
            if (s == null) return;
            if (pointToWindow.Y < 45) s.ScrollToVerticalOffset(s.VerticalOffset - 21);
            if (pointToWindow.Y > treeView.ActualHeight - 15) s.ScrollToVerticalOffset(s.VerticalOffset + 21);

            DependencyObject currentElement = treeView.HitTest(e.GetPosition(treeView)).VisualHit;
            e.Effects = DragDropEffects.Copy;
            e.Handled = true;
            while (currentElement != null)
            {
                if (currentElement is TreeViewItem)
                {
                    TreeViewItem tvi = currentElement as TreeViewItem; FSItem fsi = (FSItem)tvi.Header;
                    if (PreviousSelectedItem != null) //Убираем "синее "выделение
                        PreviousSelectedItem.bSelected = false;
                    fsi.bSelected = true;//      выделяем, но красиво
                    PreviousSelectedItem = CurrentSelectedItem;
                    CurrentSelectedItem = fsi;//Запоминаем выделенный элемент
                    // Copy is allowed onto the root, onto folders, or anywhere for dropped files;
                    // moving tree items onto a plain file shows None.
                    if (fsi.IsRoot || fsi.isFolder || (e.Data as System.Windows.DataObject).ContainsFileDropList())
                        e.Effects = DragDropEffects.Copy;
                    else
                        e.Effects = DragDropEffects.None;
                    e.Handled = true;
                    return;
                }
                else if (currentElement == treeView)
                {
                    if (CurrentSelectedItem != null)
                    {
                        CurrentSelectedItem.bSelected = false; //сняли выделение
                        CurrentSelectedItem = null;
                    }
                    e.Handled = true;
                    return;
                }
                currentElement = VisualTreeHelper.GetParent(currentElement);
            }
            // Reached only when the walk finds neither a container nor the tree; the drag snapshot
            // and target are then dropped.
            draggedItems = null;
            targetItem = null;
        }

        /// <summary>
        /// Starts the drag once the pointer has moved more than 10 pixels along X or Y from where
        /// the held-button move began and lies more than 10 pixels from the tree's origin on some
        /// axis: starting at (50,100), (55,108) waits, (50,112) drags. DoDragDrop blocks while
        /// DragOver and the drop handlers run and set targetItem.
        /// </summary>
        private void TreeViewItem_MouseMove(object sender, MouseEventArgs e)
        {
            if (_treeDataContext.SelectedItems.FirstOrDefault() == null) return; //Если нет выделенного - нечего таскать
            if (!_allowTreeViewItemsDrag) return; //no items selected, mouse drug selection rect
            try
            {
                if (e.LeftButton == MouseButtonState.Pressed) //Pressed left button
                {
                    _bEditModePending = false;
                    Point pointToWindow = e.GetPosition(treeView);
                    if (dragPrepare == false)
                    {
                        dragPrepare = true;
                        prevPosition = pointToWindow;
                        prevDragSelected = CurrentSelectedItem;
                    }
                    if ((Math.Abs(pointToWindow.X) > 10 || Math.Abs(pointToWindow.Y) > 10) &&
                        (Math.Abs(pointToWindow.X - prevPosition.X) > 10 || Math.Abs(pointToWindow.Y - prevPosition.Y) > 10))//Драг с перемещением более чем на 10 пикселей
                    {
                        draggedItems = _treeDataContext.SelectedItems.ToList();//For dragged FSItems                    
                        if (draggedItems != null)
                        {
                            DragDropEffects finalDropEffect = DragDrop.DoDragDrop(treeView, draggedItems, DragDropEffects.Copy);
                            // None means the drag was cancelled or left the window; the earlier
                            // current node is restored.
                            if (finalDropEffect == DragDropEffects.None) //Drag was stopped before Drop - mouse over window area
                            {
                                targetItem = null; draggedItems = null;
                                if (PreviousSelectedItem != null) PreviousSelectedItem.bSelected = false;//remove blue selection                        
                                CurrentSelectedItem = prevDragSelected;
                            }
                            if (finalDropEffect == DragDropEffects.Copy && targetItem != null)
                            {
                                foreach (FSItem item in draggedItems)
                                {
                                    // If any dragged item already sits directly in the target, the
                                    // whole drop is abandoned, including for the other items.
                                    if (item.Parent == targetItem)
                                    {
                                        targetItem = null; draggedItems = null;
                                        return; //Drop into self parent
                                    }

                                }
                                // Items are moved only when the target is neither one of them nor
                                // inside one; the target is then expanded and marked.
                                if (IsDropEnabled(draggedItems, targetItem))
                                {
                                    _treeDataContext.MoveItem(draggedItems, targetItem);
                                    targetItem.IsExpanded = true;
                                    targetItem.bSelected = true;
                                    PreviousSelectedItem = targetItem;
                                    targetItem = null; draggedItems = null;
                                    treeView.Focus();
                                }
                            }
                        }
                    }
                }
                else
                {
                    // A move with the button up ends the gesture, so the next held move starts a
                    // fresh threshold measurement.
                    dragPrepare = false; targetItem = null;
                    if (draggedItems != null)
                    {
                        draggedItems.Clear();
                        draggedItems = null; //Drag was stopped before Drop
                    }
                }
            }
            catch (Exception) { /*Eat it*/ }
        }

        private void treeView_DragLeave(object sender, DragEventArgs e)
        {
            // KeyStates of zero means no button or modifier is held, i.e. the button was released
            // outside the tree; the item current at drag start is marked again.
            if (e.KeyStates == 0 && prevDragSelected != null) prevDragSelected.bSelected = true;
        }
        private void treeView_Drop(object sender, DragEventArgs e)
        {
            // File paths are read during the event, but AddFiles runs later through BeginInvoke,
            // after the drop handler has returned; AllowDrop is off while the files are added.
            if (e.Data is System.Windows.DataObject && (e.Data as System.Windows.DataObject).ContainsFileDropList())
            {
                System.Collections.Specialized.StringCollection Paths = (e.Data as System.Windows.DataObject).GetFileDropList();
                Dispatcher.BeginInvoke(new System.Threading.ThreadStart(() =>
                {
                    _treeDataContext.AllowDrop = false;
                    _treeDataContext.AddFiles(Paths);
                    _treeDataContext.AllowDrop = true;
                }));
            }

            // An item drag dropped outside any container targets the first tree item, the root.
            if (draggedItems != null && targetItem == null) targetItem = treeView.Items[0] as FSItem; //Drop to empty space - move to root
            treeView.Focus();
        }

        /// <summary>
        /// For an item drag onto a container, only the target and the Copy effect are recorded;
        /// MouseMove performs the move after DoDragDrop returns. Anything else is treated as a
        /// plain drop on the tree. Exceptions are discarded.
        /// </summary>
        private void treeViewItem_Drop(object sender, DragEventArgs e)
        {
            try
            {
                e.Effects = DragDropEffects.None;
                e.Handled = true;
                TreeViewItem targetContainer = GetNearestContainer(e.OriginalSource as UIElement);

                if (targetContainer != null && draggedItems != null)
                {
                    targetItem = (FSItem)targetContainer.Header;
                    e.Effects = DragDropEffects.Copy;
                }
                else
                {
                    treeView_Drop(sender, e);
                    draggedItems.Clear();
                    draggedItems = null;
                }
            }
            catch (Exception) { /*Eat it*/ }
        }
        #endregion

        #region MiscCodeBehind

        /// <summary>
        /// Matches the exact runtime type, so subclasses of T are passed over; returns null when no
        /// ancestor matches.
        /// </summary>
        private DependencyObject VisualUpwardSearch<T>(DependencyObject source)
        {
            while (source != null && source.GetType() != typeof(T))
                source = VisualTreeHelper.GetParent(source);
            return source;
        }

        /// <summary>
        /// Header clicks sort the whole tree through the view model.
        /// </summary>
        private void Name_Click(object sender, RoutedEventArgs e)
        {
            ((DataContext as ProtectUSBVM).LinkedViewModelVM as WriteDataProjectVM).SortTreeByName();
        }
        private void Size_Click(object sender, RoutedEventArgs e)
        {
            ((DataContext as ProtectUSBVM).LinkedViewModelVM as WriteDataProjectVM).SortTreeBySize();
        }
        #endregion

        #region MouseDragSelection

        /// <summary>
        /// Euclidean distance: (0,0) to (3,4) gives 5, which just meets the start threshold.
        /// </summary>
        private double CalculateDistanceBetweenPoints(Point p1, Point p2)
        {
            return Math.Abs((p1 - p2).Length);
        }

        /// <summary>
        /// Runs on the timer's pool thread after the double-click time with no second press. Rename
        /// of the previous selected item is marshalled to the main dispatcher and disarmed there.
        /// </summary>
        private void EvaluateClicks(Object source, ElapsedEventArgs e)
        {
            MouseDoubleClickTimer.Stop(); _clickCounter = 0;
            MouseDoubleClickTimer.Stop();
            _clickCounter = 0;
            if (_bEditModePending)
            {
                ThreadHelper.ExecuteInMainDispatcher(() =>
                {
                    SetItemInEditMode(PreviousSelectedItem); _bEditModePending = false;
                }, true);
            }

        }

        /// <summary>
        /// Acts only while a press on empty space is active. The position is read again through the
        /// dispatcher relative to MainGrid; the first move at least the threshold away shows the
        /// band, later moves with the button held resize it and update the selection.
        /// </summary>
        private void MainGrid_MouseMove(object sender, MouseEventArgs e)
        {
            if (isDraggingSelectionRect)
            {

                Point curMouseDownPoint = e.GetPosition(this);
                this.Dispatcher.Invoke((System.Windows.Forms.MethodInvoker)delegate
                {
                    curMouseDownPoint = Mouse.GetPosition(MainGrid);
                });

                if (!isDragInited && CalculateDistanceBetweenPoints(_prevMouseDownPoint, curMouseDownPoint) >= DragSelectionStartDistanceThreshold)
                {
                    InitDragSelectionRect(_prevMouseDownPoint, curMouseDownPoint);
                    isDragInited = true;
                }
                else if (isDragInited && e.LeftButton == MouseButtonState.Pressed)
                {
                    UpdateDragSelectionRect(_prevMouseDownPoint, curMouseDownPoint);
                    ProcessDragSelection();
                }
                e.Handled = true;
            }
            e.Handled = false;
        }

        /// <summary>
        /// isDraggingSelectionRect: press on empty space with the mouse captured; isDragInited:
        /// threshold crossed and band shown.
        /// </summary>
        private bool isDraggingSelectionRect, isDragInited;
        /// <summary>
        /// Band from the previous update, compared with the new one to tell growth from shrinkage
        /// and on which side.
        /// </summary>
        private Rect previousArea;
        /// <summary>
        /// Items gathered by the band; each DragSelectItems call selects all of them again.
        /// </summary>
        private List<FSItem> previoslyDragSelectedItems = new List<FSItem>() { };

        /// <summary>
        /// Any left release on the grid ends the band and releases capture.
        /// </summary>
        private void MainGrid_MouseUp(object sender, MouseEventArgs e)
        {
            this.ReleaseMouseCapture();
            ApplyDragSelectionRect();
        }

        /// <summary>
        /// Converts the band from canvas coordinates to tree coordinates via screen points. Growth
        /// scans only the newly covered strip; e.g. previous (10,10,50,40) and current
        /// (10,10,80,40) widen at the same X, so points x=90, y=10..49 are probed.
        /// </summary>
        private void ProcessDragSelection()
        {
            double dragSelectionBorderX, dragSelectionBorderY, dragSelectionBorderWidth, dragSelectionBorderHeight;
            dragSelectionBorderX = Canvas.GetLeft(dragSelectionBorder);
            dragSelectionBorderY = Canvas.GetTop(dragSelectionBorder);
            Point newpnt = new Point(dragSelectionBorderX, dragSelectionBorderY);
            newpnt = MainGrid.PointToScreen(newpnt);
            newpnt = treeView.PointFromScreen(newpnt);
            dragSelectionBorderX = newpnt.X; dragSelectionBorderY = newpnt.Y;
            dragSelectionBorderWidth = dragSelectionBorder.Width;
            dragSelectionBorderHeight = dragSelectionBorder.Height;
            Rect currentArea = new Rect(dragSelectionBorderX, dragSelectionBorderY, dragSelectionBorderWidth, dragSelectionBorderHeight);

            if (currentArea.X < previousArea.X && currentArea.Width > previousArea.Width)
                DragSelectItems(currentArea, true);
            if (currentArea.Width > previousArea.Width && currentArea.X == previousArea.X)
                DragSelectItems(new Rect(currentArea.X + dragSelectionBorderWidth, currentArea.Y, dragSelectionBorderWidth, dragSelectionBorderHeight), true);

            if (currentArea.Y < previousArea.Y && currentArea.Height > previousArea.Height)
                DragSelectItems(currentArea, false);
            if (currentArea.Height > previousArea.Height && currentArea.Y == previousArea.Y)
                DragSelectItems(new Rect(currentArea.X, currentArea.Y + dragSelectionBorderHeight, dragSelectionBorderWidth, dragSelectionBorderHeight), false);

            // Shift keeps the selection from shrinking; the area is still recorded so the next
            // comparison starts from here.
            if (KeysState.IsShiftHold) { previousArea = currentArea; return; } //Only increment selection by drag

            if (currentArea.Width < previousArea.Width && currentArea.X == previousArea.X) //Reduce selection by drag
                DragDeSelectItems(currentArea, true);
            if (currentArea.X > previousArea.X && currentArea.Width < previousArea.Width) //Reduce selection by drag
                DragDeSelectItems(currentArea, true);

            if (currentArea.Height < previousArea.Height && currentArea.Y == previousArea.Y)
                DragDeSelectItems(currentArea, false);
            if (currentArea.Y > previousArea.Y && currentArea.Height < previousArea.Height)
                DragDeSelectItems(currentArea, false);

            previousArea = currentArea;
        }

        /// <summary>
        /// With verticalDirection true, probes every pixel down the line at dragArea.X; otherwise
        /// every pixel along the line at dragArea.Y. New hits join the gathered list, and the whole
        /// list is selected with the keep-others flag.
        /// </summary>
        private void DragSelectItems(Rect dragArea, bool verticalDirection)
        {
            double x = dragArea.X;
            double y = dragArea.Y;

            if (verticalDirection)
            {
                for (double i = y; i < y + dragArea.Height; i++)
                {
                    FSItem item = GetFSItemByMousePoint(new Point(x, i));
                    if (item != null && !previoslyDragSelectedItems.Contains(item)) previoslyDragSelectedItems.Add(item);
                }
            }
            else
            {
                for (double i = x; i < x + dragArea.Width; i++)
                {
                    FSItem item = GetFSItemByMousePoint(new Point(i, y));
                    if (item != null && !previoslyDragSelectedItems.Contains(item)) previoslyDragSelectedItems.Add(item);
                }
            }
            foreach (FSItem fsi in previoslyDragSelectedItems)
                _treeDataContext.SelectItem(fsi, false);
        }

        /// <summary>
        /// Probes a grid every 9 pixels across and 14 down inside the band; currently selected
        /// items that none of the probes hit are deselected. A 30 by 40 band at (0,0) probes x
        /// 0,9,18,27 by y 0,14,28, i.e. 12 points.
        /// </summary>
        private void DragDeSelectItems(Rect dragArea, bool verticalDirection)
        {
            double x = dragArea.X;
            double y = dragArea.Y;
            List<FSItem> alreadyFoundFScommited = new List<FSItem>() { };
            List<FSItem> alreadyFScommited = new List<FSItem>() { };
            alreadyFScommited.AddRange(_treeDataContext.SelectedItems);

            for (double i = x; i < x + dragArea.Width; i += 9)
                for (double j = y; j < y + dragArea.Height; j += 14)
                {
                    FSItem fsi = GetFSItemByMousePoint(new Point(i, j));
                    if (fsi != null && !alreadyFoundFScommited.Contains(fsi)) alreadyFoundFScommited.Add(fsi);
                }

            foreach (FSItem fsi in alreadyFoundFScommited)
                alreadyFScommited.Remove(fsi);
            foreach (FSItem fsi in alreadyFScommited)
                _treeDataContext.DeSelectItem(fsi);
            // The gathered list restarts from what is still selected.
            previoslyDragSelectedItems = _treeDataContext.SelectedItems;
        }

        /// <summary>
        /// The first area is in MainGrid coordinates; later updates store tree coordinates. Pending
        /// rename is disarmed because the press became a band.
        /// </summary>
        private void InitDragSelectionRect(Point pt1, Point pt2)
        {
            _bEditModePending = false;
            previousArea = new Rect(pt1, pt2);

            UpdateDragSelectionRect(pt1, pt2);
            previoslyDragSelectedItems = _treeDataContext.SelectedItems;
            this.Dispatcher.Invoke((System.Windows.Forms.MethodInvoker)delegate
            {
                dragSelectionCanvas.Visibility = Visibility.Visible;
            });
        }

        /// <summary>
        /// Clamps both corners to non-negative values, orders them and clips to MainGrid. pt1
        /// (100,50) and pt2 (40,-10): pt2.Y becomes 0, giving x 40, width 60, y 0, height 50.
        /// </summary>
        private void UpdateDragSelectionRect(Point pt1, Point pt2)
        {
            if (pt1.X < 0) pt1.X = 0;
            if (pt2.X < 0) pt2.X = 0;
            if (pt1.Y < 0) pt1.Y = 0;
            if (pt2.Y < 0) pt2.Y = 0;

            double x, y, width, height;

            x = pt2.X < pt1.X ? pt2.X : pt1.X;

            width = Math.Abs(pt1.X - pt2.X);
            if (x + width > MainGrid.ActualWidth) width = MainGrid.ActualWidth - x;

            y = pt2.Y < pt1.Y ? pt2.Y : pt1.Y;
            if (y < 0) y = 0;

            height = Math.Abs(pt1.Y - pt2.Y);
            if (y + height > MainGrid.ActualHeight) height = MainGrid.ActualHeight - y;

            this.Dispatcher.Invoke((System.Windows.Forms.MethodInvoker)delegate
            {
                Canvas.SetLeft(dragSelectionBorder, x);
                Canvas.SetTop(dragSelectionBorder, y);
                dragSelectionBorder.Width = width;
                dragSelectionBorder.Height = height;
            });
        }

        /// <summary>
        /// Called from both release handlers; clears both band flags, re-enables item drags,
        /// releases capture and resets the gathered list to the current selection before hiding the
        /// band.
        /// </summary>
        private void ApplyDragSelectionRect()
        {
            isDraggingSelectionRect = false;
            isDragInited = false;
            _allowTreeViewItemsDrag = true;
            Mouse.Capture(null);
            previoslyDragSelectedItems = _treeDataContext.SelectedItems;
            this.Dispatcher.Invoke((System.Windows.Forms.MethodInvoker)delegate
            {
                dragSelectionCanvas.Visibility = Visibility.Hidden;
                treeView.Focus();
            });
        }
        #endregion

        /// <summary>
        /// Rebuilds the device list through the view model.
        /// </summary>
        private void RefreshDevice_Click(object sender, RoutedEventArgs e)
        {
            (DataContext as ProtectUSBVM).Refresh();
        }

        /// <summary>
        /// PasswordBox.Password cannot be bound in WPF, so each change is copied to the view model.
        /// </summary>
        private void PasswordBox_PasswordChanged(object sender, RoutedEventArgs e)
        {
            (DataContext as ProtectUSBVM).Password = passwordBox.Password;
        }

        /// <summary>
        /// Same for the confirmation box; comparing the two is left to the view model.
        /// </summary>
        private void PasswordBox_ConfirmPasswordChanged(object sender, RoutedEventArgs e)
        {
            (DataContext as ProtectUSBVM).PasswordConfirm = passwordBoxConfirm.Password;
        }
    }
}
