using System.Windows.Controls;

namespace ObneVik.View.WizardControls
{
    /// <summary>The main window's wizard panel; its DataContext is the main window's view model.</summary>
    public partial class WizardContainer : UserControl
    {
        public WizardContainer()
        {
            InitializeComponent();
        }
    }
}
