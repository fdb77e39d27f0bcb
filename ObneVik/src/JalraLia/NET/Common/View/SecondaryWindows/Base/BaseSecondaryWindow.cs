using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Input;

namespace JalraLia.NET.Common.View.SecondaryWindows.Base
{
    /// <summary>
    /// A dialog window: its buttons close it with their result in WindowResult, and Esc closes it
    /// as Cancel while IsEscCloseEnabled.
    /// </summary>
    public class BaseSecondaryWindow : Window, INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        public BaseSecondaryWindow()
        {
            IsEscCloseEnabled = true;
            WindowResult = MessageBoxResult.None;
            KeyDown += WindowKeyDown;
        }

        public MessageBoxResult WindowResult { get; set; }

        public bool IsEscCloseEnabled { get; set; }

        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        protected virtual void WindowKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Escape && IsEscCloseEnabled)
                CloseWithResult(MessageBoxResult.Cancel);
        }

        protected virtual void OkButton_Click(object sender, RoutedEventArgs e)
        {
            CloseWithResult(MessageBoxResult.OK);
        }

        protected virtual void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            CloseWithResult(MessageBoxResult.Cancel);
        }

        protected virtual void YesButton_Click(object sender, RoutedEventArgs e)
        {
            CloseWithResult(MessageBoxResult.Yes);
        }

        protected virtual void NoButton_Click(object sender, RoutedEventArgs e)
        {
            CloseWithResult(MessageBoxResult.No);
        }

        protected void CloseWithResult(MessageBoxResult result)
        {
            WindowResult = result;
            Close();
        }
    }
}
