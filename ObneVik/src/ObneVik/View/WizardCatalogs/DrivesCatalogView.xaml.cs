/*
 * A wizard catalog view with no logic of its own; its constructor builds the layout declared in
 * its XAML.
 */
namespace ObneVik.View.WizardCatalogs
{
    /// <summary>
    /// Interaction logic for DrivesCatalogView.xaml
    /// </summary>
    public partial class DrivesCatalogView : WizardCatalogBase
    {
        #region Dependency properties
        #endregion

        #region Properties
        public DrivesCatalogView()
        {
            InitializeComponent();
        }
        #endregion
    }
}
