/*
 * Empty UserControl subclass that the catalog views share as their common base.
 */
using System.Windows.Controls;

namespace ObneVik.View.WizardCatalogs
{
    public class WizardCatalogBase : UserControl
    {
        #region View Properties

        #endregion
        #region Constructor
        #endregion
    }
}
