/*
 * Asks the user a Yes/No question about the computer name passed in, and returns the button they
 * chose. The static Show creates the window with its owner, runs it modally through the main
 * dispatcher and returns its WindowResult. The result starts as No, so Escape or any close other
 * than Yes gives No.
 */
using JalraLia.NET.Common.Utils;
using JalraLia.NET.Common.View.SecondaryWindows.Base;
using System.Windows;
using System.Windows.Input;
using KeyEventArgs = System.Windows.Input.KeyEventArgs;

namespace ObneVik.View.SecondaryWindows
{
    public partial class ISCIOfflineServerAdd : BaseSecondaryWindow
    {
        #region Private backing fields
        private string _computerName;
        #endregion

        #region Properties
        #region Public
        public string ComputerName
        {
            get { return _computerName; }
            set
            {
                if (_computerName == value)
                    return;

                _computerName = value;
                OnPropertyChanged(nameof(ComputerName));
            }
        }
        #endregion
        #endregion

        #region CTR
        private ISCIOfflineServerAdd(Window owner, string computerName)
        {
            InitializeComponent();
            // The default is No, so closing the window without pressing a button counts as a
            // refusal.
            WindowResult = MessageBoxResult.No;

            // The window is its own data context, so the XAML bindings read ComputerName, and the
            // setter raises change notice for it.
            DataContext = this;
            Owner = owner;

            ComputerName = computerName;
            // Once loaded, the Yes button gets keyboard focus.
            Loaded += (sender, args) =>
            {
                btnYes.Focus();
            };
        }
        #endregion

        #region Methods
        public static MessageBoxResult Show(string itemDescription, Window owner = null)
        {
            MessageBoxResult result = MessageBoxResult.None;
            if (owner == null)
            {
                // With no owner given, the main application window is used.
                owner = DTLiteUltraBaseApp.m_MainWnd;
            }
            ThreadHelper.ExecuteInMainDispatcher(() =>
            {
                var viewModel = new ISCIOfflineServerAdd(owner, itemDescription);
                viewModel.ShowDialog();
                // The result is copied out of the closure after ShowDialog returns.
                result = viewModel.WindowResult;
            }, true);
            return result;
        }
        #endregion

        #region Event handlers
        protected override void WindowKeyDown(object sender, KeyEventArgs e)
        {
            // Escape closes the window only when the base class allows closing with Esc.
            if (e.Key == Key.Escape && IsEscCloseEnabled)
            {
                WindowResult = MessageBoxResult.No;
                Close();
            }
        }

        protected override void YesButton_Click(object sender, RoutedEventArgs e)
        {
            WindowResult = MessageBoxResult.Yes;
            Close();
        }

        protected override void NoButton_Click(object sender, RoutedEventArgs e)
        {
            WindowResult = MessageBoxResult.No;
            Close();
        }
        #endregion
    }
}
