using System.Windows.Controls;

namespace ObneVik.View.WizardPages
{
    /// <summary>
    /// Interaction logic for ProtectUSBView.xaml
    /// </summary>
    public partial class ProtectUSBView : UserControl
    {
        public ProtectUSBView()
        {
            // Builds the controls declared in the page's XAML.
            InitializeComponent();
        }
    }
}
