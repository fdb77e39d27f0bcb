using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Threading;
using DotNetCommon;
using ElriNex;
using EngineLib;
using EngineStandIn;
using ObneVik.ViewModel;
using ObneVik.ViewModel.ImageCatalog.Base;
using ObneVik.ViewModel.ImageCatalog.Items;
using ObneVik.ViewModel.SecondaryWindows;
using Xunit;

namespace ObneVik.Tests
{
	/// <summary>
	/// The image catalog's jobs through the program's view models, on the engine stand-in handed in where the program
	/// gets the engine and the bus service (BaseAppCore, behind BaseApp.daemonEngine and BaseDSServiceApp.dsBusService).
	/// </summary>
	[Collection("start")]
	public class CatalogTests : IDisposable
	{
		/// <summary>
		/// The "N" format gives 32 hex digits without dashes. xUnit builds a new instance for each
		/// test, so every test gets its own folder.
		/// </summary>
		private readonly string _folder = Path.Combine(Path.GetTempPath(), "dtcatalog-" + Guid.NewGuid().ToString("N"));
		private readonly DaemonEngineStandIn _engine;

		public CatalogTests()
		{
			Directory.CreateDirectory(_folder);
			// The engine's path lies inside the test folder, so Dispose's recursive delete removes
			// the engine's files as well.
			_engine = new DaemonEngineStandIn(Path.Combine(_folder, "engine"));
			BaseAppCore.DaemonEngine = _engine;
			BaseAppCore.BusService = new BusServiceStandIn();
		}

		public void Dispose()
		{
			// Clearing both slots keeps a later test from reaching this test's engine after its
			// folder is gone.
			BaseAppCore.DaemonEngine = null;
			BaseAppCore.BusService = null;
			Directory.Delete(_folder, true);
		}

		private string Image(string name, int size = 4096)
		{
			string path = Path.Combine(_folder, name);
			Directory.CreateDirectory(Path.GetDirectoryName(path));
			byte[] data = new byte[size];
			// The random generator is seeded by size, so files of equal size have identical bytes;
			// the contents are used only for hashing and byte counts.
			new Random(size).NextBytes(data);
			File.WriteAllBytes(path, data);
			return path;
		}

		private static StringCollection Files(params string[] paths)
		{
			StringCollection files = new StringCollection();
			files.AddRange(paths);
			return files;
		}

		/// <summary>
		/// A new view model reloads from the engine, so calling this again shows what was stored
		/// rather than what is held in memory.
		/// </summary>
		private static ICListViewModel LoadedCatalog()
		{
			ICListViewModel catalog = new ICListViewModel();
			catalog.LoadImageCatalog();
			return catalog;
		}

		/// <summary>
		/// The devices panel gets the mount results. Its event sink calls into the WPF application, so it is made before the
		/// bus service is handed in (then it does not subscribe), and the tests do what DTLiteUltraBaseApp.OnImageMountStateChanged
		/// does with the event.
		/// </summary>
		private static DevicesViewModel UnhookedDevices()
		{
			IDSBusService bus = BaseAppCore.BusService;
			BaseAppCore.BusService = null;
			DevicesViewModel devices = new DevicesViewModel();
			BaseAppCore.BusService = bus;
			return devices;
		}

		[Fact]
		public void Catalog_AddMoveDelete_ReachTheEngineCatalogUnderUniqueNames()
		{
			string first = Image("a/disc.iso");
			string second = Image("b/disc.iso");
			ICListViewModel catalog = LoadedCatalog();

			List<ICItem> added = catalog.AddImages(Files(first, second));
			// Both files are named disc.iso, in different folders. Names drop the extension, and
			// the second gets a " (2)" suffix to stay unique.
			Assert.Equal(new[] { "disc", "disc (2)" }, added.Select(i => i.Name));

			ITreeItems root;
			_engine.GetImageCatalog().GetRootFolder(out root);
			ITreeItem folderItem = null;
			// The folder is created directly in the engine catalog, not through the view model, so
			// the catalog is reloaded below to pick it up.
			_engine.GetImageCatalog().AddItem(root, ref folderItem);
			folderItem.Name = "Games";
			catalog = LoadedCatalog();
			ICItem folder = catalog.ItemsModel.ListChildren.OfType<ICItem>().Single(i => i.IsTreeItem);
			ICItem image = catalog.ItemsModel.ListChildren.OfType<ICItem>().First(i => i.ImagePath == second);

			catalog.MoveItem(new List<ItemModel> { image }, folder);
			// Passing false removes the entry only; the assertion at the end checks that the file
			// stays on disk.
			catalog.RemoveItems(catalog.ItemsModel.ListChildren.OfType<ICItem>().Where(i => i.ImagePath == first).ToList(), false);

			catalog = LoadedCatalog();
			// After the move and the removal, the root holds only the folder, with the second
			// image inside it.
			ICItem reloadedFolder = catalog.ItemsModel.ListChildren.OfType<ICItem>().Single();
			Assert.Equal("Games", reloadedFolder.Name);
			Assert.Equal(second, reloadedFolder.ListChildren.OfType<ICItem>().Single().ImagePath);
			Assert.True(File.Exists(first));
		}

		[Fact]
		public void AddImages_SkipsFilesAlreadyInTheCatalogAndMissingFiles()
		{
			string image = Image("disc.iso");
			ICListViewModel catalog = LoadedCatalog();
			catalog.AddImages(Files(image));

			// The repeated file and the missing path are both skipped, so the result is empty. The
			// reload shows that no duplicate entry was stored.
			List<ICItem> again = catalog.AddImages(Files(image, Path.Combine(_folder, "none.iso")));

			Assert.Empty(again);
			Assert.Single(LoadedCatalog().ItemsModel.ListChildren);
		}

		[Fact]
		public void Delete_AlsoFromDisk_RemovesTheImageWithItsDataFiles()
		{
			string descriptor = Image("a/disc.mds");
			// The .mdf shares the .mds's base name, so deleting the descriptor from disk takes the
			// data file with it. The unrelated disc2.iso must survive both on disk and in the
			// catalog.
			string data = Image("a/disc.mdf");
			string other = Image("a/disc2.iso");
			ICListViewModel catalog = LoadedCatalog();
			catalog.AddImages(Files(descriptor, other));

			catalog.RemoveItems(catalog.ItemsModel.ListChildren.OfType<ICItem>().Where(i => i.ImagePath == descriptor).ToList(), true);

			Assert.False(File.Exists(descriptor) || File.Exists(data));
			Assert.True(File.Exists(other));
			Assert.Equal(other, LoadedCatalog().ItemsModel.ListChildren.OfType<ICItem>().Single().ImagePath);
		}

		/// <summary>The add-to-catalog dialog names a new folder by a folder item without its catalog item.</summary>
		[Fact]
		public void AddToCatalog_IntoANewFolder_MakesTheFolderWithTheImageInIt()
		{
			string path = Image("disc.iso");

			LoadedCatalog().AddToCatalog(path, new ObneVik.View.SecondaryWindows.ICFolderItem { Name = "Games" }, "Disc");

			// A separate load reads back what AddToCatalog stored in the engine.
			ICItem folder = LoadedCatalog().ItemsModel.ListChildren.OfType<ICItem>().Single();
			Assert.True(folder.IsTreeItem);
			Assert.Equal("Games", folder.Name);
			ICItem image = folder.ListChildren.OfType<ICItem>().Single();
			Assert.Equal(("Disc", path), (image.Name, image.ImagePath));
		}

		[Fact]
		public void MountAndUnmount_ShowTheMountStateOnTheCatalogItem()
		{
			string path = Image("disc.iso");
			ICListViewModel catalog = LoadedCatalog();
			ICItem image = catalog.AddImages(Files(path)).Single();
			DevicesViewModel devices = UnhookedDevices();
			// MountImage and UnmountImage act on the selected item.
			catalog.SelectICItem(image);

			catalog.MountImage();
			((ICItem)catalog.ItemsModel).ChangeImageMountState(path.ToLower());
			// LastResult 0 is the bus's success result for the mount.
			Assert.Equal(0, devices.LastResult);
			Assert.True(image.IsMounted);
			// Refresh rereads the virtual devices; the mounted one reports the image's exact path
			// as its Source.
			devices.Refresh();
			Assert.Contains(devices.Devices, d => d.Source == path);

			catalog.UnmountImage();
			((ICItem)catalog.ItemsModel).ChangeImageMountState(path.ToLower());
			Assert.False(image.IsMounted);
			devices.Refresh();
			Assert.DoesNotContain(devices.Devices, d => d.Source == path);
		}

		/// <summary>
		/// The application hands the mount state on with the path lower-cased; it reaches an image inside a catalog folder
		/// whose path has capitals.
		/// </summary>
		[Fact]
		public void MountState_ReachesAnImageInsideAFolder_WhateverTheCaseOfItsPath()
		{
			// Capitals in the folder, the file name and the extension make the lower-cased path
			// differ from the stored one, so the match must ignore case.
			string path = Image("Games/Disc.ISO");
			ICListViewModel catalog = LoadedCatalog();
			catalog.AddImages(Files(path));
			ITreeItems root;
			_engine.GetImageCatalog().GetRootFolder(out root);
			ITreeItem folderItem = null;
			_engine.GetImageCatalog().AddItem(root, ref folderItem);
			folderItem.Name = "Games";
			catalog = LoadedCatalog();
			catalog.MoveItem(new List<ItemModel> { catalog.ItemsModel.ListChildren.OfType<ICItem>().Single(i => i.ImagePath == path) },
				catalog.ItemsModel.ListChildren.OfType<ICItem>().Single(i => i.IsTreeItem));
			catalog = LoadedCatalog();
			ICItem image = catalog.ItemsModel.ListChildren.OfType<ICItem>().Single().ListChildren.OfType<ICItem>().Single();
			UnhookedDevices();
			catalog.SelectICItem(image);

			catalog.MountImage();
			((ICItem)catalog.ItemsModel).ChangeImageMountState(path.ToLower());

			Assert.True(image.IsMounted);
		}

		[Fact]
		public void Sort_SameColumnTwice_ReversesAndIsReadBackByANewList()
		{
			ICListViewModel catalog = LoadedCatalog();
			// b.iso is 10 bytes and a.iso is 20 bytes. The first size sort is ascending and gives
			// b, a. Sorting the same column again reverses it to a, b.
			catalog.AddImages(Files(Image("b.iso", 10), Image("a.iso", 20)));

			// The string overload and the SortBy overload pick the same column, since the second
			// call reverses the first.
			catalog.Sort("nSize");
			Assert.Equal(new[] { "b", "a" }, catalog.ItemsModel.ListChildren.Select(i => i.Name));
			catalog.Sort(SortBy.Size);
			Assert.Equal(new[] { "a", "b" }, catalog.ItemsModel.ListChildren.Select(i => i.Name));

			ICListViewModel reopened = LoadedCatalog();
			// A freshly loaded list reads back the size column and the descending order, so both
			// were stored.
			Assert.Equal(SortBy.Size, reopened.CurrentSortBy);
			Assert.False(reopened.SortAscending);
		}

		[Fact]
		public void ImageInfo_CalculatesTheHashWithProgress_AndACancelledRunLeavesNoHash()
		{
			string path = Image("disc.iso", 3 * 1024 * 1024);
			ICListViewModel catalog = LoadedCatalog();
			ImageInfoModel info = new ImageInfoModel(catalog.AddImages(Files(path)).Single());
			// The model offers two algorithms. The default first one is checked against MD5 below.
			Assert.Equal(2, info.HashAlg.Count);

			info.CalculateHash();
			// SpinUntil returns false after 10 seconds, so a hung calculation fails the test
			// instead of blocking it.
			Assert.True(SpinWait.SpinUntil(() => !info.IsCalculating, 10000));
			string md5;
			using (MD5 hash = MD5.Create())
				md5 = BitConverter.ToString(hash.ComputeHash(File.ReadAllBytes(path))).Replace("-", "");
			Assert.Equal(md5, info.FileHash, StringComparer.OrdinalIgnoreCase);
			Assert.Equal(100, info.CurrentProgressPos);

			// The user stops the second run at its first progress report, as the dialog's button does.
			info.CurrentHashAlg = info.HashAlg[1];
			// Only the first progress report clears IsCalculating; the guard skips later reports
			// once the run is already stopped.
			info.PropertyChanged += (s, e) => { if (e.PropertyName == "CurrentProgressPos" && info.IsCalculating) info.IsCalculating = false; };
			info.CalculateHash();
			// CalculateIsEnabled coming back marks the end of the stopped run; the hash must then
			// be empty, not partial.
			Assert.True(SpinWait.SpinUntil(() => info.CalculateIsEnabled, 10000));
			Assert.True(string.IsNullOrEmpty(info.FileHash));
		}

		[Fact]
		public void Mount_OfAnImageWhoseFileIsGone_ReportsTheErrorAndLeavesTheItemUnmounted()
		{
			string path = Image("disc.iso");
			ICListViewModel catalog = LoadedCatalog();
			ICItem image = catalog.AddImages(Files(path)).Single();
			DevicesViewModel devices = UnhookedDevices();
			// The file is deleted after it was added, so the catalog entry exists but the mount
			// has nothing to open.
			File.Delete(path);
			catalog.SelectICItem(image);

			catalog.MountImage();
			((ICItem)catalog.ItemsModel).ChangeImageMountState(path.ToLower());

			Assert.NotEqual(0, devices.LastResult);
			Assert.False(image.IsMounted);
		}

		[Fact]
		public void ImageInfo_OfAnImageWhoseFileIsGone_OffersNoCalculation()
		{
			string path = Image("disc.iso");
			ICListViewModel catalog = LoadedCatalog();
			ImageInfoModel info = new ImageInfoModel(catalog.AddImages(Files(path)).Single());
			File.Delete(path);

			// The algorithm list is still filled, while the choice and the start button are both
			// disabled once the file is gone.
			Assert.Equal(2, info.HashAlg.Count);
			Assert.False(info.AlgTypeIsEnabled);
			Assert.False(info.CalculateIsEnabled);
			Assert.False(info.IsCalculating);
		}

		/// <summary>
		/// What the device-parameters dialog's Apply sends (its model cannot load under Mono: its field _errorMessageImage is a
		/// PresentationFramework type): each setting reaches the device manager alone and the device reads it back, '-' being
		/// no letter, so Apply's compare-before-set sees the new state.
		/// </summary>
		[Fact]
		public void DeviceParameters_EachSettingReachesTheDeviceManagerAloneAndIsReadBack()
		{
			string path = Image("disc.iso");
			ICListViewModel catalog = LoadedCatalog();
			catalog.SelectICItem(catalog.AddImages(Files(path)).Single());
			DevicesViewModel devices = UnhookedDevices();
			catalog.MountImage();
			devices.Refresh();
			VirtualDevice device = devices.Devices.Single(d => d.Source == path);
			string folder = Directory.CreateDirectory(Path.Combine(_folder, "mnt")).FullName;

			// The letter is given in lower case and read back as 'Q'.
			device.SetDeviceLetter('q');
			device.SetMountPoint(folder);
			device.SetDVDRegion(2);
			device.SetWorkAfterEject(true);
			Assert.Equal(('Q', folder, 2, true), (device.DeviceLetter, device.MountFolder, device.DvdRegion, device.IsWorkAfterEject));

			// '-' removes the letter. After a Refresh, the reread device still has the mount
			// folder, region and eject flag set earlier.
			device.SetDeviceLetter('-');
			devices.Refresh();
			VirtualDevice reread = devices.Devices.Single(d => d.Source == path);
			Assert.Equal(('-', folder, 2, true), (reread.DeviceLetter, reread.MountFolder, reread.DvdRegion, reread.IsWorkAfterEject));
		}

		/// <summary>
		/// A VHD's stored default device is a mask (2: fixed, 1: read-only); the choices read from it and written back.
		/// </summary>
		[Fact]
		public void ImageProperties_VhdMask_IsReadIntoTheChoicesAndWrittenBackWithTheChange()
		{
			ImagePropertiesDialogVM properties = new ImagePropertiesDialogVM();
			// 3 is 2 | 1, that is fixed and read-only, so the removable and writable choices are
			// off.
			properties.SetVHDParamsFromMask(3);
			Assert.True(properties.FixedVHD && properties.ReadOnlyVHD);
			Assert.False(properties.RemovableVHD || properties.WritableVHD);
			Assert.Equal(3, properties.GetVHDParamsFromMask());

			properties.FixedVHD = false;
			// Turning fixed off and removable on drops bit 2. Read-only remains, giving 1.
			properties.RemovableVHD = true;

			Assert.Equal(1, properties.GetVHDParamsFromMask());
		}

		/// <summary>
		/// The list view's rows are bound to IsSelectedInList, so clearing the flag deselects the row, whose selection
		/// change comes back as DeSelectICItem while DeSelectAll is still going through the selection.
		/// </summary>
		[Fact]
		public void DeSelectAll_WhileTheListDeselectsEachRowBack_ClearsTheWholeSelection()
		{
			ICListViewModel catalog = LoadedCatalog();
			List<ICItem> images = catalog.AddImages(Files(Image("a.iso"), Image("b.iso")));
			foreach (ICItem image in images)
			{
				catalog.SelectICItem(image);
				// This mirrors the list view: when the flag clears, the handler calls
				// DeSelectICItem while DeSelectAll is still running. Both the selection and every
				// flag must still end up cleared.
				image.PropertyChanged += (s, e) => { if (e.PropertyName == "IsSelectedInList" && !image.IsSelectedInList) catalog.DeSelectICItem(image); };
			}

			catalog.DeSelectAll();

			Assert.Empty(catalog.SelectedItems);
			Assert.DoesNotContain(images, i => i.IsSelectedInList);
		}

		/// <summary>The image dialogs of the context menu act on an image; a catalog folder offers none of them.</summary>
		[Fact]
		public void ImageDialogs_AreOfferedForAnImage_NotForAFolder()
		{
			ITreeItems root;
			_engine.GetImageCatalog().GetRootFolder(out root);
			ITreeItem folderItem = null;
			// The folder exists before the catalog loads, so the image is added beside it at the
			// root.
			_engine.GetImageCatalog().AddItem(root, ref folderItem);
			folderItem.Name = "Games";
			ICListViewModel catalog = LoadedCatalog();
			ICItem image = catalog.AddImages(Files(Image("a.iso"))).Single();
			ICItem folder = catalog.ItemsModel.ListChildren.OfType<ICItem>().Single(i => i.IsTreeItem);

			catalog.SelectICItem(folder);
			Assert.DoesNotContain(new[] { catalog.ImageInfoCommand, catalog.BoxArtCommand, catalog.PropertiesCommand }, c => c.CanExecute(null));
			// DeSelectAll comes first, so only the image is selected when the commands are checked
			// again.
			catalog.DeSelectAll();
			catalog.SelectICItem(image);
			Assert.All(new[] { catalog.ImageInfoCommand, catalog.BoxArtCommand, catalog.PropertiesCommand }, c => Assert.True(c.CanExecute(null)));
		}
	}
}
