/*
 * Code-behind for the encrypted container wizard page, working against a CreateTrueCryptVM in
 * DataContext. On load it fills the size unit and file system combo boxes from their enums and
 * clears both password boxes and the matching view model properties. While the user types, each
 * password box is copied into the view model by hand. The browse button picks a .tc path through a
 * save dialog, and a click on the add option calls ChangeAddToIC on the view model.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.IO;
using ObneVik.ViewModel.Wizards.Pages;

namespace ObneVik.View.DT10WizardPages
{
    /// <summary>
    /// Interaction logic for CreateTrueCryptImageView.xaml
    /// </summary>
    public partial class CreateTrueCryptImageView : UserControl
    {
        private CreateTrueCryptVM _dataContext
        {
            // The as operator yields null for any other DataContext type, while the handlers below
            // use direct casts that throw instead.
            get { return DataContext as CreateTrueCryptVM; }
        }

        public CreateTrueCryptImageView()
        {
            InitializeComponent();
            this.Loaded += OnLoaded;
        }

        private void OnLoaded(object sender, RoutedEventArgs routedEventArgs)
        {
            cmbSizeMeasurement.ItemsSource = Enum.GetValues(typeof(BaseApp.SizeMeasurement)).Cast<BaseApp.SizeMeasurement>();
            cmbMediaFS.ItemsSource = Enum.GetValues(typeof(BaseApp.HDDFS)).Cast<BaseApp.HDDFS>();

            // Clearing the boxes and the view model values on every load means a revisited page
            // neither shows nor keeps an earlier password.
            imagePasswordBox.Password = null;
            imageConfirmPasswordBox.Password = null;
            _dataContext.Password = null;
            _dataContext.PasswordConfirm = null;
        }

        private void browseButton_Click(object sender, RoutedEventArgs e)
        {
            Microsoft.Win32.SaveFileDialog saveFileDlg = new Microsoft.Win32.SaveFileDialog();

            string ext = ".tc";
            string filter = Localization.GetString(64591);
            // Gives a single-entry filter of the form "description (*.tc)|*.tc".
            saveFileDlg.Filter = filter + " (*" + ext + ")|*" + ext;
            FileInfo fi;
            try
            {
                // FileInfo throws on a null, empty or malformed ImagePath, and the catch then
                // proposes a default file name.
                fi = new FileInfo(((CreateTrueCryptVM)DataContext).ImagePath);            
                // The start folder is set only when it exists on disk.
                if (fi.Directory != null && fi.Directory.Exists)
                {
                    saveFileDlg.InitialDirectory = fi.Directory.FullName;
                }
                saveFileDlg.FileName = fi.Name;
            }
            catch (Exception)
            {
                saveFileDlg.FileName = "NewTrueCrypt.tc";
            }

            // The dialog keeps its default overwrite prompt, so choosing an existing file asks for
            // confirmation first.
            bool? result = saveFileDlg.ShowDialog();

            // Only a confirmed dialog writes the path back; cancelling leaves ImagePath as it was.
            if (result == true)
            {
                ((CreateTrueCryptVM)DataContext).ImagePath = saveFileDlg.FileName;
            }
        }

        /// <summary>
        /// Every left-button release toggles the option through ChangeAddToIC, so the view model,
        /// not this view, holds the state.
        /// </summary>
        private void AddToIC_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {

            ((CreateTrueCryptVM)DataContext).ChangeAddToIC();
            
        }

        /// <summary>
        /// PasswordBox.Password is not a dependency property and cannot be bound, so each change is
        /// pushed into the view model here.
        /// </summary>
        private void PasswordBox_PasswordChanged(object sender, RoutedEventArgs e)
        {
            ((CreateTrueCryptVM) DataContext).Password = imagePasswordBox.Password;
        }

        /// <summary>
        /// The confirmation box is mirrored the same way, leaving the comparison of the two values
        /// to the view model.
        /// </summary>
        private void PasswordBox_ConfirmPasswordChanged(object sender, RoutedEventArgs e)
        {
            ((CreateTrueCryptVM)DataContext).PasswordConfirm = imageConfirmPasswordBox.Password;
        }

    }
}
