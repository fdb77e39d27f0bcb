// Stand-in for one of the native engine's physical drives: a device plugged into the media manager stand-in, its
// information and media computed from the device file and what was written onto it. Not the real engine.
using System;
using System.Runtime.InteropServices;
using EngineLib;

namespace EngineStandIn
{
	/// <summary>
	/// Media answers are computed on each call from the owner's Written and Capacity for this
	/// device name, so writing to the device changes its state, label, status and free space. The
	/// disc kind follows from capacity: up to 900 MiB is a CD, up to 9 GiB a DVD, and anything
	/// larger a BD, rewritable when the owner's Rewritable set holds the name. Zero capacity means
	/// no media.
	/// </summary>
	public class PhysicalDeviceStandIn : IPhysicalDevice, IDeviceInfo, IMediaInfo
	{
		private readonly MediaManagerStandIn _owner;
		private readonly string _name;
		private readonly char _letter;

		public PhysicalDeviceStandIn(MediaManagerStandIn owner, string name, char letter)
		{
			_owner = owner;
			_name = name;
			_letter = letter;
		}

		private long Written { get { return _owner.Written(_name); } }
		private long Capacity { get { return _owner.Capacity(_name); } }

		public sbyte GetLetter() { return (sbyte)_letter; }
		public string GetDeviceId() { return _name; }
		public string GetId() { return _name; }
		public IDeviceInfo GetDeviceInfo(TypeVolumeProperties properties) { return this; }
		public string GetMediaLabel() { return Written > 0 ? _name : ""; }
		public TypeDeviceState GetState() { return Written > 0 ? TypeDeviceState.vdsMediaPresent : TypeDeviceState.vdsEmpty; }

		public string GetVendor() { return "StandIn"; }
		public string GetModel() { return _name; }
		public string GetRevision() { return "1.0"; }
		public uint GetBufferSizeInBytes() { return 2 * 1024 * 1024; }
		public uint GetDeviceWriteFormats() { return uint.MaxValue; }
		public uint GetDeviceReadFormats() { return uint.MaxValue; }
		public uint GetDeviceWriteModes() { return uint.MaxValue; }
		public uint GetDeviceReadModes() { return uint.MaxValue; }
		public TSpeed GetMaxSpeed(int IsReadSpeed) { return GetSupportedSpeed(IsReadSpeed, 0); }
		public int GetSupportedSpeedsCount(int IsReadSpeed) { return 1; }
		private static readonly IntPtr SpeedLabel = Marshal.StringToHGlobalAuto("8x");
		public TSpeed GetSupportedSpeed(int IsReadSpeed, int idx) { return new TSpeed { ulSpeedInKBps = 8 * 1385, pSpeedX = SpeedLabel }; }
		public int GetBufUnderrunProtectionSupporting() { return 1; }

		/// <summary>The kind of disc follows from the drive's capacity and whether it is rewritable.</summary>
		public DiskType GetDiskType()
		{
			bool rw = _owner.Rewritable.Contains(_name);
			return Capacity <= 0 ? DiskType.dtNO_MEDIA : Capacity <= 900L << 20 ? (rw ? DiskType.dtCDRW : DiskType.dtCDR)
				: Capacity <= 9L << 30 ? (rw ? DiskType.dtDVDPLUSRW : DiskType.dtDVDR) : rw ? DiskType.dtBDRE : DiskType.dtBDR;
		}

		public TMediaDiskStatus GetDiskStatus() { return Written > 0 ? TMediaDiskStatus.msComplete : TMediaDiskStatus.msEmpty; }
		public string GetDiskTypeStr() { return GetDiskType().ToString().Substring(2); }
		public string GetSimpleDiskTypeStr() { return GetDiskTypeStr(); }
		public TDiskFileSystem GetDiskFileSystem() { return new TDiskFileSystem { bISO9660Present = (byte)(Written > 0 ? 1 : 0), bJolietPresent = (byte)(Written > 0 ? 1 : 0) }; }
		public int GetDiskIsWritable() { return Written < Capacity ? 1 : 0; }
		public int GetDiskIsBlank() { return Written == 0 ? 1 : 0; }
		public long GetDiskFreespace() { return Capacity - Written; }
		public int GetDiskIsCD() { return GetDiskType() == DiskType.dtCDR || GetDiskType() == DiskType.dtCDRW ? 1 : 0; }
		public IMediaInfo GetMediaInfo() { return this; }
		public string GetMediaCode() { return GetDiskTypeStr(); }

		public int GetTracksNum() { return Written > 0 ? 1 : 0; }
		public int GetSessionsNum() { return GetTracksNum(); }
		public long GetSize() { return Written; }
		public int GetAudioLen() { return 0; }

		public TTrackInfo GetTrack(int nTrackIdx, int bFull)
		{
			if (nTrackIdx < 0 || nTrackIdx >= GetTracksNum())
				throw Operation.Error(Operation.ErrorInvalidParameter);
			return new TTrackInfo { TrackIdx = 1, TrackType = TTrackType.ttMode1, Size = Written, SectorsNum = (int)(Written / 2048) };
		}
	}
}
