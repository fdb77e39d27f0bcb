using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using DotNetCommon;
using DotNetCommon.Utils;
using ElriNex;
using EngineLib;
using EngineStandIn;
using JalraLia.NET.Common.Localization;
using JalraLia.NET.Common.Utils;
using Microsoft.Win32;
using ObneVik.ViewModel;
using ObneVik.ViewModel.Wizards;
using ObneVik.ViewModel.Wizards.Base;
using ObneVik.ViewModel.Wizards.Pages;
using Xunit;

namespace ObneVik.Tests
{
	/// <summary>
	/// The wizard page rules whose code runs without WPF. The wizards' steps into the engine pass through their progress
	/// page (WPF-typed fields), and CanMoveToNextPage of most pages sets a MessageBoxImage; Mono cannot load those, so
	/// the pages' checks are reached through the rules those methods call (WizardPageValidations).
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
		public void OnlyTheLastPageOfTheAdvancedMountCarriesTheMountText()
		{
			var wizard = new AdvancedMountWizard(null, ProjectType.pjtAdvancedISOMountWizard);
			wizard.Pages[0].Model.SetNextButtonText();
			wizard.Pages[1].Model.SetNextButtonText();
			Assert.NotEqual(9288, wizard.Pages[0].Model.NextButtonText.TranslationId);
			Assert.Equal(9288, wizard.Pages[1].Model.NextButtonText.TranslationId);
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

		/// <summary>
		/// Next on the source page shows the emulation page, whose options are chosen there; Next on it (the last) mounts
		/// through the devices panel, once. The source page's check sets a MessageBoxImage, which Mono cannot load, so the
		/// move from it skips the check. The panel is made before
		/// the bus service is handed in, so it does not subscribe (its event sink calls into the WPF application).
		/// </summary>
		[Fact]
		public void NextOnTheLastAdvancedMountPageMountsTheImageWithTheChosenOptions()
		{
			string image = Path.Combine(_folder, "disc.iso");
			File.WriteAllBytes(image, new byte[4096]);
			var devices = new DevicesViewModel();
			BaseAppCore.BusService = new BusServiceStandIn();
			try
			{
				var wizard = new AdvancedMountWizard(null, ProjectType.pjtAdvancedISOMountWizard);
				wizard.SetImagePath(image);
				wizard.MoveToNextPage(false);
				var emulation = (AdvancedMountEmuTypeVM)wizard.Pages[1].Model;
				emulation.CurrentDvdRegion = emulation.DvdRegions[2];

				wizard.MoveNextCommand.Execute(null);

				devices.Refresh();
				VirtualDevice device = devices.Devices.Single();
				Assert.Equal(image, device.Source);
				Assert.Equal(((AdvancedMountVM)wizard.Pages[0].Model).CurrentDrive.Value[0], device.DeviceLetter);
				Assert.Equal(2, device.DvdRegion);
			}
			finally
			{
				BaseAppCore.BusService = null;
			}
		}
	}

	/// <summary>The page models of the operation wizards, with the engine stand-in; the settings they save are restored.</summary>
	[Collection("start")]
	public class WizardPageTests : IDisposable
	{
		private static readonly string[] SettingsKeys = { "GuiNamespace", "Config\\CustomFolders", "Config" };
		private readonly string _folder = Path.Combine(Path.GetTempPath(), "dtwizpage-" + Guid.NewGuid().ToString("N"));
		private readonly Dictionary<string, Dictionary<string, object>> _savedSettings = new Dictionary<string, Dictionary<string, object>>();

		public WizardPageTests()
		{
			Directory.CreateDirectory(_folder);
			BaseAppCore.DaemonEngine = new DaemonEngineStandIn(_folder);
			foreach (string key in SettingsKeys)
			{
				using (RegistryKey regKey = Registry.CurrentUser.CreateSubKey(RegistryHelper.ProgramKey + "\\" + key))
					_savedSettings[key] = regKey.GetValueNames().ToDictionary(name => name, name => regKey.GetValue(name));
			}
			RegistryHelper.SetValue("Config\\CustomFolders", "CustomFoldersEnabled", false);
		}

		public void Dispose()
		{
			foreach (string key in SettingsKeys)
			{
				using (RegistryKey regKey = Registry.CurrentUser.CreateSubKey(RegistryHelper.ProgramKey + "\\" + key))
				{
					foreach (string name in regKey.GetValueNames().Where(name => !_savedSettings[key].ContainsKey(name)))
						regKey.DeleteValue(name);
					foreach (KeyValuePair<string, object> value in _savedSettings[key])
						regKey.SetValue(value.Key, value.Value);
				}
			}
			BaseAppCore.DaemonEngine = null;
			Directory.Delete(_folder, true);
		}

		[Fact]
		public void VhdPageNeedsAnExistingFolderAndRoomForAFixedDiskOfTheSizeInItsUnit()
		{
			var page = new CreateVHDVM(null);
			page.ImagePath = Path.Combine(_folder, "missing", "disk.vhd");
			Assert.False(WizardPageValidations.IsPathParamsValid(page));
			Assert.Equal(4650, page.ErrorText.TranslationId);
			page.ImagePath = Path.Combine(_folder, "disk.vhd");
			Assert.True(WizardPageValidations.IsPathParamsValid(page));

			// One more than the free gigabytes: as megabytes it fits, as gigabytes it does not.
			long free = new DriveInfo(Path.GetPathRoot(_folder)).AvailableFreeSpace;
			page.Size = (uint)(free / (1024L * 1024 * 1024) + 1);
			page.SizeMeasurement = BaseAppCore.SizeMeasurement.MB;
			Assert.True(WizardPageValidations.IsVHDSizeValid(page, true));
			page.SizeMeasurement = BaseAppCore.SizeMeasurement.GB;
			Assert.False(WizardPageValidations.IsVHDSizeValid(page, true));
			Assert.Equal(8687, page.ErrorText.TranslationId);
			// A dynamic disk grows as it is written, so its size is not checked.
			Assert.True(WizardPageValidations.IsVHDSizeValid(page, false));
		}

		/// <summary>A page never names its new image after a file that is there, whether or not the name has an extension.</summary>
		[Fact]
		public void ATakenImageNameGetsTheFirstFreeNumber()
		{
			foreach (string name in new[] { "disc.iso", "disc" })
			{
				string taken = Path.Combine(_folder, name);
				File.WriteAllBytes(taken, new byte[1]);
				Assert.Equal(Path.Combine(_folder, name.Replace("disc", "disc(2)")), ObneVik.Utils.EngineHelper.GetUniqueFileName(taken));
			}
		}

		[Fact]
		public void APageAddsItsImageToTheCatalogAsTheGeneralPreferenceSays()
		{
			DotNetCommon.Utils.Settings.SetBool(SettingsOption.AddToIC, false);
			Assert.False(new CreateVHDVM(null).IsAddToICEnabled);
			DotNetCommon.Utils.Settings.SetBool(SettingsOption.AddToIC, true);
			Assert.True(new CreateVHDVM(null).IsAddToICEnabled);
		}

		[Fact]
		public void TrueCryptPageNeedsAPasswordConfirmedTheSame()
		{
			var page = new CreateTrueCryptVM(null);
			page.Password = "";
			Assert.False(WizardPageValidations.IsPasswordParamsValid(page));
			Assert.Equal(4706, page.ErrorText.TranslationId);
			page.Password = "secret";
			page.PasswordConfirm = "Secret";
			Assert.False(WizardPageValidations.IsPasswordParamsValid(page));
			Assert.Equal(4201, page.ErrorText.TranslationId);
			page.PasswordConfirm = "secret";
			Assert.True(WizardPageValidations.IsPasswordParamsValid(page));
		}

		[Fact]
		public void ConverterChecksSplitAndClearedSectorsOnlyWhereTheFormatOffersThem()
		{
			var page = new ConverterParamsVM(null);
			page.CurrentFormat = OutputFormat.MDS;
			page.IsSplitFileChecked = true;
			page.SplitSize = 0;
			Assert.True(page.IsSplitFileEnabled);
			Assert.False(WizardPageValidations.IsSplitParamsValid(page));
			page.IsClearSectorsChecked = true;
			page.StartSector = 20;
			page.EndSector = 10;
			Assert.False(WizardPageValidations.IsClearSectorsParamsValid(page));

			// ISO has no parts, cleared sectors, password or compression: asking unchecks them.
			page.IsSetPasswordChecked = true;
			page.IsCompressDataEnabled = 1;
			page.CurrentFormat = OutputFormat.ISO;
			Assert.False(page.IsSplitFileEnabled || page.IsClearSectorsEnabled || page.IsSetPasswordEnabled || page.CompressImageAllowed);
			Assert.False(page.IsSplitFileChecked || page.IsClearSectorsChecked || page.IsSetPasswordChecked);
			Assert.Equal(0, page.IsCompressDataEnabled);
			Assert.True(WizardPageValidations.IsSplitParamsValid(page));
			Assert.True(WizardPageValidations.IsClearSectorsParamsValid(page));
		}

		/// <summary>A chosen image is read through the engine once; the images the converter cannot take are left out.</summary>
		[Fact]
		public void ConverterListsEachChosenImageOnceWithTheSizeTheEngineReads()
		{
			string image = Path.Combine(_folder, "disc.iso");
			File.WriteAllBytes(image, new byte[3000]);
			string disk = Path.Combine(_folder, "disk.vhd");
			File.WriteAllBytes(disk, new byte[512]);
			var page = new ConverterParamsVM(null);

			page.ImagePath = image;
			page.ImagePath = image;
			page.ImagePath = disk;

			ImageItem item = page.SourceItemsCollection.Single();
			Assert.Equal(image, item.Path);
			Assert.Equal(3000, item.lSize);
		}

		[Fact]
		public void BootableImageNeedsAHexadecimalLoadSegmentAndSectorsToLoad()
		{
			var page = new EditImageAdvancedOptionsVM(null);
			page.IsBootable = true;
			Assert.True(WizardPageValidations.IsBootableParamsValid(page));
			page.LoadSegment = "7CG";
			Assert.False(WizardPageValidations.IsBootableParamsValid(page));
			page.LoadSegment = "7C0";
			page.SectorsCount = 0;
			Assert.False(WizardPageValidations.IsBootableParamsValid(page));
			page.IsBootable = false;
			Assert.True(WizardPageValidations.IsBootableParamsValid(page));
		}

		[Fact]
		public void AnEditedLocalBackupTaskStartsFromTheFoldersItLeftOut()
		{
			var folders = new List<string> { @"C:\data\cache", @"C:\data\temp files" };
			var created = new BackupSourceVM(null) { SourcePath = @"C:\data" };
			created.FSExplorerTransportForVM.SetExceptionFolders(folders);
			var edited = new BackupSourceVM(null) { SourcePath = @"C:\data" };
			edited.SetExceptionFoldersInbase64(created.GetExceptionFoldersInbase64());
			Assert.Equal(folders, edited.FSExplorerTransportForVM.GetExceptedFileFolders());
		}
	}
}
