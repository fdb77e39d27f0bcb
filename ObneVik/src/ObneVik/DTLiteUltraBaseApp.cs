/*
 * Entry point and shared statics: Main registers three factories on BaseApp, sets process-wide COM
 * security, then runs BaseApp.BaseMain on a new STA thread.
 */
using System;
using System.Runtime.Versioning;
using System.Threading;
using System.Windows;
using DotNetCommon;
using DotNetCommon.App;
using ObneVik.MainWindow;
using ObneVik.ViewFactories;
using ObneVik.ViewModel.ImageCatalog;
using ObneVik.ViewModel.ImageCatalog.Items;
using JalraLia.NET.Common.Utils.Tracing.LogmanTracing;

namespace ObneVik
{
	public class DTLiteUltraBaseApp : BaseDSServiceApp
	{
		/// <summary>How the image catalog lays out its items (the IC view converters read it).</summary>
		public enum ICView { DetailedListView, DetailedMediumIcons, DetailedSmallIcons }

		/// <summary>
		/// Because the getter uses an as cast, it returns null when BaseApp's window is not a
		/// DTLiteMainWindow.
		/// </summary>
		public static DTLiteMainWindow m_MainWnd
		{
			get
			{
				return BaseApp.m_MainWnd as DTLiteMainWindow;
			}
			set
			{
				BaseApp.m_MainWnd = value;
			}
		}

		public static void Main(string[] args)
		{
			BaseApp.MainAppFactory = new DTLiteUltraAppFactory();
			BaseApp.MainWindowFactory = new DTLiteMainWindowFactory();
			BaseApp.WizardViewFactory = new DTLiteUltraWizardViewFactory();
			// The returned HRESULT is only traced, not checked, so startup goes on whatever it is.
			int result = BaseApp.CoInitializeSecurity(IntPtr.Zero, -1, IntPtr.Zero, IntPtr.Zero, BaseApp.RpcAuthnLevel.RPC_C_AUTHN_LEVEL_PKT, BaseApp.RpcImpLevel.RPC_C_IMP_LEVEL_IMPERSONATE, IntPtr.Zero, BaseApp.EoAuthnCap.EOAC_NONE, IntPtr.Zero);
			BaseApp.TraceWrite("CoInitializeSecurity result: " + result.ToString());
			Thread thread = new Thread(delegate ()
			{
				BaseApp.BaseMain(args);
			});
			// WPF needs a single-threaded apartment, so the thread is set to STA before Start;
			// Main returns right after starting it.
			thread.SetApartmentState(ApartmentState.STA);
			thread.Start();
		}

		/// <summary>
		/// Lowercases the path and hands it to the catalog's items model, which must be an ICItem
		/// for the cast to succeed.
		/// </summary>
		public static void OnImageMountStateChanged(string imagePath)
		{
			((ICItem)(object)CatalogListViewModel.Instance.imageCatalogVM.ItemsModel).ChangeImageMountState(imagePath.ToLower());
		}
	}
}
