using System.Windows;
using System.Windows.Controls;
using ObneVik.ViewModel.ImageCatalog;

namespace ObneVik.View.ImageCatalog
{
    /// <summary>The catalog page: the image catalog, the iSCSI servers or the backup tasks, one at a time.</summary>
    public partial class DT10ImagesView : UserControl
    {
        public DT10ImagesView()
        {
            InitializeComponent();
            DataContext = CatalogListViewModel.Instance;
        }

        private void ImagesTab_Checked(object sender, RoutedEventArgs e)
        {
            CatalogListViewModel.Instance.ShowImageCatalog();
        }

        private void ISCSITab_Checked(object sender, RoutedEventArgs e)
        {
            CatalogListViewModel.Instance.ShowISCSIPage();
        }

        private void BackupTab_Checked(object sender, RoutedEventArgs e)
        {
            CatalogListViewModel.Instance.ShowBackupPage();
        }
    }
}
