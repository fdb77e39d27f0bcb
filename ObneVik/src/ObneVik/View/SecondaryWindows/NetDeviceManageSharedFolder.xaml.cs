/*
 * Edits the path and name of a shared folder. The SharedFolder values are copied into the Path and
 * FolderName properties, and the SharedFolder object itself is not changed here. The browse button
 * opens a Windows Forms folder picker rooted at My Computer and starting at the current Path. When
 * the user confirms a folder, Path is updated and its change is announced.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Forms;
using JalraLia.NET.Common.Localization;
using JalraLia.NET.Common.Utils;
using JalraLia.NET.Common.View.SecondaryWindows;
using JalraLia.NET.Common.View.SecondaryWindows.Base;
using JalraLia.NET.Common.View.SecondaryWindows.DTMessageBox;
using JalraLia.NET.Common.View.SecondaryWindows.WaitDialog;
using ObneVik.ViewModel.Wizards;
using ObneVik.ViewModel.Wizards.Pages;
using FileTransfer;
using Exception = System.Exception;
using Path = System.IO.Path;

namespace ObneVik.View.SecondaryWindows
{
    public partial class NetDeviceManageSharedFolder : BaseSecondaryWindow
    {
        public String Path { get; set; }
        public String FolderName { get; set; }

        /// <summary>
        /// The properties are plain auto-properties with no notification, so their values are
        /// assigned before the view is built.
        /// </summary>
        public NetDeviceManageSharedFolder(SharedFolder folder)
        {
            Path = folder.Path;
            FolderName = folder.Name;

            InitializeComponent();
        }

        private void btnBrowseFolder_Click(object sender, RoutedEventArgs e)
        {
            using (var folderDialog = new FolderBrowserDialog())
            {
                folderDialog.RootFolder = Environment.SpecialFolder.MyComputer;
                folderDialog.SelectedPath = Path;
                // Cancelling the picker leaves Path unchanged, and no notification is raised.
                if (folderDialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                {
                    Path = folderDialog.SelectedPath;
                    // Raised by hand because the auto-property does not notify on its own.
                    OnPropertyChanged("Path");
                }
            }
        }
    }
}
