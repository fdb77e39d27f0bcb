/*
 * Shows and edits the parameters of one virtual device through a DeviceParametersDialogVM built
 * from it in the constructor. The view model's OnClose event closes the window, and its OnLoaded
 * runs when the window has loaded. The browse button stores a chosen folder in the view model's
 * MountFolderPath.
 */
using System.Windows;
using System.Windows.Forms;
using JalraLia.NET.Common.View.SecondaryWindows.Base;
using ObneVik.ViewModel;
using ObneVik.ViewModel.SecondaryWindows;

namespace ObneVik.View.SecondaryWindows
{
    /// <summary>
    /// Логика взаимодействия для DeviceParametersDialog.xaml
    /// </summary>
    public partial class DeviceParametersDialog : BaseSecondaryWindow
    {
        /// <summary>
        /// Not assigned in this class; the device is handed only to the view model.
        /// </summary>
        public VirtualDevice Device { get; set; }

        private DeviceParametersDialogVM _dataContext => DataContext as DeviceParametersDialogVM; 

        public DeviceParametersDialog(VirtualDevice device)
        {
            InitializeComponent();
            var dataContext = new DeviceParametersDialogVM(device);
            // Subscribed before DataContext is set, so the view model can close the window as soon
            // as it is in use.
            dataContext.OnClose += (s, e) => Close();
            DataContext = dataContext;
            Loaded += OnLoaded;
        }

        private void OnLoaded(object sender, RoutedEventArgs routedEventArgs)
        {
            _dataContext.OnLoaded();
        }

        private void btnBrowseMountFolder_Click(object sender, RoutedEventArgs e)
        {
            var browseFolder = new FolderBrowserDialog();
            // Only an OK result changes the path, so a cancelled browse leaves it as it was; the
            // dialog is disposed in either case.
            var dialogResult = browseFolder.ShowDialog();
            if (dialogResult == System.Windows.Forms.DialogResult.OK)
            {
                // The path's setter also announces IsApplyEnabled, which depends on the folder.
                _dataContext.MountFolderPath = browseFolder.SelectedPath;
            }
            browseFolder.Dispose();
        }

        private void CloseButton_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        /// <summary>
        /// OK applies the parameters to the device; the view model closes the window once they are applied.
        /// </summary>
        protected override void OkButton_Click(object sender, RoutedEventArgs e)
        {
            // While the view model reports apply as unavailable, OK does nothing and the window
            // stays open.
            if (!_dataContext.IsApplyEnabled)
                return;
            _dataContext.ApplyCommand.Execute(null);
        }
    }
}
