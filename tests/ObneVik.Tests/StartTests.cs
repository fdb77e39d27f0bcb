using System;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Reflection;
using DotNetCommon;
using DotNetCommon.Utils;
using ElriNex;
using EngineLib;
using EngineStandIn;
using JalraLia.NET.Common.Utils;
using ObneVik.Utils;
using ObneVik.ViewModel;
using ObneVik.ViewModel.ImageCatalog.Items;
using ObneVik.ViewModel.Wizards;
using ObneVik.ViewModel.Wizards.Base;
using ObneVik.ViewModel.Wizards.Pages;
using Xunit;

namespace ObneVik.Tests
{
	/// <summary>
	/// The program's start up to the point where WPF needs a screen (BaseApp.BaseMain runs BaseAppCore.Prepare first;
	/// BaseApp itself is a WPF Application, which Mono cannot load).
	/// </summary>
	[Collection("start")]
	public class StartTests : IDisposable
	{
		private readonly string _folder = Path.Combine(Path.GetTempPath(), "dtstart-" + Guid.NewGuid().ToString("N"));

		public StartTests()
		{
			BaseAppCore.DaemonEngine = new DaemonEngineStandIn(_folder);
			// Cleared first so the paths check reads only what this test's Prepare wrote, not a
			// value left by an earlier run.
			FrameworkTests.DeleteValue("CommandLine", "PathsForImage");
		}

		public void Dispose()
		{
			BaseAppCore.DaemonEngine = null;
			Directory.Delete(_folder, true);
			FrameworkTests.DeleteValue("CommandLine", "PathsForImage");
			// Resets the announcement flag that the service test sets, so later tests start
			// without it.
			FrameworkTests.DeleteValue("GuiNamespace", "CatchAnnouncement");
		}

		[Fact]
		public void StartReadsTheCommandLineKeepsTheHandedInEngineAndCreatesTheSettings()
		{
			// Captured before Prepare so the Same assertion shows Prepare keeps the engine handed
			// in and makes no engine of its own.
			IDaemonProEngine engine = BaseAppCore.DaemonEngine;

			// "-BurnImage" should become the action "cpBurnImage", and the next argument its
			// additional parameter.
			BaseAppCore.Prepare(new[] { "-BurnImage", @"C:\images\disc.iso" });

			Assert.Equal("cpBurnImage", BaseAppCore.CommandLineAction);
			Assert.Equal(@"C:\images\disc.iso", BaseAppCore.CommandLineAdditionalParam);
			Assert.Same(engine, BaseAppCore.DaemonEngine);
			Assert.NotNull(BaseAppCore.settings);
			Assert.NotNull(BaseAppCore.UserPreferences);
		}

		[Fact]
		public void CreateImageSavesEveryPathWhereTheMainWindowReadsThem()
		{
			BaseAppCore.Prepare(new[] { "/CreateImage", @"C:\data\a", @"C:\data\b" });

			SerializableMap paths = new SerializableMap();
			// Prepare saves the paths as one serialized map keyed "0", "1", … in argument order;
			// reading key "2" proves exactly two paths were saved.
			paths.LoadMap(RegistryHelper.GetString("CommandLine", "PathsForImage", ""));
			string first, second, third;
			Assert.True(paths.GetValue("0", out first));
			Assert.True(paths.GetValue("1", out second));
			Assert.False(paths.GetValue("2", out third));
			Assert.Equal(@"C:\data\a", first);
			Assert.Equal(@"C:\data\b", second);
		}

		[Fact]
		public void WithNoServiceHandedInTheStartsListsReadItNotStartedAndMountsAskNothing()
		{
			BaseAppCore.Prepare(new string[0]);
			string image = Path.Combine(_folder, "disc.iso");
			File.WriteAllBytes(image, new byte[4096]);

			// What the main window's model makes first: the network device list (announcement flag set) and the devices panel.
			RegistryHelper.SetValue("GuiNamespace", "CatchAnnouncement", true);
			var list = new NetworkDevicesViewModel();
			list.Init();
			Assert.Empty(list.NetworkDevicesCollection);
			// With no bus service handed in, the list stays without an announcement even though
			// the flag is set.
			Assert.False(list.IsAnnouncement);
			list.RemoveAnnouncement();
			list.Dispose();
			var devices = new DevicesViewModel();

			var catalog = new ICListViewModel();
			catalog.LoadImageCatalog();
			catalog.SelectICItem(catalog.AddImages(new StringCollection { image }).Single());
			catalog.MountImage();
			devices.AdvancedMount(image, TDeviceEmulationType.etStandard, "", null);
			// Unmounting a device built from an empty TDevice must leave the panel's list empty
			// rather than fail.
			devices.Unmount(new VirtualDevice(null, new TDevice()));
			Assert.Empty(devices.Devices);

			// The transfer settings page, opened from the Drives catalog or beside the device list.
			var settings = new NetworkDeviceSettingsVM(null);
			settings.SavingFolder = _folder;
			settings.SetPermissions(new AuthDevice(), FileTransfer.eAccessLevel.FT_ACCESS_LEVEL_TRUSTED, FileTransfer.eAccessLevel.FT_ACCESS_LEVEL_TRUSTED);
			Assert.Empty(settings.AuthDevices);
		}

		[Fact]
		public void TheDiskPagesStartWithAFileSystemTheirListOffers()
		{
			// Every value of HDDFS counts as a file system the disk pages offer.
			var offered = Enum.GetValues(typeof(BaseAppCore.HDDFS)).Cast<BaseAppCore.HDDFS>();

			Assert.Contains(new CreateVHDVM(null).FileSystem, offered);
			Assert.Contains(new CreateTrueCryptParamsVM(null).FileSystem, offered);
		}

		[Fact]
		public void ADestroyedWizardNoLongerHearsTheEventsItsConstructorSubscribed()
		{
			DTWizardBase[] wizards = { new ConverterWizard(null), new MakeDiscImageWizard(null), new CreateDataImageWizard(null, true),
				new CreateAudioImageWizard(null), new CreateVHDWizard(null), new CreateTrueCryptImageWizard(null), new ProtectedDataWizard(null) };

			foreach (DTWizardBase wizard in wizards)
				wizard.Destroy();

			// Reads each static non-public delegate field of EventAggregator, treating a null
			// field as having no handlers. The test fails if any handler's target is one of the
			// destroyed wizards.
			foreach (FieldInfo field in typeof(EventAggregator).GetFields(BindingFlags.Static | BindingFlags.NonPublic).Where(f => typeof(Delegate).IsAssignableFrom(f.FieldType)))
				Assert.DoesNotContain(((Delegate)field.GetValue(null))?.GetInvocationList() ?? new Delegate[0], handler => wizards.Contains(handler.Target));
		}
	}
}
