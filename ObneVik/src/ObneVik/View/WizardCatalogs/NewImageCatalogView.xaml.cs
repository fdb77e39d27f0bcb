/*
 * Code-behind that only builds its XAML-defined content through InitializeComponent; layout and
 * bindings live entirely in the markup.
 */
namespace ObneVik.View.WizardCatalogs
{
    /// <summary>
    /// Interaction logic for NewImageCatalogView.xaml
    /// </summary>
    public partial class NewImageCatalogView : WizardCatalogBase
    {
        #region Dependency properties
        #endregion

        #region Properties
        public NewImageCatalogView()
        {
            InitializeComponent();
        }
        #endregion
    }
}
