/*
 * Runs AdminOperationsService, the helper's operation service, in-process on DaemonEngineStandIn
 * and its media and file-association managers, with RecordingCallback taking the place of the
 * wizard's end of the WCF connection. The service finds its engine, task counter and close flag
 * through static members. Because of that, each test's constructor sets them again, and the
 * "helper" collection keeps these tests from running in parallel. Two tests run the helper's
 * App.Main entry point on a thread in wcfMode to check its named mutex and both ways it ends.
 * Operations that finish in Windows calls which cannot load here are checked by the
 * DllNotFoundException they throw after their earlier steps have run.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Threading;
using DTUltraHelper;
using EngineLib;
using EngineStandIn;
using UacHelper.SharedClasses;
using Xunit;

namespace ObneVik.Tests
{
	/// <summary>The WCF callback the wizard hands to the helper, recording what the helper forwards.</summary>
	public class RecordingCallback : IWriteUsbProgressCallback
	{
		/// <summary>
		/// The answer AskUserConfirmation returns; left false, any volume-in-use question is
		/// declined.
		/// </summary>
		public bool ConfirmVolumeInUse;
		public bool Cancel;
		/// <summary>
		/// Every confirmation the service asked for, in order.
		/// </summary>
		public readonly List<WriteFlashResult> Asked = new List<WriteFlashResult>();
		/// <summary>
		/// The current sector of each OnProgress call; the last entry is the final position.
		/// </summary>
		public readonly List<long> Progress = new List<long>();
		/// <summary>
		/// Set by OnFinish so a test can wait for an operation whose end is reported through the
		/// callback.
		/// </summary>
		public readonly ManualResetEventSlim Finished = new ManualResetEventSlim();
		/// <summary>
		/// Stays -1 until OnFinish runs.
		/// </summary>
		public int FinishResult = -1;

		public void OnBurnMessage(string Message, TMediaProcessLogMessageType MessageType) { }
		public void OnSetProgress(double nPercent) { }
		/// <summary>
		/// Cancel reaches the service as 1, otherwise 0.
		/// </summary>
		public int GetIsCanceled() { return Cancel ? 1 : 0; }
		public void OnFinish(int hrResult) { FinishResult = hrResult; Finished.Set(); }
		public void SetMaxStages(int nMaxStages) { }
		public void SetCurrentStage(int nStage) { }
		public void OnProgress(long nCurrentSector, long nTotalPos) { Progress.Add(nCurrentSector); }
		public void OnSetLogEvent(string bsLogEvent) { }

		public bool AskUserConfirmation(WriteFlashResult writingResult)
		{
			Asked.Add(writingResult);
			return ConfirmVolumeInUse;
		}
	}

	[Collection("helper")]
	public class HelperTests : IDisposable
	{
		/// <summary>
		/// A folder unique to this test instance; xUnit builds a new instance per test, and Dispose
		/// removes the folder with everything written into it.
		/// </summary>
		private readonly string _folder = Path.Combine(Path.GetTempPath(), "dthelper-" + Guid.NewGuid().ToString("N"));
		private readonly DaemonEngineStandIn _engine;
		private readonly MediaManagerStandIn _media;
		private readonly RecordingCallback _callback = new RecordingCallback();
		private readonly AdminOperationsService _service;

		public HelperTests()
		{
			_engine = new DaemonEngineStandIn(_folder);
			_media = (MediaManagerStandIn)_engine.GetMediaManager();
			// The service reaches its engine only through this static, so each test installs its
			// own engine and zeroes RunningTasksCounter, which several tests check is back at 0
			// after an operation.
			AdminOperationsService.DaemonEngine = _engine;
			AdminOperationsService.RunningTasksCounter = 0;
			_service = new AdminOperationsService { Callback = _callback };
		}

		public void Dispose()
		{
			Directory.Delete(_folder, true);
		}

		/// <summary>
		/// GC.Collect followed by WaitForPendingFinalizers releases a mutex still held by a helper
		/// started earlier in this process; without it the second wcfMode test could find the mutex
		/// already owned. App.Main is non-public and static, so it is found by reflection and
		/// called with the one argument "wcfMode". It runs on its own thread because it keeps
		/// running until the helper ends, and the caller Joins on that thread.
		/// </summary>
		private static Thread StartHelper()
		{
			// A helper started before in this process leaves its mutex to the finalizer, as a process exit would.
			GC.Collect();
			GC.WaitForPendingFinalizers();
			var main = typeof(AdminOperationsService).Assembly.GetType("DTUltraHelper.App")
				.GetMethod("Main", BindingFlags.NonPublic | BindingFlags.Static);
			var thread = new Thread(() => main.Invoke(null, new object[] { new[] { "wcfMode" } }));
			thread.Start();
			return thread;
		}

		[Fact]
		public void WcfModeHoldsTheMutexAndEndsWhenShutdownIsAsked()
		{
			// The close flag is static, so it is cleared to start the helper with no pending close
			// left by another test.
			AdminOperationsService.ClosePending = false;
			var helper = StartHelper();
			Thread.Sleep(1500);
			Assert.True(helper.IsAlive);
			// Mutex.OpenExisting throws WaitHandleCannotBeOpenedException when no mutex of that
			// name exists, so the empty using block shows the running helper created it.
			using (Mutex.OpenExisting("DT10MutexName")) { }

			Assert.True(_service.Ping());
			_service.SendShutdownCommand();
			// After the shutdown command, Main must return within 5 seconds.
			Assert.True(helper.Join(TimeSpan.FromSeconds(5)));
		}

		[Fact]
		public void WcfModeEndsByItselfAfterTenIdleSeconds()
		{
			AdminOperationsService.ClosePending = false;
			var started = DateTime.UtcNow;
			var helper = StartHelper();
			Assert.True(helper.Join(TimeSpan.FromSeconds(20)));
			// With no calls made, the helper has to end by itself; the 9 to 20 second window
			// allows for start-up time around the idle limit.
			Assert.InRange((DateTime.UtcNow - started).TotalSeconds, 9, 20);
		}

		[Fact]
		public void InitializationIsForwardedToTheEngine()
		{
			// The handle 42 is compared after the call to show it reached the engine unchanged,
			// and the counter must be back at 0.
			Assert.True(_service.Initialization(new IntPtr(42), out var adminRequired, out var rebootRequired));
			Assert.Equal(new IntPtr(42), _engine.InitializedFor);
			Assert.Equal(0, AdminOperationsService.RunningTasksCounter);
		}

		[Fact]
		public void SetFileAssociationsSwitchesOnlyChangedTypes()
		{
			var associations = (FileAssociationManagerStandIn)_engine.GetFileAssociationManager();
			associations.EnableFileAssociation(SupportedFileType.sftVHD, 1);
			// VHD starts associated and Switched is emptied, so only the switches
			// SetFileAssociations makes are recorded.
			associations.Switched.Clear();

			// The operation ends in Shell32's SHChangeNotify, which this machine lacks.
			Assert.Throws<DllNotFoundException>(() => _service.SetFileAssociations(new List<ImageExtensionBase>
			{
				new ImageExtensionBase { FileType = SupportedFileType.sftISO, Checked = true },
				new ImageExtensionBase { FileType = SupportedFileType.sftMDS, Checked = false },
				new ImageExtensionBase { FileType = SupportedFileType.sftVHD, Checked = false },
				new ImageExtensionBase { FileType = SupportedFileType.sftZIP, Checked = false },
			}));

			// ISO goes from off to checked and VHD from associated to unchecked, so both are
			// switched in list order; MDS and ZIP are unchecked and already off, so they are left
			// alone.
			Assert.Equal(new List<SupportedFileType> { SupportedFileType.sftISO, SupportedFileType.sftVHD }, associations.Switched);
			Assert.Equal(1, associations.IsFileAssociated(SupportedFileType.sftISO));
			Assert.Equal(0, associations.IsFileAssociated(SupportedFileType.sftVHD));
		}

		[Fact]
		public void CreateMbrPartitionAndBootMarkerWriteTheDevice()
		{
			// 64UL << 20 is 64 MiB; DevicePath later gives the file that holds this device's
			// bytes.
			_media.PlugDevice(@"\\.\PhysicalDrive2", "E", 64UL << 20);

			Assert.Equal(0, _service.CreateMBR(@"\\.\PhysicalDrive2", "E", 1, 64UL << 20));
			Assert.Equal(0, _service.CreatePartition(@"\\.\PhysicalDrive2", "E", "BOOT", true, "MBR", "BIOS", "FAT32", 64UL << 20));
			Assert.Equal(0, _service.SetMarkerOfBootablePartition("E"));

			var sector = new byte[512];
			using (var disk = File.OpenRead(_media.DevicePath(@"\\.\PhysicalDrive2")))
				disk.Read(sector, 0, sector.Length);
			// Sector 0 must end in the MBR signature 0x55 0xAA at bytes 510 and 511; its first
			// partition entry at 0x1BE has the active flag 0x80 and, at offset 4, type 0x0C, the
			// FAT32 type with LBA addressing.
			Assert.Equal(new byte[] { 0x55, 0xAA }, new[] { sector[510], sector[511] });
			Assert.Equal(0x80, sector[0x1BE]);
			Assert.Equal(0x0C, sector[0x1BE + 4]);
			// No volume was held, so no confirmation was asked.
			Assert.Empty(_callback.Asked);
		}

		[Fact]
		public void CreateMbrOnAVolumeInUseDismountsWhenTheUserAgrees()
		{
			_media.PlugDevice("disk1", "F", 1UL << 20);
			_media.HoldVolume("F");
			_callback.ConfirmVolumeInUse = true;

			Assert.Equal(0, _service.CreateMBR("disk1", "F", 1, 1UL << 20));
			// HoldVolume makes F busy; the service asks once with Failed_VOLUME_IN_USE and, with
			// the callback agreeing, CreateMBR returns 0.
			Assert.Equal(new List<WriteFlashResult> { WriteFlashResult.Failed_VOLUME_IN_USE }, _callback.Asked);
		}

		[Fact]
		public void CreateMbrAndPartitionFailWhenTheUserRefusesOrTheDeviceIsMissing()
		{
			_media.PlugDevice("disk1", "F", 1UL << 20);
			_media.HoldVolume("F");

			// ConfirmVolumeInUse is left false, so both operations are declined and return 1; a
			// device that was never plugged also gives 1, and the counter ends at 0 after all
			// three failures.
			Assert.Equal(1, _service.CreateMBR("disk1", "F", 1, 1UL << 20));
			Assert.Equal(1, _service.CreatePartition("disk1", "F", "L", false, "MBR", "BIOS", "NTFS", 1UL << 20));
			Assert.Equal(1, _service.CreateMBR("missing", "G", 1, 1UL << 20));
			Assert.Equal(0, AdminOperationsService.RunningTasksCounter);
		}

		[Fact]
		public void CreateBootableFlashForwardsProgressAndFinishToTheCallback()
		{
			_media.PlugDevice("disk1", "E", 1UL << 20);
			var image = Path.Combine(_folder, "boot.iso");
			// 200 KiB of zeros; this size is both the expected last progress position and the
			// copied file's length.
			File.WriteAllBytes(image, new byte[200 * 1024]);

			// True means the operation was started; its result comes through OnFinish, which the
			// test waits up to 10 seconds for.
			Assert.True(_service.CreateBootableFlash(image, "E", "", BootableImageOS.IMAGE_OS_LINUX, 1));

			Assert.True(_callback.Finished.Wait(TimeSpan.FromSeconds(10)));
			Assert.Equal(0, _callback.FinishResult);
			Assert.Equal(200 * 1024, _callback.Progress[_callback.Progress.Count - 1]);
			Assert.Equal(200 * 1024, new FileInfo(Path.Combine(_media.VolumePath("E"), "boot.iso")).Length);
			Assert.Equal(0, AdminOperationsService.RunningTasksCounter);
		}

		[Fact]
		public void CreateBootableFlashReportsACancelThroughOnFinish()
		{
			_media.PlugDevice("disk1", "E", 1UL << 20);
			var image = Path.Combine(_folder, "boot.iso");
			File.WriteAllBytes(image, new byte[1024]);
			_callback.Cancel = true;

			_service.CreateBootableFlash(image, "E", "", BootableImageOS.IMAGE_OS_WINDOWS, 0);

			// FinishResult is read without waiting, so the cancel must be reported through
			// OnFinish before CreateBootableFlash returns, and no copy of the image may reach the
			// volume.
			Assert.Equal(unchecked((int)0x80004004), _callback.FinishResult);
			Assert.False(File.Exists(Path.Combine(_media.VolumePath("E"), "boot.iso")));
		}

		[Fact]
		public void FormatDriveGoesToTheWindowsFormatApi()
		{
			// The format is fmifs.dll's FormatEx, which this machine lacks.
			var missing = Assert.Throws<DllNotFoundException>(() => _service.FormatDrive(_folder, "FAT32", "USB", 1, 0));
			// The message naming fmifs shows which library the call reached.
			Assert.Contains("fmifs", missing.Message);
		}

		/// <summary>
		/// With administrator rights the decider runs an operation on the service it made, whose question goes to the
		/// decider's default callback (which declines). The decider's own methods also name message boxes, which Mono cannot
		/// compile, so its service is called as they call it.
		/// </summary>
		[Fact]
		public void TheDecidersInProcessServiceAsksTheDecidersCallback()
		{
			var decider = new ObneVik.AdminRightsFeatures.AdminOperationsDecider();
			// The decider keeps its service in the private field adminOperationsService, so it is
			// read by reflection.
			var service = (AdminOperationsService)decider.GetType().GetField("adminOperationsService", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(decider);
			AdminOperationsService.DaemonEngine = _engine;
			// Both statics are set after the decider is built, so its service uses this test's
			// engine and no synchronization context.
			AdminOperationsService.SynchronizationContext = null;
			_media.PlugDevice("disk1", "F", 1UL << 20);
			_media.HoldVolume("F");

			// The held volume makes the service ask; the decider's callback declines, so CreateMBR
			// returns 1.
			Assert.Equal(1, service.CreateMBR("disk1", "F", 1, 1UL << 20));
		}

		[Fact]
		public void InstallBusServiceTracesAMissingServiceProgramAndGoesOn()
		{
			var trace = new StringWriter();
			var listener = new TextWriterTraceListener(trace);
			// Trace output is captured in a StringWriter; the listener is removed in finally so
			// later tests do not write into it, and flushed before the text is read.
			Trace.Listeners.Add(listener);
			try
			{
				_service.InstallBusService();
			}
			finally
			{
				Trace.Listeners.Remove(listener);
			}
			listener.Flush();
			// InstallBusService catches the Win32Exception from starting a service program that is
			// not present, traces its type, and returns without throwing, with the counter back at
			// 0.
			Assert.Contains("Exception type: " + typeof(Win32Exception), trace.ToString());
			Assert.Equal(0, AdminOperationsService.RunningTasksCounter);
		}
	}
}
