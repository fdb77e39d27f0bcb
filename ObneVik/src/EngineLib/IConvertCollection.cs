/*
 * Batch of conversion jobs: AddItem adds an IConvertParameters, GetCount and GetItem read them
 * back by index, and the log handler and asynchronous flag are set once on the collection rather
 * than per item.
 */
using System.Runtime.InteropServices;

namespace EngineLib
{
	[ComImport]
	[Guid("41B28D70-CC8C-463B-98F7-49813AF66B51")]
	[InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
	public interface IConvertCollection
	{
		void SetLogHandler([In, MarshalAs(UnmanagedType.Interface)] IMediaProcessLogHandler pVal);
		void SetAsynchronous([In] int bAsynch);
		void AddItem([In, MarshalAs(UnmanagedType.Interface)] IConvertParameters pVal);
		int GetCount();
		[return: MarshalAs(UnmanagedType.Interface)]
		IConvertParameters GetItem([In] int Index);
	}
}
