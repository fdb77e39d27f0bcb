/*
 * A WizardCatalogBase view for the preferences catalog that adds nothing to its base;
 * InitializeComponent in the constructor loads its XAML layout.
 */
namespace ObneVik.View.WizardCatalogs
{
    /// <summary>
    /// Interaction logic for PreferencesCatalogView.xaml
    /// </summary>
    public partial class PreferencesCatalogView : WizardCatalogBase
    {
        #region Dependency properties
        #endregion

        #region Properties
        public PreferencesCatalogView()
        {
            InitializeComponent();
        }
        #endregion
    }
}
