using System;
using System.Windows;
using System.Windows.Controls;
using JalraLia.NET.Common.Utils;
using JalraLia.NET.Common.View.SecondaryWindows.Base;

namespace JalraLia.NET.Common.View.SecondaryWindows.WaitDialog
{
    /// <summary>
    /// A "please wait" window shown while the caller works on; one at a time. With a cancel
    /// action it has a button (captioned with the second text) that sets CancelationPending and
    /// runs the action; without one the second text is shown under the first.
    /// </summary>
    public class WaitDialog : BaseSecondaryWindow
    {
        public static WaitDialog LastWaitDialog { get; private set; }

        public static bool CancelationPending { get; set; }

        private WaitDialog(string text, string secondText, Action cancelAction)
        {
            IsEscCloseEnabled = false;
            SizeToContent = SizeToContent.WidthAndHeight;
            ResizeMode = ResizeMode.NoResize;
            WindowStyle = WindowStyle.ToolWindow;
            Window owner = Application.Current?.MainWindow;
            if (owner != null && owner.IsVisible)
                Owner = owner;
            WindowStartupLocation = Owner != null ? WindowStartupLocation.CenterOwner : WindowStartupLocation.CenterScreen;

            var body = new StackPanel { Margin = new Thickness(16), MinWidth = 250 };
            body.Children.Add(new TextBlock { Text = text ?? string.Empty, TextWrapping = TextWrapping.Wrap });
            body.Children.Add(new ProgressBar { IsIndeterminate = true, Height = 12, Margin = new Thickness(0, 8, 0, 0) });
            if (cancelAction != null)
            {
                var cancel = new Button { Content = secondText, MinWidth = 80, HorizontalAlignment = HorizontalAlignment.Right, Margin = new Thickness(0, 12, 0, 0) };
                cancel.Click += (s, e) =>
                {
                    CancelationPending = true;
                    cancel.IsEnabled = false;
                    cancelAction();
                };
                body.Children.Add(cancel);
            }
            else if (!string.IsNullOrEmpty(secondText))
            {
                body.Children.Add(new TextBlock { Text = secondText, TextWrapping = TextWrapping.Wrap, Margin = new Thickness(0, 8, 0, 0) });
            }
            Content = body;
        }

        /// <summary>
        /// Hides the dialog while another window needs the front, and shows it again.
        /// </summary>
        public bool DialogShouldBeShown
        {
            get { return Visibility == Visibility.Visible; }
            set { Visibility = value ? Visibility.Visible : Visibility.Hidden; }
        }

        /// <summary>
        /// Shows the dialog (replacing one already shown) and returns at once. The two flags and
        /// the last argument of the longer call forms select nothing in this plain dialog.
        /// </summary>
        public static void ShowDialogStatic(string text = null, string secondText = null, Action cancelAction = null,
            bool option1 = false, bool option2 = false, object option3 = null)
        {
            ThreadHelper.ExecuteInMainDispatcher(() =>
            {
                CloseLast();
                CancelationPending = false;
                LastWaitDialog = new WaitDialog(text, secondText, cancelAction);
                LastWaitDialog.Show();
            }, true);
        }

        public static void TryCloseWaitDialog()
        {
            ThreadHelper.ExecuteInMainDispatcher(CloseLast, true);
        }

        private static void CloseLast()
        {
            WaitDialog dialog = LastWaitDialog;
            LastWaitDialog = null;
            dialog?.Close();
        }
    }
}
