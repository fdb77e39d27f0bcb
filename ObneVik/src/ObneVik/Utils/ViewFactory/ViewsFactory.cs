/*
 * Gives static access to five image-catalog views. Each property creates its view on first access
 * and returns that same instance on every later access, so all callers share one view object and
 * its state.
 */
using System.Windows;
using ObneVik.View.ImageCatalog;

namespace ObneVik.Utils.ViewFactory
{
    public static class ViewsFactory
    {
        private static DT10ICLayoutView _dt10ICLayoutView;
        /// <summary>
        /// The null-coalescing assignment creates the view only when the field is still null.
        /// </summary>
        public static DT10ICLayoutView DT10ICLayoutViewSingleton
        {
            get { return _dt10ICLayoutView ?? (_dt10ICLayoutView = new DT10ICLayoutView()); }
        }

        private static ICItemListView _icItemListView;
        public static ICItemListView ICItemListViewSingleton
        {
            get { return _icItemListView ?? (_icItemListView = new ICItemListView()); }
        }

        private static ICItemListBox _icItemListBox;
        public static ICItemListBox ICItemListBoxSingleton
        {
            get { return _icItemListBox ?? (_icItemListBox = new ICItemListBox()); }
        }

        private static DT10ISCSIItemListView _dt10IscsiItemListView;
        public static DT10ISCSIItemListView Dt10IscsiItemListViewSingleton
        {
            get { return _dt10IscsiItemListView ?? (_dt10IscsiItemListView = new DT10ISCSIItemListView()); }
        }

        private static DT10FilesBackupItemListView _dt10BackupItemListView;
        public static DT10FilesBackupItemListView Dt10BackupItemListViewSingleton
        {
            get { return _dt10BackupItemListView ?? (_dt10BackupItemListView = new DT10FilesBackupItemListView()); }
        }
    }
}
