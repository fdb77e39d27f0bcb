using System.Windows.Controls;

namespace ObneVik.View.WizardPages
{
    /// <summary>
    /// Interaction logic for CreateRAMDiscView.xaml
    /// </summary>
    public partial class CreateRAMDiscView : UserControl
    {
        public CreateRAMDiscView()
        {
            // Builds the controls declared in the page's XAML.
            InitializeComponent();
        }
    }
}
