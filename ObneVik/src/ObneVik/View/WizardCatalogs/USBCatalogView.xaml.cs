/*
 * Code-behind whose constructor only loads the XAML-defined content through InitializeComponent;
 * no logic lives here.
 */
namespace ObneVik.View.WizardCatalogs
{
    public partial class USBCatalogView : WizardCatalogBase
    {
        #region Dependency properties
        #endregion

        #region Properties
        public USBCatalogView()
        {
            InitializeComponent();
        }
        #endregion
    }
}
