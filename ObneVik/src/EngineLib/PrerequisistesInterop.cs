/*
 * COM interfaces for querying engine capabilities and configuring a disc copy. ICryptInfo exposes
 * counts of hash and encryption algorithms, with a getter per index returning an id and a name.
 * IDeviceInfo reports a drive's vendor, model and revision, buffer size, read and write formats,
 * modes and speeds, and the type, status, file system, free space and media code of the inserted
 * disc. IDiskCopyParameters collects settings for copying from a read device to a write device
 * through an image file name. Members of the first two interfaces carry MethodImpl InternalCall
 * with Runtime code type, so the runtime supplies their implementations.
 */
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace EngineLib
{
	[ComImport()]
	[InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
	[Guid("8B371DA3-4D39-4D41-9D7F-77B47C13F1D4")]
	public interface ICryptInfo
	{
		/// <summary>
		/// HashesCount gives how many entries GetHashInfo enumerates through nIndex, each returning
		/// a numeric id and a display name.
		/// </summary>
		[DispId(0x60010000)]
		int HashesCount
		{
			[MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
			get;
		}

		/// <summary>
		/// Methods without DispId sit between properties that have one; only declaration order
		/// decides each vtable slot, so the property getters and methods must keep this interleaved
		/// order.
		/// </summary>
		[MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
		void GetHashInfo([In] int nIndex, out int pnHashId, [MarshalAs(UnmanagedType.BStr)] out string pbsName);
		[DispId(0x60010002)]
		int EncriptionAlgorithmsCount
		{
			[MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
			get;
		}
		[MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
		void GetEncriptionAlgorithmInfo([In] int nIndex, out int pnEncAlgId, [MarshalAs(UnmanagedType.BStr)] out string pbsName);
	}

	[ComImport]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    [Guid("AC265ACE-C759-4596-95FE-A31881C71213")]
	public interface IDeviceInfo
	{
		/// <summary>
		/// String getters return a BStr that the marshaler copies into a managed string and then
		/// frees.
		/// </summary>
		[return: MarshalAs(UnmanagedType.BStr)]
		[MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
		string GetVendor();
		[MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
		[return: MarshalAs(UnmanagedType.BStr)]
		string GetModel();
		[MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
		[return: MarshalAs(UnmanagedType.BStr)]
		string GetRevision();
		[MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
		uint GetBufferSizeInBytes();
		[MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
		uint GetDeviceWriteFormats();
		[MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
		uint GetDeviceReadFormats();
		[MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
		uint GetDeviceWriteModes();
		[MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
		uint GetDeviceReadModes();
		/// <summary>
		/// IsReadSpeed is an int flag choosing read or write speeds; pass the same value to
		/// GetSupportedSpeedsCount and GetSupportedSpeed so idx walks the matching list.
		/// </summary>
		[MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
		TSpeed GetMaxSpeed([In] int IsReadSpeed);
		[MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
		int GetSupportedSpeedsCount([In] int IsReadSpeed);
		[MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
		TSpeed GetSupportedSpeed([In] int IsReadSpeed, [In] int idx);
		[MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
		int GetBufUnderrunProtectionSupporting();
		[MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
		DiskType GetDiskType();
		[MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
		TMediaDiskStatus GetDiskStatus();
		[MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
		[return: MarshalAs(UnmanagedType.BStr)]
		string GetDiskTypeStr();
		[MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
		[return: MarshalAs(UnmanagedType.BStr)]
		string GetSimpleDiskTypeStr();
		[MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
		TDiskFileSystem GetDiskFileSystem();
		/// <summary>
		/// The GetDiskIs methods return int flags rather than bool, like the flag parameters
		/// elsewhere in the engine.
		/// </summary>
		[MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
		int GetDiskIsWritable();
		[MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
		int GetDiskIsBlank();
		/// <summary>
		/// Free space is a 64-bit long, so sizes above the signed 32-bit limit of about 2 GiB don't
		/// overflow.
		/// </summary>
		[MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
		long GetDiskFreespace();
		[MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
		int GetDiskIsCD();
		[MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
		[return: MarshalAs(UnmanagedType.Interface)]
		IMediaInfo GetMediaInfo();
		[MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
		[return: MarshalAs(UnmanagedType.BStr)]
		string GetMediaCode();
	}
}
namespace EngineLib
{
	/// <summary>
	/// Settings for a disc copy: the read device is the source and the write device the target,
	/// plus an image file name, write speed, log receiver, copy count and int flags.
	/// </summary>
	[ComImport]
	[InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
	[Guid("60BED6CE-3E3B-4205-971C-627F48DA6D56")]
	public interface IDiskCopyParameters
	{
		void SetReadDevice([In, MarshalAs(UnmanagedType.Interface)] IPhysicalDevice pDevice);
		void SetWriteDevice([In, MarshalAs(UnmanagedType.Interface)] IPhysicalDevice pDevice);
		void SetImageFileName([In, MarshalAs(UnmanagedType.BStr)] string bsImageFileName);
		void SetWriteSpeed([In] TSpeed nSpeed);
		void SetLogHandler([In, MarshalAs(UnmanagedType.Interface)] IMediaProcessLogHandler pVal);
		void SetDeleteSource([In] int bDeleteSource);
		void SetFinalize([In] int bFinalize);
		void SetFlyCopy([In] int bFlyCopy);
		void SetAsynchronous([In] int bAsynch);
		/// <summary>
		/// nNumberOfCopies is unsigned, so a negative count can't be passed through this signature.
		/// </summary>
		void SetNumberOfCopies([In] uint nNumberOfCopies);
	}
}
