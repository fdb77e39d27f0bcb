/*
 * Lets the user pick or type a network server and port, and checks the entry before closing with
 * an OK result. The window creates its view model as DataContext, which fills the server list
 * through discovery, and calls the view model's Unsubscribe when the window closes. Selecting a
 * list entry copies the device name into the server box, and a double-click or Enter on the list
 * accepts it at once. After the window closes, callers read WindowResult and then GetIP, GetPort
 * and TryGetSelectedItem, each of which reads the controls' current text.
 */
#region Using Directives

using System;
using System.CodeDom.Compiler;
using System.ComponentModel;
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Markup;
using System.Windows.Media;
using JalraLia.NET.Common.Localization;
using JalraLia.NET.Common.Utils;
using JalraLia.NET.Common.Utils.Network;
using JalraLia.NET.Common.View.Controls.Buttons;
using JalraLia.NET.Common.View.Controls.CharacterRestrictingTextBoxes;
using JalraLia.NET.Common.View.SecondaryWindows.Base;
using JalraLia.NET.Common.View.SecondaryWindows.DTMessageBox;
using DotNetCommon.App;
using DotNetCommon.Structs;
using DotNetCommon.Utils.FileTransfer;
using ObneVik.View.Controls;
using ElriNex;

#endregion

namespace ObneVik.View.SecondaryWindows
{
    public partial class AddNetworkDeviceDialog : BaseSecondaryWindow
    {
        public AddNetworkDeviceDialog()
        {
            InitializeComponent();
            DataContext = new AddNetworkDeviceDialogVM();
            // Stays None until one of the handlers here sets OK or Cancel.
            WindowResult = MessageBoxResult.None;
            try
            {
                TFTParameters network;
                // If the device manager throws a COMException, the port box keeps the text it
                // already had.
                BaseDSServiceApp.networkDeviceManager.GetParameters(out network);
                PortBox.Text = network.port.ToString();
            }
            catch (COMException e)
            {
                //ignore
            }
        }

        private void ServersList_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // The selection is kept only when the hit visual is itself a ListBoxItem; a click
            // anywhere else clears it.
            if (VisualTreeHelper.HitTest(this, e.GetPosition(this)).VisualHit.GetType() == typeof(ListBoxItem))
                return;
            ServersList.UnselectAll();
        }

        private void CloseButton_Click(object sender, RoutedEventArgs e)
        {
            WindowResult = MessageBoxResult.Cancel;
            Close();
        }

        private void DataWindow_Closing(object sender, CancelEventArgs e)
        {
            ((AddNetworkDeviceDialogVM)DataContext).Unsubscribe();
        }

        protected override void OkButton_Click(object sender, RoutedEventArgs e)
        {
            if (string.IsNullOrEmpty(ServerBox.Text))
                DTMessageBox.Show(DTLocalization.GetString(4597));
            else
            {
                // Matches dotted IPv4 where each octet is 0 to 255 with no leading zeros, so an
                // octet of 256 or 01 fails.
                var match = Regex.Match(ServerBox.Text, "^(([0-9]|[1-9][0-9]|1[0-9]{2}|2[0-4][0-9]|25[0-5])\\.){3}([0-9]|[1-9][0-9]|1[0-9]{2}|2[0-4][0-9]|25[0-5])$");
                // A host name is accepted if it passes the file/folder-name check, so passing
                // either test lets the dialog close.
                if (!DSUtils.IsFileFolderNameValid(ServerBox.Text) && !match.Success)
                    DTMessageBox.Show(DTLocalization.GetString(4747));
                else
                {
                    WindowResult = MessageBoxResult.OK;
                    Close();
                }
            }
        }

        /// <summary>
        /// With a list selection, Name or Ip must match the box exactly, case included. Without a
        /// selection, the match ignores case but returns only devices with IsLiteInstalled set.
        /// Because a selection copies Name into the server box, the selected path normally matches
        /// on name. Returns an empty nullable when nothing matches.
        /// </summary>
        public NetworkDevice? TryGetSelectedItem()
        {
            foreach (NetworkDevice networkDevice in ServersList.Items)
            {
                if (ServersList.SelectedItem != null)
                {
                    if (networkDevice.Name.Equals(ServerBox.Text) || networkDevice.Ip.Equals(ServerBox.Text))
                        return networkDevice;
                }
                else if (networkDevice.Name.ToLower().Equals(ServerBox.Text.ToLower()) || networkDevice.Ip.ToLower().Equals(ServerBox.Text.ToLower()))
                {
                    if (networkDevice.IsLiteInstalled)
                        return networkDevice;
                }
            }
            return new NetworkDevice?();
        }

        public string GetIP()
        {
            return ServerBox.Text;
        }

        public int GetPort()
        {
            int result;
            // TryParse leaves result at 0 when it fails. If reading the default port then throws,
            // the service-stopped handler runs and 0 is returned.
            if (!int.TryParse(PortBox.Text, out result))
            {
                try
                {
                    result = BaseDSServiceApp.networkDeviceManager.DefaultPort;
                }
                catch (COMException ex)
                {
                    BaseDSServiceApp.OnServiceStopped();
                }
            }
            return result;
        }

        private void RefreshServers_Click(object sender, RoutedEventArgs e)
        {
            ((AddNetworkDeviceDialogVM)DataContext).Refresh();
        }

        private void ListBoxSelectionChanged_Event(object sender, SelectionChangedEventArgs args)
        {
            CopyIPAdress();
        }

        private void ServersList_OnMouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            // When nothing is selected, nothing was copied, so the dialog stays open.
            if (!CopyIPAdress())
                return;
            WindowResult = MessageBoxResult.OK;
            Close();
        }

        /// <summary>
        /// Copies the device's Name, not its Ip, into the server box and reports whether there was
        /// a selection.
        /// </summary>
        private bool CopyIPAdress()
        {
            if (ServersList.SelectedItem == null)
                return false;
            var device = (NetworkDevice)ServersList.SelectedItem;
            ServerBox.Text = device.Name;
            return true;
        }

        private void ServersList_OnPreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Enter takes the double-click path, and marking the event handled stops the list from
            // also acting on the key.
            if (!Keyboard.IsKeyDown(Key.Return))
                return;
            ServersList_OnMouseDoubleClick(null, null);
            e.Handled = true;
        }

        public void OnDeviceDiscovered(string id)
        {
            // Items must be changed on the UI thread, so the addition goes through the main
            // dispatcher helper.
            ThreadHelper.ExecuteInMainDispatcher(() =>
            {
                try
                {
                    ServersList.Items.Add(BaseDSServiceApp.networkDeviceManager.GetDeviceById(id).bsName);
                }
                catch (COMException ex)
                {
                    BaseDSServiceApp.OnServiceStopped();
                }
            }, true);
        }
    }
}
