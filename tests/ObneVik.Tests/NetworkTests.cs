using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using DotNetCommon;
using DotNetCommon.Structs;
using DotNetCommon.Utils.FileTransfer;
using ElriNex;
using EngineStandIn;
using FileTransfer;
using JalraLia.NET.Common.Localization;
using ObneVik.Utils;
using ObneVik.ViewModel.NetworkDeviceFiles.Base;
using ObneVik.ViewModel.NetworkDevices.Base;
using Xunit;

namespace ObneVik.Tests
{
	/// <summary>
	/// Network devices and file transfer through the program's own classes, on the file-transfer stand-in handed in where the
	/// program holds the service (BaseAppCore, behind BaseDSServiceApp.networkDeviceManager); its answers come back through
	/// FileTransferHelper, the program's one sink of the service's events.
	/// </summary>
	[Collection("start")]
	public class NetworkTests : IDisposable
	{
		/// <summary>
		/// A folder unique to this test instance, deleted with its contents in Dispose.
		/// </summary>
		private readonly string _folder = Path.Combine(Path.GetTempPath(), "dtnetwork-" + Guid.NewGuid().ToString("N"));
		private readonly NetworkDeviceManagerStandIn _service;
		private readonly TNetworkDevice _phone;
		private readonly Events _events = new Events();

		public NetworkTests()
		{
			Directory.CreateDirectory(_folder);
			_service = new NetworkDeviceManagerStandIn(_folder, 47100);
			BaseAppCore.NetworkDeviceManager = _service;
			_service.Start(0);
			_phone = _service.AddReachableDevice("10.0.0.5", 47100, "Phone", (int)NetDeviceType.Android);
			// The handlers are added before DiscoverDevice, so the phone's "added" event is the
			// first Log entry every test starts from.
			FileTransferHelper.Instance.AddDeviceHandler(_events);
			FileTransferHelper.Instance.AddBrowseEventsHandler(_events);
			_service.DiscoverDevice("10.0.0.5", 47100);
			// Photos holds b.jpg with "bb" (2 bytes) and the folder Trip with a.jpg holding "a" (1
			// byte); later asserts rely on these names and sizes.
			string photos = Path.Combine(_service.DeviceFolder(_phone.bsId), "Photos");
			Directory.CreateDirectory(Path.Combine(photos, "Trip"));
			File.WriteAllText(Path.Combine(photos, "b.jpg"), "bb");
			File.WriteAllText(Path.Combine(photos, "Trip", "a.jpg"), "a");
		}

		public void Dispose()
		{
			// The helper instance and the manager are shared statics; the constructor sets them up
			// for each test and this tears them down again.
			FileTransferHelper.Instance.Dispose();
			BaseAppCore.NetworkDeviceManager = null;
			Directory.Delete(_folder, true);
		}

		private NetDeviceCategory Photos()
		{
			// Builds a new Photos category of the phone on each call; the Images type gives it
			// gallery sorting.
			var device = new NetworkDevice { Id = _phone.bsId, Name = _phone.bsName };
			return new NetDeviceCategory(device) { Name = new Localizable("Photos"), CategoryPath = "Photos", Type = eFSCategory.Images };
		}

		private string DeviceFile(string path)
		{
			// Maps a device path with '/' separators to its file under the phone's folder, for
			// example "Photos/Trip/c.jpg" to Photos\Trip\c.jpg on Windows.
			return Path.Combine(_service.DeviceFolder(_phone.bsId), path.Replace('/', Path.DirectorySeparatorChar));
		}

		[Fact]
		public void TheDeviceListFollowsTheServicesEvents()
		{
			var list = new ObneVik.ViewModel.NetworkDevicesViewModel();
			// Init fills the list with the devices already known, which is the phone; the tablet
			// discovered after it has to arrive through the service's event.
			list.Init();
			var tablet = _service.AddReachableDevice("10.0.0.6", 47100, "Tablet", (int)NetDeviceType.Android);

			_service.DiscoverDevice("10.0.0.6", 47100);
			list.NetworkDevicesCollection.Single(d => d.Device.Id == _phone.bsId).FavoriteCommand.Execute(null);
			list.NetworkDevicesCollection.Single(d => d.Device.Id == tablet.bsId).Rename("A tablet");
			// After favoriting the phone and renaming the tablet, the list keeps its order, Phone
			// then tablet, and shows the new name.
			Assert.Equal(new[] { "Phone", "A tablet" }, list.NetworkDevicesCollection.Select(d => d.Name));
			Assert.True(list.NetworkDevicesCollection[0].IsFavorite);

			list.NetworkDevicesCollection[0].Remove();
			// Removing the first entry leaves only the tablet.
			Assert.Equal(new[] { tablet.bsId }, list.NetworkDevicesCollection.Select(d => d.Device.Id));
			list.Dispose();
		}

		[Fact]
		public void TheServicesOwnEntryIsNeverListedAndItsUpdatesAreIgnored()
		{
			var service = _service.AddReachableDevice("10.0.0.1", 47100, "Service", (int)NetDeviceType.DeviceService);
			_service.DiscoverDevice("10.0.0.1", 47100);
			var list = new ObneVik.ViewModel.NetworkDevicesViewModel();
			list.Init();
			// A device of type DeviceService is filtered out, so only the phone is listed.
			Assert.Equal(new[] { _phone.bsId }, list.NetworkDevicesCollection.Select(d => d.Device.Id));

			_service.UpdateDevice(service.bsId, "Renamed", 1);

			// An update carrying that entry's id changes nothing shown.
			Assert.Equal(new[] { "Phone" }, list.NetworkDevicesCollection.Select(d => d.Name));
			list.Dispose();
		}

		[Fact]
		public void OpeningAFolderListsItsContentBelowTheUpEntry()
		{
			NetDeviceCategory category = Photos();
			// A directory entry makes RequestContent ask the service for that folder; the listing
			// arrives in _events.LastList through OnRequestContentFinished.
			category.RequestContent(new BaseNetDeviceFileVM { FileName = "Trip", Path = "Photos/Trip", IsDirectory = true });

			Assert.Equal("Photos/Trip", category.OpenedPath.Uri);
			Assert.Equal(0, _events.LastError);
			// The raw structure is parsed with its parent path and sorted as the view does it; the
			// first entry is the ".." entry, whose Path is the parent folder "Photos".
			var files = FileTransferUtils.SortNetworkFiles(category.Type,
				FileTransferUtils.ParseNetDeviceFiles(category, _events.LastList.bsParent, _events.LastList.bsStructure));
			Assert.Equal(new[] { "..", "a.jpg" }, files.Select(f => f.FileName));
			Assert.True(files[0].IsUp);
			Assert.Equal("Photos", files[0].Path);
			// a.jpg holds one byte, and its time comes back as local time.
			Assert.Equal(1UL, files[1].FileSize);
			Assert.Equal(DateTimeKind.Local, files[1].LastModDate.Kind);
		}

		[Fact]
		public void OpeningADeviceListsEachCategoryWithItsFilesAsAGalleryOrATreeUntilBrowsingEnds()
		{
			// Two more root folders with one file each, so three categories are found; the
			// categories handler is added only in this test.
			Directory.CreateDirectory(DeviceFile("Camera"));
			Directory.CreateDirectory(DeviceFile("Notes"));
			File.WriteAllText(DeviceFile("Camera/clip.mp4"), "c");
			File.WriteAllText(DeviceFile("Notes/a.txt"), "a");
			FileTransferHelper.Instance.AddCategoriesHandler(_events);

			_service.RequestCategories(_phone.bsId);

			// Each category as the device page makes it: a gallery or a tree, with the sorted entries of its root.
			Func<TFSCategory, string> shown = c => c.bsName + " " + NetDeviceCategory.IsGalleryLikeType((eFSCategory)c.type) + " " + string.Join(" ",
				FileTransferUtils.SortNetworkFiles((eFSCategory)c.type, FileTransferUtils.ParseNetDeviceFiles(Photos(), "", c.bsStructure)).Select(f => f.FileName));
			// For each category the string holds its name, whether it is gallery-like, and its
			// sorted root entries: Camera and Photos are galleries, Notes is a tree, and in Photos
			// the folder Trip comes before b.jpg.
			Assert.Equal(new[] { "Camera True clip.mp4", "Notes False a.txt", "Photos True Trip b.jpg" }, _events.Categories.Select(shown));
			_service.FinishBrowse(_phone.bsId);
			// FinishBrowse ends with OnFinishedBrowsingSmb, logged as "browsing finished 0".
			Assert.Equal("browsing finished 0", _events.Log.Last());
		}

		/// <summary>The list view subscribes to the progress of the files on screen; a download that ends at once leaves none in transfer.</summary>
		[Fact]
		public void ADownloadReportsItsProgressAndLeavesNoFileInTransferWhenItEndsAtOnce()
		{
			NetDeviceCategory category = Photos();
			var file = new BaseNetDeviceFileVM { FileName = "b.jpg", Path = "Photos/b.jpg", FormattedPath = "Photos/b.jpg" };
			string local = Path.Combine(_folder, "local");
			Directory.CreateDirectory(local);
			// Subscribes b.jpg to precise progress; GetPathsMapStr packs the paths into the map
			// text the service takes, and the "progress" line in the log below comes from this
			// subscription.
			_service.SubscribeToProgress(_phone.bsId, FileTransferUtils.GetPathsMapStr(new[] { "Photos/b.jpg" }));

			// Download returns the task id; the recorder's OnDownloadTaskStarted registers it for
			// that task, so task, file and precise progress lines follow in the log.
			int id = category.Download(new[] { file }, local);

			Assert.Equal("bb", File.ReadAllText(Path.Combine(local, "b.jpg")));
			Assert.False(file.IsBeingTransferred);
			// The download has finished when Download returns: the file holds "bb", the entry is
			// no longer in transfer, and after the "added" line the log runs from the start
			// through 100% progress to receiving and download finished with error 0.
			Assert.Equal(new[] { "download started " + id, "receiving Photos/b.jpg 100", "task " + id + " file 1/1 100", "progress " + id + " Photos/b.jpg 100",
				"received " + id + " Photos/b.jpg 0", "receiving finished " + id + " 0", "download finished " + id + " 0" }, _events.Log.Skip(1));
		}

		[Fact]
		public void ASentFileIsListedInTheOpenFolderFromItsStartAndADropOnAFolderMarksThatFolder()
		{
			NetDeviceCategory category = Photos();
			// RequestContent(null) opens the root of the category, Photos; the log is cleared so
			// the whole send sequence can be compared.
			category.RequestContent(null);
			string local = Path.Combine(_folder, "c.jpg");
			File.WriteAllText(local, "ccc");
			_events.Log.Clear();

			// With no target entry the file goes to the opened folder, so it becomes Photos/c.jpg.
			int id = category.SendFiles(new[] { local }, null);

			var placeholder = FileTransferUtils.ParsePlaceholders(category, _events.Placeholders.bsStructure).Single();
			Assert.Equal("Photos/c.jpg", placeholder.FormattedPath);
			// The placeholder announced at the start already has the path the file will take, an
			// empty Path, the being-sent mark and the task id.
			Assert.True(string.IsNullOrEmpty(placeholder.Path) && placeholder.IsBeingSent && placeholder.BeingTransferredTaskIds.Contains(id));
			Assert.Equal(new[] { "sending started " + id, "placeholders 0", "sending Photos/c.jpg 100", "task " + id + " file 1/1 100",
				"sent " + id + " Photos/c.jpg as Photos/c.jpg 0", "sending finished " + id + " 0" }, _events.Log);

			// Dropping on the Trip folder entry sends into Photos/Trip, and the placeholder is
			// then that folder, marked as a directory.
			category.SendFiles(new[] { local }, new BaseNetDeviceFileVM { Path = "Photos/Trip", IsDirectory = true });

			Assert.Equal("ccc", File.ReadAllText(DeviceFile("Photos/Trip/c.jpg")));
			var folder = FileTransferUtils.ParsePlaceholders(category, _events.Placeholders.bsStructure).Single();
			Assert.True(folder.IsDirectory && folder.FormattedPath == "Photos/Trip");
		}

		[Fact]
		public void RenameRemoveAndCreateFolderChangeTheDevicesFiles()
		{
			NetDeviceCategory category = Photos();
			// Opens Photos so the new folder is created under it.
			category.RequestContent(null);

			category.RenameFile(new BaseNetDeviceFileVM { FileName = "b.jpg", Path = "Photos/b.jpg" }, "c.jpg");
			category.CreateFolder("New");
			// Removing the Trip directory also removes the a.jpg inside it, as the directory no
			// longer exists afterwards.
			category.RemoveFiles(new[] { new BaseNetDeviceFileVM { FileName = "Trip", Path = "Photos/Trip", IsDirectory = true } });

			Assert.True(File.Exists(DeviceFile("Photos/c.jpg")));
			Assert.True(Directory.Exists(DeviceFile("Photos/New")));
			Assert.False(Directory.Exists(DeviceFile("Photos/Trip")));
			// Skip(3) passes over the constructor's "added" line and the two content lines from
			// RequestContent.
			Assert.Equal(new[] { "renamed Photos/b.jpg 0", "mkdir Photos 0", "removed file Photos/Trip 0" }, _events.Log.Skip(3));
		}

		[Fact]
		public void UnchangedOrEmptyNamesAskNothingOfTheService()
		{
			NetDeviceCategory category = Photos();
			var file = new BaseNetDeviceFileVM { FileName = "b.jpg", Path = "Photos/b.jpg" };

			category.RenameFile(file, "b.jpg");
			category.RenameFile(file, " ");
			category.CreateFolder(null);
			category.RemoveFiles(new[] { new BaseNetDeviceFileVM { IsUp = true, Path = "Photos" } });

			// The same name, a blank name, a null folder name and the ".." entry are all dropped
			// before reaching the service, so the log holds only the constructor's line.
			Assert.Equal(new[] { "added " + _phone.bsId }, _events.Log);
		}

		[Fact]
		public void PermissionsSetOnTheSettingsPageReachTheService()
		{
			FileTransferHelper.Instance.AddDevicePermissionsHandler(_events);
			// The permissions handler is added first, so making the phone an authorized device is
			// logged as "auth added".
			_service.UpdateAuthDevice(_phone.bsId, (int)eAccessLevel.FT_ACCESS_LEVEL_TRUSTED, (int)eAccessLevel.FT_ACCESS_LEVEL_REQUEST);
			var page = new ObneVik.ViewModel.Wizards.Pages.NetworkDeviceSettingsVM(null);

			// SetPermissions is logged as "auth updated"; a second page built afterwards reads
			// both new levels back, so they were stored in the service and not only in the first
			// page.
			page.SetPermissions(page.AuthDevices.Single(), eAccessLevel.FT_ACCESS_LEVEL_FORBIDDEN, eAccessLevel.FT_ACCESS_LEVEL_TRUSTED);

			var device = new ObneVik.ViewModel.Wizards.Pages.NetworkDeviceSettingsVM(null).AuthDevices.Single();
			Assert.Equal(eAccessLevel.FT_ACCESS_LEVEL_FORBIDDEN, device.BrowseAccessLevel);
			Assert.Equal(eAccessLevel.FT_ACCESS_LEVEL_TRUSTED, device.TransferAccessLevel);
			Assert.Equal(new[] { "auth added " + _phone.bsId, "auth updated " + _phone.bsId }, _events.Log.Where(e => e.StartsWith("auth")));
		}

		[Fact]
		public void TransferSettingsAreSavedToTheServiceAndReadBack()
		{
			string received = Path.Combine(_folder, "Received here");
			Directory.CreateDirectory(received);
			_service.UpdateAuthDevice(_phone.bsId, (int)eAccessLevel.FT_ACCESS_LEVEL_TRUSTED, (int)eAccessLevel.FT_ACCESS_LEVEL_REQUEST);
			// A second authorized device with an ip:port id, which the page then removes.
			_service.UpdateAuthDevice("10.0.0.9:47100", (int)eAccessLevel.FT_ACCESS_LEVEL_FORBIDDEN, (int)eAccessLevel.FT_ACCESS_LEVEL_FORBIDDEN);
			var page = new ObneVik.ViewModel.Wizards.Pages.NetworkDeviceSettingsVM(null);

			// Setting SavingFolder, removing the selected device and adding a shared folder must
			// each reach the service, since a page built afterwards sees all three changes.
			page.SavingFolder = received;
			page.SelectedDevice = page.AuthDevices.Single(d => d.Id == "10.0.0.9:47100");
			page.RemoveAuthDeviceCommand.Execute(null);
			page.AddSharedFolder(new ObneVik.ViewModel.Wizards.Pages.SharedFolder { Path = _folder, Name = "Work" });

			var reread = new ObneVik.ViewModel.Wizards.Pages.NetworkDeviceSettingsVM(null);
			Assert.Equal(received, reread.SavingFolder);
			var device = reread.AuthDevices.Single();
			Assert.Equal(_phone.bsId, device.Id);
			Assert.Equal("Phone", device.Name);
			// The remaining device keeps the phone's name and the REQUEST transfer level it was
			// given above.
			Assert.Equal(eAccessLevel.FT_ACCESS_LEVEL_REQUEST, device.TransferAccessLevel);
			Assert.Equal("Work", reread.SharedFolders.Single(f => f.Path == _folder).Name);
		}

		/// <summary>
		/// The network-device page opened from another sidebar section: the sidebar moves to the Settings catalog, and the
		/// main window drops the wizard current until then (as it does for a catalog name); the page stays current.
		/// </summary>
		[Fact]
		public void TheNetworkDevicePageStaysShownWhenTheSidebarMovesToItsSection()
		{
			var host = new PageHost();
			host.ActivateWizard(ObneVik.ViewModel.Wizards.Base.ProjectType.AddNetworkDevice);
			ObneVik.ViewModel.Wizards.Base.DTWizardBase previous = host.CurrentWizard;
			// The handler destroys the current wizard when the sidebar moves to "NetDevices", as
			// the main window does.
			EventAggregator.WizardChangedHandler sidebarMoves = type => { if (type == "NetDevices") host.DestroyCurrentWizard(); };
			EventAggregator.OnWizardChanged += sidebarMoves;
			try
			{
				// The event fires while NetDevices is being activated, so the earlier wizard is
				// destroyed during the call; activation must still succeed and leave a NetDevices
				// wizard current.
				Assert.True(host.ActivateWizard(ObneVik.ViewModel.Wizards.Base.ProjectType.NetDevices));
			}
			finally
			{
				// OnWizardChanged is static, so the handler is removed even when the assert fails.
				EventAggregator.OnWizardChanged -= sidebarMoves;
			}
			Assert.Equal(ObneVik.ViewModel.Wizards.Base.ProjectType.NetDevices, host.CurrentWizard.WizardType);
			Assert.DoesNotContain(previous, host.Wizards.Values);
		}

		/// <summary>Makes the transfer-settings wizard for both of its types, as the program's host does.</summary>
		private class PageHost : DotNetCommon.ViewModel.Wizards.Base.DTWizardHostBase
		{
			public override bool CreateWizard(ObneVik.ViewModel.Wizards.Base.ProjectType type, out ObneVik.ViewModel.Wizards.Base.DTWizardBase wizard)
			{
				// Both project types get the same wizard class with the type passed on, so
				// WizardType matches the type asked for.
				wizard = new ObneVik.ViewModel.Wizards.AddNetworkDeviceWizard(this, type);
				return true;
			}
		}

		[Fact]
		public void NetworkBackupTasksAreReadWithTheirNextStartInLocalTime()
		{
			// creationTime 1000 and every 86400000 are milliseconds: 1 s after the epoch plus one
			// day gives 1970-01-02 00:00:01 UTC as the next start.
			_service.BackupTasks.Add(new TBackupTaskInfo
			{
				baseInfo = new TBackupTaskBaseInfo { bsId = "t1", bsSourceDevId = _phone.bsId }, bsName = "Photos backup",
				creationTime = 1000, every = 86400000, devType = (int)NetDeviceType.Android
			});

			// ParseBackupTasks turns the service's raw answer into task structs.
			TBackupTaskInfo task = FileTransferUtils.ParseBackupTasks(_service.GetBackupTasks()).Single();

			Assert.Equal("Photos backup", task.bsName);
			Assert.Equal(_phone.bsId, task.baseInfo.bsSourceDevId);
			// GetBackupTaskStartDate must give that instant converted to local time.
			Assert.Equal(new DateTime(1970, 1, 2, 0, 0, 1, DateTimeKind.Utc).ToLocalTime(), FileTransferUtils.GetBackupTaskStartDate(task));
		}

		[Fact]
		public void AListenerThatFailsDoesNotKeepTheEventFromTheOthers()
		{
			var failing = new Events { Fail = true };
			// _events is removed and added again so it comes after the failing recorder.
			FileTransferHelper.Instance.RemoveDeviceHandler(_events);
			FileTransferHelper.Instance.AddDeviceHandler(failing);
			FileTransferHelper.Instance.AddDeviceHandler(_events);
			_events.Log.Clear();

			_service.RemoveDevice(_phone.bsId);

			// The failing recorder throws on the removal, yet _events still logs it, so
			// FileTransferHelper keeps delivering to the handlers after one that throws.
			Assert.Equal(new[] { "removed " + _phone.bsId }, _events.Log);
		}

		[Fact]
		public void ProgressOfATaskReachesOnlyTheListenersOfThatTask()
		{
			var first = new Events();
			var second = new Events();
			FileTransferHelper.Instance.AddFilePreciseProgressHandler(first, 1);
			FileTransferHelper.Instance.AddFilePreciseProgressHandler(second, 2);

			// The event is raised on the helper the way the service does; handlers are keyed by
			// task id, so task 2 reaches only the second recorder.
			FileTransferHelper.Instance.OnFileSubscribedToProgress(new TTaskIdent { taskId = 2, bsDevId = _phone.bsId }, "Photos/b.jpg", 40);

			Assert.Empty(first.Log);
			Assert.Equal(new[] { "progress 2 Photos/b.jpg 40" }, second.Log);
		}

		[Fact]
		public void AnEntryStaysInTransferUntilItsLastTaskEnds()
		{
			var file = new BaseNetDeviceFileVM { IsBeingTransferred = true, BeingTransferredProgress = 30 };
			file.BeingTransferredTaskIds.Add(1);
			file.BeingTransferredTaskIds.Add(2);

			// The file belongs to tasks 1 and 2, so clearing task 1 leaves it in transfer.
			file.ClearProgress(1);
			Assert.True(file.IsBeingTransferred);

			file.ClearProgress(2);
			// Clearing its last task ends the transfer and resets progress from 30 to 0.
			Assert.False(file.IsBeingTransferred);
			Assert.Equal(0, file.BeingTransferredProgress);
		}

		[Fact]
		public void GalleryCategoriesShowTheNewestFirstAndTheOthersByName()
		{
			var older = new BaseNetDeviceFileVM { FileName = "a.jpg", LastModDate = new DateTime(2020, 1, 1) };
			var newer = new BaseNetDeviceFileVM { FileName = "b.jpg", LastModDate = new DateTime(2021, 1, 1) };
			var folder = new BaseNetDeviceFileVM { FileName = "z", IsDirectory = true };

			// Folders come first for both types; Images orders files newest first, b.jpg (2021)
			// before a.jpg (2020), while Other orders them by name whatever the input order.
			Assert.Equal(new[] { "z", "b.jpg", "a.jpg" }, FileTransferUtils.SortNetworkFiles(eFSCategory.Images, new[] { older, newer, folder }).Select(f => f.FileName));
			Assert.Equal(new[] { "z", "a.jpg", "b.jpg" }, FileTransferUtils.SortNetworkFiles(eFSCategory.Other, new[] { newer, older, folder }).Select(f => f.FileName));
		}

		[Fact]
		public void SelectAllTakesEveryEntryButTheUpOneAndSelectsNothingTheSecondTime()
		{
			NetDeviceCategory category = Photos();
			category.Files.Add(new BaseNetDeviceFileVM { IsUp = true, FileName = ".." });
			category.Files.Add(new BaseNetDeviceFileVM { FileName = "a.jpg", FileSize = 2 });
			category.Files.Add(new BaseNetDeviceFileVM { FileName = "b.jpg", FileSize = 3 });

			// The ".." entry is left out, so the first execute selects a.jpg and b.jpg; with all
			// of them selected, the second execute clears the selection.
			category.SelectUnselectAllCommand.Execute(null);
			Assert.Equal(new[] { "a.jpg", "b.jpg" }, category.SelectedFiles.Select(f => f.FileName));
			Assert.True(category.IsAllFilesSelected);

			category.SelectUnselectAllCommand.Execute(null);
			Assert.Empty(category.SelectedFiles);
		}

		/// <summary>Records the service's answers as FileTransferHelper hands them on.</summary>
		private class Events : IFileTransferDeviceEvents, IFileTransferBrowseEvents, IFTFilePreciseProgressEvents, IFTFileProgressEvents, IFTTaskProgressEvents,
			IFileTransferCategoriesEvents, IFileTransferDevicePermissionsEvents
		{
			/// <summary>
			/// Every event logged through Add, in the order it arrived.
			/// </summary>
			public readonly List<string> Log = new List<string>();
			public readonly List<TFSCategory> Categories = new List<TFSCategory>();
			/// <summary>
			/// When set, Add throws instead of logging, which makes this recorder a handler that
			/// fails.
			/// </summary>
			public bool Fail;
			public TFSList LastList;
			public TPlaceholdersList Placeholders;
			public int LastError;

			/// <summary>
			/// Events that only store data, such as OnCategoryFound, do not pass through here, so
			/// they still work when Fail is set.
			/// </summary>
			private void Add(string entry)
			{
				if (Fail)
					throw new InvalidOperationException(entry);
				Log.Add(entry);
			}

			public void OnDeviceAdded(TNetworkDevice device) { Add("added " + device.bsId); }
			public void OnDeviceFound(TNetworkDevice device) { }
			public void OnDeviceNotFound(int err) { Add("not found " + err); }
			public void OnDeviceRemoved(string id) { Add("removed " + id); }
			public void OnDeviceUpdated(string devID, string devName, bool isFavorite, bool isOnline) { Add("updated " + devID + " " + devName + " " + isFavorite + " " + isOnline); }
			public void OnRequestContentStarted(string devID) { Add("content started"); }
			/// <summary>
			/// Keeps the raw listing and its error for the test to parse.
			/// </summary>
			public void OnRequestContentFinished(string devID, TFSList list, int err) { LastList = list; LastError = err; Add("content " + list.bsParent + " " + err); }
			public void OnRequestContentContinues(string devId, TFSList list, int err) { }
			public void OnStartedBrowsingSmb(string devId, string devName) { }
			public void OnFinishedBrowsingSmb(string devId, int err) { Add("browsing finished " + err); }
			public void OnRemoveFilesStarted(string devId) { }
			public void OnFileRemoved(string devId, int err, string path) { Add("removed file " + path + " " + err); }
			public void OnRemoveFilesFinished(string devId, int err) { }
			public void OnMkDirStarted(string devId) { }
			public void OnMkDirFinished(string devId, string parentPath, TFSItem newItem, int err) { LastError = err; Add("mkdir " + parentPath + " " + err); }
			public void OnRenameFileStarted(string devId) { }
			public void OnRenameFileFinished(string devId, string oldPath, TFSItem newItem, int err) { Add("renamed " + oldPath + " " + err); }
			/// <summary>
			/// Starting a download or send registers this recorder for that task's progress, which
			/// produces the task, file and precise progress lines.
			/// </summary>
			public void OnDownloadTaskStarted(TTaskIdent id, string devName) { Add("download started " + id.taskId); ListenTo(id.taskId); }
			public void OnDownloadTaskFinished(TTaskIdent id, int err) { Add("download finished " + id.taskId + " " + err); }
			public void OnFileImported(string devId, string oldPath, TFSItem newItem, int err) { }
			public void OnAddProgressPlaceholders(string devId, TPlaceholdersList list, int err) { Placeholders = list; Add("placeholders " + err); }
			public void OnWillBeSentToAnotherCategory(string devId) { }
			public void OnPreparingSendingTask(TTaskIdent id, string devName) { }
			public void OnSendingTaskStarted(TTaskIdent id, string devName, int fileCnt) { Add("sending started " + id.taskId); ListenTo(id.taskId); }
			public void OnSendingTaskFinished(TTaskIdent id, int err, bool repeat, bool isInitiator) { Add("sending finished " + id.taskId + " " + err); }
			public void OnReceivingTaskStarted(TTaskIdent id, string devName, int fileCnt) { }
			public void OnReceivingTaskFinished(TTaskIdent id, int err) { Add("receiving finished " + id.taskId + " " + err); }
			public void OnNonGalleryFilesSend(TTaskIdent taskId, string devName, int fileCnt) { }
			public void OnFileSendingStarted(TTaskIdent id, string path) { }
			public void OnFileSendingFinished(TTaskIdent id, int err, int warn, TFSItem oldItem, TFSItem newItem) { Add("sent " + id.taskId + " " + oldItem.FormattedPath + " as " + newItem.Path + " " + err); }
			public void OnFileReceivingStarted(TTaskIdent id, string path, string tmpPath) { }
			public void OnFileReceivingFinished(TTaskIdent id, int err, int warn, string savedToPath, string formattedPath) { Add("received " + id.taskId + " " + formattedPath + " " + err); }
			public void OnFileSubscribedToProgress(TTaskIdent id, string formattedPath, int value) { Add("progress " + id.taskId + " " + formattedPath + " " + value); }
			public void OnFileSendingUpdateProgress(TTaskIdent id, string formattedPath, int value) { Add("sending " + formattedPath + " " + value); }
			public void OnFileReceivingUpdateProgress(TTaskIdent id, string formattedPath, int value) { Add("receiving " + formattedPath + " " + value); }
			public void OnSendingTaskProgress(TTaskIdent id, TTaskProgressInfo progress) { Add("task " + id.taskId + " file " + progress.currentFileNumb + "/" + progress.filesNumb + " " + progress.percentage); }
			/// <summary>
			/// Receiving progress is logged in the same "task" format as sending progress.
			/// </summary>
			public void OnReceivingTaskProgress(TTaskIdent id, TTaskProgressInfo progress) { OnSendingTaskProgress(id, progress); }
			public void OnCategoriesRequestStarted(string devId) { }
			public void OnCategoryFound(string devId, TFSCategory cat) { Categories.Add(cat); }
			public void OnCategoriesRequestFinished(string devId, string devName, int err) { }
			public void OnAuthDeviceAdded(string devId, string devName, int browseAccessLevel, int transferAccessLevel) { Add("auth added " + devId); }
			public void OnAuthDeviceUpdated(string devId, string devName, int browseAccLevel, int transferAccLevel) { Add("auth updated " + devId); }

			/// <summary>As the device page does when one of its tasks starts.</summary>
			private void ListenTo(int taskId)
			{
				// The three progress handler kinds are each keyed by task id, so this recorder
				// hears only the tasks it started.
				FileTransferHelper.Instance.AddTaskProgressHandler(this, taskId);
				FileTransferHelper.Instance.AddFileProgressHandler(this, taskId);
				FileTransferHelper.Instance.AddFilePreciseProgressHandler(this, taskId);
			}
		}
	}
}
