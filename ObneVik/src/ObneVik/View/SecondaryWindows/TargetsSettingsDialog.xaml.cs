/*
 * Edits the number of connection attempts for iSCSI items. The count is held in a static field
 * shared by every instance and loaded from the registry when the type is first used. OK rejects
 * empty text, converts the entry, writes it to the registry only if it differs from the cached
 * value, and closes with WindowResult OK. GetCntAttemptsToConnect lets other code read the cached
 * count without opening the dialog.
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
    public partial class TargetsSettingsDialog : BaseSecondaryWindow
    {
        static private UInt32 m_nCntAttemptsToConnect;

        /// <summary>
        /// Runs once before the type is first used, so GetCntAttemptsToConnect returns the
        /// registry-loaded value even if no dialog was ever shown.
        /// </summary>
        static TargetsSettingsDialog()
        {
            LoadCntAttemptsToConnectFromRegistry();
        }

        public TargetsSettingsDialog()
        {
            InitializeComponent();
            PreviewKeyDown += Window_PreviewKeyDown;
            WindowResult = MessageBoxResult.None;
            CntAttemptsPortBox.Text = m_nCntAttemptsToConnect.ToString();
            Loaded += (sender, args) =>
            {
                OkButton.Focus();
            };
        }

        static public UInt32 GetCntAttemptsToConnect()
        {
            return m_nCntAttemptsToConnect;
        }

        /// <summary>
        /// Overwrites the cached count with the current registry value. It is public so callers can
        /// reload it outside the dialog.
        /// </summary>
        static public void LoadCntAttemptsToConnectFromRegistry()
        {
            m_nCntAttemptsToConnect = (UInt32)RegistryHelper.GetValue("GuiNamespace", "CntAttemptsToConnectForISCSIItem", 0);
        }

        protected override void OkButton_Click(object sender, RoutedEventArgs e)
        {
            if (String.IsNullOrEmpty(CntAttemptsPortBox.Text))
            {
                DTMessageBox.Show(this, DTLocalization.GetString(LocalizationStrings.StringID.ST_TWAINVALUECANNOTBEEMPTY), DTLocalization.GetString(LocalizationStrings.StringID.ST_DT_LITE_ERROR), MessageBoxButton.OK);
                return;
            }
            UInt32 CntAttemptsLocal = Convert.ToUInt32(CntAttemptsPortBox.Text);
            // An unchanged value skips the registry write. The count is stored as Int32 and cast
            // back to UInt32 when loaded.
            if (m_nCntAttemptsToConnect != CntAttemptsLocal)
            {
                m_nCntAttemptsToConnect = CntAttemptsLocal;
                RegistryHelper.SetValue("GuiNamespace", "CntAttemptsToConnectForISCSIItem", (Int32)m_nCntAttemptsToConnect);
            }

            WindowResult = MessageBoxResult.OK;
            Close();
        }

        private void CloseButton_Click(object sender, RoutedEventArgs e)
        {
            WindowResult = MessageBoxResult.Cancel;
            Close();
        }

        private void Window_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Enter goes through the same OK handler, including the empty-text check.
            if (e.Key == Key.Return)
            {
                OkButton_Click(sender, e);
            }
        }
    }

}
