/*
 * Shows a modal prompt that asks whether to retry, ignore all, or cancel for one item, and stores
 * the choice in Result. The static Show method builds the dialog inside
 * ThreadHelper.ExecuteInMainDispatcher, runs ShowDialog and returns the Result read after the
 * window closes. The Retry, Ignore All and Cancel handlers and the Escape key each set Result and
 * then close. Text and ItemDescription raise change notifications and are bound through
 * DataContext set to the dialog itself.
 */
using System.Windows;
using System.Windows.Input;
using JalraLia.NET.Common.Localization;
using JalraLia.NET.Common.Utils;
using JalraLia.NET.Common.View.SecondaryWindows.WaitDialog;
using ObneVik.View.SecondaryWindows;

namespace JalraLia.NET.Common.View.SecondaryWindows
{
    /// <summary>
    /// Interaction logic for RetrySkipDialog.xaml
    /// </summary>
    public partial class RetrySkipDialog : Base.BaseSecondaryWindow
    {
        /// <summary>
        /// Starts as NotDefined, so a close that passes through none of the handlers in this class
        /// returns that value.
        /// </summary>
        public RetrySkipResult Result;

        public string ItemDescription
        {
            get { return _itemDescription; }
            set
            {
                // Assigning the same string again raises no notification.
                if (_itemDescription == value)
                    return;

                _itemDescription = value;
                OnPropertyChanged("ItemDescription");
            }
        }

        public string Text
        {
            get { return _text; }
            set
            {
                if (_text == value)
                    return;

                _text = value;
                OnPropertyChanged("Text");
            }
        }

        private string _itemDescription;
        private string _text;


        private RetrySkipDialog(Window owner, string text, string itemDescription)
        {
            InitializeComponent();

            Result = RetrySkipResult.NotDefined;

            // Bindings resolve against the dialog's own Text and ItemDescription properties.
            DataContext = this;
            Owner = owner;
            Title = "DAEMON Tools Lite";

            Text = text;
            ItemDescription = itemDescription;

            // Focus is set after load so keyboard input starts on the Retry button.
            Loaded += (sender, args) => btnRetry.Focus();

            // The `as` cast yields null if the resource is missing or is not an ImageSource, which
            // leaves the icon empty.
            InformationIcon.Source = Application.Current.TryFindResource("IcoWarning") as
                                     System.Windows.Media.ImageSource;
        }


        /// <summary>
        /// The second argument, named title, becomes the dialog's Text; the window title is fixed
        /// in the constructor.
        /// </summary>
        public static RetrySkipResult Show(Window owner, string title, string itemDescription)
        {
            RetrySkipResult result = RetrySkipResult.NotDefined;

            // The local variable is captured by the closure, so the value assigned inside the
            // delegate is the one returned.
            ThreadHelper.ExecuteInMainDispatcher(() =>
            {
                RetrySkipDialog dlg = new RetrySkipDialog(owner, title, itemDescription);

                dlg.ShowDialog();

                result = dlg.Result;
            }, true);

            return result;
        }

        protected override void WindowKeyDown(object sender, KeyEventArgs e)
        {
            // Escape only closes when IsEscCloseEnabled is true, and it reports None, the same as
            // Cancel.
            if (e.Key == Key.Escape && IsEscCloseEnabled)
            {
                Result = RetrySkipResult.None;
                Close();
            }
        }

        private void RetryButton_Click(object sender, RoutedEventArgs e)
        {
            Result = RetrySkipResult.Retry;
            Close();
        }

        private void IgnoreAllButton_Click(object sender, RoutedEventArgs e)
        {
            Result = RetrySkipResult.IgnoreAll;
            Close();
        }

        protected override void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            Result = RetrySkipResult.None;
            Close();
        }
    }
}
