using System.Windows;
using System.Windows.Controls;
using ObneVik.Models;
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
