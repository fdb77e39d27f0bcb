/*
 * Code-behind for a wizard error display of an image and text; it only loads its markup.
 */
using System.Windows.Controls;

namespace ObneVik.View.Controls
{
    //===============================================================
    /// <summary>
    /// Image and text holder for wizard error.
    /// </summary>
    //===============================================================
    public partial class WizardErrorHolder : UserControl
    {
        public WizardErrorHolder()
        {
            InitializeComponent();
        }
    }
}
