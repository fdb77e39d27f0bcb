/*
 * COM interface over an indexed list of audio tracks, each entry holding a track name, source
 * file, start position and size. AddFile appends and InsertFile places an entry at an index.
 * DeleteItem, SwapElements and the Set methods act on entries by index, and GetItem reads one back
 * whole. IsFileSupported, GetFileSize, GetFileInfo and CreateAudioFile take a file name rather
 * than an index, and CreateAudioFile hands back an IAudioFile reader for that file.
 */
using System.Runtime.InteropServices;

namespace EngineLib
{
	/// <summary>
	/// For an IUnknown interface the vtable slot comes from declaration order, not DispId, so the
	/// gaps in the DispId numbers don't matter but method order must match the native interface.
	/// </summary>
	[ComImport]
	[InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
	[Guid("4C3AA838-9BCA-435F-B5B0-2C8D97A30A64")]
	public interface IAudioList
	{
		[DispId(0x60010000)]
		void Count(out int pnCount);
		[DispId(0x60010001)]
		void DeleteAll();
		[DispId(0x60010002)]
		void DeleteItem([In] int nIndex);
		[DispId(0x60010003)]
		void AddFile([In, MarshalAs(UnmanagedType.BStr)] string bsTrackName, [In, MarshalAs(UnmanagedType.BStr)] string bsFileName, [In] long nStartPos, [In] long nSize);
		/// <summary>
		/// pvbSupported is ref rather than out, so C# requires the caller to assign it before the
		/// call.
		/// </summary>
		[DispId(0x60010005)]
		void IsFileSupported([MarshalAs(UnmanagedType.BStr)] string bsFileName, ref bool pvbSupported);
		[DispId(0x60010007)]
		void SwapElements([In] int nIndex1, [In] int nIndex2);
		[DispId(0x60010009)]
		void CreateAudioFile([In, MarshalAs(UnmanagedType.BStr)] string fileName, [MarshalAs(UnmanagedType.Interface)] out IAudioFile ppAudioFile);
		[DispId(0x6001000a)]
		void InsertFile([In] int nIndex, [In, MarshalAs(UnmanagedType.BStr)] string bsTrackName, [In, MarshalAs(UnmanagedType.BStr)] string bsFileName, [In] long nStartPos, [In] long nSize);
		/// <summary>
		/// GetItem also returns author and pause, which AddFile and InsertFile don't take; those
		/// are set afterwards with SetAuthor and SetPause.
		/// </summary>
		[DispId(0x6001000b)]
		void GetItem([In] int nIndex, [MarshalAs(UnmanagedType.BStr)] out string pbsTrackName, [MarshalAs(UnmanagedType.BStr)] out string pbsAuthor, [MarshalAs(UnmanagedType.BStr)] out string pbsFileName, out int pnPause, out long pnSize, out long pnStartPos);
		[DispId(0x6001000c)]
		void GetFileSize([In, MarshalAs(UnmanagedType.BStr)] string bsFileName, out long pnSize);
		[DispId(0x6001000d)]
		void GetFileInfo([In, MarshalAs(UnmanagedType.BStr)] string bsFileName, [MarshalAs(UnmanagedType.BStr)] out string bsTitle, [MarshalAs(UnmanagedType.BStr)] out string bsAuthor);
		[DispId(0x6001000e)]
		void SetTitle([In] int nIndex, [In, MarshalAs(UnmanagedType.BStr)] string bsTitle);
		[DispId(0x6001000f)]
		void SetAuthor([In] int nIndex, [In, MarshalAs(UnmanagedType.BStr)] string bsAuthor);
		[DispId(0x60010010)]
		void SetPause([In] int nIndex, [In] int nPause);
	}
}
