using System.Windows;
using System.Windows.Controls;
using ObneVik.ViewModel.ImageCatalog;
using ObneVik.ViewModel.ImageCatalog.Base;
using ObneVik.ViewModel.ImageCatalog.Items;

namespace ObneVik.View.ImageCatalog
{
    /// <summary>The catalog page: the image catalog, the iSCSI servers or the backup tasks, one at a time.</summary>
    public partial class DT10ImagesView : UserControl
    {
        public DT10ImagesView()
        {
            InitializeComponent();
            DataContext = CatalogListViewModel.Instance;
            // The tabs follow the list shown, also when a wizard shows one (the backup wizard its tasks).
            CatalogListViewModel.Instance.PropertyChanged += (s, e) =>
            {
                if (e.PropertyName == "CurrentList")
                    ShowTab();
            };
            // The list shown reads its items again each time the page comes back.
            IsVisibleChanged += (s, e) =>
            {
                if ((bool)e.NewValue)
                    CatalogListViewModel.Instance.CurrentList?.OnShow();
            };
        }

        private void ShowTab()
        {
            ListViewModel list = CatalogListViewModel.Instance.CurrentList;
            (list is ISCSIListViewModel ? ISCSITab : list is BackupListViewModel ? BackupTab : ImagesTab).IsChecked = true;
        }

        private void ImagesTab_Click(object sender, RoutedEventArgs e)
        {
            CatalogListViewModel.Instance.ShowImageCatalog();
        }

        private void ISCSITab_Click(object sender, RoutedEventArgs e)
        {
            CatalogListViewModel.Instance.ShowISCSIPage();
        }

        private void BackupTab_Click(object sender, RoutedEventArgs e)
        {
            CatalogListViewModel.Instance.ShowBackupPage();
        }
    }
}
