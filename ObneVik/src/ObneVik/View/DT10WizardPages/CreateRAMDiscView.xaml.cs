/*
 * Code-behind for the RAM disk wizard page. On load it fills the size unit combo box with every
 * SizeMeasurement value. Its browse button opens a save dialog seeded from the view model's
 * SyncVHDPath and writes the chosen .vhd path back to that property, so DataContext must already
 * hold a CreateRAMDiscVM when the button is clicked.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.IO;
using ObneVik.ViewModel.Wizards.Pages;

namespace ObneVik.View.DT10WizardPages
{
    /// <summary>
    /// Interaction logic for CreateRAMDiscView.xaml
    /// </summary>
    public partial class CreateRAMDiscView : UserControl
    {
        /// <summary>
        /// A direct cast, so a DataContext of any other type throws InvalidCastException on access.
        /// </summary>
        private CreateRAMDiscVM _dataContext
        {
            get { return (CreateRAMDiscVM)DataContext; }
        }

        public CreateRAMDiscView()
        {
            InitializeComponent();
            this.Loaded += OnLoaded;
        }

        private void OnLoaded(Object sender, RoutedEventArgs routedEventArgs)
        {
            // Enum.GetValues returns an untyped Array; Cast turns it into a typed sequence of the
            // enum members for the combo box.
            cmbSizeMeasurement.ItemsSource = Enum.GetValues(typeof(BaseApp.SizeMeasurement)).Cast<BaseApp.SizeMeasurement>();
        }

        private void browseButton_Click(object sender, RoutedEventArgs e)
        {
            Microsoft.Win32.SaveFileDialog saveFileDlg = new Microsoft.Win32.SaveFileDialog();

            saveFileDlg.Title = Localization.GetString(8794);

            saveFileDlg.FileName = tbSyncVHDPath.Text;
            string ext = ".vhd";
            string filter = Localization.GetString(64590);
            // Builds a single-entry filter of the form "description (*.vhd)|*.vhd".
            saveFileDlg.Filter = filter + " (*" + ext + ")|*" + ext;
            saveFileDlg.CheckFileExists = false;
            // Both a new file name and an existing file are accepted without a prompt.
            saveFileDlg.OverwritePrompt = false;
            FileInfo fi;
            try
            {
                // FileInfo throws on a null, empty or malformed path, and the catch then falls
                // back to a default file name.
                fi = new FileInfo(_dataContext.ImagePath);
                // InitialDirectory is set only for a folder that exists; otherwise the dialog
                // picks its own start folder.
                if (fi.Directory != null && fi.Directory.Exists)
                {
                    saveFileDlg.InitialDirectory = fi.Directory.FullName;
                }
                saveFileDlg.FileName = fi.Name;
            }
            catch (Exception)
            {
                saveFileDlg.FileName = "NewSyncVHD.vhd";
            }

            bool? result = saveFileDlg.ShowDialog();

            // ShowDialog returns true only when the user confirms, so cancelling leaves
            // SyncVHDPath unchanged.
            if (result == true)
            {
                _dataContext.ImagePath = saveFileDlg.FileName;
            }
        }
    }
}
