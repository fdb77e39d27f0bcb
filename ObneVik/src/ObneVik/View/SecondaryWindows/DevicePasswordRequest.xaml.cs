/*
 * Asks the password of an image (the engine or a wizard page found it protected). OK leaves WindowResult OK and the
 * typed password in Password.
 */
using System.Windows;
using JalraLia.NET.Common.View.SecondaryWindows.Base;

namespace ObneVik.View.SecondaryWindows
{
    public partial class DevicePasswordRequest : BaseSecondaryWindow
    {
        public DevicePasswordRequest()
        {
            InitializeComponent();
            passwordBox.Focus();
        }

        public string Password
        {
            get { return passwordBox.Password; }
        }

        public string ImagePath
        {
            set { ImagePathText.Text = value; }
        }

        /// <summary>Asks over the main window; null when the dialog is not confirmed.</summary>
        public static string RequestPassword()
        {
            DevicePasswordRequest dialog = new DevicePasswordRequest { Owner = BaseApp.m_MainWnd };
            dialog.ShowDialog();
            return dialog.WindowResult == MessageBoxResult.OK ? dialog.Password : null;
        }
    }
}
