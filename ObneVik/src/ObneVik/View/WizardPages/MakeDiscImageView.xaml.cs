/*
 * Code-behind for the disc-image settings page; it only loads the XAML with format, retry, profile
 * and subchannel labels.
 */
using System.Windows.Controls;

namespace ObneVik.View.WizardPages
{
    /// <summary>
    /// Interaction logic for MakeDiscImageView.xaml
    /// </summary>
    public partial class MakeDiscImageView : UserControl
    {
        public MakeDiscImageView()
        {
            InitializeComponent();
        }

    }
}
