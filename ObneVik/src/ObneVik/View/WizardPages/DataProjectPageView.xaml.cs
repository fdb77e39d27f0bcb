using System.Windows.Controls;

namespace ObneVik.View.WizardPages
{
    /// <summary>
    /// Interaction logic for DataProjectPageView.xaml
    /// </summary>
    public partial class DataProjectPageView : UserControl
    {
        public DataProjectPageView()
        {
            // Builds the controls declared in the page's XAML.
            InitializeComponent();
        }
    }
}
