/*
 * Describes one image conversion: source image, destination path and password, a clear range,
 * split size, a compression flag, and IC options made of an int flag, an ITreeItems tree and an
 * image name.
 */
using System.Runtime.InteropServices;

namespace EngineLib
{
	[ComImport]
	[InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
	[Guid("9BED3731-6F29-4349-9A1D-71CFDFC658D6")]
	public interface IConvertParameters
	{
		void SetSourceImage([In, MarshalAs(UnmanagedType.BStr)] string sourceImagePath);
		void SetDestImagePath([In, MarshalAs(UnmanagedType.BStr)] string destImagePath);
		/// <summary>
		/// Reads back the destination path, returned as a BStr that marshals into a managed string.
		/// </summary>
		void GetDestImagePath([MarshalAs(UnmanagedType.BStr)] out string destImagePath);
		void SetDestPassword([In, MarshalAs(UnmanagedType.BStr)] string destPassword);
		void SetClearRange([In] uint startClearRange, [In] uint endClearRange);
		void SetSplitSize([In] uint splitSize);
		void SetCompress([In] int compress);
		/// <summary>
		/// SetICOptions and GetICOptions carry the same three values, so a caller can read back
		/// what was set.
		/// </summary>
		void SetICOptions([In] int bAddToIC, [In, MarshalAs(UnmanagedType.Interface)] ITreeItems pTreeItems, [In, MarshalAs(UnmanagedType.BStr)] string bsImageName);
		void GetICOptions(out int pbAddToIC, [MarshalAs(UnmanagedType.Interface)] out ITreeItems ppTreeItems, [MarshalAs(UnmanagedType.BStr)] out string pbsImageName);
	}
}
