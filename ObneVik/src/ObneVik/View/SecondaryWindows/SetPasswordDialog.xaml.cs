/*
 * Collects a password and its confirmation for an image. The two PasswordBox change handlers copy
 * each box into Password and ConfirmPassword, and OK checks those copies; Enter goes through the
 * same handler. An empty password needs a Yes to a localized question. A mismatch shows a stop
 * message and keeps the window open. Only a match sets WindowResult to OK and closes, after which
 * callers read Password.
 */
using JalraLia.NET.Common.Localization;
using JalraLia.NET.Common.View.SecondaryWindows.Base;
using JalraLia.NET.Common.View.SecondaryWindows.DTMessageBox;
using System.Windows;

namespace ObneVik.View.SecondaryWindows
{
    public partial class SetPasswordDialog : BaseSecondaryWindow
    {
        private string ConfirmPassword = "";
        public string Password = "";

        public SetPasswordDialog()
            : base()
        {
            InitializeComponent();
            imagePasswordBox.Focus();
            this.PreviewKeyDown += Window_KeyDown;
        }

        private void PasswordBox_PasswordChanged(object sender, RoutedEventArgs e)
        {
            Password = imagePasswordBox.Password;
        }

        private void PasswordBox_ConfirmPasswordChanged(object sender, RoutedEventArgs e)
        {
            ConfirmPassword = imageConfirmPasswordBox.Password;
        }

        // ! Properties

        public string ImagePath
        {
            // Both text blocks share one Grid cell, so setting a path hides the prompt and shows
            // the trimmed path in its place.
            set
            {
                PassBlockText.Visibility = Visibility.Hidden;
                ImagePathText.Visibility = Visibility.Visible;
                ImagePathText.Text = value;
            }
        }

        protected override void OkButton_Click(object sender, RoutedEventArgs e)
        {
            if (Password == "")
            {
                if (DTMessageBox.Show(DTLocalization.GetString(4512), MessageBoxButton.YesNo, MessageBoxImage.Question, null, false) == MessageBoxResult.No)
                {
                    return;
                }
            }
            // Runs after the empty check, so an accepted empty password still has to match an
            // empty confirmation.
            if (Password != ConfirmPassword)
            {
                DTMessageBox.Show(DTLocalization.GetString(4201), MessageBoxButton.OK, MessageBoxImage.Stop, null, false);
                return;
            }

            WindowResult = MessageBoxResult.OK;
            Close();
        }

        private void CloseButton_Click(object sender, RoutedEventArgs e)
        {
            WindowResult = MessageBoxResult.Cancel;
            Close();
        }

        private void Window_KeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            if (e.Key == System.Windows.Input.Key.Return)
            {
                // Marked handled so Enter stops here and does not also go on to the focused
                // control.
                e.Handled = true;
                OkButton_Click(this, null);
            }
        }

    }
}
