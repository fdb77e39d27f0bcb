/*
 * Code-behind part of the view; its constructor only loads the XAML-defined content via
 * InitializeComponent.
 */
namespace ObneVik.View.WizardCatalogs
{
    public partial class VirtualHDDCatalogView
    {
        #region Dependency properties
        #endregion

        #region Properties
        public VirtualHDDCatalogView()
        {
            InitializeComponent();
        }
        #endregion
    }
}
