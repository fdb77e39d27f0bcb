/*
 * Shows a shield icon only when the process lacks administrator rights, deciding once when the
 * control loads. A non-admin run on a system with major version 6 or higher gets the shell's stock
 * shield through a native call, and the icon handle is released after it is turned into a bitmap.
 * On older systems the shield from System.Drawing's SystemIcons is used. An admin run collapses
 * the image and loads no icon.
 */
using System;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interop;
using System.Windows.Media.Imaging;
using ObneVik.AdminRightsFeatures;

namespace ObneVik.View.Controls
{
    /// <summary>
    /// Interaction logic for UACImage.xaml
    /// </summary>
    public partial class UacImage : UserControl
    {
        #region SHGetStockIconInfo API Imports

        /// <summary>
        /// Fills the passed struct with the stock icon asked for by id; the int result is an
        /// HRESULT.
        /// </summary>
        [DllImport("Shell32.dll")]
        public static extern int SHGetStockIconInfo(UInt32 siid, SHGSI uFlags,
            ref SHSTOCKICONINFO psii);

        /// <summary>
        /// Sequential Unicode layout with a fixed 260-char path buffer matches the native struct,
        /// so Marshal.SizeOf gives the size the call checks.
        /// </summary>
        [StructLayoutAttribute(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        public struct SHSTOCKICONINFO
        {
            public UInt32 cbSize;
            public IntPtr hIcon;
            public Int32 iSysIconIndex;
            public Int32 iIcon;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst=260)]
            public string szPath;
        }

        /// <summary>
        /// Flags that are zero (location, large icon) add nothing when combined, so large size is
        /// what you get unless the small flag is set.
        /// </summary>
        [Flags]
        public enum SHGSI : uint
        {
            SHGSI_ICONLOCATION =     0x000000000,
            SHGSI_ICON =             0x000000100,
            SHGSI_SYSICONINDEX =     0x000004000,
            SHGSI_LINKOVERLAY =      0x000008000,
            SHGSI_SELECTED =         0x000010000,
            SHGSI_LARGEICON =        0x000000000,
            SHGSI_SMALLICON =        0x000000001,
            SHGSI_SHELLICONSIZE =    0x000000004
        }

        private const UInt32 SIID_SHIELD = 77;

        #endregion
        [DllImport("user32.dll", SetLastError = true)]
        static extern bool DestroyIcon(IntPtr hIcon);

        public UacImage()
        {
            InitializeComponent();
            this.Loaded += OnLoaded;
        }

        /// <summary>
        /// Runs on Loaded, not in the constructor, so the named image exists and the rights check
        /// happens once per load.
        /// </summary>
        private void OnLoaded(object sender, RoutedEventArgs routedEventArgs)
        {
            if (UACHelper.IsAdminRights())
            {
                UacShield.Visibility = Visibility.Collapsed;
                return;
            }
            
            BitmapSource bitmapSource = null;
            if (Environment.OSVersion.Version.Major >= 6)
            {
                // cbSize must hold the struct size before the call, or the shell rejects the
                // request.
                SHSTOCKICONINFO shstockiconinfo = new SHSTOCKICONINFO
                                                      {
                                                          cbSize =
                                                              (uint)
                                                              Marshal.SizeOf(typeof (SHSTOCKICONINFO))
                                                      };

                // Small icon plus the icon handle flag makes the shell return an hIcon that the
                // caller owns.
                SHGetStockIconInfo(SIID_SHIELD, SHGSI.SHGSI_ICON | SHGSI.SHGSI_SMALLICON, ref shstockiconinfo);

                bitmapSource = Imaging.CreateBitmapSourceFromHIcon(
                    shstockiconinfo.hIcon,
                    Int32Rect.Empty,
                    BitmapSizeOptions.FromEmptyOptions());
                // The bitmap is built before the handle is destroyed, so the pixels are read while
                // the icon still exists.
                DestroyIcon(shstockiconinfo.hIcon);
            }
            else
            {
                // This handle belongs to the shared SystemIcons object, so it is not destroyed
                // here.
                bitmapSource = Imaging.CreateBitmapSourceFromHIcon(
                                SystemIcons.Shield.Handle,
                                Int32Rect.Empty,
                                BitmapSizeOptions.FromEmptyOptions());
            }
            UacShield.Source = bitmapSource;
            UacShield.Visibility = Visibility.Visible;
        }
    }
}
