/*
 * Code-behind for a wizard page whose constructor only builds its XAML-defined layout through
 * InitializeComponent.
 */
using System.Windows.Controls;

namespace ObneVik.View.WizardPages
{
    /// <summary>
    /// Interaction logic for WriteBootImageToUSBView.xaml
    /// </summary>
    public partial class WriteBootImageToUSBView : UserControl
    {
        public WriteBootImageToUSBView()
        {
            InitializeComponent();
        }
    }
}
