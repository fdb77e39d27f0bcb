/*
 * View code-behind whose constructor only loads its XAML-defined layout through
 * InitializeComponent.
 */
namespace ObneVik.Preferences.View
{
    public partial class GeneralPageView
    {
        public GeneralPageView()
        {
            InitializeComponent();
        }
    }
}
