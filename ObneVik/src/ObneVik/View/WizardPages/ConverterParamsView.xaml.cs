/*
 * Code-behind for the converter settings page; it only loads the XAML, which holds an
 * advanced-settings container and a format label.
 */
using System.Windows.Controls;

namespace ObneVik.View.WizardPages
{
    /// <summary>
    /// Interaction logic for ConverterParamsView.xaml
    /// </summary>
    public partial class ConverterParamsView : UserControl
    {
        /// <summary>
        /// DT10 Wizard:Converter Details page
        /// </summary>
        public ConverterParamsView()
        {
            InitializeComponent();
        }
    }
}
