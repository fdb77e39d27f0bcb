// Stand-in for the native engine's media manager: not the real engine. A physical device is a sparse file
// devices/<name>.disk under the state folder, its volume a folder volumes/<letter>; the partition work writes a real
// MBR into the device file, and a bootable flash copies the image onto the volume, reporting to the handlers it is given.
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using EngineLib;

namespace EngineStandIn
{
	public class MediaManagerStandIn : IMediaManager
	{
		private const int ErrorFileNotFound = 2;
		private const int ErrorSharingViolation = 32;
		private const int PartitionTableOffset = 0x1BE;
		private const uint PartitionStartSector = 2048;

		private readonly string _stateFolder;
		private readonly Dictionary<string, string> _deviceOfVolume = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
		private readonly HashSet<string> _heldVolumes = new HashSet<string>(StringComparer.OrdinalIgnoreCase);

		public MediaManagerStandIn(string stateFolder)
		{
			_stateFolder = stateFolder;
		}

		/// <summary>Plugs a physical device of the given size with one volume under the given letter.</summary>
		public void PlugDevice(string physicalDeviceName, string driveLetter, ulong diskSize)
		{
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
				entry[4] = string.Equals(bsFileSystem, "NTFS", StringComparison.OrdinalIgnoreCase) ? (byte)0x07 : (byte)0x0C;
				BitConverter.GetBytes(PartitionStartSector).CopyTo(entry, 8);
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

		public void GetGrabberProfiles(out IGrabberProfiles ppGrabberProfiles) { throw new NotSupportedException("GetGrabberProfiles"); }
		public void CreateGrabParameters(out IGrabParameters pGrabParameters) { throw new NotSupportedException("CreateGrabParameters"); }
		public void GrabImage(IGrabParameters pGrabParameters) { throw new NotSupportedException("GrabImage"); }
		public void CheckImageFile(string bsFileName, string bsPassword, long nFileSize, out MountResult pMountResult) { throw new NotSupportedException("CheckImageFile"); }
		public void CheckImageForRMPS(string bsFileName, out int pbHaveRMPSData, out int pbHaveSpace) { throw new NotSupportedException("CheckImageForRMPS"); }
		public void CreateBurnParameters(out IBurnParameters pBurnParameters) { throw new NotSupportedException("CreateBurnParameters"); }
		public void CreateDiskCopyParameters(out IDiskCopyParameters pDiskCopyParameters) { throw new NotSupportedException("CreateDiskCopyParameters"); }
		public void BurnImage(IBurnParameters pBurnParameters) { throw new NotSupportedException("BurnImage"); }
		public void CreateEraseParameters(out IEraseParameters pEraseParameters) { throw new NotSupportedException("CreateEraseParameters"); }
		public void Erase(IEraseParameters pEraseParameters) { throw new NotSupportedException("Erase"); }
		public void CreateAudioList(out IAudioList ppAudioList) { throw new NotSupportedException("CreateAudioList"); }
		public void CreateSaveImageParameters(out ISaveImageParameters pSaveImageParameters) { throw new NotSupportedException("CreateSaveImageParameters"); }
		public void SaveToImage(ISaveImageParameters pSaveImageParameters) { throw new NotSupportedException("SaveToImage"); }
		public void BurnTree(IBurnParameters pBurnParameters, ITree pTree, DiskFileSystemType fileSystem) { throw new NotSupportedException("BurnTree"); }
		public void BurnProtectedTree(IBurnParameters pBurnParameters, ITree pTree, DiskFileSystemType fileSystem, string bsPassword) { throw new NotSupportedException("BurnProtectedTree"); }
		public void BurnAudioList(IBurnParameters pBurnParameters, IAudioList pAudioList) { throw new NotSupportedException("BurnAudioList"); }
		public void CopyDisk(IDiskCopyParameters pDiskCopyParameters) { throw new NotSupportedException("CopyDisk"); }
		public void ImportTree(string bsFileName, ITree pTree, string bsPassword, IReplaceItemEvents pEventHandler, out DiskFileSystemType pfsType, out int pbIsAdditionalInfoPresent, out MediaType pMediaType) { throw new NotSupportedException("ImportTree"); }
		public void ImportAudioList(string bsFileName, IAudioList pAudioList) { throw new NotSupportedException("ImportAudioList"); }
		public void ImportTreeFromDevice(ITree pTree, IPhysicalDevice pPhysicalDevice, IReplaceItemEvents pEventHandler, ref byte pbCancelState) { throw new NotSupportedException("ImportTreeFromDevice"); }
		public void CreateConvertCollection(out IConvertCollection ppConvertCollection) { throw new NotSupportedException("CreateConvertCollection"); }
		public void CreateConvertParameters(out IConvertParameters ppConvertParameters) { throw new NotSupportedException("CreateConvertParameters"); }
		public void ConvertImages(IConvertCollection pConvertCollection) { throw new NotSupportedException("ConvertImages"); }
		public void CreateVHD(string bsFileName, long nFileSize, int bDynamicVHD, int DriveBootRecord, int bFormat, IMediaProcessLogHandler pProcessHandler, int bAsynch) { throw new NotSupportedException("CreateVHD"); }
		public int CreateTrueCryptKeyFile(string bsFileName) { throw new NotSupportedException("CreateTrueCryptKeyFile"); }
	}
}
