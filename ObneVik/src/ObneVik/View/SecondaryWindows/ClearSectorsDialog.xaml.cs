/*
 * Asks for a start and an end sector as text, with the window as its own DataContext so the boxes
 * bind to StartSectorString and EndSectorString. Each change to either string re-announces
 * OkIsEnabled. The uint StartSector and EndSector properties parse the strings when the caller
 * reads them after an OK result. OK, or Return while OkIsEnabled is true, sets WindowResult to OK,
 * and the close button sets Cancel.
 */
using System.Windows;
using System.Windows.Input;
using JalraLia.NET.Common.Localization;
using JalraLia.NET.Common.View.SecondaryWindows.Base;
using JalraLia.NET.Common.View.SecondaryWindows.DTMessageBox;

namespace ObneVik.View.SecondaryWindows
{
    /// <summary>
    /// Логика взаимодействия для ClearSectorsDialog.xaml
    /// </summary>
    public partial class ClearSectorsDialog : BaseSecondaryWindow
    {
        private string _startSectorString;
        private string _endSectorString;

        public ClearSectorsDialog()
        {
            InitializeComponent();
            startSectorBox.Focus();

            this.PreviewKeyDown += new KeyEventHandler(OnPreviewKeyDown);

            DataContext = this;

            // Defaults are start 50 and end 0; they are set after DataContext so the bindings get
            // the change notifications.
            StartSectorString = "50";
            EndSectorString = "0";
        }

        /// <summary>
        /// uint.Parse throws on empty text or on values above 4294967295; OkIsEnabled keeps OK
        /// disabled until both fields parse.
        /// </summary>
        public uint StartSector
        {
            get { return uint.Parse(StartSectorString); }
        }

        public uint EndSector
        {
            get { return uint.Parse(EndSectorString); }
        }

        public string StartSectorString
        {
            get
            {
                return _startSectorString;
            }
            set
            {
                if (_startSectorString != value)
                {
                    _startSectorString = value;
                    OnPropertyChanged("StartSectorString");
                    // Raised together with the value change so bindings on OkIsEnabled
                    // re-evaluate; for example, clearing the field makes TryParse fail and
                    // disables OK.
                    OnPropertyChanged("OkIsEnabled");
                }
            }
        }

        public string EndSectorString
        {
            get
            {
                return _endSectorString;
            }
            set
            {
                if (_endSectorString != value)
                {
                    _endSectorString = value;
                    OnPropertyChanged("EndSectorString");
                    OnPropertyChanged("OkIsEnabled");
                }
            }
        }

        public string ClearSectorsInfo
        {
            get
            {
                // Reads the text boxes rather than the string properties, giving a localized
                // label, the start text, a semicolon, a second label and the end text.
                return DTLocalization.GetString(5274) + " " + startSectorBox.Text + "; " +
                       DTLocalization.GetString(5275) + " " + endSectorBox.Text;
            }
        }

        /// <summary>
        /// True only when both fields hold valid sector numbers, so the OK button and Return run OK only then.
        /// </summary>
        public bool OkIsEnabled
        {
            get
            {
                uint value;
                // Both strings must parse; text such as "-1" or "abc" fails, and the parsed value
                // is discarded.
                return uint.TryParse(StartSectorString, out value) && uint.TryParse(EndSectorString, out value);
            }
        }

        protected override void OkButton_Click(object sender, RoutedEventArgs e)
        {
            // Empty text in either field shows a warning and keeps the window open.
            if (string.IsNullOrEmpty(StartSectorString) || string.IsNullOrEmpty(EndSectorString))
            {
                DTMessageBox.Show(DTLocalization.GetString(8501), MessageBoxButton.OK,
                        MessageBoxImage.Warning, null);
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

        private void OnPreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Return takes the same OK path only while both fields parse; otherwise the key is
            // left to the focused control.
            if (e.Key == Key.Return && OkIsEnabled)
            {
                OkButton_Click(sender, null);
            }
        }
    }
}
