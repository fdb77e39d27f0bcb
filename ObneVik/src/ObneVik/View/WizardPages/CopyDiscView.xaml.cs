/*
 * Code-behind for the disc copy settings page, where the refresh buttons beside the source and
 * target drive labels share one click handler.
 */
using System.Windows;
using System.Windows.Controls;

namespace ObneVik.View.WizardPages
{
    /// <summary>
    /// Interaction logic for CopyDiscView.xaml
    /// </summary>
    public partial class CopyDiscView : UserControl
    {

        public CopyDiscView()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Needs DataContext to be a CopyDiscVM, or the cast throws; either button refreshes all
        /// devices.
        /// </summary>
        private void RefreshDevice_Click(object sender, RoutedEventArgs e)
        {
            ((CopyDiscVM)DataContext).RefreshAllDevices();
        }
    }
}
