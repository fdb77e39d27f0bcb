/*
 * Code-behind for a WPF user control. On load it caches its data context as the network device
 * settings view model and sends an analytics event, and every handler then reads or updates that
 * view model. The browse button picks a saving folder, refusing drive roots and the Windows,
 * Program Files and PerfLogs folders. The authorized devices grid clears its selection on clicks
 * that reach its ScrollViewer, removes a device with Delete or the context menu, selects the
 * right-clicked row and opens a permissions dialog on double-click. Handlers use _dataContext, so
 * they rely on Loaded having run first.
 */
using System;
using System.CodeDom.Compiler;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using JalraLia.NET.Common.Localization;
using JalraLia.NET.Common.View.SecondaryWindows.DTMessageBox;
using DotNetCommon.Utils;
using ObneVik.View.SecondaryWindows;
using ObneVik.ViewModel.Wizards.Pages;

namespace ObneVik.View.DT10WizardPages
{
    public partial class NetworkDeviceSettingsView : UserControl
    {
        /// <summary>
        /// Set only in the Loaded handler, so it is null until the control has loaded.
        /// </summary>
        private NetworkDeviceSettingsVM _dataContext;


        public NetworkDeviceSettingsView()
        {
            InitializeComponent();

            Loaded += (sender, args) =>
            {
                // A hard cast: a non-null DataContext of another type throws InvalidCastException
                // here.
                _dataContext = (NetworkDeviceSettingsVM)DataContext;
                new SenderGoogleAnalytics().SendMessageEvent("Wizards", "Catch", "Opened");
            };
        }

        private void btnBrowseFolder_Click(object sender, RoutedEventArgs e)
        {
            var browseFolder = new System.Windows.Forms.FolderBrowserDialog
            {
                RootFolder = Environment.SpecialFolder.MyComputer,
                SelectedPath = _dataContext.SavingFolder
            };

            // The using statement's body is the single if below, and the dialog is disposed when
            // that if finishes.
            using (browseFolder)
            if (browseFolder.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                DirectoryInfo directoryInfo = new DirectoryInfo(browseFolder.SelectedPath);

                // A drive root such as "D:\" has no parent, so it is refused with message 6267.
                if (directoryInfo.Parent == null)
                {
                    DTMessageBox.Show(DTLocalization.GetString(6267));
                    return;
                }

                var windowsFolder = Environment.GetFolderPath(Environment.SpecialFolder.Windows);
                var programFilesFolder = Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles).TrimEnd('\\');
                var programFilesX86Folder = Environment.GetFolderPath(Environment.SpecialFolder.ProgramFilesX86).TrimEnd('\\');
                var perfLogFolder = @"C:\PerfLogs";

                // The folder itself or one inside it ("C:\Program Files Data" is neither).
                Func<string, bool> isIn = folder => (directoryInfo.FullName.TrimEnd('\\') + "\\").StartsWith(folder.TrimEnd('\\') + "\\", StringComparison.OrdinalIgnoreCase);
                bool isWindowsFolder = isIn(windowsFolder);
                bool isProgramFilesFolder = isIn(programFilesFolder);
                bool isProgramFilesX86Folder = isIn(programFilesX86Folder);
                bool isPerfLogFolder = isIn(perfLogFolder);

                // For example, if the Windows folder is "C:\Windows", then "C:\Windows\Temp"
                // becomes "C:\Windows\Temp\", which starts with "C:\Windows\", so it is refused
                // with message 6268.
                if (isWindowsFolder || isProgramFilesFolder || isProgramFilesX86Folder || isPerfLogFolder)
                {
                    DTMessageBox.Show(DTLocalization.GetString(6268));
                    return;
                }

                // Stores the path exactly as the dialog returned it, not directoryInfo.FullName.
                _dataContext.SavingFolder = browseFolder.SelectedPath;
            }
        }

        private void AuthDevicesListView_OnPreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            var hitTestResult = VisualTreeHelper.HitTest(this, e.GetPosition(this));
            var uiElement = hitTestResult.VisualHit;

            // Selection is cleared only when the topmost visual under the pointer is a
            // ScrollViewer rather than a row or cell, and marking the event handled keeps the grid
            // from processing the press.
            if (hitTestResult.VisualHit.GetType() == typeof(ScrollViewer))
            {
                _dataContext.SelectedDevice = null;
                e.Handled = true;
            }
        }

        private void AuthDevicesListView_OnPreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Keyboard.IsKeyDown reads the live key state instead of e.Key, so the removal runs
            // whenever Delete is held during a key press. Focus then goes back to the grid.
            if (Keyboard.IsKeyDown(Key.Delete) && _dataContext.RemoveAuthDeviceCommand.CanExecute(null))
            {
                _dataContext.RemoveAuthDeviceCommand.Execute(null);
                AuthDevicesListView.Focus();
            }
        }

        /// <summary>Each menu item's header is the program's text named by the item (its x:Name).</summary>
        private void ContextMenu_Opened(object sender, RoutedEventArgs e)
        {
            foreach (var item in ((ContextMenu)sender).Items.OfType<MenuItem>())
                item.Header = DTLocalization.GetString(item.Name);
        }

        private void MenuItem_OnClick(object sender, RoutedEventArgs e)
        {
            if (_dataContext.RemoveAuthDeviceCommand.CanExecute(null))
                _dataContext.RemoveAuthDeviceCommand.Execute(null);
        }

        /// <summary>The selected device's permissions, set on the service when the dialog is confirmed.</summary>
        private void AuthDevicesListView_OnMouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            var device = _dataContext.SelectedDevice;
            if (device == null)
                return;

            var dialog = new NetDeviceManagePermissions(device) { Owner = Window.GetWindow(this) };
            dialog.ShowDialog();
            // Both permissions must have values, so a cancelled dialog or an unset permission
            // leaves the device unchanged. Items.Refresh re-reads the rows afterwards.
            if (dialog.WindowResult == MessageBoxResult.OK && dialog.CurrentBrowsePermission != null && dialog.CurrentTransferPermission != null)
            {
                _dataContext.SetPermissions(device, dialog.CurrentBrowsePermission.Value, dialog.CurrentTransferPermission.Value);
                AuthDevicesListView.Items.Refresh();
            }
        }

        private void btnAddSharedFolder_Click(object sender, RoutedEventArgs e)
        {
            // The dialog starts from an empty SharedFolder. On OK, a new SharedFolder is built
            // from the dialog's Path and FolderName.
            var dialog = new NetDeviceManageSharedFolder(new SharedFolder()) { Owner = Window.GetWindow(this) };
            dialog.ShowDialog();
            if (dialog.WindowResult == MessageBoxResult.OK)
                _dataContext.AddSharedFolder(new SharedFolder { Path = dialog.Path, Name = dialog.FolderName });
        }

        private void AuthDevicesListView_OnMouseRightButtonUp(object sender, MouseButtonEventArgs e)
        {
            DependencyObject dep = (DependencyObject)e.OriginalSource;

            // Walks up the visual tree from the clicked element to the enclosing cell. A click
            // outside any cell ends at null and does nothing.
            while ((dep != null) && !(dep is DataGridCell))
            {
                dep = VisualTreeHelper.GetParent(dep);
            }

            if (dep == null)
                return;

            if (dep is DataGridCell)
            {
                var cell = dep as DataGridCell;
                cell.Focus();

                // Continues from the cell up to its row, whose DataContext is the bound item, so
                // the right-clicked row becomes the grid's selection.
                while ((dep != null) && !(dep is DataGridRow))
                {
                    dep = VisualTreeHelper.GetParent(dep);
                }

                DataGridRow row = dep as DataGridRow;
                AuthDevicesListView.SelectedItem = row.DataContext;
            }
        }
    }
}
