/*
 * Code-behind whose only work is building the view from its XAML markup through
 * InitializeComponent, on the WizardCatalogBase control.
 */
namespace ObneVik.View.WizardCatalogs
{
    /// <summary>
    /// Interaction logic for DiscBurnCatalogView.xaml
    /// </summary>
    public partial class DiscBurnCatalogView : WizardCatalogBase
    {
        #region Dependency properties
        #endregion

        #region Properties
        public DiscBurnCatalogView()
        {
            InitializeComponent();
        }
        #endregion
    }
}
