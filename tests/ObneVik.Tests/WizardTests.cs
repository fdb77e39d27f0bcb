using System;
using System.IO;
using DotNetCommon;
using DotNetCommon.Utils;
using ElriNex;
using EngineStandIn;
using JalraLia.NET.Common.Localization;
using ObneVik.ViewModel.Wizards;
using ObneVik.ViewModel.Wizards.Base;
using ObneVik.ViewModel.Wizards.Pages;
using Xunit;

namespace ObneVik.Tests
{
	/// <summary>
	/// The wizard page rules whose code runs without WPF. The wizards' steps into the engine name BaseApp (a WPF
	/// Application, with the nested enums the pages use) and the pages' error rules set a MessageBoxImage; Mono cannot
	/// load those, so they are not reached here.
	/// </summary>
	public class WizardTests
	{
		private static string Option(string map, string key)
		{
			var options = new SerializableMap();
			options.LoadMap(map);
			string value;
			Assert.True(options.GetValue(key, out value), key);
			return value;
		}

		[Fact]
		public void AdvancedMountHandsTheChosenDriveAndOptionsToTheMount()
		{
			string folder = Path.Combine(Path.GetTempPath(), "WizardTests-" + Guid.NewGuid().ToString("N"));
			Directory.CreateDirectory(folder);
			try
			{
				string image = Path.Combine(folder, "disk.vhd");
				File.WriteAllBytes(image, new byte[512]);
				var wizard = new AdvancedMountWizard(null, ProjectType.pjtAdvancedVHDMountWizard);
				wizard.SetImagePath(image);
				var source = (AdvancedMountVM)wizard.Pages[0].Model;
				var emulation = (AdvancedMountEmuTypeVM)wizard.Pages[1].Model;
				Assert.True(source.IsVHD);

				// The drive gets the first free letter; a hard-disk image mounts as a standard drive even when SCSI is chosen.
				emulation.StandardIsChecked = false;
				emulation.SCSIIsChecked = true;
				emulation.IsAutoInsert = true;
				emulation.CurrentDvdRegion = emulation.DvdRegions[2];
				string parameters = wizard.MountParameters();
				Assert.Equal(source.CurrentDrive.Value, Option(parameters, "CurrentDrive"));
				Assert.NotEqual("-", source.CurrentDrive.Value);
				Assert.Equal("1", Option(parameters, "AutoInsert"));
				Assert.Equal("2", Option(parameters, "DvdRegion"));
				Assert.Equal("", Option(parameters, "MountFolderPath"));
				Assert.Equal(TDeviceEmulationType.etStandard, wizard.EmulationType);

				// An image mounts as the drive type chosen; mounted to a folder, it takes no letter.
				wizard.SetImagePath(Path.Combine(folder, "disc.iso"));
				Assert.Equal(TDeviceEmulationType.etSCSI, wizard.EmulationType);
				emulation.MountToFolder = true;
				emulation.MountFolderPath = folder;
				parameters = wizard.MountParameters();
				Assert.Equal("-", Option(parameters, "CurrentDrive"));
				Assert.Equal(folder, Option(parameters, "MountFolderPath"));
			}
			finally
			{
				Directory.Delete(folder, true);
			}
		}

		[Fact]
		public void EmulationPageRules()
		{
			var page = new AdvancedMountEmuTypeVM(null, new Localizable(9288));

			// A standard drive cannot be attached to a physical drive; SCSI/IDE can.
			Assert.False(page.AttachingEnabled);
			page.StandardIsChecked = false;
			Assert.True(page.AttachingEnabled);

			// Mounting to a folder needs the folder.
			page.MountToFolder = true;
			Assert.False(page.CanMoveToNextPage());
			page.MountFolderPath = Path.GetTempPath();
			Assert.True(page.CanMoveToNextPage());

			// The Next text is the one the wizard gives.
			Assert.Equal(9288, page.NextButtonText.TranslationId);
		}

		[Fact]
		public void APageGoesOnOnlyWhenItsLinkedPageAllowsIt()
		{
			var page = new AdvancedMountEmuTypeVM(null, new Localizable(9288));
			var linked = new AdvancedMountEmuTypeVM(null, new Localizable(9288));
			page.LinkedViewModelVM = linked;
			Assert.Same(page, linked.LinkedParentVM);

			linked.MountToFolder = true;
			Assert.False(page.CanMoveToNextPage());
			Assert.False(page.NextIsEnabled);
			// Without asking the linked page, this page's own rules allow it.
			Assert.True(page.CanMoveToNextPage(true, false));

			linked.MountFolderPath = Path.GetTempPath();
			Assert.True(page.NextIsEnabled);
		}
	}

	/// <summary>The wizards' feature check against the engine stand-in, where no feature is activated.</summary>
	[Collection("start")]
	public class WizardFeatureTests : IDisposable
	{
		private readonly string _folder = Path.Combine(Path.GetTempPath(), "dtwizard-" + Guid.NewGuid().ToString("N"));

		public WizardFeatureTests()
		{
			BaseAppCore.DaemonEngine = new DaemonEngineStandIn(_folder);
		}

		public void Dispose()
		{
			BaseAppCore.DaemonEngine = null;
			Directory.Delete(_folder, true);
		}

		[Fact]
		public void AWizardWhoseFeatureIsNotActivatedStopsBeforeItsOperation()
		{
			var wizard = new AdvancedMountWizard(null, ProjectType.pjtAdvancedISOMountWizard);
			Assert.Equal("free", wizard.FeatureGUID);
			Assert.False(wizard.IsWizardUnlocked);
			Assert.False(wizard.CheckFeatureState());
		}
	}
}
