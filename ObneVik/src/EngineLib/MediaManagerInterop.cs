/*
 * Declares the COM interfaces through which managed code drives a native media engine: a central
 * IMediaManager, the parameter, profile and tree-node objects it hands out, and the callback
 * interfaces it calls back into. The usual path is to call a Create method on IMediaManager, fill
 * the returned object through its Set methods, then pass it back to the matching operation such as
 * GrabImage or Erase. Every interface here is IUnknown-based, so the runtime calls members by slot
 * position: declaration order must match the native layout, and reordering or inserting a member
 * would call the wrong native function. No member sets PreserveSig, so a failing HRESULT surfaces
 * as an exception.
 */
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace EngineLib;

/// <summary>
/// Obtained from IMediaManager.CreateEraseParameters, filled through these setters, then passed to
/// IMediaManager.Erase.
/// </summary>
[ComImport]
[Guid("0BDEEDDF-B549-447F-BA86-0CFF75590384")]
[InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
public interface IEraseParameters
{
	[MethodImpl(MethodImplOptions.InternalCall)]
	void SetDevice([In][MarshalAs(UnmanagedType.Interface)] IPhysicalDevice pPhysicalDevice);

	[MethodImpl(MethodImplOptions.InternalCall)]
	void SetEraseType([In] EraseDiskType EraseDiskType);

	[MethodImpl(MethodImplOptions.InternalCall)]
	void SetEraseSpeed([In] TSpeed nSpeed);

	/// <summary>
	/// The flag is a plain int rather than bool, so the value crosses to native code unchanged,
	/// with no bool conversion.
	/// </summary>
	[MethodImpl(MethodImplOptions.InternalCall)]
	void SetAsynchronous([In] int bAsynch);

	[MethodImpl(MethodImplOptions.InternalCall)]
	void SetLogHandler([In][MarshalAs(UnmanagedType.Interface)] IMediaProcessLogHandler pVal);
}

/// <summary>
/// Obtained from IMediaManager.CreateGrabParameters, filled here, then handed to
/// IMediaManager.GrabImage. All on/off options are int flags that pass through unchanged.
/// </summary>
[ComImport]
[Guid("66C5F962-9B7D-45D7-9585-19F70DDCA9B3")]
[InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
public interface IGrabParameters
{
	[MethodImpl(MethodImplOptions.InternalCall)]
	void SetLogHandler([In][MarshalAs(UnmanagedType.Interface)] IMediaProcessLogHandler pVal);

	[MethodImpl(MethodImplOptions.InternalCall)]
	void SetDevice([In][MarshalAs(UnmanagedType.Interface)] IPhysicalDevice pDevice);

	[MethodImpl(MethodImplOptions.InternalCall)]
	void SetSpeed([In] TSpeed nKbInSec);

	[MethodImpl(MethodImplOptions.InternalCall)]
	void SetProfile([In][MarshalAs(UnmanagedType.Interface)] IGrabberProfile pVal);

	/// <summary>
	/// The marshaler turns the returned BSTR into a managed string and frees the native copy.
	/// </summary>
	[MethodImpl(MethodImplOptions.InternalCall)]
	void GetOutputFileName([MarshalAs(UnmanagedType.BStr)] out string pbsFileName);

	[MethodImpl(MethodImplOptions.InternalCall)]
	void SetOutputFileName([In][MarshalAs(UnmanagedType.BStr)] string bsFileName);

	/// <summary>
	/// The flag and the size travel in one call, so changing one means passing both again.
	/// </summary>
	[MethodImpl(MethodImplOptions.InternalCall)]
	void SetSplitInfo([In] int bSplitImage, [In] int nSplitSizeInKb);

	/// <summary>
	/// The flag and the password are set together; a null managed string is marshaled as a null
	/// BSTR.
	/// </summary>
	[MethodImpl(MethodImplOptions.InternalCall)]
	void SetPassword([In] int bCryptPassword, [In][MarshalAs(UnmanagedType.BStr)] string bsPassword);

	[MethodImpl(MethodImplOptions.InternalCall)]
	void SetCompress([In] int bCompress);

	[MethodImpl(MethodImplOptions.InternalCall)]
	void SetDeleteImageOnError([In] int bDeleteImageOnError);

	[MethodImpl(MethodImplOptions.InternalCall)]
	void SetDeviceAdditionalOptions([In] int bLockDevice, [In] int bOpenExclusively);

	[MethodImpl(MethodImplOptions.InternalCall)]
	void SetAsynchronous([In] int bAsynch);
}

/// <summary>
/// GetParams copies the TProfileParams struct out by value, so edits to that copy reach the engine
/// only after it is passed back through SetParams.
/// </summary>
[ComImport]
[Guid("4642678A-FA4E-4886-9832-BF8745A29981")]
[InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
public interface IGrabberProfile
{
	[MethodImpl(MethodImplOptions.InternalCall)]
	void GetName([MarshalAs(UnmanagedType.BStr)] out string pbsName);

	[MethodImpl(MethodImplOptions.InternalCall)]
	void GetDescriptionId(out int pDescriptionId);

	[MethodImpl(MethodImplOptions.InternalCall)]
	void GetParams(out TProfileParams pParams);

	[MethodImpl(MethodImplOptions.InternalCall)]
	void SetParams([In] TProfileParams Params);
}

/// <summary>
/// Collection returned by IMediaManager.GetGrabberProfiles, read through GetCount and GetItem.
/// </summary>
[ComImport]
[Guid("5B422B91-D690-4D78-9097-18A5466DC65E")]
[InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
public interface IGrabberProfiles
{
	[MethodImpl(MethodImplOptions.InternalCall)]
	void RefreshInfo();

	/// <summary>
	/// The int is the method's return value, not its HRESULT; the runtime hides the HRESULT and
	/// throws on failure.
	/// </summary>
	[MethodImpl(MethodImplOptions.InternalCall)]
	int GetCount();

	[MethodImpl(MethodImplOptions.InternalCall)]
	[return: MarshalAs(UnmanagedType.Interface)]
	IGrabberProfile GetItem([In] int Index);
}

/// <summary>
/// Central entry point that creates parameter objects and runs operations on them, for example
/// CreateBurnParameters feeds BurnImage, BurnTree, BurnProtectedTree and BurnAudioList, and
/// CreateConvertCollection feeds ConvertImages.
/// </summary>
[ComImport]
[Guid("02E06802-E28F-4021-B74B-50072AB28DD7")]
[InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
public interface IMediaManager
{
	[MethodImpl(MethodImplOptions.InternalCall)]
	void GetGrabberProfiles([MarshalAs(UnmanagedType.Interface)] out IGrabberProfiles ppGrabberProfiles);

	[MethodImpl(MethodImplOptions.InternalCall)]
	void CreateGrabParameters([MarshalAs(UnmanagedType.Interface)] out IGrabParameters pGrabParameters);

	[MethodImpl(MethodImplOptions.InternalCall)]
	void GrabImage([In][MarshalAs(UnmanagedType.Interface)] IGrabParameters pGrabParameters);

	/// <summary>
	/// The result comes back only through the MountResult out value; the long size is 64-bit.
	/// </summary>
	[MethodImpl(MethodImplOptions.InternalCall)]
	void CheckImageFile([In][MarshalAs(UnmanagedType.BStr)] string bsFileName, [In][MarshalAs(UnmanagedType.BStr)] string bsPassword, [In] long nFileSize, out MountResult pMountResult);

	/// <summary>
	/// Both findings come back as separate int out values rather than a return value.
	/// </summary>
	[MethodImpl(MethodImplOptions.InternalCall)]
	void CheckImageForRMPS([In][MarshalAs(UnmanagedType.BStr)] string bsFileName, out int pbHaveRMPSData, out int pbHaveSpace);

	[MethodImpl(MethodImplOptions.InternalCall)]
	void CreateBurnParameters([MarshalAs(UnmanagedType.Interface)] out IBurnParameters pBurnParameters);

	[MethodImpl(MethodImplOptions.InternalCall)]
	void CreateDiskCopyParameters([MarshalAs(UnmanagedType.Interface)] out IDiskCopyParameters pDiskCopyParameters);

	[MethodImpl(MethodImplOptions.InternalCall)]
	void BurnImage([In][MarshalAs(UnmanagedType.Interface)] IBurnParameters pBurnParameters);

	[MethodImpl(MethodImplOptions.InternalCall)]
	void CreateEraseParameters([MarshalAs(UnmanagedType.Interface)] out IEraseParameters pEraseParameters);

	[MethodImpl(MethodImplOptions.InternalCall)]
	void Erase([In][MarshalAs(UnmanagedType.Interface)] IEraseParameters pEraseParameters);

	[MethodImpl(MethodImplOptions.InternalCall)]
	void CreateAudioList([MarshalAs(UnmanagedType.Interface)] out IAudioList ppAudioList);

	[MethodImpl(MethodImplOptions.InternalCall)]
	void CreateSaveImageParameters([MarshalAs(UnmanagedType.Interface)] out ISaveImageParameters pSaveImageParameters);

	[MethodImpl(MethodImplOptions.InternalCall)]
	void SaveToImage([MarshalAs(UnmanagedType.Interface)] ISaveImageParameters pSaveImageParameters);

	/// <summary>
	/// The tree and the target file system are passed alongside the burn settings rather than
	/// stored in them.
	/// </summary>
	[MethodImpl(MethodImplOptions.InternalCall)]
	void BurnTree([In][MarshalAs(UnmanagedType.Interface)] IBurnParameters pBurnParameters, [In][MarshalAs(UnmanagedType.Interface)] ITree pTree, [In] DiskFileSystemType fileSystem);

	/// <summary>
	/// Same inputs as BurnTree plus a password BSTR.
	/// </summary>
	[MethodImpl(MethodImplOptions.InternalCall)]
	void BurnProtectedTree([In][MarshalAs(UnmanagedType.Interface)] IBurnParameters pBurnParameters, [In][MarshalAs(UnmanagedType.Interface)] ITree pTree, [In] DiskFileSystemType fileSystem, [In][MarshalAs(UnmanagedType.BStr)] string bsPassword);

	[MethodImpl(MethodImplOptions.InternalCall)]
	void BurnAudioList([In][MarshalAs(UnmanagedType.Interface)] IBurnParameters pBurnParameters, [In][MarshalAs(UnmanagedType.Interface)] IAudioList pAudioList);

	[MethodImpl(MethodImplOptions.InternalCall)]
	void CopyDisk([In][MarshalAs(UnmanagedType.Interface)] IDiskCopyParameters pDiskCopyParameters);

	/// <summary>
	/// Fills the caller's ITree from the file and reports the file system, an additional-info flag
	/// and the media type through out values. The IReplaceItemEvents object is handed to the engine
	/// so it can call NeedReplaceFile.
	/// </summary>
	[MethodImpl(MethodImplOptions.InternalCall)]
	void ImportTree([In][MarshalAs(UnmanagedType.BStr)] string bsFileName, [In][MarshalAs(UnmanagedType.Interface)] ITree pTree, [In][MarshalAs(UnmanagedType.BStr)] string bsPassword, [In][MarshalAs(UnmanagedType.Interface)] IReplaceItemEvents pEventHandler, out DiskFileSystemType pfsType, out int pbIsAdditionalInfoPresent, out MediaType pMediaType);

	[MethodImpl(MethodImplOptions.InternalCall)]
	void ImportAudioList([In][MarshalAs(UnmanagedType.BStr)] string bsFileName, [In][MarshalAs(UnmanagedType.Interface)] IAudioList pAudioList);

	/// <summary>
	/// The byte is passed by reference, so the native side receives the address of the caller's
	/// variable rather than a copy of its value.
	/// </summary>
	[MethodImpl(MethodImplOptions.InternalCall)]
	void ImportTreeFromDevice([In][MarshalAs(UnmanagedType.Interface)] ITree pTree, [In][MarshalAs(UnmanagedType.Interface)] IPhysicalDevice pPhysicalDevice, [In][MarshalAs(UnmanagedType.Interface)] IReplaceItemEvents pEventHandler, [In] ref byte pbCancelState);

	[MethodImpl(MethodImplOptions.InternalCall)]
	void CreateConvertCollection([MarshalAs(UnmanagedType.Interface)] out IConvertCollection ppConvertCollection);

	[MethodImpl(MethodImplOptions.InternalCall)]
	void CreateConvertParameters([MarshalAs(UnmanagedType.Interface)] out IConvertParameters ppConvertParameters);

	[MethodImpl(MethodImplOptions.InternalCall)]
	void ConvertImages([In][MarshalAs(UnmanagedType.Interface)] IConvertCollection pConvertCollection);

	/// <summary>
	/// Takes a 64-bit size and four int flags, plus a log handler object.
	/// </summary>
	[MethodImpl(MethodImplOptions.InternalCall)]
	void CreateVHD([In][MarshalAs(UnmanagedType.BStr)] string bsFileName, [In] long nFileSize, [In] int bDynamicVHD, [In] int DriveBootRecord, [In] int bFormat, [In][MarshalAs(UnmanagedType.Interface)] IMediaProcessLogHandler pProcessHandler, [In] int bAsynch);

	/// <summary>
	/// Each of these int-returning methods yields an out value from the native side; its HRESULT is
	/// checked by the runtime.
	/// </summary>
	[MethodImpl(MethodImplOptions.InternalCall)]
	int CreateTrueCryptKeyFile([In][MarshalAs(UnmanagedType.BStr)] string bsFileName);

	/// <summary>
	/// The disk size is unsigned 64-bit, so a long value from managed code must be cast to ulong.
	/// </summary>
	[MethodImpl(MethodImplOptions.InternalCall)]
	int CreateMBR([In][MarshalAs(UnmanagedType.BStr)] string bsPhysicalDeviceName, [In] int nMbrType, [In] ulong nDiskSize);

	[MethodImpl(MethodImplOptions.InternalCall)]
	int CreatePartition([In][MarshalAs(UnmanagedType.BStr)] string bsPhysicalDeviceName, [In][MarshalAs(UnmanagedType.BStr)] string bsDriveLetter, [In][MarshalAs(UnmanagedType.BStr)] string bsLabel, [In] int bIsWindows, [In][MarshalAs(UnmanagedType.BStr)] string bsPartitionScheme, [In][MarshalAs(UnmanagedType.BStr)] string bsBootType, [In][MarshalAs(UnmanagedType.BStr)] string bsFileSystem, [In] ulong nDiskSize);

	[MethodImpl(MethodImplOptions.InternalCall)]
	int SetMarkerOfBootablePartition([In][MarshalAs(UnmanagedType.BStr)] string bsDriveLetter);

	/// <summary>
	/// The drive letter is a single signed byte, so a UTF-16 char must be narrowed, for example
	/// (sbyte)'E' is 69.
	/// </summary>
	[MethodImpl(MethodImplOptions.InternalCall)]
	void DismountFS([In] sbyte cDriveLetter);

	[MethodImpl(MethodImplOptions.InternalCall)]
	int RePlugVolume([In][MarshalAs(UnmanagedType.BStr)] string bsDriveLetter);

	/// <summary>
	/// Receives both a log handler and an IProgressEvents callback.
	/// </summary>
	[MethodImpl(MethodImplOptions.InternalCall)]
	void CreateBootableFlash([In][MarshalAs(UnmanagedType.BStr)] string bsImagePath, [In][MarshalAs(UnmanagedType.BStr)] string bsDrive, [In][MarshalAs(UnmanagedType.BStr)] string bsPassword, [In] BootableImageOS os, [In][MarshalAs(UnmanagedType.Interface)] IMediaProcessLogHandler pLogHandler, [In][MarshalAs(UnmanagedType.Interface)] IProgressEvents pProgressEvents, [In] int bAsynch);
}

/// <summary>
/// Properties occupy slots in declaration order, getter before setter. Size has only a setter and
/// Type only a getter, so each of those takes one slot, and adding the missing accessor would shift
/// every later slot. Calls go by slot, not by DispId.
/// </summary>
[ComImport]
[Guid("D51197CE-6D1A-4447-8250-94E282000961")]
[InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
public interface INode
{
	[DispId(1610678272)]
	string Name
	{
		[MethodImpl(MethodImplOptions.InternalCall)]
		[DispId(1610678272)]
		[return: MarshalAs(UnmanagedType.BStr)]
		get;
		[MethodImpl(MethodImplOptions.InternalCall)]
		[param: In]
		[param: MarshalAs(UnmanagedType.BStr)]
		[DispId(1610678272)]
		set;
	}

	[DispId(1610678277)]
	string source
	{
		[MethodImpl(MethodImplOptions.InternalCall)]
		[DispId(1610678277)]
		[return: MarshalAs(UnmanagedType.BStr)]
		get;
		[MethodImpl(MethodImplOptions.InternalCall)]
		[param: In]
		[param: MarshalAs(UnmanagedType.BStr)]
		[DispId(1610678277)]
		set;
	}

	[DispId(1610678281)]
	long Size
	{
		[MethodImpl(MethodImplOptions.InternalCall)]
		[param: In]
		[DispId(1610678281)]
		set;
	}

	[DispId(1610678283)]
	ImageType Type
	{
		[MethodImpl(MethodImplOptions.InternalCall)]
		[DispId(1610678283)]
		get;
	}

	/// <summary>
	/// A bool with no MarshalAs in a COM interface is marshaled as VARIANT_BOOL by default, not as
	/// a 4-byte BOOL.
	/// </summary>
	[DispId(1610678284)]
	bool PickedUp
	{
		[MethodImpl(MethodImplOptions.InternalCall)]
		[DispId(1610678284)]
		get;
		[MethodImpl(MethodImplOptions.InternalCall)]
		[param: In]
		[DispId(1610678284)]
		set;
	}

	[DispId(1610678286)]
	bool Burnt
	{
		[MethodImpl(MethodImplOptions.InternalCall)]
		[DispId(1610678286)]
		get;
		[MethodImpl(MethodImplOptions.InternalCall)]
		[param: In]
		[DispId(1610678286)]
		set;
	}

	[DispId(1610678288)]
	bool Imported
	{
		[MethodImpl(MethodImplOptions.InternalCall)]
		[DispId(1610678288)]
		get;
		[MethodImpl(MethodImplOptions.InternalCall)]
		[param: In]
		[DispId(1610678288)]
		set;
	}

	/// <summary>
	/// Reading sizes goes through this method, because the Size property has no getter; both values
	/// come back as 64-bit out values.
	/// </summary>
	[MethodImpl(MethodImplOptions.InternalCall)]
	[DispId(1610678294)]
	void GetSize(out long pnSize, out long pnImportedSize);

	/// <summary>
	/// Returns the list that holds this node's parent side, while GetNodeList returns its own
	/// children list.
	/// </summary>
	[MethodImpl(MethodImplOptions.InternalCall)]
	[DispId(1610678295)]
	void GetParentNodeList([MarshalAs(UnmanagedType.Interface)] out INodeList ppNodeList);

	[MethodImpl(MethodImplOptions.InternalCall)]
	[DispId(1610678297)]
	void GetNodeList([MarshalAs(UnmanagedType.Interface)] out INodeList ppNodeList);

	[MethodImpl(MethodImplOptions.InternalCall)]
	[DispId(1610678298)]
	void IsBoot(out int pbIsBoot);
}

/// <summary>
/// Count is a method with an out value, not a property, so it takes a single slot.
/// </summary>
[ComImport]
[Guid("A8317200-5236-43FB-A08A-393EE66790CA")]
[InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
public interface INodeList
{
	[MethodImpl(MethodImplOptions.InternalCall)]
	[DispId(1610678272)]
	void Count(out int pnCount);

	[MethodImpl(MethodImplOptions.InternalCall)]
	[DispId(1610678273)]
	void GetItem([In] int nIndex, [MarshalAs(UnmanagedType.Interface)] out INode ppNode);

	/// <summary>
	/// Returns two 64-bit sizes and two unsigned 32-bit counts in one call.
	/// </summary>
	[MethodImpl(MethodImplOptions.InternalCall)]
	[DispId(1610678275)]
	void GetFullSize(out long pnSize, out long pnImportedSize, out uint pdwFilesCount, out uint pdwFoldersCount);

	/// <summary>
	/// Looks up a node by name within this list and returns it through the out value.
	/// </summary>
	[MethodImpl(MethodImplOptions.InternalCall)]
	[DispId(1610678276)]
	void FindNode([In][MarshalAs(UnmanagedType.BStr)] string bsNodeName, [MarshalAs(UnmanagedType.Interface)] out INode ppNode);
}

/// <summary>
/// Callback implemented on the managed side and passed to the engine, for example to
/// CreateBootableFlash. The engine calls into it, so each method runs on whatever thread the native
/// side uses.
/// </summary>
[ComImport]
[Guid("85645F3F-5257-4374-BFE3-2D98FBF9ED7E")]
[InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
public interface IProgressEvents
{
	[MethodImpl(MethodImplOptions.InternalCall)]
	[DispId(1610678272)]
	void OnProgress([In] long nCurrentSector, [In] long nTotalPos);

	/// <summary>
	/// The answer goes back through an int out value, not a bool.
	/// </summary>
	[MethodImpl(MethodImplOptions.InternalCall)]
	[DispId(1610678273)]
	void OnCheckCancel(out int pvbIsCancel);

	[MethodImpl(MethodImplOptions.InternalCall)]
	[DispId(1610678274)]
	void OnSetLogEvent([In][MarshalAs(UnmanagedType.BStr)] string bsLogEvent);
}

/// <summary>
/// Callback handed to ImportTree and ImportTreeFromDevice. The window handle is stored and read
/// back as a raw IntPtr through SetHWND and GetHWND.
/// </summary>
[ComImport]
[Guid("341B0647-B7C2-4E28-82B9-3C46460ED99B")]
[InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
public interface IReplaceItemEvents
{
	[MethodImpl(MethodImplOptions.InternalCall)]
	void SetHWND([In] IntPtr hWnd);

	[MethodImpl(MethodImplOptions.InternalCall)]
	void GetHWND(out IntPtr phWnd);

	/// <summary>
	/// The int is the method's return value, and the file name arrives as a BSTR converted to a
	/// managed string.
	/// </summary>
	[MethodImpl(MethodImplOptions.InternalCall)]
	int NeedReplaceFile([In][MarshalAs(UnmanagedType.BStr)] string bsFileName);
}
