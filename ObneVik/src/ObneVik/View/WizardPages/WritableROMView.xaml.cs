using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace ObneVik.View.WizardPages
{
    /// <summary>
    /// Interaction logic for WritableROMView.xaml
    /// </summary>
    public partial class WritableROMView : UserControl
    {
        public WritableROMView()
        {
            InitializeComponent();

            // Runs on every Loaded, so the list is rebuilt each time this page re-enters the
            // visual tree, not just once.
            this.Loaded += (sender, args) =>
            {
                // The combo box lists the WritableDiscType values.
                cmbTargetDiscType.ItemsSource = Enum.GetValues(typeof(DotNetCommon.Enums.WritableDiscType)).Cast<DotNetCommon.Enums.WritableDiscType>();
            };
        }
    }
}
