/*
 * Collects settings for burning an image file to a physical device: target drive, image path and
 * password, write speed, log receiver, burn type and several on/off options.
 */
using System.Runtime.InteropServices;

namespace EngineLib
{
	/// <summary>
	/// Methods carry no DispId; their declaration order alone fixes the vtable slots.
	/// </summary>
	[ComImport]
	[InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
	[Guid("E80D58E9-8C36-43D9-A288-875642F0FE0F")]
	public interface IBurnParameters
	{
		void SetDevice([In, MarshalAs(UnmanagedType.Interface)] IPhysicalDevice pDevice);
		void SetImageFileName([In, MarshalAs(UnmanagedType.BStr)] string bsImageFileName);
		void SetImagePassword([In, MarshalAs(UnmanagedType.BStr)] string bsPassword);
		void SetWriteSpeed([In] TSpeed nSpeed);
		void SetLogHandler([In, MarshalAs(UnmanagedType.Interface)] IMediaProcessLogHandler pVal);
		/// <summary>
		/// Flag parameters are plain ints rather than bool, so no bool marshaling applies to them.
		/// </summary>
		void SetVerify([In] int bVerify);
		void SetFinalize([In] int bFinalize);
		void SetDeleteSource([In] int bDeleteSource);
		void SetBurnType([In] BurnType BurnType);
		void SetBurnRMPS([In] int bBurnRMPSData);
		void SetAsynchronous([In] int bAsynch);
		void SetEraseBeforeBurning([In] int bEraseBefore);
	}
}
