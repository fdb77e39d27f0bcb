/*
 * Supplies the minimize, maximize/restore and close buttons of a custom window title bar and
 * carries out their clicks on whatever Window contains the control. The host window and the four
 * icon images are found once in the Loaded handler, and after that the control becomes its own
 * DataContext. The two maximize-button icon properties choose the maximize or restore pair from
 * the host's current state. A subscription to EventAggregator.OnWindowStateChanged raises
 * PropertyChanged for both properties, so bound images refresh after a state change. Three
 * Visibility dependency properties, all Visible by default, let a host hide individual buttons.
 */
using System.Windows;
using System.Windows.Media;
using ObneVik.Utils;
using JalraLia.NET.Common.Utils;

namespace ObneVik.View.Controls
{
    public partial class WindowHeaderButtons : System.ComponentModel.INotifyPropertyChanged
    {
        public static readonly DependencyProperty VisibilityMinimizeButtonProperty =
            DependencyProperty.Register("VisibilityMinimizeButton", typeof(Visibility), typeof(WindowHeaderButtons), new UIPropertyMetadata(Visibility.Visible));

        public static readonly DependencyProperty VisibilityMaximizeButtonProperty =
           DependencyProperty.Register("VisibilityMaximizeButton", typeof(Visibility), typeof(WindowHeaderButtons), new UIPropertyMetadata(Visibility.Visible));

        public static readonly DependencyProperty VisibilityCloseButtonProperty =
          DependencyProperty.Register("VisibilityCloseButton", typeof(Visibility), typeof(WindowHeaderButtons), new UIPropertyMetadata(Visibility.Visible));

        /// <summary>
        /// Found by walking up from this control in Loaded; the click handlers and the icon getters
        /// all read it, so they depend on Loaded having run first.
        /// </summary>
        private Window _hostWindow;
        private ImageSource _normalizeIcoDefault;
        private ImageSource _normalizeIcoHover;

        private ImageSource _maximizeIcoDefault;
        private ImageSource _maximizeIcoHover;

        public ImageSource MaximizeIcoDefault
        {
            get
            {
                // Only WindowState.Normal gives the maximize image; Maximized and also Minimized
                // give the restore image, in line with MaximizeNormalize, which maximizes only
                // from Normal.
                return _hostWindow.WindowState == WindowState.Normal ? _maximizeIcoDefault : _normalizeIcoDefault;   
            }
        }

        public ImageSource MaximizeIcoHover
        {
            get
            {
                return _hostWindow.WindowState == WindowState.Normal ? _maximizeIcoHover : _normalizeIcoHover;
            }
        }

        public WindowHeaderButtons()
        {
            InitializeComponent();

            Loaded += WindowHeaderButtons_Loaded;
            Unloaded += WindowHeaderButtons_Unloaded;
        }

        // The icon properties are computed and have no setter that could notify, so they are
        // announced by name here; the strings must match the property names exactly or bound
        // images will not update.
        private void EventAggregator_OnWindowStateChanged()
        {
            OnPropertyChanged("MaximizeIcoDefault");
            OnPropertyChanged("MaximizeIcoHover");
        }

        private void WindowHeaderButtons_Loaded(object sender, RoutedEventArgs e)
        {
            _hostWindow = VisualTreeHelperExt.FindParent<Window>(this);

            // TryFindResource searches application resources and returns null when the key is
            // absent, and the as cast also gives null for a resource of another type, so a missing
            // icon leaves that image empty instead of throwing.
            _normalizeIcoDefault = Application.Current.TryFindResource("IcoNormalizeDefault") as ImageSource;
            _normalizeIcoHover = Application.Current.TryFindResource("IcoNormalizeHover") as ImageSource;

            _maximizeIcoDefault = Application.Current.TryFindResource("IcoMaximizeDefault") as ImageSource;
            _maximizeIcoHover = Application.Current.TryFindResource("IcoMaximizeHover") as ImageSource;

            // Set only after the fields above are filled, so when bindings first read the icon
            // properties, the host window and the images are already in place.
            DataContext = this;

            EventAggregator.OnWindowStateChanged -= EventAggregator_OnWindowStateChanged;
            EventAggregator.OnWindowStateChanged += EventAggregator_OnWindowStateChanged;
        }

        private void WindowHeaderButtons_Unloaded(object sender, RoutedEventArgs e)
        {
            EventAggregator.OnWindowStateChanged -= EventAggregator_OnWindowStateChanged;
        }

        private void CloseButton_Click(object sender, RoutedEventArgs e)
        {
            // Close goes through the window's normal closing sequence, so Closing handlers on the
            // host can still cancel it.
            _hostWindow.Close();
        }

        private void MinimizeButton_Click(object sender, RoutedEventArgs e)
        {
            _hostWindow.WindowState = WindowState.Minimized;
        }

        private void MaximizeButton_Click(object sender, RoutedEventArgs e)
        {
            MaximizeNormalize();
        }

        private void MaximizeNormalize()
        {
            // Toggles between Maximized and Normal only; when the window is Minimized neither
            // branch matches and the click leaves the state unchanged.
            if (_hostWindow.WindowState == WindowState.Maximized)
            {
                _hostWindow.WindowState = WindowState.Normal;
            }
            else if (_hostWindow.WindowState == WindowState.Normal)
            {
                _hostWindow.WindowState = WindowState.Maximized;
            }
        }

        public Visibility VisibilityMinimizeButton
        {
            get { return (Visibility)GetValue(VisibilityMinimizeButtonProperty); }
            set { SetValue(VisibilityMinimizeButtonProperty, value); }
        }

        public Visibility VisibilityMaximizeButton
        {
            get { return (Visibility)GetValue(VisibilityMaximizeButtonProperty); }
            set { SetValue(VisibilityMaximizeButtonProperty, value); }
        }

        public Visibility VisibilityCloseButton
        {
            get { return (Visibility)GetValue(VisibilityCloseButtonProperty); }
            set { SetValue(VisibilityCloseButtonProperty, value); }
        }

        #region Implementation of INotifyPropertyChanged

        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Copying the delegate to a local before the null check means a handler removed on another
        /// thread between the check and the call cannot cause a null reference.
        /// </summary>
        public virtual void OnPropertyChanged(string propertyName)
        {
            var handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
            }
        }

        #endregion
    }
      
}
