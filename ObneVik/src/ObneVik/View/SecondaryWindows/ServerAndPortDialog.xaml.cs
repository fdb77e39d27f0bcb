/*
 * Asks for a server name and port, either blank or prefilled from an iSCSI item whose name is
 * locked so that only the port can change. OK runs Proceed, which copies the box text into the
 * public ServerName and Port fields and validates it through the static IsValidServerNameAndPort.
 * On success it writes the port back to the item and closes with WindowResult OK. Callers read the
 * fields after the dialog closes. Find Servers hides this dialog while a FindServersDialog runs
 * and copies the chosen server and port back into the boxes.
 */
using System;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using JalraLia.NET.Common.Localization;
using JalraLia.NET.Common.Utils;
using JalraLia.NET.Common.View.SecondaryWindows.Base;
using JalraLia.NET.Common.View.SecondaryWindows.DTMessageBox;
using ObneVik.ViewModel;
using ObneVik.ViewModel.ImageCatalog.Items;
using DTLiteHelper;

namespace ObneVik.View.SecondaryWindows
{
    public partial class ServerAndPortDialog : BaseSecondaryWindow
    {
        /// <summary>
        /// Filled only by Proceed. Port keeps its previous value when the port box is empty.
        /// </summary>
        public string ServerName;
        public UInt32 Port;
        /// <summary>
        /// This is null after the parameterless constructor. It decides the initial focus and
        /// whether Proceed writes the port back to an item.
        /// </summary>
        private ISCSIItem _iscsiItem;

        public ServerAndPortDialog()
        {
            ServerAndPortDialogInit();
        }

        /// <summary>
        /// The item's name fills the server box. Both the box and the search button are disabled,
        /// so only the port can be edited.
        /// </summary>
        public ServerAndPortDialog(ISCSIItem item)
        {
            _iscsiItem = item;
            ServerAndPortDialogInit();
            ServerBox.Text = item.Name;
            ServerBox.IsEnabled = false;
            FindServers.IsEnabled = false;
            PortBox.Text = item.Port.ToString();
        }
        /// <summary>
        /// Shared by both constructors. The Loaded lambda reads _iscsiItem at load time, so the
        /// item set before this call is seen there.
        /// </summary>
        private void ServerAndPortDialogInit()
        {
            InitializeComponent();
            PreviewKeyDown += Window_PreviewKeyDown;
            // The result stays None unless one of the button handlers replaces it.
            WindowResult = MessageBoxResult.None;
            Loaded += (sender, args) =>
            {
                if (_iscsiItem == null)
                {
                    ServerBox.Focus();
                }
                else
                {
                    OkButton.Focus();
                }
            };
        }

        private void CloseButton_Click(object sender, RoutedEventArgs e)
        {
            WindowResult = MessageBoxResult.Cancel;
            Close();
        }

        protected override void OkButton_Click(object sender, RoutedEventArgs e)
        {
            if (Proceed())
            {
                WindowResult = MessageBoxResult.OK;
                Close();
            }
        }
        /// <summary>
        /// The current port text seeds the search. This dialog is hidden during the modal search,
        /// and the search is owned by the main window.
        /// </summary>
        private void FindServers_Click(object sender, RoutedEventArgs e)
        {
            var findServersDialog = new FindServersDialog(PortBox.Text);
            findServersDialog.Owner = DTLiteUltraBaseApp.m_MainWnd;
            Hide();
            findServersDialog.ShowDialog();
            Show();
            if (findServersDialog.WindowResult == MessageBoxResult.OK)
            {
                ServerBox.Text = findServersDialog.getServerName();
                PortBox.Text = findServersDialog.getServerPort();
                // When the search dialog requests it, the copied values are submitted at once
                // through the normal OK path, validation included.
                if (findServersDialog.getNeedClosePrevWindow())
                {
                    OkButton_Click(null, null);
                }
            }
        }

        private void Window_PreviewKeyDown(object sender, KeyEventArgs e)
        {

        }

        /// <summary>
        /// For example, server "srv" with port "3260" sets ServerName "srv" and Port 3260, updates
        /// the item's port, and returns true. An empty port box leaves Port unchanged and fails
        /// validation with an error message.
        /// </summary>
        private bool Proceed()
        {
            var result = false;
            ServerName = ServerBox.Text;
            if (PortBox.Text != "")
            {
                Port = UInt32.Parse(PortBox.Text);
            }
            if (IsValidServerNameAndPort(ServerName, PortBox.Text))
            {
                result = true;
                if (_iscsiItem != null)
                {
                    _iscsiItem.Port = Port;
                }
            }
            return result;
        }

        /// <summary>
        /// Checks run in order: server name, then port text, then port range. The first failure
        /// shows one localized error and returns false. For example, "70000" fails the 0–65535
        /// range check.
        /// </summary>
        public static bool IsValidServerNameAndPort(string ServName, string PortName)
        {
            if(ServName == "")
            {
                DTMessageBox.Show(DTLocalization.GetString(LocalizationStrings.StringID.ST_NEED_TO_ENTER_SERVERNAME), MessageBoxButton.OK, MessageBoxImage.Error);
                return false;
            }
            if (PortName == "")
            {
                DTMessageBox.Show(DTLocalization.GetString(LocalizationStrings.StringID.ST_INCORRECT_SERVERPORT), MessageBoxButton.OK, MessageBoxImage.Error);
                return false;
            }
            int port = int.Parse(PortName);
            if (port < 0  || port > 65535)
            {
                DTMessageBox.Show(DTLocalization.GetString(LocalizationStrings.StringID.ST_INCORRECT_SERVERPORT), MessageBoxButton.OK, MessageBoxImage.Error);
                return false;
            }
            return true;
        }

    }
}
