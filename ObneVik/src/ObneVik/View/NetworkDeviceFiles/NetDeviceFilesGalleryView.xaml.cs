/*
 * Shows device files as a gallery: once the XAML is built it hands its listView and MainGrid to
 * the base class, which then tracks visible items and drag selection. Drag enter decides once
 * whether a drop is allowed, drag over repeats that decision, and drop sends the dropped local
 * file paths to the current category.
 */
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using ObneVik.ViewModel.NetworkDeviceFiles;
using ObneVik.ViewModel.NetworkDeviceFiles.Base;

namespace ObneVik.View.NetworkDeviceFiles
{
    /// <summary>
    /// Interaction logic for NetDeviceFilesGalleryView.xaml
    /// </summary>
    public partial class NetDeviceFilesGalleryView : BaseNetDeviceFilesListView {
        /// <summary>
        /// Effect chosen on drag enter and reused on every drag over, so the check runs once per
        /// drag.
        /// </summary>
        private DragDropEffects _currentDragDropEffects;

        public NetDeviceFilesGalleryView()
        {
            InitializeComponent();

            // Must follow InitializeComponent, since the named elements exist only after it.
            this.ListView = this.listView;
            this._listViewGrid = this.MainGrid;
        }
        
        /// <summary>
        /// Walks up the visual tree to the first element whose type is exactly T, not a subclass;
        /// returns null when none is found.
        /// </summary>
        private static DependencyObject VisualUpwardSearch<T>(DependencyObject source)
        {
            while (source != null && source.GetType() != typeof(T))
                source = System.Windows.Media.VisualTreeHelper.GetParent(source);

            return source;
        }

        #region Drag and Drop

        private void listView_DragEnter(object sender, DragEventArgs e)
        {
            _currentDragDropEffects = DragDropEffects.None;
            // Copy is offered only for file-drop lists, and never in the recycle category.
            if (((DataObject)e.Data).ContainsFileDropList()){
                if ((this.DataContext as NetDeviceCategory).Type != FileTransfer.eFSCategory.Recycle) {
                    _currentDragDropEffects = DragDropEffects.Copy;
                }
            }
            
            e.Effects = _currentDragDropEffects;
            e.Handled = true;
        }

        private void listView_Drop(object sender, DragEventArgs e)
        {
            if (e.Data is DataObject && ((DataObject)e.Data).ContainsFileDropList()) {
                var dropList = ((DataObject)e.Data).GetFileDropList();
                // An empty drop list sends nothing.
                if (dropList.Count > 0) {
                    var dropFiles = dropList.Cast<string>().ToArray();

                    (this.DataContext as NetDeviceCategory).SendFiles(dropFiles, null);
                }
            }
        }
        
        private void listView_DragOver(object sender, DragEventArgs e)
        {
            e.Effects = _currentDragDropEffects;
            e.Handled = true;
        }

        #endregion
    }
}
