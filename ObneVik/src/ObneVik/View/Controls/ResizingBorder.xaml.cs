/*
 * Lets a border resize or drag the window it is given through a WindowResizer. Setting HostWindow
 * builds a new resizer for that window. The mouse handlers then pass the hovered or pressed
 * element to it. Cursor changes and resizing are skipped while the window's attached AllowResize
 * flag is false. Resetting the cursor and dragging always go through.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using ObneVik.Utils.AttachedBehaviours;

namespace ObneVik.View.Controls
{
    /// <summary>
    /// Control for black border (resizing window)
    /// </summary>
    public partial class ResizingBorder
    {
        /// <summary>
        /// Stays null until HostWindow is set, so every handler below needs HostWindow assigned
        /// first.
        /// </summary>
        private WindowResizer _windowResizer;

        public static readonly DependencyProperty HostWindowProperty = 
            DependencyProperty.Register("HostWindow", typeof(Window), typeof(ResizingBorder), new PropertyMetadata(null, PropertyChangedCallback));

        /// <summary>
        /// Runs on every HostWindow change, replacing the resizer so it always targets the current
        /// window.
        /// </summary>
        private static void PropertyChangedCallback(DependencyObject dependencyObject, DependencyPropertyChangedEventArgs dependencyPropertyChangedEventArgs)
        {
            (dependencyObject as ResizingBorder)._windowResizer = new WindowResizer((dependencyObject as ResizingBorder).HostWindow);
        }

        public Window HostWindow
        {
            get { return (Window)GetValue(HostWindowProperty); }
            set { SetValue(HostWindowProperty, value); }
        }

        public ResizingBorder()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Passes the element under the mouse so the resizer can pick the cursor for that edge.
        /// </summary>
        private void DisplayResizeCursor(object sender, MouseEventArgs e)
        {
            //If window in maximize mode when you can't resize him
            if (!CustomResizeBorderBehaviour.GetAllowResize(HostWindow))
                return;

            _windowResizer.displayResizeCursor(sender);
        }

        private void ResetCursor(object sender, MouseEventArgs e)
        {
            // Not gated by AllowResize, so a cursor set before the flag turned off is still
            // cleared.
            _windowResizer.resetCursor();
        }

        private void Resize(object sender, MouseButtonEventArgs e)
        {
            //If window in maximize mode when you can't resize him
            if (!CustomResizeBorderBehaviour.GetAllowResize(HostWindow))
                return;

            // The pressed element tells the resizer which edge or corner to resize from.
            _windowResizer.resizeWindow(sender);
        }

        /// <summary>
        /// Drag window for move
        /// </summary>
        private void Drag(object sender, MouseButtonEventArgs e)
        {
            // Dragging ignores AllowResize, so the window can still be moved while resizing is
            // off.
            _windowResizer.dragWindow();
        }
    }
}
