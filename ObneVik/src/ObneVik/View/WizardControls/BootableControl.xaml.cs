/*
 * Builds the control from its XAML markup and adds nothing beyond InitializeComponent.
 */
using System.Windows.Controls;

namespace ObneVik.View.WizardControls
{
    /// <summary>
    /// Interaction logic for BootableControl.xaml
    /// </summary>
    public partial class BootableControl : UserControl
    {
        public BootableControl()
        {
            InitializeComponent();
        }
    }
}
