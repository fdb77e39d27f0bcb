using System.Windows;
using System.Windows.Controls;
using ObneVik.ViewModel.ImageCatalog.Items;

namespace ObneVik.View.ImageCatalog
{
    /// <summary>The image catalog's page: its buttons, its list and the list's context menu (ICItemCM).</summary>
    public partial class DT10ICLayoutView : UserControl
    {
        public DT10ICLayoutView()
        {
            InitializeComponent();
        }

        /// <summary>Shows the folder above the one shown.</summary>
        private void Up_Click(object sender, RoutedEventArgs e)
        {
            ICListViewModel model = DataContext as ICListViewModel;
            if (model?.ParentItemsModel?.Parent != null)
                model.UpdateListView(model.ParentItemsModel.Parent);
        }
    }
}
