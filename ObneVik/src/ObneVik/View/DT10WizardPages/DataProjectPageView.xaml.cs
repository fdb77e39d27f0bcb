/*
 * Turns mouse and keyboard input on the file tree into selection, rename, move and add-files calls
 * on the BurnDataDiscVM taken from DataContext, and copies the password boxes' text into view
 * models. A left press on an item selects it and starts a double-click timer, so a slow second
 * click on the same item starts a rename; a press on empty space starts a rubber-band rectangle
 * that selects the rows it sweeps. Dragging selected items runs DoDragDrop, which does not return
 * until the drop ends; the item Drop handler records the target, and the move happens after
 * DoDragDrop returns. The current and previous item live on the view model, so this view and the
 * view model share one selection state. Files dropped from outside the tree are passed to
 * AddFiles.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Timers;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Controls;
using System.Windows.Threading;
using ObneVik.ViewModel;
using ObneVik.ViewModel.Wizards.Pages;
using ObneVik.Utils;
using JalraLia.NET.Common.Utils;


namespace ObneVik.View.DT10WizardPages
{
    /// <summary>
    /// Логика взаимодействия для DataProjectPageView.xaml
    /// </summary>
	public partial class DataProjectPageView : System.Windows.Controls.UserControl
	{
        /// <summary>
        /// The rubber-band rectangle is not drawn until the pointer has moved this many
        /// device-independent units from the press point, so a click on empty space with a slight
        /// wobble only clears the selection.
        /// </summary>
        const int DragSelectionStartDistanceThreshold = 5;	// Minimum distance to start the graphical selecion.

        /// <summary>
        /// The interval is the system double-click time. Elapsed is raised on a thread-pool thread,
        /// which is why EvaluateClicks goes through the dispatcher before it touches the tree.
        /// </summary>
        private System.Timers.Timer MouseDoubleClickTimer;
        /// <summary>
        /// Counts presses on items since the timer started. It is 1 after the first press and goes
        /// back to 0 on a second press, when the timer fires, or on scrolling.
        /// </summary>
        private int _clickCounter;
        /// <summary>
        /// Set on mouse-up when the same item is released twice in a row, and cleared by any drag
        /// or a fast second press. EvaluateClicks starts the rename only if this flag is still set
        /// when the timer fires.
        /// </summary>
        private bool _bEditModePending;			// флаг необходимости активировать режим Editting
        /// <summary>
        /// Stored in MainGrid coordinates, so the drag threshold and the rubber-band rectangle are
        /// measured in the same space.
        /// </summary>
        private Point _prevMouseDownPoint;				// previous mouse position used for dragging selection
        /// <summary>
        /// A press on empty space clears it and ApplyDragSelectionRect sets it again, so the two
        /// mouse-move modes never run at the same time.
        /// </summary>
        private bool _allowTreeViewItemsDrag;	// Индикатор переключает режим mouseMove (true - будет срабатывать Drag&Drop, при false - будет Drag-select-more-than-one-item mode.
        /// <summary>
        /// Holds the item last released under the pointer; releasing over this same item again is
        /// what marks a rename as pending. It is reset to null by a press that clears the selection
        /// or by a release over no item.
        /// </summary>
        private FSItem _previousMouseUpSelectedItem;

        /// <summary>
        /// This accessor and _treeDataContext cast the same DataContext and return the same object.
        /// </summary>
        private BurnDataDiscVM _dataContext
        {
            get { return (BurnDataDiscVM)this.DataContext; }
        }

        private BurnDataDiscVM _treeDataContext
        {
            get { return (BurnDataDiscVM)this.DataContext; }
        }

        /// <summary>
        /// Backed by the view model's CurrentNode, so setting it here also changes which item the
        /// view model treats as current.
        /// </summary>
        private FSItem CurrentSelectedItem
        {
            get { return _treeDataContext.CurrentNode; }
            set { _treeDataContext.CurrentNode = value; }
        }

        /// <summary>
        /// Backed by PreviousNode. The press handler sets it to the clicked item, and
        /// EvaluateClicks renames that item.
        /// </summary>
        private FSItem PreviousSelectedItem
        {
            get { return _treeDataContext.PreviousNode; }
            set { _treeDataContext.PreviousNode = value; }
        }

        /***********dragndrop*******/

        FSItem prevDragSelected = null;
        /// <summary>
        /// A snapshot of the selection taken when an internal drag starts, cleared after the move.
        /// The drop handlers use it to tell an item move apart from a drop of outside files.
        /// </summary>
        List<FSItem> draggedItems = null;
        /// <summary>
        /// Written by treeViewItem_Drop or treeView_Drop while DoDragDrop runs, and read by
        /// TreeViewItem_MouseMove after DoDragDrop returns.
        /// </summary>
        FSItem targetItem;
        Point prevPosition = new Point();
        /// <summary>
        /// Set by the first move with the left button down and cleared by the first move without
        /// it, so prevPosition keeps the start position for the whole gesture.
        /// </summary>
        bool dragPrepare = false;
        /**********************/

        #region Constructors

        public DataProjectPageView()
        {
            InitializeComponent();
   
            MouseDoubleClickTimer = new System.Timers.Timer(System.Windows.Forms.SystemInformation.DoubleClickTime);
            MouseDoubleClickTimer.Elapsed += new ElapsedEventHandler(EvaluateClicks);
                        
            // Each time a BurnDataDiscVM is attached, it is told that the tree is the element
            // focus should return to.
            DataContextChanged += (s, o) =>
            {
                if (this.DataContext is BurnDataDiscVM)
                ((BurnDataDiscVM)this.DataContext).ElementToReturnFocusTo.Value = this.treeView;
            };
            // A device change closes the tree's context menu.
            BaseApp.deviceChangedEvent += HideContextMenu;
        }

        /// <summary>
        /// Closes the menu through the application dispatcher with Invoke, so IsOpen is set on the
        /// UI thread whichever thread raised the event, and the caller waits until it is done.
        /// </summary>
        private void HideContextMenu(string s, bool b)
        {
            ContextMenu contextMenu = this.Resources["commandsPopup"] as ContextMenu;
            if (contextMenu != null)
            {
                Application.Current.Dispatcher.Invoke(new System.Windows.Forms.MethodInvoker(() =>
                {
                    contextMenu.IsOpen = false;
                }), null);
            }
        }

        #endregion

        #region Functions		

        /// <summary>
        /// Keeps the Name column between 20 units and the tree width minus 20, and shrinks Size so
        /// both columns fit. With ActualWidth 400 and Size 100, dragging Name to 390 gives Name 380
        /// and Size 20. Dragging it to 330 gives 330 + 100 = 430 &gt; 400, so Size becomes 70.
        /// </summary>
        private void GridViewColumnHeaderName_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            if (e.WidthChanged && treeView.Columns != null)
            {
                if (e.NewSize.Width < 20)
                {
                    treeView.Columns[0].Width = 20;
                }
                else
                    if (e.NewSize.Width > treeView.ActualWidth - 20)
                    {
                        treeView.Columns[0].Width = treeView.ActualWidth - 20;
                        treeView.Columns[1].Width = 20;
                    }
                    else
                        if (e.NewSize.Width + treeView.Columns[1].Width > treeView.ActualWidth)
                    {
                        treeView.Columns[0].Width = e.NewSize.Width;
                        treeView.Columns[1].Width = treeView.ActualWidth - treeView.Columns[0].Width;
                    }
            }
        }

        /// <summary>
        /// Keeps the Size column at least 20 units wide and no wider than the space Name leaves.
        /// With ActualWidth 400 and Name 300, dragging Size to 150 snaps it back to max(20, 100) =
        /// 100.
        /// </summary>
        private void GridViewColumnHeaderSize_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            if (e.WidthChanged && treeView.Columns != null)
            {
                if (e.NewSize.Width < 20)
                {
                    treeView.Columns[1].Width = 20;
                }
                else
                    if (e.NewSize.Width > treeView.ActualWidth - treeView.Columns[0].Width)
                    {
                        treeView.Columns[1].Width = Math.Max(20, treeView.ActualWidth - treeView.Columns[0].Width);
                    }
            }
        }
  
		/// <summary>
		/// Read from the view model. While it is true, TreeViewItem_KeyDown acts only on Return,
		/// Escape and F2 and leaves every other key to the editor.
		/// </summary>
		private bool IsTreeInEditMode
		{
			get { return _treeDataContext.IsTreeInEditMode; }
		}

		/// <summary>
		/// Renames whatever the view model treats as current, without changing the selection.
		/// </summary>
		private void SetCurrentItemInEditMode()
		{
			_treeDataContext.RenameItemCommand.Execute(null);
		}

		/// <summary>
		/// Selects fsItem with SelectItem(fsItem, true), as a plain click does, before running the
		/// rename command, so the command acts on that item and not on an older current item.
		/// </summary>
		private void SetItemInEditMode(FSItem fsItem)
		{
			_treeDataContext.SelectItem(fsItem, true);
			_treeDataContext.RenameItemCommand.Execute(null);
		}

		private void TreeViewItem_RequestBringIntoView(object sender, RequestBringIntoViewEventArgs e)
		{
		}

		/// <summary>
		/// Hit-tests the tree at a point given in treeView coordinates and walks up to the owning
		/// TreeViewItem. It returns the item only if that item is the root, has no parent, or its
		/// parent is expanded or is the root; otherwise it returns null, which is also the result
		/// over empty space.
		/// </summary>
		private FSItem GetFSItemByMousePoint(Point pointToSearch)
		{
            HitTestResult hit = VisualTreeHelperExt.HitTestTreeViewItem(treeView, pointToSearch);
		    DependencyObject dependencyObject = null;
            if (hit != null)
            {
                dependencyObject = VisualTreeHelperExt.HitTestTreeViewItem(treeView, pointToSearch).VisualHit;
            }
			FSItem fsItem = GetFSItemFromTreeViewElement(dependencyObject);
			if (fsItem == null)
				return null;

			bool bOk = (fsItem.IsRoot
				|| (fsItem.Parent == null)
				|| (fsItem.Parent.IsExpanded)
				|| (fsItem.Parent.IsRoot));

			if (!bOk)
				return null;

			return fsItem;
		}

		/// <summary>
		/// Climbs the visual tree from the hit element to the first TreeViewItem and returns its
		/// Header as an FSItem. It returns null if the element is null, if no container lies above
		/// it, or if the header is not an FSItem.
		/// </summary>
		private FSItem GetFSItemFromTreeViewElement(DependencyObject dependencyObject)
		{
			FSItem fsItem = null;
			DependencyObject current = dependencyObject;
			while (current != null)
			{
				if (current is TreeViewItem)
				{
					fsItem = ((TreeViewItem)current).Header as FSItem;
					break;
				}
				current = VisualTreeHelper.GetParent(current);
			}

			return fsItem;
		}


		/// <summary>
		/// Finds the container that TreeViewItem_Selected stored in treeView.Tag and brings it into
		/// view. For the root item it first scrolls the enclosing ScrollViewer to the top.
		/// </summary>
		private void OnTreeViewSelectionChanged()
		{
			var selectedContainer =
				VisualUpwardSearch<TreeViewItem>
				(treeView.Tag as DependencyObject)
				as TreeViewItem;
			if (selectedContainer != null)
			{
				if (((FSItem)selectedContainer.Header).IsRoot)
				{
					var scrollViewer =
						VisualUpwardSearch<ScrollViewer>
						(selectedContainer) as ScrollViewer;
					if (scrollViewer != null)
					{
						scrollViewer.ScrollToHome();
					}
				}
				selectedContainer.BringIntoView();
			}
		}

		private void TreeViewItem_Selected(object sender, RoutedEventArgs e)
		{
			try
			{
				// Stored for OnTreeViewSelectionChanged, which needs the visual container and not
				// the data item.
				treeView.Tag = e.OriginalSource;
                
                FSItem fsItem = (FSItem)((System.Windows.Controls.TreeViewItem)e.OriginalSource).Header;
                
				// For paging keys WPF has already moved its own selection, and this branch copies
				// that move into the view model. Shift goes through SelectItemShiftMode with Ctrl
				// as its flag, Ctrl alone uses SelectItem with false, and no modifier uses
				// SelectItem with true. Up and Down are missing here because TreeViewItem_KeyDown
				// handles them itself.
				if (Keyboard.IsKeyDown(System.Windows.Input.Key.Next)
					|| Keyboard.IsKeyDown(System.Windows.Input.Key.End)
					|| Keyboard.IsKeyDown(System.Windows.Input.Key.Prior)
					|| Keyboard.IsKeyDown(System.Windows.Input.Key.Home)) //PageDown, End, PageUp, Home
				{
					if (KeysState.IsShiftHold)
					{
						if (KeysState.IsCtrlHold)
						{
							_treeDataContext.SelectItemShiftMode(fsItem, true);
						}
						else
						{
							_treeDataContext.SelectItemShiftMode(fsItem, false);
						}
					}
					else if (KeysState.IsCtrlHold)
					{
						_treeDataContext.SelectItem(fsItem, false);
					}
					else
					{
						_treeDataContext.SelectItem(fsItem, true);
					}
				}

                // Selection changes caused by the mouse skip this branch, so the view scrolls only
                // for keyboard moves.
                if (Keyboard.IsKeyDown(System.Windows.Input.Key.Down)
					|| Keyboard.IsKeyDown(System.Windows.Input.Key.Up)
					|| Keyboard.IsKeyDown(System.Windows.Input.Key.Next)
					|| Keyboard.IsKeyDown(System.Windows.Input.Key.End)
					|| Keyboard.IsKeyDown(System.Windows.Input.Key.Prior)
					|| Keyboard.IsKeyDown(System.Windows.Input.Key.Home))
				{
					OnTreeViewSelectionChanged();
				}
                
				// Ends any rename still open on the item that was selected before.
				if (PreviousSelectedItem != null)
					PreviousSelectedItem.IsEditing = false;

				e.Handled = true;
				// Makes the view model re-query which commands can run for the new selection.
				_treeDataContext.OnCanExecuteButtonsChanged();
			}
			catch (Exception)
			{

			}

		}

		/// <summary>
		/// A right-click on an item that is already selected keeps the whole multi-selection and
		/// only moves the current item to it, so the context menu acts on the group. An item
		/// outside the selection is selected the way a plain left click would select it.
		/// </summary>
		private void treeView_MouseRightButtonUp(object sender, MouseButtonEventArgs e)
		{
			FSItem item = GetFSItemByMousePoint(e.GetPosition(treeView));
			if (item != null)
			{
				if (!_treeDataContext.SelectedItems.Contains(item))
				{
					_treeDataContext.SelectItem(item, true);
				}
                else
                {					
                    PreviousSelectedItem = CurrentSelectedItem;					
                    CurrentSelectedItem = item;
                }
            }
			else
			{
				// When no accepted item is under the pointer, the raw hit element is checked
				// again. If it is not the current item, the current item is cleared before the
				// commands are re-queried.
				IInputElement hitElem = treeView.InputHitTest(e.GetPosition(treeView));
				FSItem item2 = GetFSItemFromTreeViewElement((DependencyObject)hitElem);

				if (item2 != CurrentSelectedItem)
				{					
					PreviousSelectedItem = CurrentSelectedItem;					
					CurrentSelectedItem = null;
				}
			}

			_treeDataContext.OnCanExecuteButtonsChanged();
		}

		private void TreeViewItem_PreviewMouseRightButtonUp(object sender, MouseEventArgs e)
		{
		}

		private void TreeView_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
		{
			#region проверка на принадлежность ScrollBar
			HitTestResult hitResult = VisualTreeHelperExt.HitTest(treeView, e.GetPosition(treeView));
			if (hitResult == null)
			{
				return;
			}

			// Presses on an expander arrow, a scrollbar or a column header are left to those
			// controls and never change the selection.
			for (DependencyObject dependencyObject = hitResult.VisualHit; dependencyObject != null;
				dependencyObject = VisualTreeHelper.GetParent(dependencyObject))
			{
				if (dependencyObject is ObneVik.View.Controls.TreeListViewExpander ||
					dependencyObject is System.Windows.Controls.Primitives.ScrollBar  ||
					dependencyObject is GridViewHeaderRowPresenter)
				{
					return;
				}
			}
			#endregion
			
            Point curMouseDownPoint = e.GetPosition(MainGrid);
            FSItem hitItem = GetFSItemByMousePoint(e.GetPosition(treeView));
			bool bClickInMainGrid = (hitItem == null);		// клик в ( MainGrid && (не попал) hitItem )

			// A press on empty space clears the selection when neither Shift nor Ctrl is held. In
			// every case it starts rubber-band mode and captures the mouse to MainGrid, so moves
			// outside the tree still reach MainGrid_MouseMove.
			if (bClickInMainGrid)
			{
                if (!KeysState.IsShiftHold
                    && !KeysState.IsCtrlHold)
                {
                    _treeDataContext.DeSelectAll(true);
                    PreviousSelectedItem = null;
                    _previousMouseUpSelectedItem = null;
                }
                _prevMouseDownPoint = curMouseDownPoint;	// Держим последнюю точку ЛКМ (для расчёта ведения выбора нескольких файлов)
                isDraggingSelectionRect = true;		// Переводим систему в режим выбора нескольких айтемов
                _allowTreeViewItemsDrag = false;		// Включаем режим выбора нескольких айтемов
                Mouse.Capture(MainGrid);
			}
			else
			{
				// A second press while the double-click timer is running stops the timer and is
				// otherwise ignored, so a fast double-click neither changes the selection nor
				// starts a rename.
				++_clickCounter;
				if (_clickCounter == 2)			// якщо другий клік - завершуєм старий таймер
				{
					MouseDoubleClickTimer.Stop();
					_bEditModePending = false;	// скасовуємо режим Editting
					_clickCounter = 0;
					return;
				}

                // Presses with modifiers update the selection and return early, so here they never
                // start the rename timer and never turn on item dragging.
                if (KeysState.IsCtrlHold && KeysState.IsShiftHold)
                {
                    _treeDataContext.SelectItemShiftMode(hitItem, true);
                    return;
                }
                else if (KeysState.IsShiftHold)
                {
                    _treeDataContext.SelectItemShiftMode(hitItem, false);
                    return;
                }
				else if (KeysState.IsCtrlHold)
				{
					_treeDataContext.SelectOrDeselectItem(hitItem);
					return;
				}
				else //Зажат только левый Mouse, curMouseDownPoint записывается в prevMouseDownPoint (начальная точка)
				{
                    // PreviousSelectedItem - предыдущее значение тем блоком, который был кликнут
                    if (PreviousSelectedItem == null
                        || !_treeDataContext.SelectedItems.Contains(hitItem))
                    {
					    // A press on an item that is already selected keeps the rest of the
					    // selection (SelectItem with false), so the whole group can be dragged.
					    // TreeView_PreviewMouseLeftButtonUp narrows the selection to this item if
					    // no drag follows.
					    _treeDataContext.SelectItem(hitItem, true);
                    }
                    else
                    {
                        _treeDataContext.SelectItem(hitItem, false);
                    }
				}
				// The clicked item becomes the one EvaluateClicks would rename.
				PreviousSelectedItem = hitItem;
                
                if (PreviousSelectedItem != null && !bClickInMainGrid)	// стартуєм таймер
				{
					MouseDoubleClickTimer.Start();
					_clickCounter = 1;
				}

                _prevMouseDownPoint = curMouseDownPoint;	// Первая метка начальной дата-точки

                // From here on, TreeViewItem_MouseMove may start a drag-and-drop instead of a
                // rubber band.
                _allowTreeViewItemsDrag = true;
			}
		}

		/// <summary>
		/// After a rubber band this finishes the rectangle. After an item click, releasing over the
		/// same item as the last release marks a rename as pending while the press's timer runs (not
		/// after the second press of a double-click stopped it), and a plain release on the
		/// current item makes it the only selection, which completes the narrowing the press
		/// deferred. For example, a first click on A records A; a later, slow click on A finds A
		/// equal to _previousMouseUpSelectedItem, and the timer started by that press turns the
		/// pending flag into a rename.
		/// </summary>
		private void TreeView_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
		{
			if (isDraggingSelectionRect)
			{
                ApplyDragSelectionRect();
			}
			else
			{
				FSItem mouseUpItem = GetFSItemByMousePoint(e.GetPosition(treeView));
                if (mouseUpItem == null)
                {
                    _previousMouseUpSelectedItem = null;
                    return;
                }
                if (mouseUpItem == _previousMouseUpSelectedItem)
                {
                    _bEditModePending = MouseDoubleClickTimer.Enabled;
                    return;
                }
                else if (   mouseUpItem == CurrentSelectedItem && 
                            !KeysState.IsShiftHold && !KeysState.IsCtrlHold)
				{
					_treeDataContext.SelectItem(mouseUpItem, true);
				}
                _previousMouseUpSelectedItem = mouseUpItem;
			}
		}

		/// <summary>
		/// Snaps the vertical offset to a whole number (37.6 becomes 37) and cancels any click
		/// counting, because the item under the pointer has changed.
		/// </summary>
		private void treeView_ScrollChanged(object sender, ScrollChangedEventArgs e)
		{
			(e.OriginalSource as ScrollViewer).ScrollToVerticalOffset((int)e.VerticalOffset);
            _clickCounter = 0;
            MouseDoubleClickTimer.Stop();
		}

		private void TreeViewItem_KeyDown(object sender, KeyEventArgs e)
		{
			// Return and Escape move focus back to the tree itself, even during a rename.
			if (e.Key == Key.Return || e.Key == Key.Escape)
			{
				treeView.Focus();
			}
			// F2 is consumed whenever focus is inside the tree, even in edit mode.
			if (e.Key == Key.F2)
			{
                if (treeView.IsKeyboardFocused || treeView.IsKeyboardFocusWithin)
                {
				    e.Handled = true;
                }
            }

			// During a rename every other key goes to the text editor.
			if (IsTreeInEditMode)
				return;

			BurnDataDiscVM burnDataDiscVM = (BurnDataDiscVM)treeView.DataContext;
			// КЛАВИШИ Управления в Дереве Проекта
			// F2
			if (e.Key == Key.F2)
			{
				SetCurrentItemInEditMode();
				e.Handled = true;
			}
			// Del
			if (e.Key == Key.Delete && burnDataDiscVM.RemoveItemCommand.CanExecute(null))
			{
				burnDataDiscVM.RemoveItemCommand.Execute(null);
				treeView.Focus();
				e.Handled = true;
			}

			// Ins
			if (e.Key == Key.Insert && burnDataDiscVM.CreateFolderCommand.CanExecute(null))
			{
				burnDataDiscVM.CreateFolderCommand.Execute(null);
				e.Handled = true;
			}
			// Ctrl+a
			if (e.Key == Key.A)
			{
                if (Keyboard.IsKeyDown(Key.LeftCtrl) || Keyboard.IsKeyDown(Key.RightCtrl))
				{
					burnDataDiscVM.SelectAll();
					e.Handled = true;
				}
			}
			// up
			if (e.Key == Key.Up)
			{
				treeView_SelectionMoveUpKeyboard();
				e.Handled = true;
			}
			// down
			if (e.Key == Key.Down)
			{
				treeView_SelectionMoveDownKeyboard();
				e.Handled = true;
			}
			// left
			if (e.Key == Key.Left)
			{
				if (CurrentSelectedItem != null)
					CurrentSelectedItem.IsExpanded = false;
				e.Handled = true;
			}
			// right
			if (e.Key == Key.Right)
			{
				if (CurrentSelectedItem != null)
					CurrentSelectedItem.IsExpanded = true;
				e.Handled = true;
			}

			// PageUp is consumed when the root is selected, so the tree's own paging does not run
			// there.
			if (e.Key == Key.Prior)
			{
				if (treeView.SelectedItem is FSItem)
				{
					FSItem item = treeView.SelectedItem as FSItem;
					if (item.IsRoot)
					{
						e.Handled = true;
					}
				}
			}
		}

		/// <summary>
		/// Moves the current item one step up in the flat order returned by GetAllItems(true). With
		/// Shift, the previous item's bSelected is cleared and the new item joins through
		/// SelectItemShiftMode; without Shift, everything is deselected and only the new item is
		/// selected. Nothing happens at the first item or when the list has a single entry, and
		/// with no current item the first item is selected.
		/// </summary>
		private void treeView_SelectionMoveUpKeyboard()
		{
			List<FSItem> AllItems = _treeDataContext.fsTree.GetAllItems(true).ToList();
			if (CurrentSelectedItem != null && AllItems.Count > 1)
			{
				int index = AllItems.IndexOf(CurrentSelectedItem);
				if (index > 0)
				{
					if (KeysState.IsShiftHold)
					{
						PreviousSelectedItem.bSelected = false;
						CurrentSelectedItem = AllItems[--index];
						CurrentSelectedItem.bSelected = true;
						_treeDataContext.SelectItemShiftMode(CurrentSelectedItem);										
					}
					else
					{
                        _treeDataContext.DeSelectAll(false);
						CurrentSelectedItem = AllItems[--index];
						_treeDataContext.SelectItem(CurrentSelectedItem);
					}
				}
			}
			else if (CurrentSelectedItem == null)
			{
				_treeDataContext.SelectItem(AllItems.First(), true);
			}
		}

		/// <summary>
		/// Works like the upward move. For example, with items [root, A, B] and A current, Down
		/// deselects everything and selects B; pressing Down again at B gives index + 1 equal to
		/// Count, so nothing changes.
		/// </summary>
		private void treeView_SelectionMoveDownKeyboard()
		{
			List<FSItem> AllItems = _treeDataContext.fsTree.GetAllItems(true).ToList();
			if (CurrentSelectedItem != null && AllItems.Count > 1)
			{
				int index = AllItems.IndexOf(CurrentSelectedItem);
				if (index + 1 < AllItems.Count)
				{
					if (KeysState.IsShiftHold)
					{
						PreviousSelectedItem.bSelected = false;
						CurrentSelectedItem = AllItems[++index];
						CurrentSelectedItem.bSelected = true;
						_treeDataContext.SelectItemShiftMode(CurrentSelectedItem);										
					}
					else
					{
						_treeDataContext.DeSelectAll();
                        CurrentSelectedItem = AllItems[++index];
						_treeDataContext.SelectItem(CurrentSelectedItem);
					}
				}
			}
			else if (CurrentSelectedItem == null)
			{
				_treeDataContext.SelectItem(AllItems.First(), true);
			}
		}


		#region Drag & Drop


		/// <summary>
		/// Определяет можно ли проводить dragndrop операцию
		/// </summary>
		/// <param name="source">список перетаскиваемых объектов</param>
		/// <param name="target">объект, куда перетаскиваются объекты</param>
		/// <returns></returns>
		private bool IsDropEnabled(List<FSItem> source, FSItem target)
		{
			if (source.Contains(target))
				return false;
			for (int i = 0; i < source.Count; i++)
			{
				List<FSItem> children = source[i].Children.ToList();
				if (!IsDropEnabled(children, target))
				{
					return false;
				}
			}
			return true;
		}

		/// <summary>
		/// Находит ближайший к указанному объекту треевый объект
		/// </summary>
		/// <param name="element">дочерний треевый объект</param>
		/// <returns></returns>
		private System.Windows.Controls.TreeViewItem GetNearestContainer(UIElement element)
		{
			// Walks up the visual parents until it reaches a TreeViewItem. It returns null if it
			// runs out of parents or meets a parent that is not a UIElement.
			System.Windows.Controls.TreeViewItem container = element as System.Windows.Controls.TreeViewItem;

			while ((container == null) && (element != null))
			{
				element = VisualTreeHelper.GetParent(element) as UIElement;
				container = element as System.Windows.Controls.TreeViewItem;
			}
			return container;
		}


		// scroll when move near the borders
		private void treeView_DragOver(object sender, DragEventArgs e)
		{
			//scroll when move near the borders
			Point mousePos = e.GetPosition(treeView);
            // Within 45 units of the top the list scrolls up 21 units on each DragOver event, and
            // within 15 units of the bottom it scrolls down 21 units.
            ScrollViewer scrollviewer = VisualUpwardSearch<ScrollViewer>(e.OriginalSource as DependencyObject) as ScrollViewer;
			if (scrollviewer != null) 
			{
				if (mousePos.Y < 45)
				{
					scrollviewer.ScrollToVerticalOffset(scrollviewer.VerticalOffset - 21);
				}
				if (mousePos.Y > treeView.ActualHeight - 15)
				{
					scrollviewer.ScrollToVerticalOffset(scrollviewer.VerticalOffset + 21);
				}

				// Walks up from the hit element. The first item container found is highlighted as
				// current and decides the effect: Copy for the root, a folder, or outside files,
				// and None when a plain file is the target. Reaching the tree itself first clears
				// the current item instead.
				DependencyObject w = VisualTreeHelperExt.HitTest(treeView, e.GetPosition(treeView)).VisualHit;
				e.Effects = DragDropEffects.Copy;
				e.Handled = true;
				while (w != null)
				{
					if (w is System.Windows.Controls.TreeViewItem)
					{
						var l = w as System.Windows.Controls.TreeViewItem;
	                    FSItem fsItem = (FSItem)l.Header;
	                    
	                    if (PreviousSelectedItem != null)                    
	                        PreviousSelectedItem.bSelected = false;
	                    
	                    ((FSItem)l.Header).bSelected = true;
	                    PreviousSelectedItem = CurrentSelectedItem;
	                    CurrentSelectedItem = (FSItem)l.Header;

						if (fsItem.IsRoot || fsItem.isFolder || ((DataObject)e.Data).ContainsFileDropList())
						{
							e.Effects = DragDropEffects.Copy;
						}
						else
						{
							e.Effects = DragDropEffects.None;
						}
						e.Handled = true;
						return;
					}
					else if (w == treeView)
					{
						if (CurrentSelectedItem!=null)
						{
							CurrentSelectedItem.bSelected = false;
	                        CurrentSelectedItem = null;
						}
						e.Handled = true;
						return;
					}
					w = VisualTreeHelper.GetParent(w);
				}
	            // When the pointer is over neither an item nor the tree, the drag loses its items
	            // and target, so a drop there leaves TreeViewItem_MouseMove with nothing to move.
	            draggedItems = null;
	            targetItem = null;
			}
        }

		private void TreeViewItem_MouseMove(object sender, MouseEventArgs e)
		{
			// Dragging needs a non-empty selection and a press that landed on an item.
			if (_treeDataContext.SelectedItems.FirstOrDefault() == null) return;
		    if (!_allowTreeViewItemsDrag)
                return;
 
			try
			{
                if (e.LeftButton == MouseButtonState.Pressed)
                {
                    _bEditModePending = false;
					Point currentPosition = e.GetPosition(treeView);

					//это условие выполняется лишь однажды
					if (!dragPrepare)
					{
						dragPrepare = true;
						prevPosition = currentPosition;
						prevDragSelected = CurrentSelectedItem;
					}
					//если смещение больше 10 тогда начинаем драг и дроп
					//при таком условии в целом норм тяговитость
					if ((Math.Abs(currentPosition.X) > 10 || Math.Abs(currentPosition.Y) > 10)
						&& (Math.Abs(currentPosition.X - prevPosition.X) > 10 || Math.Abs(currentPosition.Y - prevPosition.Y) > 10))
					{
						// The drag starts once the pointer has moved more than 10 units on either
						// axis from the start position. For example, pressing at (50, 40) and
						// moving to (62, 41) moves X by 12, so the selection is copied and the
						// drag begins.
						draggedItems = _treeDataContext.SelectedItems.ToList();

						if (draggedItems != null)
						{
							// DoDragDrop returns only when the drop ends. Meanwhile
							// treeViewItem_Drop or treeView_Drop sets targetItem, which the code
							// below uses.
							DragDropEffects finalDropEffect = DragDrop.DoDragDrop(treeView, draggedItems, DragDropEffects.Copy);
							// A cancelled or refused drop restores the item that was current when
							// the press started.
							if (finalDropEffect == DragDropEffects.None)
							{
								targetItem = null;
								draggedItems = null;

								if (PreviousSelectedItem != null)
									PreviousSelectedItem.bSelected = false;
								CurrentSelectedItem = prevDragSelected;
							}

							if ((finalDropEffect == DragDropEffects.Copy) && (targetItem != null))
							{
								// If any dragged item already sits directly inside the target, the
								// whole move is abandoned, not just that item.
								foreach (FSItem item in draggedItems)
								{
									if (item.Parent == targetItem) //если уже выделенные бит в таргете
									{
										targetItem = null;
										draggedItems = null;

										return;
									}
								}

								// After the move the target is expanded and selected, so the moved
								// items appear under it.
								if (IsDropEnabled(draggedItems, targetItem))
								{
									_treeDataContext.MoveItem(draggedItems, targetItem);
									targetItem.IsExpanded = true;
									targetItem.bSelected = true;
									PreviousSelectedItem = targetItem;
									targetItem = null;
									draggedItems = null;
									treeView.Focus();
								}
							}
						}
					}
				}
				else
				{
					// Releasing the button ends the gesture, so the next press records a new start
					// position.
					dragPrepare = false;
					targetItem = null;
					if (draggedItems != null)
					{
						draggedItems.Clear();
						draggedItems = null;
					}
				}
			}
			catch (Exception)
			{
				
			}
		}

		/// <summary>
		/// When the drag leaves with no keys or buttons held, the item that was current when the
		/// drag started is shown as selected again.
		/// </summary>
		private void treeView_DragLeave(object sender, DragEventArgs e)
		{
			if (e.KeyStates == DragDropKeyStates.None && prevDragSelected != null)
			{			
				prevDragSelected.bSelected = true;
			}
		}

		/// <summary>
		/// Outside files are added through BeginInvoke, after this drop handler has returned, with
		/// AllowDrop turned off while AddFiles runs. An internal drag dropped on no item targets
		/// the first top-level entry.
		/// </summary>
		private void treeView_Drop(object sender, DragEventArgs e)
		{
			if (e.Data is DataObject && ((DataObject)e.Data).ContainsFileDropList())
			{
				StringCollection Paths = ((DataObject)e.Data).GetFileDropList();

				this.Dispatcher.BeginInvoke((System.Threading.ThreadStart)(() =>
				{
					_treeDataContext.AllowDrop = false;
					_treeDataContext.AddFiles(Paths);
					_treeDataContext.AllowDrop = true;
				}));

			}

			if (draggedItems != null)
			{
				if (targetItem == null)
				{
					targetItem = treeView.Items[0] as FSItem;
				}
			}
			treeView.Focus();
		}

		/// <summary>
		/// Setting Handled stops the event from bubbling to the enclosing item containers, so the
		/// innermost item under the pointer becomes the target. Without an internal drag or a
		/// container, the drop goes to treeView_Drop, which handles outside files.
		/// </summary>
		private void treeViewItem_Drop(object sender, DragEventArgs e)
		{
            try
            {
                e.Effects = DragDropEffects.None;
                e.Handled = true;

                var nearestContainer = GetNearestContainer(e.OriginalSource as UIElement);

                if (nearestContainer != null && draggedItems != null)
                {
                    targetItem = (FSItem)nearestContainer.Header;
                    e.Effects = DragDropEffects.Copy;
                }
                else
                {
                    treeView_Drop(sender, e);

                    draggedItems.Clear();
                    draggedItems = null;
                }
            }
            catch (Exception)
            {
                
            }
		}

		#endregion

		#endregion
	 
		
		#region DragSelectionProcessing

        /// <summary>
        /// True from a press on empty space until ApplyDragSelectionRect runs.
        /// </summary>
        bool isDraggingSelectionRect = false;
        /// <summary>
        /// Set once the pointer passes DragSelectionStartDistanceThreshold; the rectangle is
        /// visible only from then on.
        /// </summary>
        bool isDragInited = false;
        /// <summary>
        /// The rectangle as of the previous update. ProcessDragSelection compares the new rectangle
        /// against it to find which edges moved.
        /// </summary>
        Rect previousArea = new Rect();
        /// <summary>
        /// Holds the items the current sweep has selected plus the selection it started with.
        /// DragSelectItems selects all of them on every call.
        /// </summary>
        List<FSItem> previoslyDragSelectedItems = new List<FSItem>();

        private void MainGrid_MouseMove(object sender, MouseEventArgs e)
        {
            if (isDraggingSelectionRect==true)	 //Режим выделения Драгом
            {
                // The position is read again through the dispatcher in MainGrid coordinates, the
                // same space as _prevMouseDownPoint.
                Point curMouseDownPoint = e.GetPosition(this);
                    this.Dispatcher.Invoke(new System.Windows.Forms.MethodInvoker(() =>
                {
                    curMouseDownPoint = Mouse.GetPosition(MainGrid);
                }), null);

                // For example, with the press at (10, 10) and the pointer at (13, 14), the
                // distance is 5, which reaches the threshold: the rectangle is shown and this move
                // does nothing more.
                if (!isDragInited && CalculateDistanceBetweenPoints(_prevMouseDownPoint, curMouseDownPoint) >= DragSelectionStartDistanceThreshold)
                {
                    InitDragSelectionRect(_prevMouseDownPoint, curMouseDownPoint);
                    isDragInited = true;
                    return;
                }

				if (isDragInited && e.LeftButton == MouseButtonState.Pressed)
				{
                    UpdateDragSelectionRect(_prevMouseDownPoint, curMouseDownPoint);
                    ProcessDragSelection();
                }

                e.Handled = true;
            }
                e.Handled = false;
        }
        

        /// <summary>
        /// Any left release inside MainGrid ends the rubber band. If none was running, it still
        /// refocuses the tree and turns item dragging back on.
        /// </summary>
        private void MainGrid_MouseUp(object sender, MouseEventArgs e)
        {
            this.ReleaseMouseCapture();
            ApplyDragSelectionRect();
        }

        /// <summary>
        /// Maps the rectangle from MainGrid coordinates to treeView coordinates through screen
        /// space, because GetFSItemByMousePoint hit-tests in treeView space.
        /// </summary>
        private void ProcessDragSelection()
        {
            double currX = Canvas.GetLeft(dragSelectionBorder);
            double currY = Canvas.GetTop(dragSelectionBorder);
            Point p = new Point(currX, currY);
            p = MainGrid.PointToScreen(p);
            p = treeView.PointFromScreen(p);

            currX = p.X;
            currY = p.Y;
            double currWidth = dragSelectionBorder.Width;
            double currHeight = dragSelectionBorder.Height;
            Rect currArea = new Rect(currX, currY, currWidth, currHeight);

            // Each edge that moves outward triggers a one-line scan, and every item the scan hits
            // is added to the selection.
            if (currArea.X < previousArea.X && currArea.Width > previousArea.Width)
            {
                DragSelectItems(currArea, true);
            }
            if (currArea.Width > previousArea.Width &&
                currArea.X == previousArea.X)
            {
                Rect dragArea = new Rect(currArea.X + currWidth, currArea.Y, currWidth, currHeight);
                DragSelectItems(dragArea, true);
            }
            if (currArea.Y < previousArea.Y && currArea.Height > previousArea.Height)
            {
                DragSelectItems(currArea, false);
            }
            if (currArea.Height > previousArea.Height && currArea.Y == previousArea.Y)
            {
                Rect dragArea = new Rect(currArea.X, currArea.Y + currHeight, currWidth, currHeight);
                DragSelectItems(dragArea, false);
            }

            // While Shift is held, shrinking the rectangle never deselects anything, so items
            // swept once stay selected.
            if (KeysState.IsShiftHold)
            {
                previousArea = currArea;
                return;
            }

            // When an edge moves inward, every selected item not found inside the new rectangle is
            // deselected.
            if (currArea.Width < previousArea.Width &&
                currArea.X == previousArea.X)
            {
                DragDeSelectItems(currArea, true);
            }
            if (currArea.X > previousArea.X)
            {
                if (currArea.Width < previousArea.Width)
                {
                    DragDeSelectItems(currArea, true);
                }
            }

            if (currArea.Height < previousArea.Height &&
                currArea.Y == previousArea.Y)
            {
                DragDeSelectItems(currArea, false);
            }
            if (currArea.Y > previousArea.Y)
            {
                if (currArea.Height < previousArea.Height)
                {
                    DragDeSelectItems(currArea, false);
                }
            }

            previousArea = currArea;
        }

        /// <summary>
        /// Hit-tests one point per unit along a single line: down the left side of dragArea when
        /// verticalDirection is true, and along its top when false. For example, an area 3 units
        /// high at y = 10 is probed at y = 10, 11 and 12. New hits join previoslyDragSelectedItems,
        /// and the whole list is selected again without clearing other items.
        /// </summary>
        private void DragSelectItems(Rect dragArea, bool verticalDirection)
        {
            double xFrom = dragArea.X;
            double yFrom = dragArea.Y;
            if (verticalDirection)
            {
                for (double i = yFrom; i < yFrom + dragArea.Height; i++)
                {
                    var p = new Point(xFrom, i);
                    FSItem item = GetFSItemByMousePoint(p);

                    if (item != null && !previoslyDragSelectedItems.Contains(item))
                    {
                        previoslyDragSelectedItems.Add(item);
                    }
                }
            }
            else
            {
                for (double i = xFrom; i < xFrom + dragArea.Width; i++)
                {
                    var p = new Point(i, yFrom);
                    FSItem item = GetFSItemByMousePoint(p);

                    if (item != null && !previoslyDragSelectedItems.Contains(item))
                    {
                        previoslyDragSelectedItems.Add(item);
                    }
                }
            }

            foreach (FSItem item in previoslyDragSelectedItems)
            {
                _treeDataContext.SelectItem(item, false);
            }
        }

        /// <summary>
        /// Samples dragArea on a grid every 9 units across and every 14 units down, then deselects
        /// each selected item that no sample hit. For example, a 30 × 28 area is probed at x = 0,
        /// 9, 18, 27 and y = 0, 14 from its corner, eight points in all. Afterwards the view
        /// model's selection becomes the sweep's base list.
        /// </summary>
        private void DragDeSelectItems(Rect dragArea, bool verticalDirection)
        {
            double dblStepX = 9;
            double dblStepY = 14;
            double xFrom = dragArea.X;
            double yFrom = dragArea.Y;

            var cleanList = new List<FSItem>();
            var badList = new List<FSItem>();
            badList.AddRange(_treeDataContext.SelectedItems);

            for (double i = xFrom; i < xFrom + dragArea.Width; i += dblStepX)
            {
                for (double j = yFrom; j < yFrom + dragArea.Height; j += dblStepY)
                {
                    var p = new Point(i, j);
                    FSItem item = GetFSItemByMousePoint(p);
                    if (item != null && !cleanList.Contains(item))
                    {
                        cleanList.Add(item);
                    }
                }
            }

            foreach (FSItem item in cleanList)
            {
                badList.Remove(item);
            }

            foreach (FSItem item in badList)
            {
                _treeDataContext.DeSelectItem(item);
            }

            previoslyDragSelectedItems = _treeDataContext.SelectedItems;
        }

        /// <summary>
        /// Starts the sweep from the existing selection, so with Ctrl or Shift held the rectangle
        /// adds to it.
        /// </summary>
        private void InitDragSelectionRect(Point pt1, Point pt2)
        {
            _bEditModePending = false;
            previousArea = new Rect(pt1, pt2);
            UpdateDragSelectionRect(pt1, pt2);
            previoslyDragSelectedItems = _treeDataContext.SelectedItems;
            
            this.Dispatcher.Invoke(new System.Windows.Forms.MethodInvoker(() =>
            {
                dragSelectionCanvas.Visibility = Visibility.Visible;
            }), null);
        }

        /// <summary>
        /// Clamps both corners to non-negative values and keeps the rectangle inside MainGrid. For
        /// example, corners (100, 50) and (40, 120) in a 300 × 100 grid give x 40, width 60, y 50
        /// and height 70, and the height is cut to 50 because 50 + 70 &gt; 100.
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

            this.Dispatcher.Invoke(new System.Windows.Forms.MethodInvoker(() =>
            {
                Canvas.SetLeft(dragSelectionBorder, x);
                Canvas.SetTop(dragSelectionBorder, y);
                dragSelectionBorder.Width = width;
                dragSelectionBorder.Height = height;
            }), null);
        }

        /// <summary>
        /// Ends rubber-band mode, releases the mouse capture, turns item dragging back on and hides
        /// the overlay; it is called from both mouse-up paths.
        /// </summary>
        private void ApplyDragSelectionRect()
        {
            isDraggingSelectionRect = false;
            isDragInited = false;                
            _allowTreeViewItemsDrag = true;
            Mouse.Capture(null);
            // The final selection becomes the base for the next sweep.
            previoslyDragSelectedItems = _treeDataContext.SelectedItems;
            this.Dispatcher.Invoke(new System.Windows.Forms.MethodInvoker(() =>
            {
                dragSelectionCanvas.Visibility = Visibility.Collapsed;
                treeView.Focus();
            }), null);
        }

		#endregion

		/// <summary>
		/// A header click sorts the whole tree in the view model.
		/// </summary>
		private void Name_Click(object sender, RoutedEventArgs e)
		{
			((BurnDataDiscVM)this.DataContext).SortTreeByName();
		}

		private void Size_Click(object sender, RoutedEventArgs e)
		{
			((BurnDataDiscVM)this.DataContext).SortTreeBySize();
		}
        #region Utils
        /// <summary>
        /// Matches the exact runtime type, so a subclass of T is passed over; it returns null at
        /// the top of the visual tree.
        /// </summary>
        private static DependencyObject VisualUpwardSearch<T>(DependencyObject source)
        {
            while (source != null && source.GetType() != typeof(T))
                source = VisualTreeHelper.GetParent(source);

            return source;
        }
        private double CalculateDistanceBetweenPoints(Point p1, Point p2)
        {
            var vect = p1 - p2;
            return Math.Abs(vect.Length);
        }

        /// <summary>
        /// Runs when the timer fires and the click sequence is over, so counting starts again. A
        /// rename marked as pending by a second release on the same item is carried out on the main
        /// dispatcher, on PreviousSelectedItem, which is the item of the last press.
        /// </summary>
        private void EvaluateClicks(object source, ElapsedEventArgs e)
        {
            MouseDoubleClickTimer.Stop();
            _clickCounter = 0;
            MouseDoubleClickTimer.Stop();

            _clickCounter = 0;

            if (_bEditModePending)
            {
				JalraLia.NET.Common.Utils.ThreadHelper.ExecuteInMainDispatcher(() =>
				{
					SetItemInEditMode(PreviousSelectedItem);
					_bEditModePending = false;
				});
            }
        }

        /// <summary>
        /// PasswordBox.Password cannot be bound, so each change is copied by hand to the linked
        /// view model. This happens only when that view model is an EditImageAdvancedOptionsVM.
        /// </summary>
        private void tbPassword_PasswordChanged(object sender, RoutedEventArgs e)
        {
            if (this.DataContext != null)
            {
                if (this._dataContext.LinkedViewModelVM is EditImageAdvancedOptionsVM)
                    ((EditImageAdvancedOptionsVM)this._dataContext.LinkedViewModelVM).Password = tbPassword.Password;
            }
        }

        private void tbPassword_PasswordConfirmationChanged(object sender, RoutedEventArgs e)
        {
            if (this.DataContext != null)
            {
                if (this._dataContext.LinkedViewModelVM is EditImageAdvancedOptionsVM)
                    ((EditImageAdvancedOptionsVM)this._dataContext.LinkedViewModelVM).PasswordConfirm = tbPasswordConfirm.Password;
            }
        }

        /// <summary>
        /// Runs on both check and uncheck, and leaves both boxes empty with the view model holding
        /// empty strings. Clearing a non-empty box raises PasswordChanged, which sends the empty
        /// value on, while an already empty box raises nothing, so its handler is called directly.
        /// </summary>
        private void chkProtectWithPassword_Checked(object sender, RoutedEventArgs e)
        {
            //change binding properties target
            if (this.tbPassword.Password == string.Empty)
            {
                tbPassword_PasswordChanged(null, null);
            }
            else
            {
                this.tbPassword.Password = string.Empty;
            }

            if (this.tbPasswordConfirm.Password == string.Empty)
            {
                tbPassword_PasswordConfirmationChanged(null, null);
            }
            else
            {
                this.tbPasswordConfirm.Password = string.Empty;
            }
        }

        /// <summary>
        /// The data password goes straight to BurnDataDiscVM rather than to the linked options view
        /// model.
        /// </summary>
        private void tbDataPassword_PasswordChanged(object sender, RoutedEventArgs e)
        {
            if (this._dataContext != null)
            {
                this._dataContext.Password = tbDataPassword.Password;
            }
        }

        private void tbDataPassword_PasswordConfirmationChanged(object sender, RoutedEventArgs e)
        {
            if (this._dataContext != null)
            {
                this._dataContext.PasswordConfirm = tbDataPasswordConfirm.Password;
            }
        }

        /// <summary>
        /// Applies the same clearing rule as chkProtectWithPassword_Checked to the data password
        /// pair.
        /// </summary>
        private void chkDataProtectWithPassword_Checked(object sender, RoutedEventArgs e)
        {
            //change binding properties target
            if (this.tbDataPassword.Password == string.Empty)
            {
                tbDataPassword_PasswordChanged(null, null);
            }
            else
            {
                this.tbDataPassword.Password = string.Empty;
            }

            if (this.tbDataPasswordConfirm.Password == string.Empty)
            {
                tbDataPassword_PasswordConfirmationChanged(null, null);
            }
            else
            {
                this.tbDataPasswordConfirm.Password = string.Empty;
            }
        }

        #endregion
    }
}
