/*
 * Holds the catalog page's three lists as one lazily made instance. The image catalog is made and
 * loaded together with it, while the iSCSI and backup lists are made on first access. Switching
 * CurrentList hides the old list and shows the new one. Deselection and refresh reach only the
 * lists already made.
 */
using System.Runtime.InteropServices;
using JalraLia.NET.Common.Utils.Clases;
using ObneVik.ViewModel.ImageCatalog.Base;
using ObneVik.ViewModel.ImageCatalog.Items;

// The catalog tests reach ImageInfoModel, which the program declares internal.
[assembly: System.Runtime.CompilerServices.InternalsVisibleTo("ObneVik.Tests")]

namespace ObneVik.ViewModel.ImageCatalog
{
    /// <summary>
    /// The catalog page's lists: the image catalog, the iSCSI servers and the backup tasks, and the one shown.
    /// </summary>
    public class CatalogListViewModel : NotifyPropertyChangedObject
    {
        private static CatalogListViewModel _instance;
        private ISCSIListViewModel _iscsiCatalog;
        private BackupListViewModel _backupCatalog;
        private ListViewModel _currentList;

        public static CatalogListViewModel Instance => _instance ?? (_instance = new CatalogListViewModel());

        private CatalogListViewModel()
        {
            imageCatalogVM = new ICListViewModel();
            _currentList = imageCatalogVM;
            // A COM failure while loading is only traced, so the instance is still made and the
            // image list stays the current list.
            try
            {
                imageCatalogVM.LoadImageCatalog();
            }
            catch (COMException)
            {
                System.Diagnostics.Trace.WriteLine("The image catalog could not be read.");
            }
        }

        public ICListViewModel imageCatalogVM { get; }

        /// <summary>Made when first asked for: it starts threads that read the saved servers and watch the sessions.</summary>
        public ISCSIListViewModel iscsiCatalog => _iscsiCatalog ?? (_iscsiCatalog = new ISCSIListViewModel());

        public BackupListViewModel backupCatalog => _backupCatalog ?? (_backupCatalog = new BackupListViewModel());

        public ListViewModel CurrentList
        {
            get { return _currentList; }
            set
            {
                if (_currentList == value) return;
                // OnHide runs before the switch and OnShow after it, so the backup list, whose
                // OnShow refreshes, reads its tasks each time it is shown.
                _currentList?.OnHide();
                _currentList = value;
                _currentList?.OnShow();
                OnPropertyChanged("CurrentList");
            }
        }

        public void ShowImageCatalog()
        {
            CurrentList = imageCatalogVM;
        }

        public void ShowISCSIPage()
        {
            CurrentList = iscsiCatalog;
        }

        public void ShowBackupPage()
        {
            CurrentList = backupCatalog;
            ObneVik.Utils.EventAggregator.FireWizardChanged("IC");
        }

        public void DeselectListItems()
        {
            imageCatalogVM.DeSelectAll();
            // The fields are used here instead of the properties, so deselecting or refreshing
            // never creates the iSCSI or backup list.
            _backupCatalog?.DeSelectAll();
            _iscsiCatalog?.DeSelectAll();
        }

        public void Refresh()
        {
            imageCatalogVM.Refresh();
            _iscsiCatalog?.Refresh();
            _backupCatalog?.Refresh();
        }
    }
}
