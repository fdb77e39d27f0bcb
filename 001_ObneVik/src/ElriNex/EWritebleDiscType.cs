using System.Runtime.InteropServices;

namespace ElriNex
{
	[TypeIdentifier("7E6FA6B5-48E9-4941-935E-C0959D86BA9A", "ElriNex.EWritebleDiscType")]
	public enum EWritebleDiscType
	{
		enCDR = 0x00000001,  //1
		enDVDR = 0x00000005, //5
		enBDR = 0x0000000D,  //13
	}
}
