/*
 * Wizard page code-behind whose refresh button calls RefreshDevices on the
 * DataAudioDeviceSelectionVM held in DataContext.
 */
using System.Windows;
using System.Windows.Controls;
using ObneVik.Utils;
using ObneVik.ViewModel.Wizards.Pages;

namespace ObneVik.View.WizardPages
{
    public partial class DataDevicePageView : UserControl
    {
        public DataDevicePageView()
        {
            InitializeComponent();
        }

        /// <summary>
        /// The cast throws if DataContext holds any other type.
        /// </summary>
        private void RefreshDevice_Click(object sender, RoutedEventArgs e)
        {
            ((DataAudioDeviceSelectionVM)this.DataContext).RefreshDevices();
        }
    }
}
