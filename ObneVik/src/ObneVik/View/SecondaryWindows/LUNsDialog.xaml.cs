/*
 * Collects a login and password, then either accepts them or asks the ISCSIItem in DataContext to
 * reload its LUN list. DataContext is not set here, so the caller must assign an ISCSIItem before
 * the buttons are used. OK and Refresh run the same credential check when IsAuthorizationNeeded is
 * true. If the login is empty and a password is typed, the click is silently ignored. If a login
 * is given, the password must be 12 to 16 characters long, otherwise an error box appears.
 * Clicking a LUN flips its checked state.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using JalraLia.NET.Common.Localization;
using JalraLia.NET.Common.View.SecondaryWindows;
using JalraLia.NET.Common.View.SecondaryWindows.Base;
using JalraLia.NET.Common.View.SecondaryWindows.DTMessageBox;
using ObneVik.ViewModel.ImageCatalog.Items;

namespace ObneVik.View.SecondaryWindows
{
    public partial class LUNsDialog : BaseSecondaryWindow
    {
        /// <summary>
        /// Values go through the properties, which write straight into the text boxes, so this has
        /// to follow InitializeComponent.
        /// </summary>
        public LUNsDialog(string userName, string password)
        {
            InitializeComponent();

            Login = userName;
            Password = password;

            Loaded += (sender, args) => OkButton.Focus();
        }

        /// <summary>
        /// Login and Password have no backing field; they read and write the controls directly.
        /// </summary>
        public string Login
        {
            get { return tbUserName.Text; }
            set 
            {
                if (value == tbUserName.Text)
                    return;

                tbUserName.Text = value;
            }
        }

        public string Password
        {
            get { return tbPassword.Password; }
            set 
            {
                if (value == tbPassword.Password)
                    return;

                tbPassword.Password = value;
            }
        }

        private void CloseButton_Click(object sender, RoutedEventArgs e)
        {
            WindowResult = MessageBoxResult.Cancel;
            Close();
        }

        /// <summary>
        /// Example with authorization needed: login "" and password "abc" returns without feedback;
        /// login "user" with an 11-character password shows the error; a 12-character password
        /// closes with OK. With no authorization needed, both checks are skipped.
        /// </summary>
        protected override void OkButton_Click(object sender, RoutedEventArgs e)
        {
            if ((DataContext as ISCSIItem).IsAuthorizationNeeded
                && (Login == "" && Password != null && Password.Length > 0)) { return; }

            if ((DataContext as ISCSIItem).IsAuthorizationNeeded && Login != "")
            {
                if (Password.Length < 12 || Password.Length > 16)
                {
                    DTMessageBox.Show(DTLiteUltraBaseApp.m_MainWnd,
                        DTLocalization.GetString(4587), 
                        MessageBoxButton.OK, MessageBoxImage.Error);
                    return;
                }
            }

            WindowResult = MessageBoxResult.OK;
            Close();
        }

        private void tbUserName_TextChanged(object sender, TextChangedEventArgs e)
        {

        }

        private void RefreshTargets_Click(object sender, RoutedEventArgs e)
        {
            if ((DataContext as ISCSIItem).IsAuthorizationNeeded
                && (Login == "" && Password != null && Password.Length > 0)) { return; }
            
            if ((DataContext as ISCSIItem).IsAuthorizationNeeded && Login != "")
            {
                if (Password.Length < 12 || Password.Length > 16)
                {
                    DTMessageBox.Show(DTLiteUltraBaseApp.m_MainWnd,
                        DTLocalization.GetString(4587),
                        MessageBoxButton.OK, MessageBoxImage.Error);
                    return;
                }
            }

            // Credentials are passed only when authorization is needed; otherwise the
            // parameterless overload is used.
            if ((DataContext as ISCSIItem).IsAuthorizationNeeded)
                (DataContext as ISCSIItem).GetLUNs(Login, Password, true, true);
            else
                (DataContext as ISCSIItem).GetLUNs();
        }

        /// <summary>
        /// Acts on SelectedLUNItem rather than on the sender; when nothing is selected the click
        /// does nothing.
        /// </summary>
        private void LUN_OnMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            var item = (this.DataContext as ISCSIItem).SelectedLUNItem;

            if (item != null)
            {
                item.IsChecked = !item.IsChecked;
            }
        }
    }
}
