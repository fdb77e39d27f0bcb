using System;
using System.IO;
using System.Windows.Input;
using DotNetCommon;
using DotNetCommon.Licensing;
using EngineLib;
using EngineStandIn;
using JalraLia.NET.Common.Localization;
using ObneVik.License;
using ObneVik.License.Common;
using ObneVik.License.ViewModel;
using Xunit;

namespace ObneVik.Tests
{
	/// <summary>
	/// The licence against the engine stand-in, which reports every check not activated and refuses every activation.
	/// The tests reach the licence page's model (LicenseViewModel: the licence info, the features and their try and buy
	/// commands), LicenseUtils.CheckAddNewDevice, and the licence wizard's model with its pages (LicenseWizardVM). The
	/// check's page selection (LicensePage.CheckLicenseError), the preference pages and AdminOperationsDecider name
	/// PresentationFramework types (message boxes, the WPF Application BaseApp derives from, ImageSource fields), so Mono
	/// cannot load them.
	/// </summary>
	[Collection("start")]
	public class PrefsLicenseTests : IDisposable
	{
		private readonly string _folder = Path.Combine(Path.GetTempPath(), "dtprefs-" + Guid.NewGuid().ToString("N"));

		public PrefsLicenseTests()
		{
			BaseAppCore.DaemonEngine = new DaemonEngineStandIn(_folder);
		}

		public void Dispose()
		{
			BaseAppCore.DaemonEngine = null;
			Directory.Delete(_folder, true);
		}

		private static LicenseWizardVM WizardForEngineAnswer()
		{
			TCheckingResultInfo info;
			BaseAppCore.DaemonEngine.CheckActivation(TCheckType.Regular, out info);
			return new LicenseWizardVM(ref info);
		}

		// The pages are internal to the program: their commands and texts are read by name.
		private static object Get(object page, string property)
		{
			return page.GetType().GetProperty(property).GetValue(page);
		}

		private static void Run(object page, string command)
		{
			((ICommand)Get(page, command)).Execute(null);
		}

		[Fact]
		public void TheLicencePageReadsEveryFeatureNotActivatedAndNoDeviceMayBeAdded()
		{
			var licensePage = new LicenseViewModel();

			licensePage.RefreshLicenseInfo();
			licensePage.RefreshFeatures(true);

			Assert.Equal(TLicenseCheckingResult.lcrNotActivated, licensePage.Info.CheckLicenseResult);
			Assert.Empty(licensePage.Features);
			Assert.False(licensePage.GetFeature("catch").IsActivated);
			Assert.False(licensePage.GetFeature("catch").CanBeTrial);
			Assert.False(BaseAppCore.IsFeatureActivated("win-integration"));
			Assert.False(LicenseUtils.CheckAddNewDevice());
		}

		[Fact]
		public void TheLicencePageOffersNoTrialOfAFeatureTheEngineGivesNoTrialDaysButOffersItsPurchase()
		{
			var licensePage = new LicenseViewModel();
			licensePage.RefreshFeatures(true);
			Assert.False(licensePage.BuyFeatureCommand.CanExecute(null));

			licensePage.SelectedFeature = licensePage.GetFeature("catch");

			Assert.False(licensePage.TryFeatureCommand.CanExecute(null));
			Assert.True(licensePage.BuyFeatureCommand.CanExecute(null));
		}

		[Fact]
		public void TheWizardsPageCommandsMoveBetweenPagesAndClosingUnlicensedEndsTheProgram()
		{
			LicenseWizardVM wizard = WizardForEngineAnswer();
			bool closed = false;
			wizard.OnClose += () => closed = true;

			wizard.ShowWelcomePage();
			object welcome = wizard.CurrentPage;
			Assert.Equal("LicenseWelcomeNotActivatedPageVM", welcome.GetType().Name);

			Run(welcome, "ActivateCommand");
			Assert.Equal("LicenseEnterSerialPageVM", wizard.CurrentPage.GetType().Name);

			Run(wizard.CurrentPage, "BackCommand");
			Assert.Same(welcome, wizard.CurrentPage);

			Run(welcome, "CloseCommand");
			Assert.True(closed);
			Assert.True(wizard.IsTerminate());
		}

		[Fact]
		public void TheInfoPageShowsTheExpiredCaptionWhenNoTrialDayIsLeft()
		{
			LicenseWizardVM wizard = WizardForEngineAnswer();

			wizard.ShowWizardPageAction(LicenseWizardActions.Info);

			object info = wizard.CurrentPage;
			Assert.Equal("LicenseInfoPageVM", info.GetType().Name);
			Assert.Equal(DTLocalization.GetString(LocalizationStrings.FIELD_TRIAL_EXPIRED), Get(info, "ExpiresCaption"));
			Assert.Equal("", Get(info, "ExpiresDate"));
		}
	}
}
