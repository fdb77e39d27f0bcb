using System;
using System.ComponentModel;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Interop;

namespace DotNetCommon
{
	/// <summary>The main window base: its view model, the window procedure (with RestoreWindow) and the close protocol.</summary>
	public class BaseMainWindow : Window
	{
		/// <summary>The registered message a second instance posts, with its command-line action in wParam.</summary>
		public static readonly int RestoreWindow = (int)BaseAppCore.RegisterWindowMessage("ObneVik.RestoreWindow");

		public BaseMainWindow(BaseMainWindowVM dataContext)
		{
			if (dataContext != null)
			{
				SetDataContext(dataContext);
			}
			Closing += (s, e) => WindowClosing(s, e);
			SourceInitialized += (s, e) => HwndSource.FromHwnd(new WindowInteropHelper(this).Handle).AddHook(WndProc);
			Loaded += (s, e) => FixMinHeightWidthAccordingToDPIAndResolution();
			StateChanged += (s, e) => ObneVik.Utils.EventAggregator.FireWindowStateChanged();
		}

		public BaseMainWindowVM MainWindowViewModel => DataContext as BaseMainWindowVM;

		/// <summary>Set to close without asking the user.</summary>
		public bool ForceClose { get; set; }

		/// <summary>False until the window is ready; RestoreWindow is ignored before.</summary>
		public bool CanRestoreWindow { get; set; }

		/// <summary>Closes the window; with force, without asking the user.</summary>
		public void Close(bool force)
		{
			ForceClose = force;
			Close();
		}

		protected virtual void SetDataContext(BaseMainWindowVM dataContext)
		{
			DataContext = dataContext;
		}

		/// <summary>False when a wizard that may not close now (checkWizards) or a dialog of this window (checkDialogs) is open.</summary>
		public bool RequestClose(bool checkWizards, bool checkDialogs)
		{
			if (checkDialogs && OwnedWindows.Count > 0)
			{
				return false;
			}
			if (checkWizards && MainWindowViewModel?.WizardHost != null)
			{
				foreach (var wizard in MainWindowViewModel.WizardHost.Wizards.Values)
				{
					if (!wizard.CanClose())
					{
						return false;
					}
				}
			}
			return true;
		}

		protected virtual void WindowClosing(object sender, CancelEventArgs e)
		{
			if (!RequestClose(true, true))
			{
				e.Cancel = true;
			}
			else
			{
				OnClosingAllowed();
			}
		}

		protected virtual void OnClosingAllowed()
		{
			ObneVik.Utils.EventAggregator.FireApplicationClosing();
		}

		/// <summary>Keeps the minimum size inside the screen's work area.</summary>
		protected virtual void FixMinHeightWidthAccordingToDPIAndResolution()
		{
			MinWidth = Math.Min(MinWidth, SystemParameters.WorkArea.Width);
			MinHeight = Math.Min(MinHeight, SystemParameters.WorkArea.Height);
		}

		private const int WM_DEVICECHANGE = 0x0219;
		private const int DBT_DEVICEARRIVAL = 0x8000;
		private const int DBT_DEVICEREMOVECOMPLETE = 0x8004;
		private const int DBT_DEVTYP_VOLUME = 2;

		private IntPtr WndProc(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled)
		{
			// A volume (or a disc in a drive) arrived or went: DEV_BROADCAST_VOLUME holds the type at 4 and the drive mask at 12.
			if (msg == WM_DEVICECHANGE && ((int)wParam == DBT_DEVICEARRIVAL || (int)wParam == DBT_DEVICEREMOVECOMPLETE)
				&& lParam != IntPtr.Zero && Marshal.ReadInt32(lParam, 4) == DBT_DEVTYP_VOLUME)
			{
				int drives = Marshal.ReadInt32(lParam, 12);
				for (int i = 0; i < 26; i++)
				{
					if ((drives & (1 << i)) != 0)
					{
						BaseAppCore.FireDeviceChanged((char)('A' + i) + ":", false);
					}
				}
				ObneVik.Utils.EventAggregator.FireDiskAddedRemoved();
			}
			if (msg == RestoreWindow)
			{
				if (!CanRestoreWindow)
				{
					return IntPtr.Zero;
				}
				if (WindowState == WindowState.Minimized)
				{
					WindowState = WindowState.Normal;
				}
				Activate();
			}
			return WndProcVirtual(hwnd, msg, wParam, lParam, ref handled);
		}

		protected virtual IntPtr WndProcVirtual(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled)
		{
			return IntPtr.Zero;
		}

		public virtual void UpdateLicense()
		{
		}
	}
}
