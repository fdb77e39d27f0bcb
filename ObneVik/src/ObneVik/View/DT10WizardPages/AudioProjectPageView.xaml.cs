/*
 * Code-behind for the audio CD track list page, where a DataGrid shows the tracks of an
 * AudioProjectVM. Dropped files are inserted relative to the row under the cursor, and a double
 * click plays a track. Clicking an already selected row starts editing; the pause column (display
 * index 4) is validated as mm:ss or hh:mm:ss before RenameItem stores it. Several fields carry
 * state between mouse events: the row under the last press, the last selected row, a double-click
 * flag and an edit-mode flag. Key handling covers Delete, Ctrl+A and F2, and a device change
 * closes the commands popup.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using ObneVik.Utils;
using ObneVik.View.SecondaryWindows;
using ObneVik.ViewModel.Wizards.Pages;
using DataGrid = System.Windows.Controls.DataGrid;
using JalraLia.NET.Common.Utils;
using JalraLia.NET.Common.View.SecondaryWindows.DTMessageBox;
using JalraLia.NET.Common.View.SecondaryWindows.WaitDialog;

namespace ObneVik.View.DT10WizardPages
{
    /// <summary>
    /// Interaction logic for AudioProjectPageView.xaml
    /// </summary>
    public partial class AudioProjectPageView
    {
        private Window _hostWindow;

        public AudioProjectPageView()
        {
            InitializeComponent();
            _hostWindow = VisualTreeHelperExt.FindParent<Window>(this);
            // A device change can happen while the commands popup is open, so HideContextMenu
            // closes it.
            BaseApp.deviceChangedEvent += HideContextMenu;
            EventAggregator.OnScrollingIntoView += EventAggregator_OnScrollingIntoView;

            // DataContext is not set when the constructor runs, so the grid and the removal
            // callback are handed to the view model once the page has loaded.
            Loaded += (s, e) =>
            {
                _hostWindow = VisualTreeHelperExt.FindParent<Window>(this);
                BaseApp.deviceChangedEvent -= HideContextMenu;
                BaseApp.deviceChangedEvent += HideContextMenu;
                EventAggregator.OnScrollingIntoView -= EventAggregator_OnScrollingIntoView;
                EventAggregator.OnScrollingIntoView += EventAggregator_OnScrollingIntoView;
                ((AudioProjectVM) this.DataContext).AudioDataGrid = AudioListView;
                ((AudioProjectVM) this.DataContext).OnItemRemoved = (i) =>
                { 
                    // The view model reports the row index it removed, so a click on the row that
                    // now holds that index counts as a click on the selected row.
                    prevSelectedByList = i;
                };
            };
            Unloaded += (s, e) =>
            {
                BaseApp.deviceChangedEvent -= HideContextMenu;
                EventAggregator.OnScrollingIntoView -= EventAggregator_OnScrollingIntoView;
            };
        }

        private void EventAggregator_OnScrollingIntoView(AudioData item)
        {
        }

        private void HideContextMenu(string s, bool b)
        {
            try
            {
                // The device event may be raised off the UI thread, and Dispatcher.Invoke runs the
                // close on the thread that owns the ContextMenu.
                Dispatcher.Invoke(new System.Windows.Forms.MethodInvoker(() =>
                {
                    var cm = Resources["commandsPopup"] as ContextMenu;
                    if (cm != null)
                    {
                        cm.IsOpen = false;
                    }
                }));
            }
            catch (Exception)
            {
            }
        }
        /// <summary>
        /// обработчик события бросить элемент
        /// </summary>
        private void AudioListView_Drop(object sender, DragEventArgs e)
        {
            if (e.Data is DataObject && ((DataObject)e.Data).ContainsFileDropList())
            {
                // Walks up the visual tree from the hit element to find a row. Hitting row i gives
                // insert position i + 1, so files dropped on the third row (index 2) go in at 3.
                // Grid background with no row gives -2, which becomes -1. A walk that ends without
                // reaching the grid leaves -1, which becomes 0.
                var depObj = (DependencyObject) VisualTreeHelper.HitTest(AudioListView, e.GetPosition(AudioListView)).VisualHit;
                var index = -1;
                while (depObj != null)
                {
                    if (depObj is DataGridRow)
                    {
                        index = ((DataGridRow) depObj).GetIndex();
                        break;
                    }

                    if (Equals(depObj, AudioListView))
                    {
                        index = -2;
                        break;
                    }

                    depObj = VisualTreeHelper.GetParent(depObj);
                }

                var droppedFiles = ((DataObject)e.Data).GetFileDropList();
                ((AudioProjectVM) AudioListView.DataContext).AddFiles(index + 1, droppedFiles);
            }
        }

        /// <summary>
        /// The effect chosen on drag enter, replayed on every DragOver so the cursor stays the same
        /// for the whole drag.
        /// </summary>
        private DragDropEffects _currentDragDropEffects;

        /// <summary>
        /// обработчик события поднести элемент
        /// </summary>
        private void AudioListView_OnDragEnter(object sender, DragEventArgs e)
        {
            _currentDragDropEffects = DragDropEffects.None;
            // Drops are refused while the main window owns other windows, a file dialog is open or
            // a wait dialog is showing.
            if (BaseApp.m_MainWnd.OwnedWindows.Count == 0 && !BaseApp.bFileDialogOpened &&
                WaitDialog.LastWaitDialog == null)
            {
                var depObj = (DependencyObject) VisualTreeHelper.HitTest(AudioListView, e.GetPosition(AudioListView)).VisualHit;
                _currentDragDropEffects = DragDropEffects.Copy;
                while (depObj != null)
                {
                    if (depObj is DataGridRow)
                    {
                        // The row under the cursor becomes the only selected row. The method then
                        // returns before setting e.Effects and e.Handled, as it also does when the
                        // walk reaches the grid itself.
                        AudioListView.UnselectAll();
                        ((DataGridRow)depObj).IsSelected = true;
                        return;
                    }

                    if (depObj == AudioListView)
                    {
                        return;
                    }

                    depObj = VisualTreeHelper.GetParent(depObj);
                }
            }
            e.Effects = _currentDragDropEffects;
            e.Handled = true;
        }

        private void AudioListView_DragOver(object sender, DragEventArgs e)
        {
            e.Effects = _currentDragDropEffects;
            e.Handled = true;

        }
        /// <summary>
        /// обработчик события изменения
        /// </summary>
        private void AudioListView_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (AudioListView.DataContext is AudioProjectVM)
            {
                if (e.AddedItems.Count > 0)
                {
                    // Index appears to be one-based, so one is subtracted to compare it with the
                    // zero-based GetIndex values from mouse presses.
                    prevSelectedByList = ((AudioData)e.AddedItems[0]).Index - 1;
                }
                ((AudioProjectVM)AudioListView.DataContext).SelectionChanged();

            }
        }

        /// <summary>
        /// Row under the cursor at the last mouse press, or -1 when the press was not on a row.
        /// </summary>
        int previewMouseDownSelectedItem = -1;
        /// <summary>
        /// Zero-based row of the last selection, or the index from the view model's removal
        /// callback.
        /// </summary>
        int prevSelectedByList = -1;

        private void AudioListView_OnPreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            previewMouseDownSelectedItem = AudioListView_FindItemSelect(e.GetPosition(AudioListView));
            // Computed on press, before the click changes the selection, so it reflects whether
            // the row was already selected when the click began.
            mouseClickEqualsDataGridSelectedItemIndex = previewMouseDownSelectedItem == prevSelectedByList;
        }

        bool mouseClickEqualsDataGridSelectedItemIndex = false;
        private bool _doubleClickPerformed = false;

        //код обработчика события отпустить кнопку мыши
        private void AudioListView_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // Each release first commits and locks any open edit, so only the single-click path
            // below can reopen editing.
            AudioListView.CommitEdit();
            AudioListView.IsReadOnly = true;
            if (e.LeftButton != MouseButtonState.Pressed)
            {
                // A double click sets the flag on its second press, so the release that follows
                // skips the edit path once and then clears the flag.
                if (!_doubleClickPerformed)
                {
                    AudioListView_MouseSingleClick();
                }
                _doubleClickPerformed = false;
            }
        }

        /// <summary>
        /// Обработчик события поиск выбора элемента
        /// </summary>
        private int AudioListView_FindItemSelect(Point mousePoint)
        {
            var item = VisualTreeHelperExt.GetItemByMousePoint(AudioListView, mousePoint, typeof(DataGridRow));
            var index = -1;
            if (item != null)
            {
                index = ((DataGridRow) item).GetIndex();
            }
            // A press outside any row also clears the selection.
            if (index < 0) AudioListView.UnselectAll();
            return index;
        }

        /// <summary>
        /// обработчик события клик одной кнопкой мыши
        /// </summary>
        private void AudioListView_MouseSingleClick()
        {

            // The first click on a row selects it and a second single click on the same row opens
            // the cell for editing.
            if (mouseClickEqualsDataGridSelectedItemIndex)
            {
                AudioListView.IsReadOnly = false;
                AudioListView.BeginEdit();
            }
        }

        /// <summary>
        /// проверка формата ввода
        /// </summary>
        private bool IsInDurationFormat(string text)
        {
            // The longest valid text is hh:mm:ss (8 characters), and every part must have exactly
            // two characters. For example, 01:30 gives min 1 and sec 30 and is valid, 1:30 fails
            // the length check, and 24:00:00 fails because hour must be under 24.
            if (text.Length > 8) return false;
            if (!text.Contains(':')) return false;

            var items = text.Split(':');
            if (items.Length > 3) return false;
            foreach (var item in items)
            {
                if (item.Length != 2) return false;
            }

            int hour = 0, min = 0, sec = 0;
            if (items.Length == 3)
            {
                if (!int.TryParse(items[0], out hour) || !int.TryParse(items[1], out min) ||
                    !int.TryParse(items[2], out sec)) return false;
            }
            else
            {
                if (!int.TryParse(items[0], out min) || !int.TryParse(items[1], out sec)) return false;
            }

            if (hour >= 24 || min >= 60 || sec >= 60) return false;

            return true;
        }

        /// <summary>
        /// обработчик события закончить редактирование ячейки
        /// </summary>
        private void AudioListView_CellEditEnding(object sender, DataGridCellEditEndingEventArgs e)
        {
            if (e.EditAction == DataGridEditAction.Cancel)
            {
                bIsInEditMode = false;
                return;
            }

            DataGridCell gridCell = e.EditingElement.Parent as DataGridCell;
            var cellIndex = gridCell.Column.DisplayIndex;
            AudioData audioItem = (AudioData)e.Row.Item;

            var newValue = ((TextBox)gridCell.Content).Text;

            // An emptied pause cell is treated as 00:00 so it passes the format check.
            if (newValue == "" && cellIndex == 4)
            {
                newValue = "00:00";
                ((TextBox)gridCell.Content).Text = newValue;
            }

            // On invalid input the previous pause is written back into the TextBox and the edit is
            // cancelled, so RenameItem is never called and bIsInEditMode stays set.
            if (cellIndex == 4 && !IsInDurationFormat(newValue))
            {
                DTMessageBox.Show(_hostWindow, "Wrong pause format!", MessageBoxButton.OK, MessageBoxImage.Hand);
                ((TextBox)gridCell.Content).Text = audioItem.Pause;
                e.Cancel = true;
                return;
            }

            // RenameItem takes the item's position in ListViewAudio and the column's display
            // index, so its behaviour depends on the column order.
            var index = ((AudioProjectVM)AudioListView.DataContext).ListViewAudio.IndexOf(audioItem);
            ((AudioProjectVM)AudioListView.DataContext).RenameItem(cellIndex, index, newValue);

            var d = (AudioProjectVM)AudioListView.DataContext;
            // Assigns PlannedSpace to itself so that its setter runs again after the edit.
            d.PlannedSpace = d.PlannedSpace;

            bIsInEditMode = false;
        }



        private void AudioListView_Sorting(object sender, DataGridSortingEventArgs e)
        {
            // Marking the event handled stops the grid's built-in sort. The direction flips from
            // Ascending to Descending, and from null or Descending to Ascending, before the view
            // model sorts.
            e.Handled = true;
            DataGridColumn dataGridColumn = e.Column;
            dataGridColumn.SortDirection = dataGridColumn.SortDirection == ListSortDirection.Ascending ? ListSortDirection.Descending : ListSortDirection.Ascending;
            ((AudioProjectVM)AudioListView.DataContext).SortItems(dataGridColumn);
        }


        private void AudioListView_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            e.Handled = true;
            _doubleClickPerformed = true;
            // PlayItem gets the zero-based row index, and a double click outside any row plays
            // nothing.
            var index = AudioListView_FindItemSelect(e.GetPosition(AudioListView));
            if (index != -1)
            {
                ((AudioProjectVM)AudioListView.DataContext).PlayItem(index);
            }
            // The first click of the double click may have started an edit, so the edit is
            // cancelled here.
            AudioListView.IsReadOnly = true;
            AudioListView.CancelEdit();

        }

        private void AudioListView_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            var dg = (DataGrid)sender;
            if (dg.CurrentCell.Column != null && dg.CurrentCell.Column.DisplayIndex == 4)
            {
                // In the pause column, only digits and colons reach the cell.
                if (!Char.IsDigit(e.Text.ElementAt(0)) && !e.Text.Equals(":"))
                {
                    e.Handled = true;
                }
            }
        }

        private void AudioListView_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Delete is ignored while a cell is being edited, so the key edits text instead of
            // removing tracks.
            if (e.Key == Key.Delete && !bIsInEditMode)
            {
                ((AudioProjectVM) DataContext).RemoveFilesCommand.Execute(AudioListView.SelectedItems);
            }

            if (e.Key == Key.A)
            {
                if (Keyboard.IsKeyDown(Key.LeftCtrl) || Keyboard.IsKeyDown(Key.RightCtrl))
                {
                    AudioListView.Focus();
                    AudioListView.SelectAll();
                }
            }

            if (e.Key == Key.F2)
            {
                var cell = AudioListView.CurrentCell;
                // F2 on column 0 or 3 moves the current cell to the second selected cell of the
                // row before editing starts.
                if (cell.Column != null && (cell.Column.DisplayIndex == 0 || AudioListView.CurrentCell.Column.DisplayIndex == 3))
                {
                    AudioListView.CurrentCell = AudioListView.SelectedCells[1];
                }
                AudioListView.IsReadOnly = false;
                AudioListView.BeginEdit();
                e.Handled = true;
            }
        }

        private void AudioListView_MouseRightButtonDown(object sender, MouseButtonEventArgs e)
        {
            var depObj = (DependencyObject) VisualTreeHelper.HitTest(AudioListView, e.GetPosition(AudioListView)).VisualHit;
            int index = -1;
            while (depObj != null)
            {
                if (depObj is DataGridRow)
                {
                    index = ((DataGridRow) depObj).GetIndex();
                    break;
                }

                depObj = VisualTreeHelper.GetParent(depObj);
            }

            // The index is range-checked against ListViewAudio before ElementAt is called.
            if (index >= 0 && index < ((AudioProjectVM) AudioListView.DataContext).ListViewAudio.Count)
            {
                //Select item only if it isn't already selected or selection count not 1
                if (AudioListView.SelectedItems.Count == 0 || (AudioListView.SelectedItems.Count == 1 &&
                                                               index != ((AudioData) AudioListView.SelectedItem).Index - 1))
                {
                    // A single right click on another row moves the selection to that row.
                    // Selecting it through the data item works because row indices match positions
                    // in ListViewAudio.
                    AudioListView.UnselectAll();

                    AudioListView.SelectedItem = ((AudioProjectVM) AudioListView.DataContext).ListViewAudio.ElementAt(index);
                }
            }
            else
            {
                // A right click outside the rows clears the selection.
                AudioListView.UnselectAll();
            }
        }

        /// <summary>
        /// Set when any cell edit begins and cleared only after an edit is accepted in
        /// CellEditEnding.
        /// </summary>
        private bool bIsInEditMode;
        private void AudioListView_BeginningEdit(object sender, DataGridBeginningEditEventArgs e)
        {
            bIsInEditMode = true;
        }

        private void AudioListView_LayoutUpdated(object sender, EventArgs e)
        {
            // Columns can be resized only while the list has tracks.
            if (AudioListView.Items.Count != 0)
            {
                AudioListView.CanUserResizeColumns = true;
            }
            else
            {
                AudioListView.CanUserResizeColumns = false;
            }
        }
    }
}
