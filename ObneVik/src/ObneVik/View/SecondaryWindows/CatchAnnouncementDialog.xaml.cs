/*
 * Modal announcement window whose three buttons each open an app store page through the system's
 * default handler; the close button sets WindowResult to Cancel.
 */
using System.Diagnostics;
using System.Windows;
using JalraLia.NET.Common.Localization;
using JalraLia.NET.Common.View.SecondaryWindows.Base;

namespace ObneVik.View.SecondaryWindows
{
    /// <summary>
    /// Логика взаимодействия для CatchAnnouncementDialog.xaml
    /// </summary>
    public partial class CatchAnnouncementDialog : BaseSecondaryWindow
    {

        public CatchAnnouncementDialog()
        {
            InitializeComponent();
        }

        private void CloseButton_Click(object sender, RoutedEventArgs e)
        {
            WindowResult = MessageBoxResult.Cancel;
            Close();
        }

        private void GooglePlay_OnClick(object sender, RoutedEventArgs e)
        {
            // Process.Start can return null when no new process is started, which is why Dispose
            // is null-conditional; disposing only releases the process handle.
            Process.Start("https://play.google.com/store/apps/details?id=ANDROID_APP_ID_PLACEHOLDER")?.Dispose();
        }

        private void AppleStore_OnClick(object sender, RoutedEventArgs e)
        {
            Process.Start("https://itunes.apple.com/us/app/IOS_APP_ID_PLACEHOLDER")?.Dispose();
        }

        private void AndroidTV_Click(object sender, RoutedEventArgs e)
        {
            Process.Start("https://play.google.com/store/apps/details?id=ANDROID_TV_APP_ID_PLACEHOLDER")?.Dispose();
        }
    }
}
