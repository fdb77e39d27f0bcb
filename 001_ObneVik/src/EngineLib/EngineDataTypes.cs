using System.Runtime.InteropServices;

namespace EngineLib
{
	[TypeIdentifier("36EDDFF6-EBFB-41CC-BD63-B84833AA20A1", "EngineLib.BootableImageOS")]
	public enum BootableImageOS
	{
		osWIN = 0,
		osUbuntu,
	}

	[TypeIdentifier("36EDDFF6-EBFB-41CC-BD63-B84833AA20A1", "EngineLib.BurnType")]
	public enum BurnType
	{
		btTAO = 0,
		btDAO,
	}

	[TypeIdentifier("36EDDFF6-EBFB-41CC-BD63-B84833AA20A1", "EngineLib.DiskFileSystemType")]
	public enum DiskFileSystemType
	{
		fsISO9660 = 0,
		fsISO9660Joliet,
		fsUDF, 
		fsAudioCD,
		fsVideoDVD,
		fsNone,
	}

	[TypeIdentifier("36EDDFF6-EBFB-41CC-BD63-B84833AA20A1", "EngineLib.DiskType")]
	public enum DiskType
	{
		dtUNKNOWN,
		dtCDROM,
		dtCDR,
		dtCDRW,
		dtDVDROM,
		dtDVDR,
		dtDVDRAM,
		dtDVDRWRO,
		dtDVDRWSR,
		dtDVDPLUSRW,
		dtDDCDROM,
		dtDDCDR,
		dtDDCDRW,
		dtDVDPLUSR,
		dtNO_MEDIA,
		dtDVDPLUSR_DL,
		dtDVDR_DL,
		dtBDROM,
		dtBDR,
		dtBDRE,
		dtHDDVDROM,
		dtHDDVDR,
		dtHDDVDRW,
	}

	[TypeIdentifier("36EDDFF6-EBFB-41CC-BD63-B84833AA20A1", "EngineLib.EraseDiskType")]
	public enum EraseDiskType
	{
		edQuick = 0,
		eqFull,
	}
}
