/*
 * Implements rubber-band selection over a grid. A left press on empty space arms the drag. Moving
 * past a small threshold captures the mouse and shows a rectangle. Each later move maps that
 * rectangle into the selection element's coordinates and adds or removes items in the selectable
 * container by probing points with the supplied hit-test function. The two flags carry the
 * sequence between the press, move and release handlers, while previousArea and the list of
 * dragged-over items carry state from one move to the next. The started event fires when the
 * threshold is crossed, and the finished event fires on release after any armed press.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using ObneVik.Utils;
using ObneVik.ViewModel.Interfaces;
using JalraLia.NET.Common.Utils;

namespace ObneVik.View.Controls
{
    public partial class DragSelection: UserControl
    {
        #region construction

        /// <summary>
        /// Returns null without attaching when the grid already holds a child found under the name
        /// DragSelection, so a grid gets at most one instance. Otherwise it wires the press handler
        /// as a preview event on the selection element, so the press is seen before child controls
        /// handle it. It wires release and move on the grid, then adds the control to the grid so
        /// its canvas draws over it.
        /// </summary>
        public static DragSelection AttachDragSelection(
            Grid containerGrid, FrameworkElement selectionElement, ISelectableContainer selectableContainer,
            Func<System.Windows.Point, ISelectable> findElementByMouseFunc)
        {
            var existringSelection = containerGrid.FindChild<DragSelection>("DragSelection");
            if (existringSelection != null) return null;

            var result = new DragSelection(containerGrid, selectionElement, selectableContainer, findElementByMouseFunc);
            selectionElement.PreviewMouseLeftButtonDown += result.LeftMouseDown;
            containerGrid.MouseLeftButtonUp += result.LeftMouseUp;
            containerGrid.MouseMove += result.MainGrid_MouseMove;

            containerGrid.Children.Add(result);
            return result;
        }

        /// <summary>
        /// Minimum pointer travel from the press point before the drag starts. For example, a press
        /// at (10,10) and a move to (13,14) give a distance of 5 and start it, while (13,13) gives
        /// about 4.24 and does not.
        /// </summary>
        const int DragSelectionStartDistanceThreshold = 5;

        Grid _containerGrid; FrameworkElement _selectionElement; ISelectableContainer _selectableContainer;

        /// <summary>
        /// isDraggingSelectionRect is set when a press lands on empty space and the drag is armed;
        /// isDragInited is set once the threshold is crossed and the rectangle is shown.
        /// </summary>
        bool isDraggingSelectionRect = false, isDragInited = false;

        readonly Func<System.Windows.Point, ISelectable> _getItemByMousePoint;
        /// <summary>
        /// Set from the two grid points when the drag starts, then replaced after each move with
        /// the converted rectangle, so each move is compared with the one before to see which sides
        /// grew or shrank.
        /// </summary>
        Rect previousArea;
        System.Windows.Point _prevMouseDownPoint;
        /// <summary>
        /// Items collected during the current drag; every growth sweep selects all of them again,
        /// so with Shift held at the start it also carries the earlier selection.
        /// </summary>
        List<ISelectable> previoslyDragSelectedItems = new List<ISelectable>();

        public DragSelection(Grid containerGrid, FrameworkElement selectionElement, ISelectableContainer selectableContainer,
            Func<System.Windows.Point, ISelectable> findElementByMouseFunc)
        {
            // AttachDragSelection searches for this name to refuse a second instance on the same
            // grid.
            Name = "DragSelection";

            _containerGrid = containerGrid;
            _selectionElement = selectionElement;
            _selectableContainer = selectableContainer;
            _getItemByMousePoint = findElementByMouseFunc;

            InitializeComponent();
        }

        #endregion construction

        /// <summary>
        /// Clears the flags, the collected items and the visible rectangle; mouse release and the
        /// finished event are handled only by ApplyDragSelectionRect.
        /// </summary>
        public void CancelPendingDragSelection()
        {
            ResetDragSelectionState();
        }

        #region delegates

        public delegate void DragSelectionStartedHandler();

        public event DragSelectionStartedHandler OnDragSelectionStarted;
        public void FireDragSelectionStarted()
        {
            if (OnDragSelectionStarted != null) OnDragSelectionStarted();
        }

        public delegate void DragSelectionFinishedHandler();

        public event DragSelectionFinishedHandler OnDragSelectionFinished;
        public void FireDragSelectionFinished()
        {
            if (OnDragSelectionFinished != null) OnDragSelectionFinished();
        }
        #endregion delegates

        #region selection events

        /// <summary>
        /// Обработка нажатия на ЛКМ - инициализация
        /// </summary>
        private void LeftMouseDown(object sender, MouseEventArgs e)
        {
            BaseApp.TraceWrite("Dragger LMB");
            // A press whose hit test finds nothing leaves the drag unarmed.
            var hitResult = _selectionElement.HitTest(e.GetPosition(_selectionElement));
            if (hitResult == null) return;
                
            // Walks from the hit visual up through its visual parents; a press on an expander,
            // scroll bar or column header row anywhere in that chain is left to that control, and
            // the drag is not armed.
            for (DependencyObject dObj = hitResult.VisualHit; dObj != null; dObj = VisualTreeHelper.GetParent(dObj))
            {
                if (
                    dObj is TreeListViewExpander ||
                    dObj is ScrollBar ||
                    dObj is GridViewHeaderRowPresenter)
                {
                    return;
                }
                    
            }

            // Arms only when the hit-test function finds no item at the point, so a press on an
            // item keeps its normal click behaviour; the start point is kept in grid coordinates
            // because the move and rectangle code work in the grid.
            if (_getItemByMousePoint.Invoke(e.GetPosition(_selectionElement)) == null)
            {//выделение на свободном поле 
                BaseApp.TraceWrite("Dragger preInit");
                _prevMouseDownPoint = e.GetPosition(_containerGrid);
                isDraggingSelectionRect = true;
            }
        }

        /// <summary>
        /// Процесс рисования области выделения
        /// </summary>
        private void MainGrid_MouseMove(object sender, MouseEventArgs e)
        {
            // Moves made while no drag is armed pass through untouched.
            if (!isDraggingSelectionRect) { e.Handled = false; return; }

            System.Windows.Point pt = e.GetPosition(_containerGrid);

            //Перерисовка прямоугольника выделения 
            if (!isDragInited && 
                CalculateDistanceBetweenPoints(_prevMouseDownPoint, pt) >= DragSelectionStartDistanceThreshold)
            {
                BaseApp.TraceWrite("MainGrid_MouseMove INITING DRAG");
                // Capturing the grid keeps move and release events coming while the pointer is
                // outside it. The first move that crosses the threshold only shows the rectangle
                // and returns without selecting anything.
                Mouse.Capture(_containerGrid);
                InitDragSelectionRect(_prevMouseDownPoint, pt);
                isDragInited = true;
                return;
            }

            else if (isDragInited && e.LeftButton == MouseButtonState.Pressed)
            {
                BaseApp.TraceWrite("MainGrid_MouseMove Dragging");
                // Later moves, only while the left button is still down, resize the rectangle
                // first, because ProcessDragSelection reads its position and size back from the
                // canvas.
                UpdateDragSelectionRect(_prevMouseDownPoint, pt);
                ProcessDragSelection();
            }
            // Leaving the event unhandled lets other move handlers on the grid still run.
            e.Handled = false;
        }

        /// <summary>
        /// Обработка отпускания ЛКМ - завершение выделения
        /// </summary>
        private void LeftMouseUp(object sender, MouseEventArgs e)
        {
            // Releases without an armed press are left to other handlers; an armed press always
            // ends here, even if the pointer never passed the threshold.
            if (isDraggingSelectionRect == false) return;
            ApplyDragSelectionRect();
            e.Handled = true;
        }

        private void ProcessDragSelection()
        {
            // Reads the rectangle corner in grid coordinates and converts it through screen space
            // into selection-element coordinates, because the hit-test function takes points in
            // that element.
            double left = Canvas.GetLeft(dragSelectionBorder);
            double top = Canvas.GetTop(dragSelectionBorder);

            System.Windows.Point p = new System.Windows.Point(left, top);
            p = this._containerGrid.PointToScreen(p);
            p = this._selectionElement.PointFromScreen(p);

            left = p.X;
            top = p.Y;
            double width = dragSelectionBorder.Width;
            double height = dragSelectionBorder.Height;

            var dragRect = new Rect(left, top, width, height);

            // Growth is checked side by side. Extending left scans a vertical line at the new left
            // edge, and extending right scans the line at X plus width. Top and bottom work the
            // same way with horizontal lines. For example, going from X 50 width 20 to X 50 width
            // 30 scans x = 80 down the full height.
            if (dragRect.X < previousArea.X && dragRect.Width > previousArea.Width)
            {
                DragSelectItems(dragRect, true);
            }

            if (dragRect.Width > previousArea.Width && dragRect.X == previousArea.X)
            {
                DragSelectItems(new Rect(dragRect.X + width, dragRect.Y, width, height), true);
            }

            if (dragRect.Y < previousArea.Y && dragRect.Height > previousArea.Height)
            {
                DragSelectItems(dragRect, false);
            }

            if (dragRect.Height > previousArea.Height && dragRect.Y == previousArea.Y)
            {
                DragSelectItems(new Rect(dragRect.X, dragRect.Y + height, width, height), false);
            }

            #region deselection

            // With Shift held, nothing is deselected during the drag; only the stored area moves
            // on.
            if (KeysState.IsShiftHold)
            {
                previousArea = dragRect;
                return;
            }

            // Any shrinking side rescans the whole current rectangle and drops every selected item
            // not found inside it.
            if (dragRect.Width < previousArea.Width && dragRect.X == previousArea.X)
            {
                DragDeSelectItems(dragRect, true);
            }

            if (dragRect.X > previousArea.X && dragRect.Width < previousArea.Width)
            {
                DragDeSelectItems(dragRect, true);
            }
            if (dragRect.Height < previousArea.Height && dragRect.Y == previousArea.Y)
            {
                DragDeSelectItems(dragRect, false);
            }

            if (dragRect.Y > previousArea.Y && dragRect.Height < previousArea.Height)
            {
                DragDeSelectItems(dragRect, false);
            }

            #endregion deselection

            // Stored after every comparison so the next move is measured against this one.
            previousArea = dragRect;
        }

        /// <summary>
        /// Probes one line of points in 1-unit steps: down Y at the rectangle's X when
        /// verticalDirection is true, otherwise across X at its Y. It adds newly found items to the
        /// drag list without duplicates, then selects every item in the list, not only the new
        /// ones. A height of 40 costs 40 hit-test calls.
        /// </summary>
        private void DragSelectItems(Rect dragArea, bool verticalDirection)
        {
            double startX = dragArea.X;
            double startY = dragArea.Y;
            if (verticalDirection)
            {
                for (double y = startY; y < startY + dragArea.Height; y += 1)
                {
                    var item = _getItemByMousePoint.Invoke(new System.Windows.Point(startX, y));
                    if (item != null && !previoslyDragSelectedItems.Contains(item))
                    {
                        this.previoslyDragSelectedItems.Add(item);
                    }
                }
            }
            else
            {
                for (double x = startX; x < startX + dragArea.Width; x++)
                {
                    var item = _getItemByMousePoint.Invoke(new System.Windows.Point(x, startY));
                    if (item != null && !previoslyDragSelectedItems.Contains(item))
                    {
                        this.previoslyDragSelectedItems.Add(item);
                    }
                }
            }

            foreach (var item in previoslyDragSelectedItems)
            {
                _selectableContainer.SelectItem(item, false);
            }
        }

        /// <summary>
        /// Samples the rectangle on a grid of points 9 units apart in X and 14 in Y, then deselects
        /// every selected item that was not hit. A 30 by 30 area probes x 0, 9, 18 and 27 against y
        /// 0, 14 and 28, which is twelve points.
        /// </summary>
        private void DragDeSelectItems(Rect dragArea, bool verticalDirection)
        {
            double startX = dragArea.X;
            double startY = dragArea.Y;
            List<ISelectable> deSelect = new List<ISelectable>();
            List<ISelectable> result = new List<ISelectable>();

            // Works on its own list of the current selection, so the deselect loop iterates this
            // copy rather than the container's collection.
            result.AddRange(this._selectableContainer.ISelectedItems);

            // сканируем сверху 
            for (double x = startX; x < startX + dragArea.Width; x += 9)
            {
                for (double y = startY; y < startY + dragArea.Height; y += 14)
                {
                    var item = _getItemByMousePoint.Invoke(new System.Windows.Point(x, y));
                    if (item != null && !deSelect.Contains(item))
                    {
                        deSelect.Add(item);
                    }
                }
            }

            foreach (var item in deSelect)
            {
                result.Remove(item);
            }

            // убираем выделение 
            foreach (var item in result)
            {
                _selectableContainer.DeSelectItem(item);
            }

            // Rebuilds the drag list from what is still selected, so later growth sweeps select
            // these items plus newly scanned ones.
            previoslyDragSelectedItems.Clear();
            previoslyDragSelectedItems.AddRange(this._selectableContainer.ISelectedItems);
        }
        #endregion selection events

        #region visual

        /// <summary>
        /// Clamps both points to non-negative values, takes the smaller coordinate as the corner
        /// and the absolute difference as the size, and trims the size to the grid's actual width
        /// and height. For example, a press at (100,50) and a pointer at (-20,80) give X 0, width
        /// 100, Y 50 and height 30.
        /// </summary>
        private void UpdateDragSelectionRect(System.Windows.Point pt1, System.Windows.Point pt2)
        {
            if (pt1.X < 0) pt1.X = 0;
            if (pt2.X < 0) pt2.X = 0;
            if (pt1.Y < 0) pt1.Y = 0;
            if (pt2.Y < 0) pt2.Y = 0;

            double x = pt2.X < pt1.X ? pt2.X : pt1.X;
            double width = Math.Abs(pt1.X - pt2.X);
            if (x + width > this._containerGrid.ActualWidth) width = this._containerGrid.ActualWidth - x;

            double y = pt2.Y < pt1.Y ? pt2.Y : pt1.Y;
            if (y < 0) y = 0;
            double height = Math.Abs(pt1.Y - pt2.Y);
            if (y + height > this._containerGrid.ActualHeight) height = this._containerGrid.ActualHeight - y;

            // These canvas position and size values are the ones ProcessDragSelection reads back.
            Dispatcher.Invoke(new System.Windows.Forms.MethodInvoker(() =>
            {
                Canvas.SetLeft(dragSelectionBorder, x);
                Canvas.SetTop(dragSelectionBorder, y);
                dragSelectionBorder.Width = width;
                dragSelectionBorder.Height = height;
            }));
        }

        /// <summary>
        /// Raises the started event first and records the initial area in grid coordinates. With
        /// Shift held, it seeds the drag list with the existing selection so growth sweeps keep it;
        /// otherwise it clears the container's selection.
        /// </summary>
        private void InitDragSelectionRect(System.Windows.Point pt1, System.Windows.Point pt2)
        {
            FireDragSelectionStarted();
                
            previousArea = new Rect(pt1, pt2);

            UpdateDragSelectionRect(pt1, pt2);
            previoslyDragSelectedItems.Clear();
            if (KeysState.IsShiftHold)
            {
                previoslyDragSelectedItems.AddRange(_selectableContainer.ISelectedItems);
            }
            else
            {
                _selectableContainer.DeSelectAll();
            }

            Dispatcher.Invoke(new System.Windows.Forms.MethodInvoker(() => dragSelectionCanvas.Visibility = Visibility.Visible));
        }

        private void ApplyDragSelectionRect()
        {
            BaseApp.TraceWrite("ApplyDragSelectionRect");
            // Releases the capture taken when the drag started before clearing state and raising
            // the finished event.
            Mouse.Capture(null);
            ResetDragSelectionState();

            FireDragSelectionFinished();
        }

        private void ResetDragSelectionState()
        {
            BaseApp.TraceWrite("ResetDragSelectionState");
            // With both flags false, moves and releases are ignored until the next armed press.
            isDraggingSelectionRect = isDragInited = false;
            //Clean previously selected items
            previoslyDragSelectedItems.Clear();

            ThreadHelper.ExecuteInMainDispatcher(() =>
            {
                //clean drag selection border
                dragSelectionCanvas.Visibility = Visibility.Collapsed;

                //focus on outer control for propper key input
                _selectionElement.Focus();

            }, true);
        }
        #endregion visual END

        #region support methods

        /// <summary>
        /// The distance between two points.
        /// </summary>
        /// <param name="p1">The p1.</param>
        /// <param name="p2">The p2.</param>
        private double CalculateDistanceBetweenPoints(System.Windows.Point p1, System.Windows.Point p2)
        {
            // Length of the difference vector, which is never negative; for example, (0,0) and
            // (3,4) give 5.
            return Math.Abs((p1 - p2).Length);
        }
        #endregion support methods
    }
}
