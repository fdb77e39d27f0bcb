/*
 * Code-behind for the erase-disc page; its XAML binds the page model (device, erase type, speed), so
 * construction only loads that layout.
 */
using System.Windows.Controls;

namespace ObneVik.View.WizardPages
{
    /// <summary>
    /// Interaction logic for EraseDiscView.xaml
    /// </summary>
    public partial class EraseDiscView : UserControl
    {
        /// <summary>
        /// DT10 Wizard:Erase Disc page
        /// </summary>
        public EraseDiscView()
        {
            InitializeComponent();
        }
    }
}
