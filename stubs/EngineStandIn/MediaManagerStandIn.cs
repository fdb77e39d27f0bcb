// Stand-in for the native engine's media manager: not the real engine. A physical device is a sparse file
// devices/<name>.disk under the state folder, its volume a folder volumes/<letter>; the partition work writes a real
// MBR into the device file, and a bootable flash copies the image onto the volume, reporting to the handlers it is given.
// A device is also a disc drive: burning writes the image (or a zip of a data tree, the stand-in's image content) onto
// the device file, grabbing and copying read back what was written, erasing blanks it.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Threading;
using EngineLib;

namespace EngineStandIn
{
	/// <summary>
	/// Each drive letter maps to one device file. A volume marked as held makes the MBR and
	/// partition calls return the sharing-violation code until DismountFS is given its letter. Disc
	/// work runs through Operation.Run with a progress callback and records the bytes burnt on each
	/// device. Grabbing, copying and importing from a device read those bytes back, so they need an
	/// earlier burn, and a second burn needs erasing first or EraseBefore.
	/// </summary>
	public class MediaManagerStandIn : IMediaManager, IDeviceManager, IPhysicalDeviceCollection
	{
		private const int ErrorFileNotFound = 2;
		private const int ErrorSharingViolation = 32;
		private const int ErrorInvalidParameter = 87;
		private const int PartitionTableOffset = 0x1BE;
		private const uint PartitionStartSector = 2048;

		private readonly string _stateFolder;
		private readonly Dictionary<string, string> _deviceOfVolume = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
		private readonly HashSet<string> _heldVolumes = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
		internal readonly HashSet<string> Rewritable = new HashSet<string>(StringComparer.OrdinalIgnoreCase);

		public MediaManagerStandIn(string stateFolder)
		{
			_stateFolder = stateFolder;
		}

		/// <summary>Plugs a physical device of the given size with one volume under the given letter; as a disc drive it
		/// holds a rewritable disc when asked.</summary>
		public void PlugDevice(string physicalDeviceName, string driveLetter, ulong diskSize, bool rewritable = false)
		{
			if (rewritable)
				Rewritable.Add(physicalDeviceName);
			Directory.CreateDirectory(Path.Combine(_stateFolder, "devices"));
			using (var disk = new FileStream(DevicePath(physicalDeviceName), FileMode.Create))
				disk.SetLength((long)diskSize);
			Directory.CreateDirectory(VolumePath(driveLetter));
			_deviceOfVolume[Letter(driveLetter)] = physicalDeviceName;
		}

		/// <summary>Another process opens a handle on the volume, so it is in use until dismounted.</summary>
		public void HoldVolume(string driveLetter)
		{
			_heldVolumes.Add(Letter(driveLetter));
		}

		public string DevicePath(string physicalDeviceName)
		{
			var safeName = string.Join("_", physicalDeviceName.Split(Path.GetInvalidFileNameChars(), StringSplitOptions.RemoveEmptyEntries));
			return Path.Combine(_stateFolder, "devices", safeName + ".disk");
		}

		public string VolumePath(string driveLetter)
		{
			return Path.Combine(_stateFolder, "volumes", Letter(driveLetter));
		}

		private static string Letter(string driveLetter)
		{
			return driveLetter.Substring(0, 1).ToUpperInvariant();
		}

		private bool IsDeviceHeld(string physicalDeviceName)
		{
			foreach (var volume in _heldVolumes)
				if (_deviceOfVolume.TryGetValue(volume, out var device) && device == physicalDeviceName)
					return true;
			return false;
		}

		public int CreateMBR(string bsPhysicalDeviceName, int nMbrType, ulong nDiskSize)
		{
			if (!File.Exists(DevicePath(bsPhysicalDeviceName)))
				return ErrorFileNotFound;
			if (IsDeviceHeld(bsPhysicalDeviceName))
				return ErrorSharingViolation;

			var sector = new byte[512];
			BitConverter.GetBytes(bsPhysicalDeviceName.GetHashCode() ^ nMbrType).CopyTo(sector, 0x1B8);
			sector[510] = 0x55;
			sector[511] = 0xAA;
			using (var disk = new FileStream(DevicePath(bsPhysicalDeviceName), FileMode.Open))
			{
				disk.SetLength((long)nDiskSize);
				disk.Write(sector, 0, sector.Length);
			}
			return 0;
		}

		public int CreatePartition(string bsPhysicalDeviceName, string bsDriveLetter, string bsLabel, int bIsWindows,
			string bsPartitionScheme, string bsBootType, string bsFileSystem, ulong nDiskSize)
		{
			var devicePath = DevicePath(bsPhysicalDeviceName);
			if (!File.Exists(devicePath))
				return ErrorFileNotFound;
			if (IsDeviceHeld(bsPhysicalDeviceName))
				return ErrorSharingViolation;

			using (var disk = new FileStream(devicePath, FileMode.Open))
			{
				var sector = new byte[512];
				disk.Read(sector, 0, sector.Length);
				if (sector[510] != 0x55 || sector[511] != 0xAA)
					return 1;

				var entry = new byte[16];
				// 0x07 and 0x0C are the MBR partition type bytes for NTFS and for FAT32 with LBA.
				// Every other file system name, exFAT included, gets 0x0C here, whereas the MBR
				// convention marks exFAT with 0x07.
				entry[4] = string.Equals(bsFileSystem, "NTFS", StringComparison.OrdinalIgnoreCase) ? (byte)0x07 : (byte)0x0C;
				BitConverter.GetBytes(PartitionStartSector).CopyTo(entry, 8);
				// The entry's boot flag and CHS fields stay zero, and only the LBA start and the
				// sector count are set. For an 8 GiB disk, 8589934592 / 512 = 16777216 sectors,
				// less the 2048 before the partition, gives 16775168.
				BitConverter.GetBytes((uint)(nDiskSize / 512 - PartitionStartSector)).CopyTo(entry, 12);
				disk.Position = PartitionTableOffset;
				disk.Write(entry, 0, entry.Length);
			}

			Directory.CreateDirectory(VolumePath(bsDriveLetter));
			File.WriteAllText(Path.Combine(VolumePath(bsDriveLetter), ".label"), bsLabel + "|" + bsFileSystem);
			_deviceOfVolume[Letter(bsDriveLetter)] = bsPhysicalDeviceName;
			return 0;
		}

		public int SetMarkerOfBootablePartition(string bsDriveLetter)
		{
			if (!_deviceOfVolume.TryGetValue(Letter(bsDriveLetter), out var device))
				return ErrorFileNotFound;

			using (var disk = new FileStream(DevicePath(device), FileMode.Open))
			{
				// Offset 4 of the first entry is its type byte, which stays zero when
				// CreatePartition has not run, and the call then gives 1. 0x80 at the entry's
				// start is the MBR active flag.
				disk.Position = PartitionTableOffset + 4;
				if (disk.ReadByte() == 0)
					return 1;
				disk.Position = PartitionTableOffset;
				disk.WriteByte(0x80);
			}
			return 0;
		}

		public void DismountFS(sbyte cDriveLetter)
		{
			_heldVolumes.Remove(((char)cDriveLetter).ToString());
		}

		public int RePlugVolume(string bsDriveLetter)
		{
			if (!_deviceOfVolume.ContainsKey(Letter(bsDriveLetter)))
				return ErrorFileNotFound;
			return _heldVolumes.Contains(Letter(bsDriveLetter)) ? ErrorSharingViolation : 0;
		}

		public void CreateBootableFlash(string bsImagePath, string bsDrive, string bsPassword, BootableImageOS os,
			IMediaProcessLogHandler pLogHandler, IProgressEvents pProgressEvents, int bAsynch)
		{
			if (bAsynch != 0)
				new Thread(() => WriteBootableFlash(bsImagePath, bsDrive, os, pLogHandler, pProgressEvents)) { IsBackground = true }.Start();
			else
				WriteBootableFlash(bsImagePath, bsDrive, os, pLogHandler, pProgressEvents);
		}

		private void WriteBootableFlash(string imagePath, string drive, BootableImageOS os,
			IMediaProcessLogHandler logHandler, IProgressEvents progressEvents)
		{
			if (!File.Exists(imagePath) || !_deviceOfVolume.ContainsKey(Letter(drive)))
			{
				logHandler.OnBurnMessage("Cannot open " + (File.Exists(imagePath) ? drive : imagePath), TMediaProcessLogMessageType.lmtError);
				logHandler.OnFinish(unchecked((int)0x80070002));
				return;
			}

			logHandler.SetMaxStages(1);
			logHandler.SetCurrentStage(1);
			progressEvents.OnSetLogEvent("Writing " + Path.GetFileName(imagePath) + " (" + os + ")");

			var target = Path.Combine(VolumePath(drive), Path.GetFileName(imagePath));
			var buffer = new byte[64 * 1024];
			using (var source = File.OpenRead(imagePath))
			using (var destination = File.Create(target))
			{
				long total = source.Length, done = 0;
				int read;
				while ((read = source.Read(buffer, 0, buffer.Length)) > 0)
				{
					progressEvents.OnCheckCancel(out var isCancel);
					if (isCancel != 0)
					{
						destination.Close();
						File.Delete(target);
						logHandler.OnFinish(unchecked((int)0x80004004));
						return;
					}
					destination.Write(buffer, 0, read);
					done += read;
					progressEvents.OnProgress(done, total);
					logHandler.OnSetProgress(total == 0 ? 100 : done * 100.0 / total);
				}
			}
			logHandler.OnFinish(0);
		}

		// Optical work: a drive is a plugged device; what was burnt onto it is the first Written(name) bytes of its file.
		private readonly Dictionary<string, long> _written = new Dictionary<string, long>(StringComparer.OrdinalIgnoreCase);
		private readonly GrabberProfilesStandIn _profiles = new GrabberProfilesStandIn();

		public long Written(string physicalDeviceName)
		{
			long written;
			return _written.TryGetValue(physicalDeviceName, out written) ? written : 0;
		}

		public long Capacity(string physicalDeviceName)
		{
			return File.Exists(DevicePath(physicalDeviceName)) ? new FileInfo(DevicePath(physicalDeviceName)).Length : 0;
		}

		public void RefreshDevices(int bForce) { }
		public IPhysicalDeviceCollection GetPhysicalDevices() { return this; }
		public int GetCount() { return _deviceOfVolume.Count; }

		public IPhysicalDevice GetItem(int nIndex)
		{
			var volume = new List<KeyValuePair<string, string>>(_deviceOfVolume)[nIndex];
			return new PhysicalDeviceStandIn(this, volume.Value, volume.Key[0]);
		}

		private string DeviceName(IPhysicalDevice device)
		{
			if (device == null || !File.Exists(DevicePath(device.GetDeviceId())))
				throw Operation.Error(ErrorFileNotFound);
			return device.GetDeviceId();
		}

		/// <summary>Writes the source onto the drive from its start; the drive must be blank unless erased first.</summary>
		private bool WriteToDevice(string device, Stream source, bool eraseFirst, ProgressReport report)
		{
			if (Written(device) > 0 && !eraseFirst)
				throw Operation.Error(19);
			if (source.Length > Capacity(device))
				throw Operation.Error(112);
			using (var disk = new FileStream(DevicePath(device), FileMode.Open))
			{
				if (!Operation.Copy(source, disk, -1, report))
					return false;
				_written[device] = source.Length;
			}
			return true;
		}

		private Stream ReadDevice(string device)
		{
			if (Written(device) == 0)
				throw Operation.Error(21);
			var content = new MemoryStream();
			using (var disk = File.OpenRead(DevicePath(device)))
				Operation.Copy(disk, content, Written(device), p => true);
			content.Position = 0;
			return content;
		}

		/// <summary>The tree's files (or the audio list's tracks, one after another) as the stand-in's image content.</summary>
		private static Stream Content(ITree tree, IAudioList audio)
		{
			var content = new MemoryStream();
			if (tree != null)
				using (var zip = new ZipArchive(content, ZipArchiveMode.Create, true))
				{
					foreach (var node in ((FilesTreeStandIn)tree).Root.Files())
						using (var entry = zip.CreateEntry(node.TreePath).Open())
						using (var file = File.OpenRead(node.source))
							file.CopyTo(entry);
				}
			else if (audio != null)
				foreach (var track in ((AudioListStandIn)audio).Tracks)
					using (var file = File.OpenRead(track.FileName))
					{
						file.Position = track.StartPos;
						Operation.Copy(file, content, track.Size, p => true);
					}
			content.Position = 0;
			return content;
		}

		/// <summary>Adds the entries of the image (a zip the stand-in wrote) to the tree as imported nodes; closes the image.</summary>
		private static void Import(Stream image, ITree pTree)
		{
			var tree = (FilesTreeStandIn)pTree;
			using (var zip = new ZipArchive(image, ZipArchiveMode.Read))
				foreach (var entry in zip.Entries)
				{
					NodeListStandIn list = tree.Root;
					var parts = entry.FullName.Split('/');
					for (int i = 0; i < parts.Length; i++)
					{
						var last = i == parts.Length - 1;
						INode found;
						list.FindNode(parts[i], out found);
						var node = (TreeNodeStandIn)found ?? tree.Add(list, last ? ImageType.itFile : ImageType.itFolder);
						node.Name = parts[i];
						node.Imported = true;
						if (last)
							node.Size = entry.Length;
						list = node.Children;
					}
				}
		}

		public void GetGrabberProfiles(out IGrabberProfiles ppGrabberProfiles) { ppGrabberProfiles = _profiles; }
		public void CreateGrabParameters(out IGrabParameters pGrabParameters) { pGrabParameters = new ParametersStandIn(); }
		public void CreateBurnParameters(out IBurnParameters pBurnParameters) { pBurnParameters = new ParametersStandIn(); }
		public void CreateDiskCopyParameters(out IDiskCopyParameters pDiskCopyParameters) { pDiskCopyParameters = new ParametersStandIn(); }
		public void CreateEraseParameters(out IEraseParameters pEraseParameters) { pEraseParameters = new ParametersStandIn(); }
		public void CreateSaveImageParameters(out ISaveImageParameters pSaveImageParameters) { pSaveImageParameters = new ParametersStandIn(); }
		public void CreateConvertCollection(out IConvertCollection ppConvertCollection) { ppConvertCollection = new ParametersStandIn(); }
		public void CreateConvertParameters(out IConvertParameters ppConvertParameters) { ppConvertParameters = new ParametersStandIn(); }
		public void CreateAudioList(out IAudioList ppAudioList) { ppAudioList = new AudioListStandIn(); }

		public void GrabImage(IGrabParameters pGrabParameters)
		{
			var p = (ParametersStandIn)pGrabParameters;
			Operation.Run(p.LogHandler, p.Asynchronous, p.OutputFileName, report =>
			{
				using (var content = ReadDevice(DeviceName(p.Device)))
				{
					bool done;
					using (var image = File.Create(p.OutputFileName))
						done = Operation.Copy(content, image, -1, report);
					if (!done && p.DeleteImageOnError != 0)
						File.Delete(p.OutputFileName);
					return done ? 0 : Operation.EAbort;
				}
			});
		}

		public void CheckImageFile(string bsFileName, string bsPassword, long nFileSize, out MountResult pMountResult)
		{
			var info = new ImageInfoStandIn(bsFileName);
			// nFileSize is the room the image goes into (a stick's free space); 0 asks for no room.
			pMountResult = info.ImageValidation == ImageValidation.ivValid && (nFileSize <= 0 || info.FileSize <= nFileSize) ? MountResult.mrSuccess : MountResult.mrFailed;
		}

		public void CheckImageForRMPS(string bsFileName, out int pbHaveRMPSData, out int pbHaveSpace)
		{
			pbHaveRMPSData = 0;
			pbHaveSpace = File.Exists(bsFileName) ? 1 : 0;
		}

		public void BurnImage(IBurnParameters pBurnParameters)
		{
			var p = (ParametersStandIn)pBurnParameters;
			Operation.Run(p.LogHandler, p.Asynchronous, p.ImageFileName, report =>
			{
				using (var image = File.OpenRead(p.ImageFileName))
					return WriteToDevice(DeviceName(p.Device), image, p.EraseBefore != 0, report) ? 0 : Operation.EAbort;
			});
		}

		public void Erase(IEraseParameters pEraseParameters)
		{
			var p = (ParametersStandIn)pEraseParameters;
			Operation.Run(p.LogHandler, p.Asynchronous, p.EraseType.ToString(), report =>
			{
				var device = DeviceName(p.Device);
				long length = p.EraseType == EraseDiskType.edQuick ? Math.Min(Written(device), 64 * 1024) : Written(device);
				using (var disk = new FileStream(DevicePath(device), FileMode.Open))
					if (!Operation.Copy(new MemoryStream(new byte[length]), disk, -1, report))
						return Operation.EAbort;
				_written[device] = 0;
				return 0;
			});
		}

		public void SaveToImage(ISaveImageParameters pSaveImageParameters)
		{
			var p = (ParametersStandIn)pSaveImageParameters;
			Operation.Run(p.LogHandler, p.Asynchronous, p.OutputFileName, report =>
			{
				if (p.Tree == null && p.AudioList == null)
					throw Operation.Error(ErrorInvalidParameter);
				using (var content = Content(p.Tree, p.AudioList))
				using (var image = File.Create(p.OutputFileName))
					return Operation.Copy(content, image, -1, report) ? 0 : Operation.EAbort;
			});
		}

		public void BurnTree(IBurnParameters pBurnParameters, ITree pTree, DiskFileSystemType fileSystem) { BurnContent(pBurnParameters, pTree, null); }
		public void BurnProtectedTree(IBurnParameters pBurnParameters, ITree pTree, DiskFileSystemType fileSystem, string bsPassword) { BurnContent(pBurnParameters, pTree, null); }
		public void BurnAudioList(IBurnParameters pBurnParameters, IAudioList pAudioList) { BurnContent(pBurnParameters, null, pAudioList); }

		private void BurnContent(IBurnParameters pBurnParameters, ITree tree, IAudioList audio)
		{
			var p = (ParametersStandIn)pBurnParameters;
			Operation.Run(p.LogHandler, p.Asynchronous, tree != null ? tree.Label : "Audio", report =>
			{
				using (var content = Content(tree, audio))
					return WriteToDevice(DeviceName(p.Device), content, p.EraseBefore != 0, report) ? 0 : Operation.EAbort;
			});
		}

		/// <summary>Reads the source disc into the image file, or onto the write drive as many times as asked.</summary>
		public void CopyDisk(IDiskCopyParameters pDiskCopyParameters)
		{
			var p = (ParametersStandIn)pDiskCopyParameters;
			Operation.Run(p.LogHandler, p.Asynchronous, p.ImageFileName, report =>
			{
				using (var content = ReadDevice(DeviceName(p.Device)))
				{
					if (p.WriteDevice == null)
						using (var image = File.Create(p.ImageFileName))
							return Operation.Copy(content, image, -1, report) ? 0 : Operation.EAbort;
					for (int copy = 0; copy < p.NumberOfCopies; copy++)
					{
						content.Position = 0;
						if (!WriteToDevice(DeviceName(p.WriteDevice), content, true, report))
							return Operation.EAbort;
					}
					return 0;
				}
			});
		}

		public void ImportTree(string bsFileName, ITree pTree, string bsPassword, IReplaceItemEvents pEventHandler,
			out DiskFileSystemType pfsType, out int pbIsAdditionalInfoPresent, out MediaType pMediaType)
		{
			long length = new FileInfo(bsFileName).Length;
			Import(File.OpenRead(bsFileName), pTree);
			pMediaType = length > 4700000000L ? MediaType.dtMediaTypeBDROM : length > 737280000 ? MediaType.dtMediaTypeDVD_ROM : MediaType.dtMediaTypeCDROM;
			pfsType = DiskFileSystemType.fsISO9660Joliet;
			pbIsAdditionalInfoPresent = 0;
		}

		public void ImportAudioList(string bsFileName, IAudioList pAudioList) { pAudioList.AddFile(Path.GetFileNameWithoutExtension(bsFileName), bsFileName, 0, 0); }

		public void ImportTreeFromDevice(ITree pTree, IPhysicalDevice pPhysicalDevice, IReplaceItemEvents pEventHandler, ref byte pbCancelState)
		{
			Import(ReadDevice(DeviceName(pPhysicalDevice)), pTree);
		}

		public void ConvertImages(IConvertCollection pConvertCollection)
		{
			var c = (ParametersStandIn)pConvertCollection;
			Operation.Run(c.LogHandler, c.Asynchronous, "Convert", report =>
			{
				if (c.Items.Count == 0)
					throw Operation.Error(ErrorInvalidParameter);
				// One stage per image: the converter wizard reads the stage reached as the count of images started.
				c.LogHandler?.SetMaxStages(c.Items.Count);
				for (int i = 0; i < c.Items.Count; i++)
				{
					var item = (ParametersStandIn)c.Items[i];
					c.LogHandler?.SetCurrentStage(i + 1);
					using (var source = File.OpenRead(item.SourceImage))
					using (var destination = File.Create(item.DestImagePath))
						if (!Operation.Copy(source, destination, -1, report))
							return Operation.EAbort;
				}
				return 0;
			});
		}

		public void CreateVHD(string bsFileName, long nFileSize, int bDynamicVHD, int DriveBootRecord, int bFormat, IMediaProcessLogHandler pProcessHandler, int bAsynch)
		{
			Operation.Run(pProcessHandler, bAsynch, bsFileName, report =>
			{
				Operation.WriteVhd(bsFileName, nFileSize, bDynamicVHD != 0);
				report(100);
				return 0;
			});
		}

		public int CreateTrueCryptKeyFile(string bsFileName)
		{
			if (!Directory.Exists(Path.GetDirectoryName(Path.GetFullPath(bsFileName))))
				return Operation.ErrorPathNotFound;
			var key = new byte[64];
			new Random().NextBytes(key);
			File.WriteAllBytes(bsFileName, key);
			return 0;
		}
	}
}
