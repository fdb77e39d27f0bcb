using System;
using System.Runtime.InteropServices;
using DotNetCommon.Utils;
using EngineLib;
using JalraLia.NET.Common.Utils;
using JalraLia.NET.Common.Utils.PreferencesUtils;

namespace DotNetCommon
{
	/// <summary>
	/// The start up to the point where WPF needs a screen: the command line, the engine, the settings and the user
	/// preferences.
	/// </summary>
	public static partial class BaseAppCore
	{
		/// <summary>The engine; the start gets the native one unless one was handed in before.</summary>
		public static IDaemonProEngine DaemonEngine;

		/// <summary>The name of a BaseApp.CommandLineParam value ("cpBurnImage"), empty when there is no action.</summary>
		public static string CommandLineAction = "";

		public static string CommandLineAdditionalParam = "";

		public static SettingsStore settings;

		public static UserPreferences UserPreferences;

		[DllImport("engine.dll")]
		private static extern IntPtr GetDTEngine(ref IDaemonProEngine pDaemonEngine);

		public static void Prepare(string[] args)
		{
			ParseCommandLine(args);
			if (DaemonEngine == null)
			{
				GetDTEngine(ref DaemonEngine);
			}
			settings = new SettingsStore();
			UserPreferences = new UserPreferences();
		}

		/// <summary>A feature reads activated when the engine reports it paid or in trial.</summary>
		public static bool IsFeatureActivated(string featureId)
		{
			FeatureState? state = GetFeatureState(featureId);
			return state.HasValue && (state.Value.licenseStatus == FeatureLicenseStatus.flsPaid || state.Value.licenseStatus == FeatureLicenseStatus.flsTrail);
		}

		public static bool FeatureCanBeTrial(string featureId)
		{
			FeatureState? state = GetFeatureState(featureId);
			return state.HasValue && state.Value.licenseStatus == FeatureLicenseStatus.flsNotActivated && state.Value.TrialDaysLeft > 0;
		}

		/// <summary>True when the engine's licence check reports a newer version of the program.</summary>
		public static bool IsUpdateAvailable()
		{
			TCheckingResultInfo info;
			DaemonEngine.CheckActivation(TCheckType.Regular, out info);
			return info.NewVersionAvailable != 0;
		}

		/// <summary>The engine's state of the feature, null when the engine does not list it.</summary>
		private static FeatureState? GetFeatureState(string featureId)
		{
			TCheckingResultInfo info;
			DaemonEngine.CheckActivation(TCheckType.Regular, out info);
			for (int i = 0; i < info.FeaturesCount; i++)
			{
				if (DSUtils.GetStringFromUshortArray(info.FeaturesStates[i].pszFeatureId) == featureId)
				{
					return info.FeaturesStates[i];
				}
			}
			return null;
		}

		/// <summary>
		/// "-Action [argument ...]" (or "/Action"), the action being a BaseApp.CommandLineParam name without its "cp"
		/// prefix, e.g. "-BurnImage C:\a.iso". The first argument is the additional parameter. CreateImage takes every
		/// argument as a path and saves them under CommandLine\PathsForImage with the keys "0", "1", ..., where the main
		/// window reads them.
		/// </summary>
		private static void ParseCommandLine(string[] args)
		{
			CommandLineAction = "";
			CommandLineAdditionalParam = "";
			if (args.Length == 0 || args[0].Length < 2 || (args[0][0] != '-' && args[0][0] != '/'))
			{
				return;
			}
			CommandLineAction = "cp" + args[0].Substring(1);
			if (args.Length > 1)
			{
				CommandLineAdditionalParam = args[1];
			}
			if (string.Equals(CommandLineAction, "cpCreateImage", StringComparison.OrdinalIgnoreCase))
			{
				SerializableMap paths = new SerializableMap();
				for (int i = 1; i < args.Length; i++)
				{
					paths.AddPair((i - 1).ToString(), args[i]);
				}
				string saved;
				paths.SaveMap(out saved);
				RegistryHelper.SetString("CommandLine", "PathsForImage", saved);
			}
		}
	}
}
