using System;
using System.Runtime.InteropServices;
using System.Windows;
using ObneVik.Preferences.ViewModel;

namespace ObneVik.Preferences
{
    /// <summary>
    /// The preferences: the pages of PrefWindowModel, one shown at a time. OK applies every page and closes.
    /// </summary>
    public partial class PreferencesWindow : Window
    {
        // The system's own captions of the OK (0) and Cancel (1) buttons.
        [DllImport("user32.dll")]
        private static extern IntPtr MB_GetString(uint id);

        private readonly PrefWindowModel _model;

        public PreferencesWindow(Window owner, int pageIndex = 0)
        {
            Owner = owner;
            InitializeComponent();
            _model = new PrefWindowModel();
            DataContext = _model;
            PageList.SelectedIndex = pageIndex;
            OkButton.Content = Marshal.PtrToStringUni(MB_GetString(0));
            CancelButton.Content = Marshal.PtrToStringUni(MB_GetString(1));
        }

        private void OkButton_Click(object sender, RoutedEventArgs e)
        {
            _model.Apply();
            if (!_model.IsOptionChanged)
            {
                DialogResult = true;
            }
        }
    }
}
