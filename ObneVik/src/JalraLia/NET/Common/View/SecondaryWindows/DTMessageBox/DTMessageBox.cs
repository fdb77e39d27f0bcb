using System.Windows;

namespace JalraLia.NET.Common.View.SecondaryWindows.DTMessageBox
{
    /// <summary>
    /// Shows the program's message box (MessageBoxWithDoNotShowLogicBase without its check box)
    /// in the call forms the program uses, and answers the button the user chose.
    /// </summary>
    public static class DTMessageBox
    {
        public static MessageBoxResult Show(Window owner, string text, string caption, MessageBoxButton button, MessageBoxImage icon,
            string okText = null, bool okIsUacButton = false, int timeout = 0, MessageBoxResult defaultResult = MessageBoxResult.None, params string[] buttonTexts)
        {
            var box = new MessageBoxWithDoNotShowLogicBase(owner ?? Application.Current?.MainWindow, text, caption, button, icon, okText, okIsUacButton, timeout, defaultResult, buttonTexts);
            box.ShowDialog();
            return box.WindowResult;
        }

        public static MessageBoxResult Show(string text, string caption = null, MessageBoxButton button = MessageBoxButton.OK, MessageBoxImage icon = MessageBoxImage.None)
        {
            return Show(null, text, caption, button, icon);
        }

        public static MessageBoxResult Show(string text, MessageBoxButton button, MessageBoxImage icon = MessageBoxImage.None,
            string okText = null, bool okIsUacButton = false, MessageBoxResult defaultResult = MessageBoxResult.None)
        {
            return Show(null, text, null, button, icon, okText, okIsUacButton, 0, defaultResult);
        }

        public static MessageBoxResult Show(Window owner, string text, MessageBoxButton button, MessageBoxImage icon = MessageBoxImage.None, string okText = null)
        {
            return Show(owner, text, null, button, icon, okText);
        }

        public static MessageBoxResult Show(Window owner, string text, MessageBoxButton button, MessageBoxResult defaultResult)
        {
            return Show(owner, text, null, button, MessageBoxImage.None, null, false, 0, defaultResult);
        }

        public static MessageBoxResult Show(Window owner, string text, string caption, MessageBoxButton button = MessageBoxButton.OK)
        {
            return Show(owner, text, caption, button, MessageBoxImage.None);
        }

        /// <summary>
        /// Shows the box and returns at once; the choice is not waited for.
        /// </summary>
        public static void ShowNonBlocking(string text, MessageBoxButton button, MessageBoxImage icon)
        {
            new MessageBoxWithDoNotShowLogicBase(Application.Current?.MainWindow, text, null, button, icon, null).Show();
        }
    }
}
