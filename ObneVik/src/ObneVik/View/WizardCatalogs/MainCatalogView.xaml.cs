/*
 * The main catalog's WizardCatalogBase view; everything it shows is declared in its XAML, which
 * the constructor loads.
 */
namespace ObneVik.View.WizardCatalogs
{
    /// <summary>
    /// Interaction logic for MainCatalogView.xaml
    /// </summary>
    public partial class MainCatalogView : WizardCatalogBase
    {
        #region Dependency properties
        #endregion

        #region Properties
        public MainCatalogView()
        {
            InitializeComponent();
        }
        #endregion
    }
}
