/*
 * Names three writable disc kinds, each with an explicit numeric value.
 */
using System.Runtime.InteropServices;

namespace ElriNex
{
	public enum EWritebleDiscType
	{
		enCDR = 0x00000001,  //1
		enDVDR = 0x00000005, //5
		enBDR = 0x0000000D,  //13
	}
}
