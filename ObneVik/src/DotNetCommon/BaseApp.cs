// Files name the program's statics as a namespace "BaseApp" (using BaseApp;), as ObneVik.Daemon.BaseApp and bare from
// ObneVik.*. A namespace BaseApp would hide the class in every file that imports DotNetCommon, so there is none: this one
// alias makes the bare name reach the statics everywhere outside DotNetCommon (inside it, BaseApp is the Application).
global using BaseApp = DotNetCommon.BaseAppCore;
using System;
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Threading;
using DotNetCommon.Interfaces;
using DotNetCommon.Utils;
using EngineLib;
using JalraLia.NET.Common.Utils;
using JalraLia.NET.Common.Utils.PreferencesUtils;
using JalraLia.NET.Common.Utils.Tracing.LogmanTracing;
using ObneVik.AdminRightsFeatures;
using ObneVik.ViewModel.Wizards.Base;

namespace DotNetCommon
{
	/// <summary>
	/// The program's statics and its start (BaseMain). They hold no WPF type in a field, so a class that names them
	/// also loads where there is no PresentationFramework; the Application itself is BaseApp below.
	/// </summary>
	public static partial class BaseAppCore
	{
		#region Nested enums

		public enum CommandLineParam { cpNone, cpBuy, cpEditImage, cpBurnImage, cpConvertImage, cpCreateImage, cpGrabDisc, cpRam }

		// Values of the ole32 constants.
		public enum RpcAuthnLevel { RPC_C_AUTHN_LEVEL_PKT = 4 }

		public enum RpcImpLevel { RPC_C_IMP_LEVEL_IMPERSONATE = 3 }

		public enum EoAuthnCap { EOAC_NONE = 0 }

		public enum DiscInfoPanelStatus { NoDisc, EmptyDiscShow, UsedSpaceShow, PlannedShow, ExceededSpaceShow, FinalizedShow }

		public enum DiscType { CD, DVD, DVD_DL, BD }

		public enum WritableDiscType { CD, DVD }

		// Cast to ElriNex.EHDDFSType, so the values are the engine's; 2 is the pages' default.
		public enum HDDFS { FAT32 = 3, NTFS = 1, exFAT = 2, TYPE_RAW = 0 }

		public enum HDDTD { None, MBR }

		public enum HDDType { Fixed, Removable }

		// A size in bytes is Size * 1024^(int)SizeMeasurement.
		public enum SizeMeasurement { MB = 2, GB = 3 }

		public enum ProjectContinuationMode { NotDefined, Continue, New }

		public enum CustomFolder { Images, TC, VHD, VirtualBurner }

		#endregion

		private static Mutex _singleInstance;

		// Held as object, so that this class loads without PresentationFramework.
		private static object _mainWnd;

		public static BaseMainWindow m_MainWnd
		{
			get { return (BaseMainWindow)_mainWnd; }
			set { _mainWnd = value; }
		}

		public static IAppFactory MainAppFactory;
		public static IMainWindowFactory MainWindowFactory;
		public static IWizardViewFactory WizardViewFactory;
		public static AdminOperationsDecider AdminOperationsDecider;
		public static bool NextPressed;
		public static int CurrentDevice;
		public static bool bFileDialogOpened;

		public delegate void DeviceChangedHandler(string deviceId, bool isVirtual, IntPtr context);

		/// <summary>A drive (e.g. "E:") or its medium came or went; raised by the main window on WM_DEVICECHANGE.</summary>
		public static event DeviceChangedHandler deviceChangedEvent;

		public static void FireDeviceChanged(string deviceId, bool isVirtual)
		{
			deviceChangedEvent?.Invoke(deviceId, isVirtual, IntPtr.Zero);
		}

		public static IDaemonProEngine daemonEngine
		{
			get { return DaemonEngine; }
			set { DaemonEngine = value; }
		}

		public static UserPreferences UserPreferencesManager => UserPreferences;

		/// <summary>cpNone when the command line names no action or an unknown one.</summary>
		public static CommandLineParam commandLineParam
		{
			get
			{
				CommandLineParam param;
				return Enum.TryParse(CommandLineAction, true, out param) ? param : CommandLineParam.cpNone;
			}
			set { CommandLineAction = value.ToString(); }
		}

		public static string commandLineAdditionalParam
		{
			get { return CommandLineAdditionalParam; }
			set { CommandLineAdditionalParam = value; }
		}

		[DllImport("ole32.dll")]
		public static extern int CoInitializeSecurity(IntPtr pVoid, int cAuthSvc, IntPtr asAuthSvc, IntPtr pReserved1, RpcAuthnLevel level, RpcImpLevel impers, IntPtr pAuthList, EoAuthnCap dwCapabilities, IntPtr pReserved3);

		[DllImport("user32.dll", CharSet = CharSet.Unicode)]
		public static extern uint RegisterWindowMessage(string lpString);

		[DllImport("user32.dll")]
		public static extern bool PostMessage(IntPtr hWnd, uint msg, int wParam, int lParam);

		public static BaseApp GetInstance()
		{
			return Application.Current as BaseApp;
		}

		public static void TraceWrite(string message)
		{
			ILogmanTracer tracer = GetInstance()?.logger;
			if (tracer != null)
			{
				tracer.Info(message);
			}
			else
			{
				Trace.WriteLine(message);
			}
		}

		/// <summary>
		/// Runs on the STA thread Main starts. A second instance hands its action to the first one (the registered
		/// RestoreWindow message carries the action, the registry its argument) and ends.
		/// </summary>
		public static void BaseMain(string[] args)
		{
			Prepare(args);
			bool firstInstance;
			_singleInstance = new Mutex(true, "ObneVikMainProgram", out firstInstance);
			if (!firstInstance)
			{
				RegistryHelper.SetString("CommandLine", "CommandLineAddArg", commandLineAdditionalParam);
				PostMessage(new IntPtr(0xFFFF), (uint)BaseMainWindow.RestoreWindow, (int)commandLineParam, 0);
				return;
			}
			// The dispatcher's context, which WPF would install only in Run, so the helper's callbacks reach this thread.
			SynchronizationContext.SetSynchronizationContext(new DispatcherSynchronizationContext());
			AdminOperationsDecider = new AdminOperationsDecider();
			BaseApp app = MainAppFactory.CreateApp();
			app.Init();
			app.logger = app.GetETWTracerForCurrentApplication();
			m_MainWnd = MainWindowFactory.CreateMainWindow();
			CreateLicense();
			app.Run(m_MainWnd);
		}

		static partial void CreateLicense();

		/// <summary>The catalog page that lists the wizard; the main page for the others.</summary>
		public static WizardCatalogType GetWizardCatalogTypeFromProjectType(ProjectType type)
		{
			switch (type)
			{
				case ProjectType.AddDrive:
				case ProjectType.DriveCreate:
				case ProjectType.DT9_DSK:
				case ProjectType.AdvancedMount:
				case ProjectType.pjtAdvancedISOMountWizard:
				case ProjectType.pjtAdvancedVHDMountWizard:
				case ProjectType.CreateRAMDisc:
				case ProjectType.WritableROM:
				case ProjectType.iSCSICreate:
				case ProjectType.iSCSIDelete:
				case ProjectType.AddNetworkDevice:
					return WizardCatalogType.Drives;
				case ProjectType.NetDevices:
				case ProjectType.PreferencesGeneral:
				case ProjectType.PreferencesIntegration:
				case ProjectType.PreferencesProxy:
				case ProjectType.PreferencesConfirms:
				case ProjectType.PreferencesCusFolders:
					return WizardCatalogType.Settings;
				case ProjectType.GrabImage:
				case ProjectType.ConvertImage:
				case ProjectType.CreateDataImage:
				case ProjectType.CreateAudioImage:
				case ProjectType.EditDataImage:
				case ProjectType.EditAudioImage:
				case ProjectType.pjtEditImageWizard:
					return WizardCatalogType.ImageEditor;
				case ProjectType.BurnImage:
				case ProjectType.CopyDisc:
				case ProjectType.EraseDisc:
				case ProjectType.BurnData:
				case ProjectType.BurnAudio:
					return WizardCatalogType.Burn;
				case ProjectType.CreateVHD:
				case ProjectType.CreateTrueCryptImage:
					return WizardCatalogType.VHD;
				case ProjectType.WriteImageUSB:
				case ProjectType.WriteProtectedData:
					return WizardCatalogType.USB;
				default:
					return WizardCatalogType.MainPage;
			}
		}
	}

	/// <summary>The program's Application: the factory makes it, BaseAppCore.BaseMain runs it.</summary>
	public partial class BaseApp : Application
	{
		/// <summary>The App's tracer (GetETWTracerForCurrentApplication).</summary>
		public ILogmanTracer logger;

		public virtual void Init()
		{
		}

		public virtual ILogmanTracer GetETWTracerForCurrentApplication()
		{
			return null;
		}

		/// <summary>
		/// Called once the main window shows: the engine is initialised for the window, through the helper when it
		/// needs administrator rights.
		/// </summary>
		public void FinishInitialization()
		{
			IntPtr handle = new WindowInteropHelper(BaseAppCore.m_MainWnd).Handle;
			int adminRequired, rebootRequired;
			BaseAppCore.daemonEngine.Initialization(handle, out adminRequired, out rebootRequired);
			if (adminRequired != 0)
			{
				BaseAppCore.AdminOperationsDecider.Initialization(handle, out adminRequired, out rebootRequired);
			}
		}
	}
}
