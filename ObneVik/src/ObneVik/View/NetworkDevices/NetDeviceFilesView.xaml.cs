/*
 * Shows the network device file list, bound to the shared NetDevicesListViewModel instance.
 * Mouse-wheel movement over the storages list is turned into horizontal scrolling of the enclosing
 * ScrollViewer, and right-button presses on the list are swallowed during the preview phase.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using ObneVik.ViewModel;
using ObneVik.ViewModel.ImageCatalog.Items;

namespace ObneVik.View.NetworkDevices
{
    public partial class NetDeviceFilesView : UserControl
    {
        public NetDeviceFilesView()
        {
            InitializeComponent();
            DataContext = ViewModel.NetworkDeviceFiles.NetDevicesListViewModel.Instance;
        }

        private void ScrollViewer_OnLoaded(object sender, RoutedEventArgs e)
        {
            // Passing true for handledEventsToo lets this handler still run when the list or one
            // of its children has already marked the wheel event handled.
            StoragesList.AddHandler(MouseWheelEvent, new RoutedEventHandler(ScrollHandler), true);
        }

        private void ScrollHandler(object sender, RoutedEventArgs e)                                          
        {                                                                                                    
            // Delta is positive when the wheel rolls away from the user, so subtracting it scrolls
            // left. For example, offset 300 with delta 120 gives 180.
            var delta = ((MouseWheelEventArgs)e).Delta;                                                    
            var horizontalOffset = ScrollViewer.HorizontalOffset;
            ScrollViewer.ScrollToHorizontalOffset(horizontalOffset - delta);
        }

        private void StoragesList_OnPreviewMouseRightButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Marking the tunneling preview as handled stops the right-button press from reaching
            // the list and its items.
            e.Handled = true;
        }
    }
}
