/*
 * Code-behind for the wizard operation description control; its constructor only loads the
 * control's XAML-defined content.
 */
using System.Windows.Controls;
using System.Windows.Input;

namespace ObneVik.View.Controls.WizardOperationDescription
{
    public partial class WizardOperationDesc : UserControl
    {
        public WizardOperationDesc()
        {
            InitializeComponent();
        }

        private void TextBlock_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
        }
    }
}
