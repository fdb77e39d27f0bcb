/*
 * Hosts the data-project tree and turns mouse, keyboard and drag input into selection, rename,
 * delete, folder-creation, move and sort calls on the WriteDataProjectVM held as DataContext. All
 * selection state (current item, previous item, selected set) lives in that view model, and the
 * control reads and writes it through wrapper properties. A plain left click selects; Shift and
 * Ctrl extend or toggle the selection; a slow second click on the same item renames it once a
 * timer set to the system double-click interval runs out, and a true double click cancels that.
 * Dragging selected items starts a WPF drag, the drop handlers record a target item, and after
 * DoDragDrop returns the items are moved there. File lists dropped from outside are added through
 * the view model on the dispatcher, and column header clicks sort the tree.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;
using Microsoft.Win32;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows;
using System.Windows.Media;
using ObneVik.Utils;
using ObneVik.ViewModel;
using System.Threading;
using ObneVik.ViewModel.Wizards.Pages;
using System.Timers;
using Timer = System.Timers.Timer;
using Application = System.Windows.Application;
using ObneVik.ViewModel.Interfaces;
using ObneVik.View.Controls;

using Point = System.Windows.Point;
using JalraLia.NET.Common.Utils;

namespace ObneVik.View.WizardControls
{
	public partial class DataListControl: UserControl
	{
		/// <summary>
		/// Elapses one double-click interval after a plain click; EvaluateClicks then decides
		/// whether that click should start a rename. It is a System.Timers timer, so Elapsed runs
		/// off the UI thread.
		/// </summary>
		private Timer MouseDoubleClickTimer;
		/// <summary>
		/// Plain left presses since the timer was started; reaching 2 within one interval counts as
		/// a double click and cancels any pending rename.
		/// </summary>
		private int _clickCounter = 0;
		/// <summary>
		/// Set by a mouse-up on the same item as the previous mouse-up; cleared by a double click,
		/// an item drag or a drag-selection, so only a slow second click leads to a rename.
		/// </summary>
		private bool _bEditModePending = false;

		private Point prevMouseDownPoint = new Point(0, 0);
		/// <summary>
		/// True only after a plain left press; TreeViewItem_MouseMove refuses to start an item drag
		/// otherwise.
		/// </summary>
		private bool _allowTreeViewItemsDrag = false;
		/// <summary>
		/// Item under the last left mouse-up, or null when that mouse-up hit no selectable item.
		/// </summary>
		private FSItem _previousMouseUpSelectedItem = null;

		/// <summary>
		/// Casts on every access, so every handler relies on a WriteDataProjectVM having been set
		/// as DataContext.
		/// </summary>
		private WriteDataProjectVM _treeDataContext { get { return (WriteDataProjectVM) DataContext; } }
		/// <summary>
		/// Current and previous items are kept in the view model rather than in the control, so
		/// both sides see the same values.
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



		public DataListControl()
		{
			InitializeComponent();
			// DoubleClickTime is the user's double-click setting in milliseconds, so the rename
			// delay matches it.
			MouseDoubleClickTimer = new Timer(System.Windows.Forms.SystemInformation.DoubleClickTime);
			MouseDoubleClickTimer.Elapsed += EvaluateClicks;

			// Each time a WriteDataProjectVM is assigned, the tree becomes its focus return target
			// and view-model selection changes are mirrored into the tree.
			this.DataContextChanged += (s, o) =>
			{
				if (DataContext is WriteDataProjectVM)
				{
					((WriteDataProjectVM)DataContext).ElementToReturnFocusTo.Value = treeView;
					((WriteDataProjectVM)DataContext).OnSelectionChanged += this.OnViewModelSelectionChanged;
				}
			};
			// A device change closes any open context menu.
			BaseApp.deviceChangedEvent += HideContextMenu;
			// Drag-selection needs the loaded visual tree, and it maps points to items through
			// GetFSItemByMousePoint. Starting a rubber-band selection cancels item dragging and
			// any pending rename, so one mouse movement is not handled as both.
			this.Loaded += (s, e) =>
			{
				DragSelection dragSelection = DragSelection.AttachDragSelection(MainGrid, treeView, _treeDataContext, GetFSItemByMousePoint);

				if (dragSelection != null)
				{
					dragSelection.OnDragSelectionStarted += () =>
					{
						_allowTreeViewItemsDrag = false;
						_bEditModePending = false;						
					};
				}
			};
		}


		/// <summary>
		/// Finds the path from the tree's current root item to the view model's last selected item
		/// and selects it in the tree.
		/// </summary>
		private void OnViewModelSelectionChanged()
		{
			treeView.SelectItem(
				((FSItem)treeView.Items.CurrentItem)
					.FindPathForItem(_treeDataContext.SelectedItems.LastOrDefault()));
		}
		
		/// <summary>
		/// The menu is closed through the application dispatcher, so the change runs on the UI
		/// thread whichever thread raised the device event.
		/// </summary>
		private void HideContextMenu(string arg1, bool arg2, IntPtr arg3)
		{
			var cm = Resources["commandsPopup"] as ContextMenu;
			if (cm != null)
			{
				Application.Current.Dispatcher.Invoke(
					new System.Windows.Forms.MethodInvoker( ()=>
					{
						cm.IsOpen = false;
					}));
			}
		}


		#region TreeView Events
		/// <summary>
		/// Keeps the name column at least 20 wide and leaves the size column at least 20. With
		/// ActualWidth 300, a new name width of 290 exceeds 280, giving name 280 and size 20; a
		/// width of 200 beside a size column of 150 sums to 350, giving name 200 and size 100.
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
				{
					if (e.NewSize.Width > treeView.ActualWidth - 20)
					{
						treeView.Columns[0].Width = treeView.ActualWidth - 20;
						treeView.Columns[1].Width = 20;
					}
					else
					{
						if (e.NewSize.Width + treeView.Columns[1].Width > treeView.ActualWidth)
						{
							treeView.Columns[0].Width = e.NewSize.Width;
							treeView.Columns[1].Width = treeView.ActualWidth - treeView.Columns[0].Width;
						}
					}
				}
			}
		}

		/// <summary>
		/// Keeps the size column at least 20 wide and within the space the name column leaves. With
		/// ActualWidth 300 and name 250, a size of 80 becomes 50; with name 290 the remaining 10 is
		/// raised to 20.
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
				{
					if (e.NewSize.Width > treeView.ActualWidth - treeView.Columns[0].Width)
					{
						treeView.Columns[1].Width = Math.Max(20, treeView.ActualWidth - treeView.Columns[0].Width);
					}
				}
			}
		}

		private bool IsTreeInEditMode
		{
			get { return _treeDataContext.IsTreeInEditMode; }
		}
		/// <summary>
		/// Renames whatever item the view model currently holds as current.
		/// </summary>
		private void SetCurrentItemInEditMode()
		{
			_treeDataContext.RenameItemCommand.Execute(null);
		}

		/// <summary>
		/// Selects fsItem the way a plain click does (SelectItem with true) before renaming, so the
		/// rename applies to that item alone.
		/// </summary>
		private void SetItemInEditMode(FSItem fsItem) 
		{
			_treeDataContext.SelectItem(fsItem, true);
			_treeDataContext.RenameItemCommand.Execute(null);
		}


		private void TreeViewItem_RequestBringIntoView(object sender, RequestBringIntoViewEventArgs e)
		{
		}





		//TREEVIEW CLICK,SELECT ITEM 

		private FSItem GetFSItemByMousePoint(Point pointToSearch)
		{
			// Get the element in the tree 
			var foundItem = treeView.HitTestTreeViewItem(pointToSearch);
			DependencyObject tvDependencyObject = null;

			if (foundItem != null)
			{
				tvDependencyObject = treeView.HitTestTreeViewItem(pointToSearch).VisualHit;
			}

			// Walks up from the visual hit to its TreeViewItem; a miss leaves the element null and
			// the result null.
			FSItem itemFound = GetFSItemFromTreeViewElement(tvDependencyObject);
			// Return null if not found 
			if (itemFound == null)
			{
				return null;
			}

			// Only return if item is root, has no parent, or its parent is expanded or root
			if (!(itemFound.IsRoot || itemFound.Parent == null || itemFound.Parent.IsExpanded || itemFound.Parent.IsRoot))
			{
				return null;
			}

			// Return item/object found 
			return itemFound;
		}

		/// <summary>
		/// Climbs the visual tree to the first TreeViewItem and returns its Header as an FSItem;
		/// returns null if no TreeViewItem is found or its header is not an FSItem.
		/// </summary>
		private FSItem GetFSItemFromTreeViewElement(DependencyObject dependencyObject)
		{
			FSItem returnFsItem = null;
			while (dependencyObject != null)
			{
				if (dependencyObject is TreeViewItem )
				{
					returnFsItem = ((TreeViewItem)dependencyObject).Header as FSItem;
					break;
				}
				dependencyObject = VisualTreeHelper.GetParent(dependencyObject);
			}
			return returnFsItem;
		}

		/// <summary>
		/// treeView.Tag holds the container last stored by TreeViewItem_Selected. For the root, the
		/// enclosing ScrollViewer is first scrolled to the top, and then the item is brought into
		/// view.
		/// </summary>
		private void OnTreeViewSelectionChanged()
		{
			var currentItem = (TreeViewItem)VisualUpwardSearch<TreeViewItem>(treeView.Tag as DependencyObject);
			if (currentItem != null)
			{
				if (((FSItem)currentItem.Header).IsRoot)
				{
					var sv = VisualUpwardSearch<ScrollViewer>(currentItem) as ScrollViewer;
					if (sv != null)
					{
						sv.ScrollToHome();
					}
				}
				currentItem.BringIntoView();
			}
		}

		private void TreeViewItem_Selected(object sender, RoutedEventArgs e)
		{
			try
			{
				// The container is kept in Tag for OnTreeViewSelectionChanged.
				var currentItem = (TreeViewItem)e.OriginalSource;
				treeView.Tag = currentItem;
				var fsItem = (FSItem)currentItem.Header;


				// Key.Next and Key.Prior are PageDown and PageUp. When one of these or Home or End
				// moved the tree's selection, the view-model selection follows with the same Shift
				// and Ctrl rules as a mouse click.
				if (Keyboard.IsKeyDown(Key.Next) || Keyboard.IsKeyDown(Key.End) || Keyboard.IsKeyDown(Key.Prior) || Keyboard.IsKeyDown(Key.Home))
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
					else
						if (KeysState.IsCtrlHold)
						{
							_treeDataContext.SelectItem(fsItem, false);
						}
						else
						{
							_treeDataContext.SelectItem(fsItem, true);
						}
				}
				// Up and Down are handled by the flat-list walkers below rather than by the tree's
				// own navigation.
				if (Keyboard.IsKeyDown(Key.Up))
				{
					treeView_SelectionMoveUpKeyboard();
				}
				if (Keyboard.IsKeyDown(Key.Down))
				{
					treeView_SelectionMoveDownKeyboard();
				}

				// Moving to another item ends any rename in progress on the previous one.
				if (PreviousSelectedItem != null)
				{
					PreviousSelectedItem.IsEditing = false;
				}
				// Selected bubbles, and this handler is set on every item container, so marking it
				// handled stops ancestors from running it again.
				e.Handled = true;

				_treeDataContext.OnCanExecuteButtonsChanged();
			}
			catch (Exception ex)
			{
				BaseApp.TraceWrite("TreeViewItem_Selected: " + ex);
			}
		}


		/// <summary>
		/// Right-clicking outside the selection replaces the selection; right-clicking inside it
		/// only changes the current item, so a multi-selection stays intact for the context menu.
		/// Clicking no selectable item clears the current item unless the hit element belongs to
		/// it.
		/// </summary>
		private void treeView_MouseRightButtonUp(object sender, MouseButtonEventArgs e)
		{		
			var foundItem = GetFSItemByMousePoint(e.GetPosition(treeView));

			if (foundItem != null)
			{
				if (!_treeDataContext.SelectedItems.Contains(foundItem))
				{
					_treeDataContext.SelectItem(foundItem, true);
				}
				else
				{
					PreviousSelectedItem = CurrentSelectedItem;
					CurrentSelectedItem = foundItem;
				} 
			}
			else
			{
				IInputElement obj = treeView.InputHitTest(e.GetPosition(treeView));
				if (GetFSItemFromTreeViewElement((DependencyObject)obj) != CurrentSelectedItem)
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
			BaseApp.TraceWrite("TreeView_PreviewMouseLeftButtonDown start");
			var foundItem = treeView.HitTest(e.GetPosition(treeView));
			if (foundItem == null)
			{
				BaseApp.TraceWrite("TreeView_PreviewMouseLeftButtonDown end");
				return;
			}

			// Presses on an expander, a scrollbar or the column header row are left to those
			// controls and do not change the selection.
			for (var dependencyObject = foundItem.VisualHit; dependencyObject != null; dependencyObject = VisualTreeHelper.GetParent(dependencyObject))
			{
				if (dependencyObject is TreeListViewExpander || dependencyObject is ScrollBar || dependencyObject is GridViewHeaderRowPresenter )
				{
					return;
				}
			}
			
			var foundSelectableItem = GetFSItemByMousePoint(e.GetPosition(treeView));




			if (KeysState.IsCtrlHold && KeysState.IsShiftHold)
			{
				_treeDataContext.SelectItemShiftMode(foundSelectableItem, true);
			}
			else if (KeysState.IsShiftHold)
			{
				_treeDataContext.SelectItemShiftMode(foundSelectableItem, false);
			}
			else
			if (KeysState.IsCtrlHold)
			{
				_treeDataContext.SelectOrDeselectItem(foundSelectableItem);
			}
			else
			{
				// First plain press: counter 1, timer started, item selected. A second press
				// before the timer elapses makes the counter 2, resets everything and returns
				// without touching the selection or enabling a drag.
				_clickCounter++;
				MouseDoubleClickTimer.Start();

				if (_clickCounter == 2) 
				{
					MouseDoubleClickTimer.Stop();
					_bEditModePending = false;
					_clickCounter = 0;
					return;
				}
				else
					if (PreviousSelectedItem != null && _treeDataContext.SelectedItems.Contains(foundSelectableItem))
					{
						_treeDataContext.SelectItem(foundSelectableItem, false);
					}
					else
					{
						_treeDataContext.SelectItem(foundSelectableItem, true);
					}
				PreviousSelectedItem = foundSelectableItem;
				prevMouseDownPoint = e.GetPosition(MainGrid);
				// Lets TreeViewItem_MouseMove start an item drag while the button stays down.
				_allowTreeViewItemsDrag = true;
			}
		}



		/// <summary>
		/// A second mouse-up on the item of the previous mouse-up sets the rename pending for
		/// EvaluateClicks. Otherwise, releasing on the current item without modifiers narrows the
		/// selection to it, and this item is remembered for the next mouse-up.
		/// </summary>
		void TreeView_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
		{
			var foundItem = GetFSItemByMousePoint(e.GetPosition(treeView));

			if (foundItem == null)
			{
				_previousMouseUpSelectedItem = null;
				return;
			}

			if (foundItem == _previousMouseUpSelectedItem)
			{
				_bEditModePending = _clickCounter == 1;
				return;
			}

			if (foundItem == CurrentSelectedItem && !KeysState.IsShiftHold && !KeysState.IsCtrlHold)
			{
				_treeDataContext.SelectItem(foundItem, true);
			}
			_previousMouseUpSelectedItem = foundItem;
		}

		/// <summary>
		/// The cast truncates the offset to whole pixels (120.6 becomes 120). Scrolling also resets
		/// click counting, so clicks before and after a scroll never pair into a double click.
		/// </summary>
		private void treeView_ScrollChanged(object sender, ScrollChangedEventArgs e)
		{
			((ScrollViewer)e.OriginalSource).ScrollToVerticalOffset((int)e.VerticalOffset);
			_clickCounter = 0;
			MouseDoubleClickTimer.Stop();
		}


		



		#endregion

		#region Key Events
		//Key events impl..
		private void TreeViewItem_KeyDown(object sender, KeyEventArgs e)
		{
			// Return and Escape move focus back to the tree itself.
			if (e.Key == Key.Return || e.Key == Key.Escape)
			{
				treeView.Focus();
			}
			if (e.Key == Key.F2)
			{
				if (treeView.IsKeyboardFocused || treeView.IsKeyboardFocusWithin)
				{
					e.Handled = true;
				}
			}
			// Numpad Multiply is marked handled so the tree's own key handling never acts on it.
			if (e.Key == Key.Multiply)
			{
				e.Handled = true;
			}
			// During a rename only the checks above run; every other key goes to the edit.
			if (IsTreeInEditMode)
				return;

			// This local, read from treeView.DataContext, hides the property of the same name; the
			// this. prefix below still reaches the property.
			var _treeDataContext = (WriteDataProjectVM)treeView.DataContext;
			if (e.Key == Key.F2)
			{
				SetCurrentItemInEditMode();
				e.Handled = true;
			}
			if (e.Key == Key.Delete)
			{
				if (_treeDataContext.RemoveItemCommand.CanExecute(null))
				{
					_treeDataContext.RemoveItemCommand.Execute(null);
					// After removal the tree's visual selection moves to the view model's last
					// selected item and focus returns to the tree.
					treeView.SelectItem(((FSItem)treeView.Items.CurrentItem).FindPathForItem(this._treeDataContext.SelectedItems.LastOrDefault()));
					treeView.Focus();
					e.Handled = true;
				}
			}
			if (e.Key == Key.Insert)
			{
				if (_treeDataContext.CreateFolderCommand.CanExecute(null))
				{
					_treeDataContext.CreateFolderCommand.Execute(null);
					e.Handled = true;
				}
			}
			if (e.Key == Key.A)
			{
				if (Keyboard.IsKeyDown(Key.LeftCtrl) || Keyboard.IsKeyDown(Key.RightCtrl))
				{
					_treeDataContext.SelectAll();
					e.Handled = true;
				}
			}
			// Left and Right collapse or expand the current item and are always handled, so the
			// tree's built-in arrow navigation never runs.
			if (e.Key == Key.Left)
			{
				if (CurrentSelectedItem != null)
				{
					CurrentSelectedItem.IsExpanded = false;
				}
				e.Handled = true;
			}
			if (e.Key == Key.Right)
			{
				if(CurrentSelectedItem != null)
				{
					CurrentSelectedItem.IsExpanded = true;
				}
				e.Handled = true;
			}

			// PageUp is swallowed while the root is selected, since nothing lies above it.
			if (e.Key == Key.Prior)
			   if (treeView.SelectedItem is FSItem && (treeView.SelectedItem as FSItem).IsRoot)
				{
					e.Handled = true;
				}
		}

		/// <summary>
		/// Walks the flat list from GetAllItems(true) one step up. For [root, A, B] with current B
		/// at index 2, A becomes current. With Shift the previous highlight is cleared and the
		/// range is extended; without it the selection is cleared and A alone is selected. At index
		/// 0, or with a one-item list, nothing changes; with no current item the first item is
		/// selected.
		/// </summary>
		private void treeView_SelectionMoveUpKeyboard()
		{
			var itemsList = _treeDataContext.fsTree.GetAllItems(true).ToList();
			if (CurrentSelectedItem != null && itemsList.Count > 1)
			{
				var currentItemIndex = itemsList.IndexOf(CurrentSelectedItem);
				if (currentItemIndex > 0)
				{
					if (KeysState.IsShiftHold)
					{
						if (PreviousSelectedItem != null)
							PreviousSelectedItem.bSelected = false;
						CurrentSelectedItem = itemsList[currentItemIndex - 1];
						CurrentSelectedItem.bSelected = true;
						_treeDataContext.SelectItemShiftMode(CurrentSelectedItem, false);
					}
					else
					{
						_treeDataContext.DeSelectAll(false);
						CurrentSelectedItem = itemsList[currentItemIndex - 1];
						_treeDataContext.SelectItem(CurrentSelectedItem, false);
					}
				}
			}
			else if (CurrentSelectedItem == null)
			{
				_treeDataContext.SelectItem(itemsList.First(), true);
			}
		}

		/// <summary>
		/// Mirrors the upward walk: it stops when the current item is the last one (index Count-1)
		/// and otherwise moves to index + 1 with the same Shift rules.
		/// </summary>
		private void treeView_SelectionMoveDownKeyboard()
		{
			var itemsList = _treeDataContext.fsTree.GetAllItems(true).ToList();
			if (CurrentSelectedItem != null && itemsList.Count > 1)
			{
				int currentItemIndex = itemsList.IndexOf(CurrentSelectedItem);
				if (currentItemIndex + 1 < itemsList.Count)
				{
					if (KeysState.IsShiftHold)
					{
						if (PreviousSelectedItem != null)
							PreviousSelectedItem.bSelected = false;
						CurrentSelectedItem = itemsList[currentItemIndex + 1];
						CurrentSelectedItem.bSelected = true;
						_treeDataContext.SelectItemShiftMode(CurrentSelectedItem, false);
					}
					else
					{
						_treeDataContext.DeSelectAll(false);
						CurrentSelectedItem = itemsList[currentItemIndex + 1];
						_treeDataContext.SelectItem(CurrentSelectedItem, false);
					}
				}
			}
			else if (CurrentSelectedItem == null)
			{
				_treeDataContext.SelectItem(itemsList.First(), true);
			}
		}

		#endregion

		#region Drag Events
		/// <summary>
		/// Snapshot of the selection while DoDragDrop runs; the drop handlers fill targetItem
		/// during the call, and TreeViewItem_MouseMove reads both after it returns.
		/// </summary>
		private List<FSItem> draggedItems;
		private FSItem targetItem;
		private Point prevPosition;
		/// <summary>
		/// Current item when the drag began, restored if the drag is cancelled.
		/// </summary>
		private FSItem prevDragSelected;
		/// <summary>
		/// True from the first move with the button down until a move with the button up.
		/// </summary>
		private bool dragPrepare = false;

		/// <summary>
		/// Returns false if the target is any dragged item or a descendant of one, so a folder is
		/// never moved into itself. Dragging [A] onto A's child B recurses into [B], finds B and
		/// returns false. An empty list returns true.
		/// </summary>
		bool IsDropEnabled(List<FSItem> source, FSItem target)
		{
			if (source.Contains(target))
				return false;

			for (int i = 0; i < source.Count; i++)
			{
				var childrens = source[i].Children.ToList();

				if (!IsDropEnabled(childrens, target))
					return false;

			}
			return true;
		}

		/// <summary>
		/// Returns null if no TreeViewItem is found or the walk meets a parent that is not a
		/// UIElement.
		/// </summary>
		TreeViewItem GetNearestContainer(UIElement element)
		{
			TreeViewItem container = element as TreeViewItem;
			while ((container == null) && (element != null))
			{
				element = VisualTreeHelper.GetParent(element) as UIElement;
				container = element as TreeViewItem;
			}
			return container;
		}

		private void treeView_DragOver(object sender, DragEventArgs e)
		{
			Point screen_point = e.GetPosition(treeView);
			var scrollControl = VisualUpwardSearch<ScrollViewer>(e.OriginalSource as DependencyObject) as ScrollViewer;
			if (scrollControl != null)
			{
				// Each DragOver within 45 of the top or 15 of the bottom scrolls by 21, so a
				// pointer held there keeps scrolling; Y = 30 moves the offset up by 21.
				if (screen_point.Y < 45)
					scrollControl.ScrollToVerticalOffset(scrollControl.VerticalOffset - 21);
				if (screen_point.Y > treeView.ActualHeight - 15)
					scrollControl.ScrollToVerticalOffset(scrollControl.VerticalOffset + 21);

				var dependencyObject = treeView.HitTest(e.GetPosition(treeView)).VisualHit;
				e.Effects = DragDropEffects.Copy;
				e.Handled = true;
				while (dependencyObject != null)
				{
					if (dependencyObject is TreeViewItem)
					{
						var foundItem = (FSItem)((TreeViewItem)dependencyObject).Header;
						if (PreviousSelectedItem != null)
						{
							PreviousSelectedItem.bSelected = false;
						}
						foundItem.bSelected = true;
						PreviousSelectedItem = CurrentSelectedItem;
						CurrentSelectedItem = foundItem;
						// Internal items may land only on the root or a folder; an external file
						// list is accepted over any item.
						if (foundItem.IsRoot || foundItem.isFolder || ((DataObject)e.Data).ContainsFileDropList())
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
					else if (dependencyObject == treeView)
					{
						// Over empty tree space the hover highlight and the current item are
						// cleared.
						if (CurrentSelectedItem != null)
						{
							CurrentSelectedItem.bSelected = false;
							CurrentSelectedItem = null;
						}
						e.Handled = true;
						return;
					}
					dependencyObject = VisualTreeHelper.GetParent(dependencyObject);
				}
				draggedItems = null;
				targetItem = null;
			}
		}

		void TreeViewItem_MouseMove(object sender, MouseEventArgs e)
		{
			if (_treeDataContext.SelectedItems.FirstOrDefault() == null)
				return;

			if (!_allowTreeViewItemsDrag)
				return;

			try
			{
				if (e.LeftButton == MouseButtonState.Pressed)
				{
					_bEditModePending = false;

					Point currentPosition = e.GetPosition(treeView);

					if (!dragPrepare)
					{
						dragPrepare = true;
						prevPosition = currentPosition;
						prevDragSelected = CurrentSelectedItem;
					}
					// Drag starts once the pointer is more than 10 from the tree's top-left corner
					// and more than 10 away in X or Y from the first pressed position; from
					// (50,50) a move to (62,50) qualifies.
					if ((Math.Abs(currentPosition.X) > 10 || Math.Abs(currentPosition.Y) > 10) &&
						 ((Math.Abs(currentPosition.X - prevPosition.X) > 10) || (Math.Abs(currentPosition.Y - prevPosition.Y) > 10)))
					{
						draggedItems = _treeDataContext.SelectedItems.ToList();

						if (draggedItems != null)
						{
							// DoDragDrop blocks until drop or cancel; treeViewItem_Drop or
							// treeView_Drop sets targetItem meanwhile. None restores the item
							// current at drag start.
							DragDropEffects effect = DragDrop.DoDragDrop(treeView, draggedItems, DragDropEffects.Copy);
							if (effect == DragDropEffects.None)
							{
								targetItem = null;
								draggedItems = null;
								if (PreviousSelectedItem != null)
								{
									PreviousSelectedItem.bSelected = false;
								}
								CurrentSelectedItem = prevDragSelected;
							}
							if (effect == DragDropEffects.Copy && targetItem != null)
							{
								foreach (FSItem selectedItem in draggedItems)
								{
									// If any dragged item is already a direct child of the target,
									// the whole move is abandoned.
									if (selectedItem.Parent == targetItem)
									{
										targetItem = null;
										draggedItems = null;
										return;
									}
								}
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
					// Releasing the button ends the drag preparation and discards the snapshot.
					dragPrepare = false;
					targetItem = null;
					if (draggedItems != null)
					{
						draggedItems.Clear();
						draggedItems = null;
					}
				}
			}
			catch (Exception) { };
		}

		/// <summary>
		/// With no keys or buttons reported, the item current at drag start gets its highlight
		/// back.
		/// </summary>
		private void treeView_DragLeave(object sender, DragEventArgs e)
		{
			if (e.KeyStates == DragDropKeyStates.None)
			{
				if (prevDragSelected != null)
				{
					prevDragSelected.bSelected = true;
				}
			} 
		}

		/// <summary>
		/// External files are added later on the dispatcher, with AllowDrop off while AddFiles
		/// runs. An internal drag released on empty space targets the first top-level item.
		/// </summary>
		private void treeView_Drop(object sender, DragEventArgs e)
		{
			if (e.Data is DataObject && ((DataObject)e.Data).ContainsFileDropList())
			{
				var Paths = ((DataObject)e.Data).GetFileDropList();
				Dispatcher.BeginInvoke((ThreadStart)delegate
				{
					_treeDataContext.AllowDrop = false;
					_treeDataContext.AddFiles(Paths);
					_treeDataContext.AllowDrop = true;
				});
			}
			if (draggedItems != null && targetItem == null)
			{
				targetItem = treeView.Items[0] as FSItem;
			}
			treeView.Focus();
		}

		/// <summary>
		/// An internal drag onto an item records that item as target and reports Copy, the result
		/// DoDragDrop returns to TreeViewItem_MouseMove. Any other drop goes to treeView_Drop.
		/// </summary>
		private void treeViewItem_Drop(object sender, DragEventArgs e)
		{
			try
			{
				e.Effects = DragDropEffects.None;
				e.Handled = true;

				// Verify that this is a valid drop and then store the drop target
				var TargetItem = GetNearestContainer(e.OriginalSource as UIElement);

				if (TargetItem != null && draggedItems != null)
				{
					targetItem = (FSItem)TargetItem.Header;
					e.Effects = DragDropEffects.Copy;
				}
				else
				{
					treeView_Drop(sender, e);
					draggedItems.Clear();
					draggedItems = null;
				}
			}
			catch (Exception) { }
		}


		#endregion
		#region .xaml events

		private void Name_Click(object sender, RoutedEventArgs e)
		{
			((WriteDataProjectVM)DataContext).SortTreeByName();
		}

		private void Size_Click(object sender, RoutedEventArgs e)
		{
			((WriteDataProjectVM)DataContext).SortTreeBySize();
		}

		#endregion

		/// <summary>
		/// Matches the exact type only, so a subclass of T is passed over; returns null if no
		/// ancestor matches.
		/// </summary>
		private static DependencyObject VisualUpwardSearch<T>(DependencyObject source)
		{
			while (source != null && source.GetType() != typeof(T))
				source = VisualTreeHelper.GetParent(source);

			return source;
		}

		/// <summary>
		/// Runs on the timer thread once the interval passes without a second press. A pending
		/// rename is carried out on the main dispatcher for PreviousSelectedItem: press and release
		/// on an item, wait, press and release again, and the renaming starts when this timer
		/// elapses.
		/// </summary>
		private void EvaluateClicks(object source, ElapsedEventArgs e)
		{
			ThreadHelper.ExecuteInMainDispatcher(() =>
			{
				MouseDoubleClickTimer.Stop();
				_clickCounter = 0;

				if (_bEditModePending)
				{
					SetItemInEditMode(PreviousSelectedItem);				
					_bEditModePending = false;
				}
			}, true);
		}
	}
}
