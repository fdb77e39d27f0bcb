/*
 * Gives the main window its acrylic see-through look, its border and its close handling, on top of
 * a shared base window. Theme changes, transparency changes and window activation all lead to
 * PrepareColors. PrepareColors works out the sidebar background alpha, the border width and the
 * grid margin. Closing goes through WindowClosing, which may ask the user to confirm before
 * OnClosingAllowed releases file transfers and devices.
 */
using JalraLia.NET.Common;
using ObneVik.AdminRightsFeatures;
using JalraLia.NET.Common.Localization;
using JalraLia.NET.Common.Utils;
using DotNetCommon;
using ObneVik.Utils;
using ObneVik.View.SecondaryWindows;
using ObneVik.ViewModel;
using System;
using System.ComponentModel;
using System.Windows.Media;
using DotNetCommon.Utils;
using System.Windows;
using System.Windows.Interop;
using DotNetCommon.Utils.FileTransfer;
using System.Windows.Controls;
using DotNetCommon.Technologies;
using System.Windows.Threading;

namespace ObneVik.MainWindow.Base
{
    public class DTLiteUltraBaseWindow : DotNetCommon.BaseMainWindow
    {
        public DTLiteUltraMainWindowVM MainWindowVM { get; set; }

        public DTLiteUltraBaseWindow(DTLiteUltraMainWindowVM dataContext) : base(dataContext)
        {
            MainWindowVM = dataContext;
            // acrylicHelper is set by its field initializer, so it already exists here. On a
            // virtual machine the window draws its own frame as a borderless, layered window.
            if (acrylicHelper.IsVirtualMachine())
            {
                AllowsTransparency = true;
                WindowStyle = WindowStyle.None;
            }
            ObneVik.ViewModel.ThemeManager.Instance.OnThemeChanged += PrepareColors;
            EventAggregator.OnTransparencyChanged += PrepareTransparency;
            // The sidebar alpha depends on IsActive, so colors are recomputed whenever focus is
            // gained or lost.
            Activated += (s, e) => PrepareColors();
            Deactivated += (s, e) => PrepareColors();
        }
        protected virtual void SetDataContext(DTLiteUltraMainWindowVM dataContext)
        {
            base.SetDataContext(dataContext);
            MainWindowVM = dataContext;
        }

        protected override void OnClosingAllowed()
        {
            base.OnClosingAllowed();
            FileTransferHelper.Instance.Dispose();
            // The null check covers a window that was closed before any view model was set.
            MainWindowVM?.DevicesHost.Clean();
        }
        #region Transparency

        AcrylicWindowHelper acrylicHelper = new AcrylicWindowHelper();

        /// <summary>
        /// The registry default of 1 means the effect is on when the setting is absent, but only on
        /// Windows 10 or later.
        /// </summary>
        private bool IsTransparencyEffect => Convert.ToBoolean(RegistryHelper.GetValue("Config", "IsTransparencyEffects", 1)) && UACHelper.IsWindows10OrHigher();

        public bool IsShowMainBorder => !acrylicHelper.IsDropShadowEnabled || acrylicHelper.IsVirtualMachine();

        public void PrepareColors()
        {
            bool flag = SystemParameters.HighContrast || ObneVik.ViewModel.ThemeManager.Instance.IsGUIInDarkTheme
                || IsShowMainBorder;
            // The base color is read from the application resources, not from this window's
            // override, so repeated calls never compound the alpha.
            System.Windows.Media.SolidColorBrush sideBarBg = Application.Current.TryFindResource("SideBarContentBackground") as System.Windows.Media.SolidColorBrush;
            if (sideBarBg != null)
            {
                Color col = sideBarBg.Color;
                // An inactive window or disabled effect gives a fully opaque 255.
                byte transparency = this.IsTransparencyEffect && this.IsActive ? this.acrylicHelper.GetAcrylicAlpha() : (byte)255;
                // A window-level resource takes precedence over the application one for this
                // window's content.
                Resources["SideBarContentBackground"] = new SolidColorBrush(Color.FromArgb(transparency, col.R, col.G, col.B));
            }

            BaseApp.m_MainWnd.BorderThickness = new Thickness(flag ? 1 : 0);
            if (FindName("MainGrid") is Grid grid)
            {
                // Without a border, a -1 margin pulls the grid out over the edge.
                grid.Margin = new Thickness(!flag ? -1 : 0);
            }
        }

        public void PrepareTransparency()
        {
            if (IsTransparencyEffect)
            {
                this.acrylicHelper.EnableBlur(this);
            }
            else
            {
                this.acrylicHelper.DisableBlur(this);
            }

            this.PrepareColors();
        }

        protected override void WindowClosing(object sender, CancelEventArgs e)
        {
            if (!RequestClose(true, true))
            {
                e.Cancel = true;
            }
            else
            {
                bool confirmExitEnabled = (bool)BaseApp.UserPreferencesManager.ConfirmExitGui;
                if (confirmExitEnabled && !ForceClose && MessageBoxWithDoNotShowFromSettings.Show(BaseApp.m_MainWnd, DTLocalization.GetString(4056), null, MessageBoxButton.YesNo, MessageBoxImage.Question, null, BaseApp.UserPreferencesManager.ConfirmExitGui) != MessageBoxResult.Yes)
                {
                    e.Cancel = true;
                }
                else
                {
                    OnClosingAllowed();
                }
            }
        }

        protected override void OnDpiChanged(DpiScale oldDpi, DpiScale newDpi)
        {
            // DPI is rebuilt from the scale factor: 1.5 PixelsPerDip gives 144.
            ObneVik.ViewModel.ThemeManager.Instance.OnDPIChanged((int)(96 * newDpi.PixelsPerDip));
        }
        #endregion
    }
}
