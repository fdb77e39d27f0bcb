/*
 * Enumerations exchanged with the engine's COM interfaces; their integer values cross the interop
 * boundary, so member order and explicit values must stay fixed.
 */
using System.Runtime.InteropServices;

namespace EngineLib
{
	public enum BootableImageOS
	{
		osWIN = 0,
		osUbuntu,
		/// <summary>
		/// These aliases share values 0 and 1 with osWIN and osUbuntu, so either name compares
		/// equal.
		/// </summary>
		IMAGE_OS_WINDOWS = osWIN,
		IMAGE_OS_LINUX = osUbuntu,
	}

	public enum BurnType
	{
		btTAO = 0,
		btDAO,
	}

	public enum DiskFileSystemType
	{
		fsISO9660 = 0,
		fsISO9660Joliet,
		fsUDF, 
		fsAudioCD,
		fsVideoDVD,
		fsNone,
	}

	public enum DiskType
	{
		dtUNKNOWN,
		/// <summary>
		/// dtUnknown aliases value 0; later members count up from 1, so inserting one shifts every
		/// following value.
		/// </summary>
		dtUnknown = dtUNKNOWN,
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

	public enum EraseDiskType
	{
		edQuick = 0,
		eqFull,
	}
}
