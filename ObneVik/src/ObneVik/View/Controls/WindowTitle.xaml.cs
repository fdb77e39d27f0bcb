/*
 * Makes this control act as its window's title bar by handling mouse input on itself to move,
 * restore or resize the host window. A left-button press starts a drag move. A move while the
 * window is maximized first places the normal-size window under the pointer, sets it to normal,
 * and then drags it. A double click toggles between maximized and normal only when the host's
 * resize behaviour allows it. Every handler uses the host window that is looked up on load.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using ObneVik.Utils;
using JalraLia.NET.Common.Utils;
using ObneVik.Utils.AttachedBehaviours;

namespace ObneVik.View.Controls
{
    public partial class WindowTitle
    {
        public static DependencyProperty IcoVisibilityProperty = DependencyProperty.Register("IcoVisibility", typeof(Visibility), typeof(WindowTitle), new PropertyMetadata(Visibility.Visible));
        public Visibility IcoVisibility
        {
            get { return (Visibility)GetValue(IcoVisibilityProperty); }
            set { SetValue(IcoVisibilityProperty, value); }
        }

        /// <summary>
        /// This is set in OnLoaded and read by every mouse handler, so it is null until the control
        /// has loaded.
        /// </summary>
        private Window _hostWindow;

        public WindowTitle()
        {
            InitializeComponent();
            Loaded += OnLoaded;
        }

        private void OnLoaded(object sender, RoutedEventArgs routedEventArgs)
        {
            // The handlers are attached only after the host lookup, so none of them runs before
            // the host window reference is set.
            _hostWindow = Parent.FindParent<Window>();

            //First we need to listen to mousedown by the user to handle both individual clicks and dragging to a new state
            MouseDown -= Header_MouseLeftButtonDown;
            MouseDown += Header_MouseLeftButtonDown;
            //To handle dragging from maximized state we listen to the mouse move as well
            MouseMove -= Header_MouseMove;
            MouseMove += Header_MouseMove;
            //On double click the window state is also changed automatically  but this needs to be only when the window allows dynamic resizing
            MouseDoubleClick -= OnMouseDoubleClick;
            MouseDoubleClick += OnMouseDoubleClick;
        }

        private void OnMouseDoubleClick(object sender, MouseButtonEventArgs mouseButtonEventArgs)
        {
            if (CustomResizeBorderBehaviour.GetAllowResize(_hostWindow))
            {
                SwitchState();
            }
        }

        private void Header_MouseLeftButtonDown(object sender, MouseButtonEventArgs mouseButtonEventArgs)
        {
            //Here we just drag around the window
            if (mouseButtonEventArgs.LeftButton == MouseButtonState.Pressed)
            {
                // MouseDown fires for any button, but a drag move starts only when the left button
                // is held.
                _hostWindow.DragMove();
            }
        }

        private void Header_MouseMove(object sender, MouseEventArgs e)
        {
            //When the window is maximized we need to handle the case when it's dragged down from the header
            if (_hostWindow.WindowState == WindowState.Maximized && e.LeftButton == MouseButtonState.Pressed)
            {
                //First get the mouse position on the screen in device-independent units (because we drag the window relative to the mouse position)
                var screenPoint = PointToScreen(e.GetPosition(this));
                var source = PresentationSource.FromVisual(this);
                if (source != null && source.CompositionTarget != null)
                {
                    screenPoint = source.CompositionTarget.TransformFromDevice.Transform(screenPoint);
                }
                var pointToHost = screenPoint.X;

                //Get the width of the window when it is in normal state
                var restoredWidth = _hostWindow.RestoreBounds.Width;

                //Now we need to get the relative position of the mouse in the normalized window
                var restoredPoint = pointToHost - restoredWidth / 2;

                //Then we just arrange things so the window and the mouse are dragged correctly when in normal state
                if (restoredPoint < SystemParameters.VirtualScreenLeft)
                {
                    // The restored window is centred horizontally on the pointer's screen X.
                    // For example, X 200 with a restored width of 600 gives -100, which is
                    // clamped here to the virtual screen's left edge (0 when it starts at the origin).
                    restoredPoint = SystemParameters.VirtualScreenLeft;
                }
                else if (restoredPoint + restoredWidth > SystemParameters.VirtualScreenLeft + SystemParameters.VirtualScreenWidth)
                {
                    // With X 1800, a width of 600 and a 1920-wide virtual screen, the left edge
                    // would be 1500 and the right edge 2100, so the left edge is pulled back to
                    // 1320.
                    restoredPoint = SystemParameters.VirtualScreenLeft + SystemParameters.VirtualScreenWidth - restoredWidth;
                }

                _hostWindow.Left = restoredPoint;
                // Top is pinned to 0 so the restored window starts at the top edge before DragMove
                // takes over.
                _hostWindow.Top = 0;

                //We set the state to normal to stay in sync
                _hostWindow.WindowState = WindowState.Normal;

                //And now we make the drag for it to actually follow the user's cursor as if it were maximized
                _hostWindow.DragMove();
            }
        }

        //The window state changes back and forth from normal to maximized when double clicked
        private void SwitchState()
        {
            // Only Normal and Maximized are toggled, and a minimized window is left unchanged.
            switch (_hostWindow.WindowState)
            {
                case WindowState.Normal:
                    {
                        _hostWindow.WindowState = WindowState.Maximized;

                        break;
                    }
                case WindowState.Maximized:
                    {
                        _hostWindow.WindowState = WindowState.Normal;

                        break;
                    }
            }
        }
    }
}
