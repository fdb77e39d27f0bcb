using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace EngineLib
{
	/// <summary>
	/// Purpose passed as the first argument of the three-argument CheckActivation.
	/// </summary>
	public enum ActivationPurpose
	{
		apRegular = 0,
		apCheckUpdate = 1,
		apCompatibility = 2,
	}

	/// <summary>
	/// Kind of a data-project node.
	/// </summary>
	public enum ImageType
	{
		itFile = 0,
		itFolder = 1,
	}

	/// <summary>
	/// Set of properties a physical device reads when its info is requested.
	/// </summary>
	public enum TypeVolumeProperties
	{
		vdpBasic = 0,
		vdpFull = 1,
	}

	/// <summary>
	/// Media in a drive or image: tracks, sessions and sizes.
	/// </summary>
	[ComImport]
	[Guid("5C1E0B6A-3D2F-4B8E-9A61-2F7C4D0E8B13")]
	[InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
	public interface IMediaInfo
	{
		[MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
		int GetTracksNum();

		[MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
		TTrackInfo GetTrack([In] int nTrackIdx, [In] int bFull);

		[MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
		int GetSessionsNum();

		[MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
		long GetSize();

		[MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
		int GetAudioLen();
	}

	/// <summary>
	/// Information about one image file.
	/// </summary>
	[ComImport]
	[Guid("7A0D3E52-8C4B-4F19-B2E6-91D5C7A3F604")]
	[InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
	public interface IImageInfo
	{
		string Path
		{
			[MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
			[return: MarshalAs(UnmanagedType.BStr)]
			get;
			[MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
			[param: In, MarshalAs(UnmanagedType.BStr)]
			set;
		}

		long FileSize
		{
			[MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
			get;
		}

		ImageValidation ImageValidation
		{
			[MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
			get;
		}

		bool IsVirtualBurner
		{
			[MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
			get;
			[MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
			[param: In]
			set;
		}

		string DefaultDevice
		{
			[MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
			[return: MarshalAs(UnmanagedType.BStr)]
			get;
			[MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
			[param: In, MarshalAs(UnmanagedType.BStr)]
			set;
		}

		string DefaultLetter
		{
			[MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
			[return: MarshalAs(UnmanagedType.BStr)]
			get;
			[MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
			[param: In, MarshalAs(UnmanagedType.BStr)]
			set;
		}

		string DefaultMountFolder
		{
			[MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
			[return: MarshalAs(UnmanagedType.BStr)]
			get;
			[MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
			[param: In, MarshalAs(UnmanagedType.BStr)]
			set;
		}

		int DefaultDVDRegion
		{
			[MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
			get;
			[MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
			[param: In]
			set;
		}

		bool IsAudio
		{
			[MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
			[return: MarshalAs(UnmanagedType.Bool)]
			get;
		}

		long SectorsCount
		{
			[MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
			get;
		}

		[MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
		void Validate();

		[MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
		void RefreshValidation([In] int bForce);

		[MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
		[return: MarshalAs(UnmanagedType.Interface)]
		IMediaInfo GetMediaInfo();

		[MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
		[return: MarshalAs(UnmanagedType.Interface)]
		INetImageInfo GetNetImageInfo();
	}

	/// <summary>
	/// One image format the engine reads: its file mask and description.
	/// </summary>
	[ComImport]
	[Guid("2E8B6F14-0A7C-4D35-8E92-6B1F3C5D7A28")]
	[InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
	public interface ISupportedImage
	{
		[MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
		[return: MarshalAs(UnmanagedType.BStr)]
		string GetMask();

		[MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
		[return: MarshalAs(UnmanagedType.BStr)]
		string GetDescription();
	}

	/// <summary>
	/// The image formats the engine reads.
	/// </summary>
	[ComImport]
	[Guid("9F4A2C71-5B3E-4E08-A7D6-3C8E1F2B9D45")]
	[InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
	public interface ISupportedImages
	{
		[MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
		int GetCount();

		[MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
		[return: MarshalAs(UnmanagedType.Interface)]
		ISupportedImage GetItem([In] int nIndex);
	}

	/// <summary>
	/// The physical drives of this computer.
	/// </summary>
	[ComImport]
	[Guid("4D7E1A93-C2F5-4B6A-8E30-A5B9D7C1E2F6")]
	[InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
	public interface IPhysicalDeviceCollection
	{
		[MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
		int GetCount();

		[MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
		[return: MarshalAs(UnmanagedType.Interface)]
		IPhysicalDevice GetItem([In] int nIndex);
	}

	/// <summary>
	/// Gives the physical drives, refreshed on request.
	/// </summary>
	[ComImport]
	[Guid("B36C8D25-1E4F-4A97-9C0B-7D2E5F8A3C61")]
	[InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
	public interface IDeviceManager
	{
		[MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
		void RefreshDevices([In] int bForce);

		[MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
		[return: MarshalAs(UnmanagedType.Interface)]
		IPhysicalDeviceCollection GetPhysicalDevices();
	}
}

namespace ElriNex
{
	/// <summary>
	/// Callback the backup manager reports task changes to.
	/// </summary>
	[ComImport, Guid("C4A85E17-6F2B-4D93-B1E8-0A7D3C9F5B26")]
	public interface IDSBackupManagerEvents
	{
		[DispId(1610743808)]
		void OnTaskChanged([In, MarshalAs(UnmanagedType.BStr)] string bsTaskGuid, [In] EBackupTaskChangingEvent changingEvent, [In] int nPercent);
	}
}
