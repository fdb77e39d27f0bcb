/*
 * Pairs the BurnImageView markup with its class; constructing it only loads that markup.
 */
using System.Windows.Controls;

namespace ObneVik.View.WizardPages
{
    /// <summary>
    /// BurnImageView.xaml 的交互逻辑
    /// </summary>
    public partial class BurnImageView : UserControl
    {
        public BurnImageView()
        {
            // Creates the elements declared in the markup, so this must run before they are used.
            InitializeComponent();
        }
    }
}
