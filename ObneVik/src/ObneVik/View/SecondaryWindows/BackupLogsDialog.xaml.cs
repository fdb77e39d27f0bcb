/*
 * Lists backup log entries in a sortable list view. The entries are either loaded through
 * BackupUtils for one task's guid or taken from a list the caller built, and two static helpers
 * each create a private instance and show it modally. The window is its own DataContext, exposing
 * BackupLogItems, IsAscending and CurrentSortBy for binding. Clicking a column header flips
 * IsAscending and sorts by that header's name. Ctrl+C and the context menu item copy rows to the
 * clipboard through CopyRowsCommand.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using JalraLia.NET.Common.Localization;
using JalraLia.NET.Common.Utils.Clases;
using JalraLia.NET.Common.View.SecondaryWindows.Base;
using DotNetCommon.Utils;
using DotNetCommon.ViewModel.Base;
using System.Windows.Input;
using ObneVik.ViewModel;

namespace ObneVik.View.SecondaryWindows
{
    /// <summary>
    /// Логика взаимодействия для BackupLogsDialog.xaml
    /// </summary>
    public partial class BackupLogsDialog : BaseSecondaryWindow
    {
        private bool _isAscending;
        private string _currentSortBy;
        private RelayCommand _copyRows;

        /// <summary>
        /// Both constructors create it with a descending ExecutionDateTime sort description and
        /// turn AutoSortEnabled off.
        /// </summary>
        public SortableObservableCollection<BackupLogItem> BackupLogItems { get; set; }

        public bool IsAscending
        {
            get { return _isAscending; }
            set
            {
                if (_isAscending != value)
                {
                    _isAscending = value;
                    OnPropertyChanged("IsAscending");
                }
            }
        }

        public string CurrentSortBy
        {
            get { return _currentSortBy; }
            set
            {
                if (_currentSortBy != value)
                {
                    _currentSortBy = value;
                    OnPropertyChanged("CurrentSortBy");
                }
            }
        }

        private BackupLogsDialog(string guid, string taskName)
        {
            InitializeComponent();

            var dataContext = BackupUtils.GetLogsForBackupTask(guid);
            BackupLogItems = new SortableObservableCollection<BackupLogItem>(new SortDescription("ExecutionDateTime", ListSortDirection.Descending), dataContext);
            BackupLogItems.AutoSortEnabled = false;

            Title = DTLocalization.GetString(8437) + " - " + taskName;
            // The backing field is set directly, so no change notification is raised; DataContext
            // is assigned only afterwards anyway.
            _currentSortBy = "ExecutionDateTime";

            DataContext = this;
        }

        /// <summary>
        /// Shows a list of entries the caller already built, instead of loading logs by guid.
        /// </summary>
        private BackupLogsDialog(List<BackupLogItem> items, string taskName)
        {
            InitializeComponent();

            BackupLogItems = new SortableObservableCollection<BackupLogItem>(new SortDescription("ExecutionDateTime", ListSortDirection.Descending), items);
            BackupLogItems.AutoSortEnabled = false;

            Title = "DAEMON Tools Lite";
            _currentSortBy = "ExecutionDateTime";

            DataContext = this;
        }

        public static void ShowDialogForTask(string guid, string name)
        {
            new BackupLogsDialog(guid, name).ShowDialog();
        }

        public static void ShowDialogForItems(string taskName, List<BackupLogItem> items)
        {
            new BackupLogsDialog(items, taskName).ShowDialog();
        }

        private void ColumnHeader_Click(object sender, RoutedEventArgs e)
        {
            // Header clicks bubble up from any header in the view, and a source that is not a
            // GridViewColumnHeader is ignored.
            var clickedItem = e.OriginalSource as GridViewColumnHeader;
            if (clickedItem == null)
                return;

            // The direction flips on every header click, even when the click moves to a different
            // column; the header's Name is passed as the property to sort by.
            IsAscending = !IsAscending;
            CurrentSortBy = clickedItem.Name;

            BackupLogItems.Sort(clickedItem.Name);
        }

        public ICommand CopyRowsCommand
        {
            // Created on first access and reused afterwards; its CanExecute depends on at least
            // one row being selected.
            get { return _copyRows ?? (_copyRows = new RelayCommand(CopyRows, CopyRowsCanExecute)); }
        }

        private void CopyRows()
        {
            string copyString = "";
            if (BackupLogsListView.SelectedItems.Count > 0)
            {
                // Selected rows are copied in ascending ExecutionDateTime order, whatever the
                // list's current sort. Each line is the date-time, a space and the status.
                foreach (var sms in new SortableObservableCollection<BackupLogItem>(new SortDescription("ExecutionDateTime", ListSortDirection.Descending),BackupLogsListView.SelectedItems.Cast<BackupLogItem>()).OrderBy(d => d.ExecutionDateTime))
                {
                    if (sms != null)
                    {
                        var backupLogItem = sms;
                        copyString += backupLogItem.ExecutionDateTime.ToString() + " ";
                        copyString += backupLogItem.Status + "\n";
                    }
                }
            }

            else
                foreach (var sms in BackupLogItems.OrderBy(d => d.ExecutionDateTime))
                {
                    // With no selection, every item is copied, also in ascending date order and in
                    // the same line format.
                    copyString += sms.ExecutionDateTime.ToString() + " ";
                    copyString += sms.Status + "\n";
                }
            // Copies the built text, which is empty when no row was added.
            System.Windows.Clipboard.SetText(copyString);
        }

        private bool CopyRowsCanExecute()
        {
            return BackupLogsListView.SelectedItems.Count > 0;
        }

        private void MenuItem_OnClick(object sender, RoutedEventArgs e)
        {
            // The menu item and the Ctrl+C handler both go through the same command.
            CopyRowsCommand.Execute(null);
        }

        private void BackupLogsDialog_OnPreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Control must be the only modifier held, so Ctrl+Shift+C does not copy.
            if (e.Key == Key.C && Keyboard.Modifiers == ModifierKeys.Control)
            {
                CopyRowsCommand.Execute(null);
            }
        }
    }
}
