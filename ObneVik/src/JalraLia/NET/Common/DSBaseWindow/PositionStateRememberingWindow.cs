using System.Windows;

namespace JalraLia.NET.Common.DSBaseWindow
{
    /// <summary>
    /// A window that owns the dialogs opened over it.
    /// </summary>
    public class PositionStateRememberingWindow : Window
    {
        /// <summary>
        /// Releases a dialog that was created over this window but never shown.
        /// </summary>
        public void RemoveChildWindow(Window child)
        {
            if (child != null && child.Owner == this)
                child.Owner = null;
        }
    }
}
