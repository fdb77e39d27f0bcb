using System.Windows.Controls;

namespace ObneVik.View.WizardPages
{
    /// <summary>The emulation page of the add-drive and advanced-mount wizards (AdvancedMountEmuTypeVM).</summary>
    public partial class AdvancedMountEmuTypeView : UserControl
    {
        public AdvancedMountEmuTypeView()
        {
            InitializeComponent();
        }
    }
}
