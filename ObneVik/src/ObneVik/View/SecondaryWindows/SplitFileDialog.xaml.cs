/*
 * Asks for a split volume size in a DigitBox and returns it through SplitSize. OK and Enter both
 * parse the text, store the result in SplitSize and close only when it is at least 100. Smaller
 * values show a localized stop message and leave the window open. Setting SplitSize before showing
 * the dialog pre-fills the box.
 */
using JalraLia.NET.Common.Localization;
using JalraLia.NET.Common.View.SecondaryWindows.Base;
using JalraLia.NET.Common.View.SecondaryWindows.DTMessageBox;
using System.Windows;
using System.Windows.Input;

namespace ObneVik.View.SecondaryWindows
{
    public partial class SplitFileDialog : BaseSecondaryWindow
    {
        private uint _splitSize;

        public SplitFileDialog()
            : base()
        {
            InitializeComponent();
            this.tbVolumeSize?.Focus();
            this.PreviewKeyDown += Window_KeyDown;
        }

        public uint SplitSize
        {
            get
            {
                return _splitSize;
            }
            set
            {
                // An unchanged value skips the write-back, so the box keeps its text exactly as
                // typed.
                if (_splitSize == value)
                {
                    return;
                }
                _splitSize = value;
                // Zero is never written to the box, so a failed parse leaves the typed text in
                // place instead of showing 0.
                if (_splitSize != 0)
                {
                    tbVolumeSize.Text = _splitSize.ToString();
                }
            }
        }

        protected override void OkButton_Click(object sender, RoutedEventArgs e)
        {
            // An empty box is ignored with no message. The Enter handler has no such check, so
            // there empty text parses to 0 and is rejected.
            if (tbVolumeSize.Text == "")
            {
                return;
            }

            uint splitSize = 0;
            // TryParse yields 0 for text that is not a number or that overflows uint, and 0 then
            // fails the 100 check. Assigning SplitSize writes the number back, so "0150" shows as
            // "150".
            uint.TryParse(tbVolumeSize.Text, out splitSize);
            SplitSize = splitSize;
            if (SplitSize < 100)
            {
                DTMessageBox.Show(DTLocalization.GetString(4442), MessageBoxButton.OK, MessageBoxImage.Stop);
            }
            else
            {
                WindowResult = MessageBoxResult.OK;
                Close();
            }
        }

        private void CloseButton_Click(object sender, RoutedEventArgs e)
        {
            WindowResult = MessageBoxResult.Cancel;
            Close();
        }

        private void Window_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                e.Handled = true;
                // Same parse and 100 check as OK, but without the empty-text early return.
                uint splitSize = 0;
                uint.TryParse(tbVolumeSize.Text, out splitSize);
                SplitSize = splitSize;
                if (SplitSize < 100)
                {
                    DTMessageBox.Show(DTLocalization.GetString(4442), MessageBoxButton.OK, MessageBoxImage.Stop);
                }
                else
                {
                    WindowResult = MessageBoxResult.OK;
                    Close();
                }
            }
        }
    }
}
