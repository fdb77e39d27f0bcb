/*
 * Mirrors a native license-check result record field by field so it can be marshaled to or from
 * unmanaged memory, laid out in declaration order with 4-byte packing and with every text-like
 * field as an inline fixed-length ushort buffer.
 */
using System.Runtime.InteropServices;
using System.Security;
using System.Security.Permissions;

namespace EngineLib
{
	/// <summary>
	/// Adding, removing, reordering or retyping a field moves the offsets of every field after it,
	/// so the declaration has to match the native layout exactly.
	/// </summary>
	[StructLayout(LayoutKind.Sequential, Pack = 4)]
	public struct TCheckingResultInfo
	{
		public TLicenseCheckingResult Result;

		public int IsSuccessResult;

		public TLicenseType LicenseType;

		/// <summary>
		/// Each ByValArray field occupies exactly SizeConst elements in place, so its size adds
		/// directly to the struct and to the offsets of later fields.
		/// </summary>
		[MarshalAs(UnmanagedType.ByValArray, SizeConst = 2048)]
		public ushort[] Message;

		[MarshalAs(UnmanagedType.ByValArray, SizeConst = 256)]
		public ushort[] URL;

		public int NewVersionAvailable;

		[MarshalAs(UnmanagedType.ByValArray, SizeConst = 256)]
		public ushort[] UpdateURL;

		[MarshalAs(UnmanagedType.ByValArray, SizeConst = 8192)]
		public ushort[] UpdateNotes;

		[MarshalAs(UnmanagedType.ByValArray, SizeConst = 33)]
		public ushort[] PaidSerial;

		public int PaidMajorVersion;

		public int TrialDaysLeft;

		public TServerMessageType MessageType;

		[MarshalAs(UnmanagedType.ByValArray, SizeConst = 32)]
		public ushort[] MessageOpenLinkBtnText;

		[MarshalAs(UnmanagedType.ByValArray, SizeConst = 32)]
		public ushort[] MessageCloseBtnText;

		public int MessageHideCloseBtn;

		[MarshalAs(UnmanagedType.ByValArray, SizeConst = 8192)]
		public ushort[] OfferText;

		[MarshalAs(UnmanagedType.ByValArray, SizeConst = 1024)]
		public ushort[] OfferLink;

		[MarshalAs(UnmanagedType.ByValArray, SizeConst = 256)]
		public ushort[] OfferButtonText;

		[MarshalAs(UnmanagedType.ByValArray, SizeConst = 256)]
		public ushort[] OfferFeature;

		[MarshalAs(UnmanagedType.ByValArray, SizeConst = 256)]
		public ushort[] AdditionalURL;

		[MarshalAs(UnmanagedType.ByValArray, SizeConst = 256)]
		public ushort[] AdditionalURLText;

		public int FeaturesCount;

		/// <summary>
		/// Always 50 inline FeatureState slots, whatever FeaturesCount holds.
		/// </summary>
		[MarshalAs(UnmanagedType.ByValArray, SizeConst = 50)]
		public FeatureState[] FeaturesStates;

		public int ConfigurationInstances;

		public int IsInstanceActivated;

		public int IsInstanceMajorUpgraded;

		public int IsProlonged;
	}
}
