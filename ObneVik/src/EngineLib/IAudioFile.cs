/*
 * COM interface for reading one audio file as bytes: Open it by name, Seek to a position, Read
 * into a caller-allocated unmanaged buffer, then Close.
 */
using System;
using System.Runtime.InteropServices;

namespace EngineLib
{
	[ComImport]
	[Guid("113FB72F-571C-42AE-9191-7917F2C63017")]
	[InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
	public interface IAudioFile
	{
		[DispId(0x60010000)]
		void Open([In, MarshalAs(UnmanagedType.BStr)] string pFileName);
		[DispId(0x60010002)]
		void Seek([In] long nPos);
		[DispId(0x60010003)]
		void Read([In] IntPtr pBuffer, [In] uint nBytes, out uint pReaded);
		[DispId(0x60010005)]
		void Close();
	}
}
