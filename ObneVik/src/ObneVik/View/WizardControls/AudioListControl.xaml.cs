/*
 * Connects the audio track grid to an AudioProjectVM. Loading hands the grid to the view model and
 * subscribes to removals, and each user action becomes a view-model call: AddFiles, RenameItem,
 * SortItems, PlayItem or RemoveFilesCommand. The grid stays read-only except during an edit, which
 * starts only on F2 or on a single click on the row already selected. The preview-mouse-down and
 * selection handlers track that row between them. A double click sets a flag so its button-up
 * starts no edit, and cell edits pass character and pause-format checks before the view model
 * receives them.
 */
using ObneVik.Utils;
using ObneVik.View.SecondaryWindows;
using ObneVik.ViewModel.Wizards.Pages;
using System;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using JalraLia.NET.Common.Utils;
using JalraLia.NET.Common.View.SecondaryWindows.DTMessageBox;
using JalraLia.NET.Common.View.SecondaryWindows.WaitDialog;

namespace ObneVik.View.WizardControls
{
    /// <summary>
    /// Interaction logic for AudioListControl.xaml
    /// </summary>
    public partial class AudioListControl : UserControl
    {
        /// <summary>
        /// Null whenever DataContext is not an AudioProjectVM. The Loaded handler uses it directly,
        /// so the context must already be an AudioProjectVM when the control loads.
        /// </summary>
        private AudioProjectVM _dataContext { get { return DataContext as AudioProjectVM; } }

        /// <summary>
        /// Chosen once in DragEnter and reused by every DragOver, so the check for other open
        /// windows happens only when the drag enters.
        /// </summary>
        private DragDropEffects _currentDragDropEffects = DragDropEffects.None;

        /// <summary>
        /// Zero-based row under the pointer at the last preview mouse-down. It is left unchanged
        /// when a press misses every row.
        /// </summary>
        private int previewMouseDownSelectedItem = -1;

        // Variables to work around odd DataGrid functionality
        private int prevSelectedByList = -1;
        /// <summary>
        /// prevSelectedByList is a zero-based row, taken from AudioData.Index minus one on
        /// selection or from the view model's removal callback. The flag is true when a press lands
        /// on that same row, which marks a second click on an already selected row.
        /// </summary>
        private bool mouseClickEqualsDataGridSelectedItemIndex = false;

        // Variable to know a double click was performed
        private bool _doubleClickPerformed = false;

        // Variable to know if a cell is in Edit Mode
        private bool bIsInEditMode = false;

        public AudioListControl()
        {
            InitializeComponent();

            // Any device change reported by this app-level event closes the command popup.
            this.Unloaded += new RoutedEventHandler((s, e) =>
            {
                BaseApp.deviceChangedEvent -= HideContextMenu;
            });

            this.Loaded += new RoutedEventHandler((s, e) =>
            {
                BaseApp.deviceChangedEvent -= HideContextMenu;
                BaseApp.deviceChangedEvent += HideContextMenu;

                // Runs on Loaded so the inherited DataContext is available; the view model
                // receives the grid itself.
                _dataContext.AudioDataGrid = AudioListView;

                // A removal reports an index, which becomes the remembered row for the next click
                // comparison.
                _dataContext.OnItemRemoved = new Action<int>((i) =>
                {
                    prevSelectedByList = i;
                });
            });
        }

        private void HideContextMenu(string s, bool b, IntPtr context)
        {
            // Since we are in different thread we have to invoke the execution on the dispatcher thread
            try
            {
                // The handler is invoked on another thread, so the popup is closed through a
                // synchronous Dispatcher.Invoke. Any exception is swallowed.
                Dispatcher.Invoke(new System.Windows.Forms.MethodInvoker(() =>
                {
                    var contextMenu = Resources["commandsPopup"] as ContextMenu;
                    if (contextMenu != null) contextMenu.IsOpen = false;
                }));
            }
            catch (Exception) { }
        }

        private void AudioListView_Drop(object sender, DragEventArgs e)
        {
            // Only file-drop data is accepted; any other format adds nothing.
            if (e.Data is DataObject && ((DataObject)e.Data).ContainsFileDropList())
            {
                // Walks up from the hit element to a row or the grid. A row gives its index, so
                // files go right after it: row 2 gives AddFiles(3). Grid space outside rows gives
                // -2, so AddFiles(-1). Finding neither keeps -1, so AddFiles(0).
                DependencyObject r = VisualTreeHelper.HitTest(AudioListView,
                                                              e.GetPosition(AudioListView)).VisualHit;
                int ndex = -1;

                while (r != null)
                {
                    if (r is DataGridRow)
                    {
                        ndex = ((DataGridRow)r).GetIndex();
                        break;
                    }
                    else if (r.Equals(AudioListView))
                    {
                        ndex = -2;
                        break;
                    }
                    r = VisualTreeHelper.GetParent(r);
                }

                StringCollection fileList = ((DataObject)e.Data).GetFileDropList();
                ((AudioProjectVM)AudioListView.DataContext).AddFiles(ndex + 1, fileList);
            }
        }

        private void AudioListView_OnDragEnter(object sender, DragEventArgs e)
        {
            // Reset first, so a drag is refused with None while another owned window, a file
            // dialog or a wait dialog is open.
            _currentDragDropEffects = DragDropEffects.None;

            if (BaseApp.m_MainWnd.OwnedWindows.Count == 0 && !BaseApp.bFileDialogOpened && WaitDialog.LastWaitDialog == null)
            {
                DependencyObject r = VisualTreeHelper.HitTest(AudioListView,
                                                              e.GetPosition(AudioListView)).VisualHit;

                // Copy is stored before the walk. Finding a row or the grid returns early and
                // leaves e.Effects untouched, but DragOver still applies the stored Copy.
                _currentDragDropEffects = DragDropEffects.Copy;

                while (r != null)
                {
                    if (r is DataGridRow)
                    {
                        // The hovered row becomes the only selection.
                        AudioListView.UnselectAll();
                        ((DataGridRow)r).IsSelected = true;
                        return;
                    }
                    else if (r == AudioListView)
                    {
                        return;
                    }
                    r = VisualTreeHelper.GetParent(r);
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

        private void AudioListView_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (AudioListView.DataContext is AudioProjectVM)
            {
                if (e.AddedItems.Count > 0)
                {
                    // AudioData.Index is one-based, so Index 3 is stored as row 2 for comparison
                    // with clicks. SelectionChanged is forwarded even when the change only removed
                    // items.
                    prevSelectedByList = ((AudioData)e.AddedItems[0]).Index - 1;
                }
                ((AudioProjectVM)AudioListView.DataContext).SelectionChanged();
            }
        }

        private void AudioListView_OnPreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            // Records, before the grid changes the selection, whether the press is on the row
            // already selected.
            int prevItem = AudioListView_FindItemSelect(e.GetPosition(AudioListView));
            if (prevItem >= 0)
            {
                previewMouseDownSelectedItem = prevItem;
                mouseClickEqualsDataGridSelectedItemIndex = this.previewMouseDownSelectedItem == this.prevSelectedByList;
            }
            else
            {
                mouseClickEqualsDataGridSelectedItemIndex = false;
            }
        }

        private void AudioListView_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // Each release commits any open edit and locks the grid again before deciding whether
            // to reopen editing.
            AudioListView.CommitEdit();
            AudioListView.IsReadOnly = true;
            if (e.LeftButton == MouseButtonState.Released)
            {
                // The button-up of a double click and Ctrl-clicks used for multi-selection never
                // start an edit. The double-click flag is cleared on every release.
                if (!_doubleClickPerformed && !Keyboard.IsKeyDown(Key.LeftCtrl) && !Keyboard.IsKeyDown(Key.RightCtrl))
                {
                    AudioListView_MouseSingleClick();
                }
                _doubleClickPerformed = false;
            }
        }

        /// <summary>
        /// Returns the zero-based index of the row under the point, or -1 when no row is there.
        /// </summary>
        private int AudioListView_FindItemSelect(Point mousePoint)
        {
            var item = VisualTreeHelperExt.GetItemByMousePoint(AudioListView, mousePoint, typeof(DataGridRow));
            int index = -1;
            if (item != null)
                index = ((DataGridRow)item).GetIndex();
            return index;
        }

        private void AudioListView_MouseSingleClick()
        {
            // Editing starts only when the press hit the row that was already selected.
            if (mouseClickEqualsDataGridSelectedItemIndex)
            {
                AudioListView.IsReadOnly = false;
                AudioListView.BeginEdit();
            }
        }

        /// <summary>
        /// Accepts mm:ss or hh:mm:ss with exactly two characters per part. For example, "01:30"
        /// passes, "1:30" fails on length, "00:75" fails on seconds and "24:00:00" fails on hours.
        /// Non-numeric parts are rejected, and PreviewTextInput limits typing to digits and
        /// colons.
        /// </summary>
        private bool IsInDurationFormat(string text)
        {
            // maximum duration time is 24 hours (23:59:59)
            if (text.Length > 8)
                return false;
            if (!text.Contains(':'))
                return false;
            string[] components = text.Split(':');
            if (components.Length > 3)
                return false;

            for (int i = 0; i < components.Length; i++)
            {
                if (components[i].Length != 2)
                    return false;
            }

            int hour = 0, minute = 0, seconds = 0;
            // With two parts the first is minutes, so "05:00" is five minutes.
            if (components.Length == 3)
            {
                if (!Int32.TryParse(components[0], out hour) ||
                    !Int32.TryParse(components[1], out minute) ||
                    !Int32.TryParse(components[2], out seconds))
                    return false;
            }
            else
            {
                if (!Int32.TryParse(components[0], out minute) ||
                    !Int32.TryParse(components[1], out seconds))
                    return false;
            }

            if (hour >= 24 || minute >= 60 || seconds >= 60)
                return false;

            return true;
        }

        private void AudioListView_CellEditEnding(object sender, DataGridCellEditEndingEventArgs e)
        {
            // A cancelled edit only clears the edit flag; nothing is validated or stored.
            if (e.EditAction == DataGridEditAction.Cancel)
            {
                bIsInEditMode = false;
                return;
            }

            DataGridCell myDataGridCell = e.EditingElement.Parent as DataGridCell;
            // Columns are identified by display position: 1 and 2 are checked as filename text and
            // 4 as a pause.
            int cellIndex = myDataGridCell.Column.DisplayIndex;

            var row = (AudioData)e.Row.Item;
            string text = ((TextBox)myDataGridCell.Content).Text;
            // An empty pause becomes "00:00" before validation, so clearing the cell sets no
            // pause.
            if (text == "" && cellIndex == 4)
            {
                text = "00:00";
                ((TextBox)myDataGridCell.Content).Text = text;
            }

            // A bad pause restores the row's stored Pause in the box, and e.Cancel keeps the cell
            // in edit mode.
            if (cellIndex == 4 && !IsInDurationFormat(text))
            {
                DTMessageBox.Show("Wrong pause format!", MessageBoxButton.OK, MessageBoxImage.Error);
                ((TextBox)myDataGridCell.Content).Text = row.Pause;
                e.Cancel = true;
                return;
            }

            if (myDataGridCell.Column.DisplayIndex == 1 || myDataGridCell.Column.DisplayIndex == 2)
            {
                // Characters reserved in Windows filenames are rejected with a localized message,
                // and the edit stays open.
                if (text.Any(c => "/\\:*?|\"<>".Contains(c)))
                {
                    DTMessageBox.Show(Localization.GetString(524), MessageBoxButton.OK,
                                    MessageBoxImage.Error);
                    e.Cancel = true;
                    return;
                }
            }

            if (cellIndex == 4 && !IsInDurationFormat(text))
            {
                DTMessageBox.Show("Wrong pause format!", MessageBoxButton.OK, MessageBoxImage.Error);
                ((TextBox)myDataGridCell.Content).Text = row.Pause;
                e.Cancel = true;
                return;
            }

            // RenameItem receives the row's position in ListViewAudio, not its Index property,
            // together with the column position and the new text.
            int itemIndex = ((AudioProjectVM)AudioListView.DataContext).ListViewAudio.IndexOf(row);
            ((AudioProjectVM)AudioListView.DataContext).RenameItem(cellIndex, itemIndex, text);
            ((AudioProjectVM)AudioListView.DataContext).PlannedSpace = ((AudioProjectVM)AudioListView.DataContext).PlannedSpace;
            bIsInEditMode = false;
        }

        private void AudioListView_Sorting(object sender, DataGridSortingEventArgs e)
        {
            // The grid's own sorting is suppressed. The direction toggles from none or Descending
            // to Ascending, and from Ascending to Descending, and the view model orders the items
            // by that column.
            e.Handled = true;
            DataGridColumn column = e.Column;
            column.SortDirection = (column.SortDirection == null
                || column.SortDirection == ListSortDirection.Descending)
                ? ListSortDirection.Ascending : ListSortDirection.Descending;
            
            ((AudioProjectVM)this.AudioListView.DataContext).SortItems(column);
        }

        private void AudioListView_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            // Plays the row under the pointer. The flag stops the following button-up from
            // starting an edit, and any edit the first click began is cancelled.
            e.Handled = true;
            _doubleClickPerformed = true;

            int prevItem = AudioListView_FindItemSelect(e.GetPosition(AudioListView));
            if (prevItem != -1)
                ((AudioProjectVM)AudioListView.DataContext).PlayItem(prevItem);
            AudioListView.IsReadOnly = true;
            AudioListView.CancelEdit();
        }

        private void AudioListView_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            // Filters typed text before it reaches the editing box. Reserved filename characters
            // are blocked in columns 1 and 2, and column 4 accepts only input starting with a
            // digit or exactly ":".
            DataGridCellInfo selectedCell = ((DataGrid)sender).CurrentCell;
            if (selectedCell.Column == null)
                return;
            if (selectedCell.Column.DisplayIndex == 1 || selectedCell.Column.DisplayIndex == 2)
            {
                if (e.Text.Any(c => "/\\:*?|\"<>".Contains(c)))
                {
                    e.Handled = true;
                }
            }

            // handle duration input
            if (selectedCell.Column.DisplayIndex == 4 && 
                !char.IsDigit(e.Text.ElementAt(0)) && !e.Text.Equals(":"))
            {
                e.Handled = true;
            }
        }

        private void AudioListView_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Delete removes all selected rows through the view model, except while a cell is
            // being edited.
            if (e.Key == Key.Delete && !bIsInEditMode)
                ((AudioProjectVM)this.DataContext).RemoveFilesCommand.Execute(AudioListView.SelectedItems);
            // Ctrl+A selects every row; the key is not marked handled, so the grid also receives
            // it.
            if (e.Key == Key.A)
            {
                if (Keyboard.IsKeyDown(System.Windows.Input.Key.LeftCtrl) || Keyboard.IsKeyDown(System.Windows.Input.Key.RightCtrl))
                {
                    AudioListView.Focus();
                    AudioListView.SelectAll();
                }
            }
            if (e.Key == Key.F2) // handle F2 rename
            {
                // if Index or Length is selected
                if (AudioListView.CurrentCell.Column != null &&
                    (AudioListView.CurrentCell.Column.DisplayIndex == 0 || AudioListView.CurrentCell.Column.DisplayIndex == 3))
                {
                    // bring back the selection to the current column
                    if (AudioListView.SelectedCells.Count > 1)
                        AudioListView.CurrentCell = AudioListView.SelectedCells[1];
                }

                // Marking the key handled keeps the grid from running its own F2 handling after
                // this edit starts.
                AudioListView.IsReadOnly = false;
                AudioListView.BeginEdit();
                e.Handled = true;
            }
        }

        private void AudioListView_MouseRightButtonDown(object sender, MouseButtonEventArgs e)
        {
            DependencyObject r = VisualTreeHelper.HitTest(AudioListView, e.GetPosition(AudioListView)).VisualHit;
            int ndex = -1;

            while (r != null)
            {
                if (r is DataGridRow)
                {
                    ndex = ((DataGridRow)r).GetIndex();
                    break;
                }
                r = VisualTreeHelper.GetParent(r);
            }

            // A right-click on a row selects only that row when nothing is selected or a single
            // different row is selected. A right-click within a multi-row selection keeps it, and
            // one outside all rows clears the selection.
            if (ndex >= 0 && ndex < ((AudioProjectVM)AudioListView.DataContext).ListViewAudio.Count)
            {
                if (AudioListView.SelectedItems.Count == 0 ||
                    (AudioListView.SelectedItems.Count == 1 &&
                    ndex != ((AudioData)AudioListView.SelectedItem).Index - 1))
                {
                    AudioListView.UnselectAll();
                    AudioListView.SelectedItem = (AudioListView.DataContext as AudioProjectVM).ListViewAudio.ElementAt(ndex);
                    AudioListView.CurrentItem = AudioListView.SelectedItem;
                }
            }
            else
            {
                AudioListView.UnselectAll();
            }
        }

        private void AudioListView_BeginningEdit(object sender, DataGridBeginningEditEventArgs e)
        {
            // Set for every edit start and cleared only when an edit ends successfully or is
            // cancelled; Delete checks it.
            bIsInEditMode = true;
        }

        private void AudioListView_LayoutUpdated(object sender, EventArgs e)
        {
            // Column resizing is off while the grid is empty; this check runs on every layout
            // pass.
            if (AudioListView.Items.Count == 0)
            {
                AudioListView.CanUserResizeColumns = false;
            }
            else
            {
                AudioListView.CanUserResizeColumns = true;
            }
        }
    }
}
