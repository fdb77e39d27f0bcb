/*
 * Code-behind for a wizard page view that does nothing beyond loading its XAML content.
 */
using System.Windows;
using System.Windows.Controls;
using ObneVik.ViewModel.Wizards;

namespace ObneVik.View.WizardPages
{
    public partial class BootablePropertiesPageView : UserControl
    {
        public BootablePropertiesPageView()
        {
            InitializeComponent();
        }
    }
}
