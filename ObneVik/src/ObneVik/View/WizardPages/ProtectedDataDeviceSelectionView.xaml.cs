/*
 * Wizard page code-behind whose refresh button calls Refresh on the ProtectedDataDeviceSelectionVM
 * held in DataContext.
 */
using System.Windows;
using System.Windows.Controls;
using ObneVik.ViewModel.Wizards.Pages;

namespace ObneVik.View.WizardPages
{
    public partial class ProtectedDataDeviceSelectionView : UserControl
    {
        public ProtectedDataDeviceSelectionView()
        {
            InitializeComponent();
        }

        /// <summary>
        /// The cast throws if DataContext holds any other type.
        /// </summary>
        private void RefreshDevice_Click(object sender, RoutedEventArgs e)
        {
            ((ProtectedDataDeviceSelectionVM)DataContext).Refresh();
        }
    }
}
