using DotNetCommon.Licensing;
using EngineLib;
using ObneVik.License;
using ObneVik.ViewModel.Wizards.Base;

namespace DotNetCommon
{
	/// <summary>
	/// The feature gates: each reads the engine's answer (through the licence page's view model); the engine decides
	/// what is activated and what a trial or purchase does.
	/// </summary>
	public static partial class BaseAppCore
	{
		private static LicenseViewModel LicensePage => m_MainWnd?.MainWindowViewModel?.LicenseViewModel;

		public static LicenseViewModel.Feature GetFeatureByGUID(string featureId)
		{
			return (LicensePage ?? new LicenseViewModel()).GetFeature(featureId);
		}

		/// <summary>The feature of the wizard the host makes for the type (its FeatureGUID), null for none.</summary>
		public static string GetFeatureGUID(ProjectType type)
		{
			return m_MainWnd?.MainWindowViewModel?.WizardHost?.GetCurrentOrCreateNewWizard(type)?.FeatureGUID;
		}

		/// <summary>The feature of a wizard catalog, as its wizards name it.</summary>
		public static string GetFeatureGUID(WizardCatalogType type)
		{
			switch (type)
			{
				case WizardCatalogType.MainPage:
				case WizardCatalogType.Drives: return "free";
				case WizardCatalogType.Settings: return "win-integration";
				case WizardCatalogType.ImageEditor:
				case WizardCatalogType.Imaging: return "new-image";
				case WizardCatalogType.Burn:
				case WizardCatalogType.BurnDisc: return "disc-burn";
				case WizardCatalogType.VHD: return "virtual-hdd";
				case WizardCatalogType.USB: return "usb";
				case WizardCatalogType.Virtual: return "writable-virtual-device";
				default: return null;
			}
		}

		public static bool IsFeatureActivated(WizardCatalogType type)
		{
			return IsFeatureActivated(GetFeatureGUID(type));
		}

		public static void TryFeature(string featureId)
		{
			StartTryFeature(featureId);
		}

		/// <summary>Asks the engine for a trial; a refusal goes to the licence wizard's page selection.</summary>
		public static void StartTryFeature(string featureId)
		{
			TCheckingResultInfo result;
			daemonEngine.ActivateLicense(LicenseType.ltTrial, "", "", out result);
			if (result.Result != TLicenseCheckingResult.lcrSuccess)
			{
				new LicenseWizard(ref result, m_MainWnd).DoModalLicenseError();
			}
			m_MainWnd?.UpdateLicense();
		}

		/// <summary>The licence wizard with the engine's purchase offer.</summary>
		public static void BuyFeature(string featureId)
		{
			TCheckingResultInfo result;
			daemonEngine.CheckActivation(TCheckType.Regular, out result);
			new LicenseWizard(ref result, m_MainWnd).DoModalOfferOnly();
			m_MainWnd?.UpdateLicense();
		}

		/// <summary>The licence page, showing the feature.</summary>
		public static void LearnMore(string featureId)
		{
			if (LicensePage == null)
			{
				return;
			}
			m_MainWnd.MainWindowViewModel.ShowLicenseCommand.Execute(null);
			LicensePage.SelectedFeature = LicensePage.GetFeature(featureId);
		}

		public static void ShowFeatureIntoLicenseWindow(WizardCatalogType type)
		{
			LearnMore(GetFeatureGUID(type));
		}
	}
}
