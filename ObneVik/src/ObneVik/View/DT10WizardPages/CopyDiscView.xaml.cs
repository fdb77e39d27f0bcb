/*
 * Code-behind for the copy-disc page that forwards device refreshes to the CopyDiscVM in
 * DataContext and lets the user move the image file to another folder.
 */
using ObneVik.Utils;
using ObneVik.ViewModel.Wizards.Pages;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Shapes;

namespace ObneVik.View.DT10WizardPages
{
    /// <summary>
    /// Interaction logic for CopyDiscView.xaml
    /// </summary>
    public partial class CopyDiscView : System.Windows.Controls.UserControl
    {
        public CopyDiscView()
        {
            InitializeComponent();
        }        

        private void browseButton_Click(object sender, RoutedEventArgs e)
        {
            System.Windows.Forms.FolderBrowserDialog folderDialog = new System.Windows.Forms.FolderBrowserDialog();

            if (folderDialog.ShowDialog() == System.Windows.Forms.DialogResult.OK) {

                var vm = (CopyDiscVM)this.DataContext;
                // Only the file name of the current image path is kept, and the folder part is
                // replaced by the chosen one.
                var fileName = System.IO.Path.GetFileName(vm.ImagePath);

                // A drive root such as C:\ already ends in a separator, so it is not added twice:
                // with disc.iso, C:\ gives C:\disc.iso and C:\Images gives C:\Images\disc.iso.
                if (folderDialog.SelectedPath.Substring(folderDialog.SelectedPath.Length - 1) == "\\") {
                    vm.ImagePath = folderDialog.SelectedPath + fileName;
                }
                else
                {
                    vm.ImagePath = folderDialog.SelectedPath + "\\" + fileName;
                }
            }
            folderDialog.Dispose();
        }

        /// <summary>
        /// Both refresh buttons in the layout use this handler, so either one refreshes all
        /// devices.
        /// </summary>
        private void RefreshDevice_Click(object sender, RoutedEventArgs e)
        {
            ((CopyDiscVM)this.DataContext).RefreshAllDevices();
        }
    }
}
