/*
 * Declares managed mirrors of native structures, enums and COM interfaces so that interop
 * marshaling can move data between .NET code and a native engine. The ElriNex structs use
 * sequential layout with fixed packing and carry strings as BSTRs. The EngineLib interfaces are
 * ComImport declarations whose methods have no managed body; the runtime dispatches them through
 * COM. IDaemonProEngine hands out the other managers, such as IFileAssociationManager,
 * IHashManager and IImageCatalog, and those exchange parameter objects and event sinks such as
 * IHashParameters and IImageCatalogEvents. Field order, method order and enum values all have to
 * match the native side exactly.
 */
using System.CodeDom.Compiler;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System;

namespace ElriNex
{
    /// <summary>
    /// Two 4-byte ints with Pack = 4 make an 8-byte blittable struct, with width at offset 0 and
    /// height at offset 4, so it crosses to native memory by plain copy; adding or reordering
    /// fields changes that layout.
    /// </summary>
    [System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Sequential, Pack = 4)]
    public struct TFileFormat
    {
        public int width;
        public int height;
    }
}

namespace ElriNex
{
    /// <summary>
    /// The explicit int values are what cross the boundary, so they must stay as written; a
    /// zero-initialized field of this type reads as ilNone.
    /// </summary>
    public enum TIgnoreLock : int
    {
        ilNone = 0,
        ilFirst = 1,
        ilAll = 2,
    }
}

namespace ElriNex
{
    /// <summary>
    /// Sequential layout keeps declaration order, and Pack = 8 caps alignment at 8 bytes, so the
    /// pointer-sized BSTR fields land at different offsets in 32-bit and 64-bit processes; the
    /// native definition must use the same packing and field order.
    /// </summary>
    [System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Sequential, Pack = 8)]
    public struct TMailParameters
    {
        /// <summary>
        /// A plain int keeps this field exactly 4 bytes wide with no conversion by the marshaler;
        /// on 64-bit, 4 bytes of padding follow it so that bsName starts on an 8-byte boundary.
        /// </summary>
        public int bMailAgentEnabled;
        /// <summary>
        /// Each BStr field is converted between a .NET string and a native BSTR, which is
        /// length-prefixed UTF-16, whenever the struct is marshaled; a null string becomes a null
        /// BSTR pointer.
        /// </summary>
        [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.BStr)]
        public string bsName;
        [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.BStr)]
        public string bsGuid;
        [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.BStr)]
        public string bsSmtpServerAddress;
        /// <summary>
        /// A ushort covers 0 to 65535, the whole TCP port range, and takes 2 bytes, so padding
        /// follows it before the pointer-aligned bsFromId: on 64-bit the port sits at offset 32 and
        /// bsFromId at 40.
        /// </summary>
        public ushort uSmtpPort;
        [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.BStr)]
        public string bsFromId;
        [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.BStr)]
        public string bsLogin;
        [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.BStr)]
        public string bsPassword;
        /// <summary>
        /// The 2-byte uConnectionMode is followed by 2 bytes of padding so that the 4-byte
        /// bSmtpAuthentication is 4-aligned; on 64-bit the struct ends at 72 bytes.
        /// </summary>
        public ushort uConnectionMode;
        public int bSmtpAuthentication;
    }
}

namespace ElriNex
{
    /// <summary>
    /// Three BSTR pointers are followed by four 4-byte ints, so no padding is needed between them;
    /// on 64-bit the struct is 24 + 16 = 40 bytes, and on 32-bit it is 12 + 16 = 28.
    /// </summary>
    [System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Sequential, Pack = 8)]
    public struct TNetworkDevice
    {
        [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.BStr)]
        public string bsId;
        [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.BStr)]
        public string bsName;
        [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.BStr)]
        public string bsIp;
        /// <summary>
        /// Port widths differ by struct: int here, ushort in TMailParameters and uint in the iSCSI
        /// structs. Each must keep its own width to match its native counterpart.
        /// </summary>
        public int port;
        public int type;
        public int bIsFavorite;
        public int bIsOnline;
    }
}

namespace ElriNex
{
    /// <summary>
    /// A single BSTR field makes this struct exactly one pointer wide, but it still needs
    /// marshaling rather than a blittable copy, because the string must become a BSTR.
    /// </summary>
    [System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Sequential, Pack = 8)]
    public struct TPlaceholdersList
    {
        [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.BStr)]
        public string bsStructure;
    }
}

namespace ElriNex
{
    /// <summary>
    /// Four BSTRs followed by one int give 36 bytes on 64-bit, which Pack = 8 rounds up to 40; on
    /// 32-bit the size is 16 + 4 = 20.
    /// </summary>
    [System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Sequential, Pack = 8)]
    public struct TSaveTo
    {
        [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.BStr)]
        public string folderPath;
        [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.BStr)]
        public string folderFormattedPath;
        [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.BStr)]
        public string openedFormattedPath;
        [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.BStr)]
        public string categoryPath;
        public int categoryType;
    }
}

namespace ElriNex
{
    /// <summary>
    /// Mixes BSTRs, a DateTime, two enum fields, a 64-bit long and seven int fields; because the
    /// long and the DateTime need 8-byte alignment, the whole struct is padded to a multiple of 8.
    /// </summary>
    [System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Sequential, Pack = 8)]
    public struct TSetBackupTaskParameters
    {
        [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.BStr)]
        public string bsName;
        [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.BStr)]
        public string bsDestination;
        [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.BStr)]
        public string bsDestinationParam;
        [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.BStr)]
        public string bsSource;
        [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.BStr)]
        public string bsSourceExceptions;
        [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.BStr)]
        public string bsMailAgentGuid;
        [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.BStr)]
        public string bsMailRecipient;
        /// <summary>
        /// A DateTime inside a marshaled struct is converted to an OLE Automation DATE, an 8-byte
        /// double, rather than copied as the .NET tick count, so sub-millisecond precision does not
        /// survive the round trip.
        /// </summary>
        public System.DateTime startDate;
        public EBackupStartEventType startEventType;
        public EBackupEventType eventType;
        /// <summary>
        /// A 64-bit long aligned to 8 bytes; one day, for example, is 24 × 60 = 1440 minutes.
        /// </summary>
        public long periodMinutes;
        /// <summary>
        /// These seven int fields take 28 bytes after the 8-aligned periodMinutes, so Pack = 8 adds
        /// 4 bytes of trailing padding to reach the next multiple of 8.
        /// </summary>
        public int bStartTask;
        public int bDeleteFilesOnSync;
        public int bAlwaysExecute;
        public int bOverrideFilesOnSync;
        public int bSendMailOnStart;
        public int bSendMailOnFinish;
        public int bSendMailOnFail;
    }
}

namespace ElriNex
{
    /// <summary>
    /// On 64-bit, 4 bytes of padding follow taskId so that bsDevId is 8-aligned, for 16 bytes in
    /// all; on 32-bit the struct is 8 bytes.
    /// </summary>
    [System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Sequential, Pack = 8)]
    public struct TTaskIdent
    {
        public int taskId;
        [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.BStr)]
        public string bsDevId;
    }
}

namespace ElriNex
{
    /// <summary>
    /// Four 8-byte counters come first, then the 4-byte percentage, then two BSTRs; on 64-bit, 4
    /// bytes of padding after percentage put bsCurrFilePath at offset 40.
    /// </summary>
    [System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Sequential, Pack = 8)]
    public struct TTaskProgressInfo
    {
        /// <summary>
        /// Unsigned 64-bit counters hold sizes past the 32-bit limit: a 5,000,000,000-byte task
        /// fits in taskSize but would overflow a uint, whose maximum is 4,294,967,295.
        /// </summary>
        public ulong filesNumb;
        public ulong taskSize;
        public ulong currentFileNumb;
        public ulong speedBytesSec;
        /// <summary>
        /// Nothing in this struct ties percentage to currentFileNumb or filesNumb; it carries
        /// whatever value the native side supplies.
        /// </summary>
        public int percentage;
        [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.BStr)]
        public string bsCurrFilePath;
        [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.BStr)]
        public string bsCurrFileName;
    }
}

namespace ElriNex
{
    /// <summary>
    /// nPort follows the first BSTR, so on 64-bit it is followed by 4 bytes of padding before
    /// bsTargetName; the six remaining strings are each converted to a BSTR when passed to native
    /// code.
    /// </summary>
    [System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Sequential, Pack = 8)]
    public struct TiSCSIConnectionParams
    {
        [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.BStr)]
        public string bsPortal;
        public uint nPort;
        [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.BStr)]
        public string bsTargetName;
        [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.BStr)]
        public string bsChapTargetLogin;
        [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.BStr)]
        public string bsChapTargetPassword;
        [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.BStr)]
        public string bsChapInitiatorLogin;
        [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.BStr)]
        public string bsChapInitiatorPassword;
        [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.BStr)]
        public string bsInitiatorName;
    }
}

namespace ElriNex
{
    /// <summary>
    /// nPort and bConnected together fill exactly 8 bytes after the three BSTRs, so on 64-bit the
    /// struct is 32 bytes with no trailing padding.
    /// </summary>
    [System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Sequential, Pack = 8)]
    public struct TiSCSISessionInfo
    {
        [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.BStr)]
        public string bsSessionId;
        [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.BStr)]
        public string bsPortal;
        [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.BStr)]
        public string bsTargetName;
        public uint nPort;
        public int bConnected;
    }
}

namespace EngineLib
{
    /// <summary>
    /// The int values are passed to native code as they are, so the numbering from 0 to 3 must stay
    /// as it is.
    /// </summary>
    public enum BoxArtImagePosition : int
    {
        posCenter = 0,
        posFill = 1,
        posFit = 2,
        posStretch = 3,
    }
}

namespace EngineLib
{
    /// <summary>
    /// default(BoxArtImageSource) is typeDefault, because that member is 0.
    /// </summary>
    public enum BoxArtImageSource : int
    {
        typeDefault = 0,
        typeGameSpace = 1,
        typeCustom = 2,
    }
}

namespace EngineLib
{
    /// <summary>
    /// Numbering starts at 1, so a zero-initialized value, such as the licenseStatus of a fresh
    /// FeatureState, matches no named member; a switch over this enum needs a default branch to
    /// handle 0.
    /// </summary>
    public enum FeatureLicenseStatus : int
    {
        flsNotActivated = 1,
        flsTrail = 2,
        flsPaid = 3,
    }
}

namespace EngineLib
{
    /// <summary>
    /// Contains no pointers, only 64 × 2 = 128 inline bytes plus two 4-byte fields, so FeatureState
    /// is 136 bytes on both 32-bit and 64-bit with Pack = 4.
    /// </summary>
    [System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Sequential, Pack = 4)]
    public struct FeatureState
    {
        /// <summary>
        /// ByValArray embeds the 64 ushort elements inline rather than as a pointer; since they are
        /// ushort and not char, no text conversion happens, and reading the id as a string means
        /// casting each element to char.
        /// </summary>
        [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.ByValArray, SizeConst = 64)]
        public ushort[] pszFeatureId;
        public EngineLib.FeatureLicenseStatus licenseStatus;
        /// <summary>
        /// A signed int, so the type itself does not rule out a negative value.
        /// </summary>
        public int TrialDaysLeft;
    }
}

namespace EngineLib
{
    /// <summary>
    /// The explicit int values are what reach native code, so members must not be renumbered.
    /// </summary>
    public enum FieldType : int
    {
        ftFileName = 0,
        ftLinkName = 1,
        ftGuid = 2,
        ftImageId = 3,
    }
}

namespace EngineLib
{
    /// <summary>
    /// Without an InterfaceType attribute a ComImport interface defaults to dual, so each member
    /// has both a vtable slot, fixed by declaration order, and a DispId. Inserting, removing or
    /// reordering members shifts later calls onto the wrong native method. Because PreserveSig is
    /// not set, a failing HRESULT is raised as an exception, and a declared return value maps to
    /// the native [out, retval] parameter.
    /// </summary>
    [System.Runtime.InteropServices.ComImportAttribute()]
    [System.Runtime.InteropServices.GuidAttribute("9E3F4C8E-B40C-40F1-B5EA-82B8883B2192")]
    public interface IDaemonProEngine
    {
        /// <summary>
        /// The two CheckActivation overloads occupy separate vtable slots and DispIds; this one
        /// marshals its TCheckType argument as a 4-byte integer.
        /// </summary>
        [System.Runtime.InteropServices.DispIdAttribute(1610743810)]
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall, MethodCodeType = System.Runtime.CompilerServices.MethodCodeType.Runtime)]
        void CheckActivation(
                        [System.Runtime.InteropServices.InAttribute(), System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.I4)] TCheckType checkType
                        , out TCheckingResultInfo res);
        
        /// <summary>
        /// The window handle travels as a raw pointer-sized value, and both results come back only
        /// through the two out ints.
        /// </summary>
        [System.Runtime.InteropServices.DispIdAttribute(1610743811)]
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall, MethodCodeType = System.Runtime.CompilerServices.MethodCodeType.Runtime)]
        void Initialization(System.IntPtr WndHandle, out int adminRequired, out int rebootRequired);

        [System.Runtime.InteropServices.DispIdAttribute(1610743812)]
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall, MethodCodeType = System.Runtime.CompilerServices.MethodCodeType.Runtime)]
        void CheckActivation(int purpose, int bForce, out TCheckingResultInfo res);

        /// <summary>
        /// The serial and email strings are each converted to a BSTR for the call; the outcome is
        /// returned through res.
        /// </summary>
        [System.Runtime.InteropServices.DispIdAttribute(1610743813)]
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall, MethodCodeType = System.Runtime.CompilerServices.MethodCodeType.Runtime)]
        void ActivateLicense(LicenseType licenseType, [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.BStr)] string bsSerial, [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.BStr)] string bsEmail, out TCheckingResultInfo res);

        /// <summary>
        /// The interface pointer from the native retval is wrapped in a runtime callable wrapper;
        /// this getter and the other manager getters that follow work the same way.
        /// </summary>
        [System.Runtime.InteropServices.DispIdAttribute(1610743814)]
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall, MethodCodeType = System.Runtime.CompilerServices.MethodCodeType.Runtime)]
        [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.Interface)]
        ILanguageManager GetLanguageManager();

        [System.Runtime.InteropServices.DispIdAttribute(1610743815)]
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall, MethodCodeType = System.Runtime.CompilerServices.MethodCodeType.Runtime)]
        [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.Interface)]
        IMediaManager GetMediaManager();

        /// <summary>
        /// All four values are outputs filled by native code; the method takes no input.
        /// </summary>
        [System.Runtime.InteropServices.DispIdAttribute(1610743816)]
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall, MethodCodeType = System.Runtime.CompilerServices.MethodCodeType.Runtime)]
        void CheckSPTD(
                        out uint SPTDVersion
                        , out uint RequiredSPTDVersion
                        , out uint SCSISupport
                        , out uint IDESupport);

        [System.Runtime.InteropServices.DispIdAttribute(1610743817)]
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall, MethodCodeType = System.Runtime.CompilerServices.MethodCodeType.Runtime)]
        [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.Interface)]
        IDeviceManager GetDeviceManager();

        [System.Runtime.InteropServices.DispIdAttribute(1610743818)]
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall, MethodCodeType = System.Runtime.CompilerServices.MethodCodeType.Runtime)]
        [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.Interface)]
        IFileAssociationManager GetFileAssociationManager();

        [System.Runtime.InteropServices.DispIdAttribute(1610743820)]
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall, MethodCodeType = System.Runtime.CompilerServices.MethodCodeType.Runtime)]
        [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.Interface)]
        ISupportedImages GetSupportedImages();
        
        [System.Runtime.InteropServices.DispIdAttribute(1610743821)]
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall, MethodCodeType = System.Runtime.CompilerServices.MethodCodeType.Runtime)]
        [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.Interface)]
        ISupportedAudioFiles GetSupportedAudio();

        /// <summary>
        /// The file name is marshaled in only, as a BSTR; the result arrives through the out
        /// interface pointer rather than a return value.
        /// </summary>
        [System.Runtime.InteropServices.DispIdAttribute(1610743822)]
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall, MethodCodeType = System.Runtime.CompilerServices.MethodCodeType.Runtime)]
        void GetImageInfo(
                        [System.Runtime.InteropServices.InAttribute(), System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.BStr)] string bsFileName
                        , [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.Interface)] out IImageInfo ppImageInfo);

        /// <summary>
        /// Returns the new tree through the native retval as an interface wrapper.
        /// </summary>
        [System.Runtime.InteropServices.DispIdAttribute(1610743823)]
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall, MethodCodeType = System.Runtime.CompilerServices.MethodCodeType.Runtime)]
        [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.Interface)]
        ITree CreateFilesTree();

        /// <summary>
        /// Uses an out parameter where the other getters use a return value; both forms produce the
        /// same native signature, but the C# call syntax differs.
        /// </summary>
        [System.Runtime.InteropServices.DispIdAttribute(1610743824)]
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall, MethodCodeType = System.Runtime.CompilerServices.MethodCodeType.Runtime)]
        void GetCryptInfo([System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.Interface)] out ICryptInfo ppCryptInfo);

        /// <summary>
        /// Returns the entry point for the hashing sequence built from CreateHashParameters,
        /// CalculateHash and GetLastHash.
        /// </summary>
        [System.Runtime.InteropServices.DispIdAttribute(1610743826)]
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall, MethodCodeType = System.Runtime.CompilerServices.MethodCodeType.Runtime)]
        [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.Interface)]
        IHashManager GetHashManager();
        
        /// <summary>
        /// Returns the image catalog manager, whose tree, file, event and search methods are
        /// declared below.
        /// </summary>
        [System.Runtime.InteropServices.DispIdAttribute(1610743829)]
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall, MethodCodeType = System.Runtime.CompilerServices.MethodCodeType.Runtime)]
        [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.Interface)]
        IImageCatalog GetImageCatalog();
    }
}

namespace EngineLib
{
    /// <summary>
    /// Declared as IUnknown-only, so it has no IDispatch support and no DispIds; its methods occupy
    /// the vtable slots right after QueryInterface, AddRef and Release, in the order written.
    /// </summary>
    [System.Runtime.InteropServices.ComImportAttribute()]
    [System.Runtime.InteropServices.GuidAttribute("E21663FE-198F-47B3-9DD3-2A868B0FF689")]
    [System.Runtime.InteropServices.InterfaceTypeAttribute(System.Runtime.InteropServices.ComInterfaceType.InterfaceIsIUnknown)]
    public interface IFileAssociationManager
    {
        /// <summary>
        /// The int result is the native [out, retval] value, not the HRESULT, which is turned into
        /// an exception on failure.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall, MethodCodeType = System.Runtime.CompilerServices.MethodCodeType.Runtime)]
        int IsFileAssociated([System.Runtime.InteropServices.In] SupportedFileType pFileType);

        /// <summary>
        /// The marshaler builds a .NET string from the returned BSTR and releases the native
        /// string.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall, MethodCodeType = System.Runtime.CompilerServices.MethodCodeType.Runtime)]
        void FileAssociationToString(
            [System.Runtime.InteropServices.In] SupportedFileType pFileType,
            [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.BStr)] out string pResult);

        /// <summary>
        /// The flag is passed as a 4-byte int, and the int result again comes from the native
        /// retval.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall, MethodCodeType = System.Runtime.CompilerServices.MethodCodeType.Runtime)]
        int EnableFileAssociation([System.Runtime.InteropServices.In] SupportedFileType pFileType, [System.Runtime.InteropServices.In] int bEnable);
    }
}

namespace EngineLib
{
    /// <summary>
    /// The signatures chain together: CreateHashParameters yields an IHashParameters object, which
    /// is configured through its setters and then passed to CalculateHash; GetLastHash takes no
    /// input, so what it returns is state held by the manager.
    /// </summary>
    [System.Runtime.InteropServices.ComImportAttribute()]
    [System.Runtime.InteropServices.GuidAttribute("52798D4D-8828-4B6D-9129-1869CEB161A6")]
    [System.Runtime.InteropServices.InterfaceTypeAttribute(System.Runtime.InteropServices.ComInterfaceType.InterfaceIsIUnknown)]
    public interface IHashManager
    {
        /// <summary>
        /// Returns the new parameters object through the out pointer.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall, MethodCodeType = System.Runtime.CompilerServices.MethodCodeType.Runtime)]
        void CreateHashParameters([System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.Interface)] out IHashParameters ppHashParameters);
        
        /// <summary>
        /// Takes the configured parameters object as input only.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall, MethodCodeType = System.Runtime.CompilerServices.MethodCodeType.Runtime)]
        void CalculateHash([System.Runtime.InteropServices.In] [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.Interface)] IHashParameters pHashParams);
        
        /// <summary>
        /// Returns the stored hash as a BSTR, which is converted to a .NET string.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall, MethodCodeType = System.Runtime.CompilerServices.MethodCodeType.Runtime)]
        void GetLastHash([System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.BStr)] out string pHash);
    }
}

namespace EngineLib
{
    /// <summary>
    /// These values are passed unchanged to SetHashType, so htMD5 must stay 0 and htSHA256 must
    /// stay 1.
    /// </summary>
    public enum HashType : int
    {
        htMD5 = 0,
        htSHA256 = 1,
    }
}

namespace EngineLib
{
    /// <summary>
    /// Has setters only, so values written here cannot be read back through this interface.
    /// </summary>
    [System.Runtime.InteropServices.ComImportAttribute()]
    [System.Runtime.InteropServices.GuidAttribute("C2DFF4D1-A5D6-4566-8BF5-B9F730CECF71")]
    [System.Runtime.InteropServices.InterfaceTypeAttribute(System.Runtime.InteropServices.ComInterfaceType.InterfaceIsIUnknown)]
    public interface IHashParameters
    {
        /// <summary>
        /// The flag crosses as a 4-byte int.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall, MethodCodeType = System.Runtime.CompilerServices.MethodCodeType.Runtime)]
        void SetAsynchronous([System.Runtime.InteropServices.In] int bAsynch);
        
        /// <summary>
        /// Passes a managed or native object as an interface pointer; a managed implementation is
        /// exposed to native code through a COM callable wrapper.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall, MethodCodeType = System.Runtime.CompilerServices.MethodCodeType.Runtime)]
        void SetLogHandler([System.Runtime.InteropServices.In] [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.Interface)] IMediaProcessLogHandler pVal);
        
        /// <summary>
        /// The path is converted to a BSTR for the call.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall, MethodCodeType = System.Runtime.CompilerServices.MethodCodeType.Runtime)]
        void SetFilePath([System.Runtime.InteropServices.In] [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.BStr)] string bsFilePath);
        
        /// <summary>
        /// Takes the HashType value as its underlying int.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall, MethodCodeType = System.Runtime.CompilerServices.MethodCodeType.Runtime)]
        void SetHashType([System.Runtime.InteropServices.In] EngineLib.HashType HashType);
    }
}

namespace EngineLib
{
    /// <summary>
    /// Also IUnknown-only, so member order alone defines the vtable; the two AddItem overloads sit
    /// in consecutive slots and cannot be merged into one.
    /// </summary>
    [System.Runtime.InteropServices.ComImportAttribute()]
    [System.Runtime.InteropServices.GuidAttribute("EF770E6B-DC8D-478B-8013-87214291EEB5")]
    [System.Runtime.InteropServices.InterfaceTypeAttribute(System.Runtime.InteropServices.ComInterfaceType.InterfaceIsIUnknown)]
    public interface IImageCatalog
    {
        /// <summary>
        /// The root folder collection is returned through the out pointer.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall, MethodCodeType = System.Runtime.CompilerServices.MethodCodeType.Runtime)]
        void GetRootFolder(
            [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.Interface)] out ITreeItems ppTreeItems);

        /// <summary>
        /// The item to delete is passed in, together with a 4-byte int flag.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall, MethodCodeType = System.Runtime.CompilerServices.MethodCodeType.Runtime)]
        void DeleteTreeItem(
            [System.Runtime.InteropServices.In] [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.Interface)] ITreeItem pTreeItem,
            [System.Runtime.InteropServices.In] int bDeleteFiles);

        /// <summary>
        /// Takes no arguments.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall, MethodCodeType = System.Runtime.CompilerServices.MethodCodeType.Runtime)]
        void CommitChanges();
        
        /// <summary>
        /// The file name is passed as a BSTR, with a 4-byte int flag.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall, MethodCodeType = System.Runtime.CompilerServices.MethodCodeType.Runtime)]
        void LoadImageCatalogFile(
            [System.Runtime.InteropServices.In] [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.BStr)] string bsFileName,
            [System.Runtime.InteropServices.In] int bForceReload);

        /// <summary>
        /// The target file name is converted to a BSTR for the call.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall, MethodCodeType = System.Runtime.CompilerServices.MethodCodeType.Runtime)]
        void SaveImageCatalogFile(
            [System.Runtime.InteropServices.In] [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.BStr)] string bsFileName);

        /// <summary>
        /// All three arguments are inputs: two BSTRs and a 4-byte int flag.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall, MethodCodeType = System.Runtime.CompilerServices.MethodCodeType.Runtime)]
        void OnMountFile(
            [System.Runtime.InteropServices.In] [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.BStr)] string bsDeviceId,
            [System.Runtime.InteropServices.In] [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.BStr)] string bsFileName,
            [System.Runtime.InteropServices.In] int bAddToMountspace);

        /// <summary>
        /// A managed class implementing IImageCatalogEvents is handed to native code through a COM
        /// callable wrapper; RemoveEventHandler takes the same kind of reference to detach it.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall, MethodCodeType = System.Runtime.CompilerServices.MethodCodeType.Runtime)]
        void AddEventHandler([System.Runtime.InteropServices.In] [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.Interface)] IImageCatalogEvents pEventHandler);

        /// <summary>
        /// The handler to detach is passed in as an interface pointer.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall, MethodCodeType = System.Runtime.CompilerServices.MethodCodeType.Runtime)]
        void RemoveEventHandler([System.Runtime.InteropServices.In] [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.Interface)] IImageCatalogEvents pEventHandler);
        
        /// <summary>
        /// A ref interface parameter is in and out: the caller's pointer goes in, and whatever
        /// native code writes back replaces the caller's variable, which may then refer to a
        /// different object.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall, MethodCodeType = System.Runtime.CompilerServices.MethodCodeType.Runtime)]
        void AddItem([System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.Interface)] ref ITreeItem ppTreeItem);

        /// <summary>Adds an item under the folder pParent (the one-argument form adds it under the root).</summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall, MethodCodeType = System.Runtime.CompilerServices.MethodCodeType.Runtime)]
        void AddItem([System.Runtime.InteropServices.In] [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.Interface)] ITreeItems pParent, [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.Interface)] ref ITreeItem ppTreeItem);
        
        /// <summary>
        /// Takes no arguments.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall, MethodCodeType = System.Runtime.CompilerServices.MethodCodeType.Runtime)]
        void RefreshValidation();

        /// <summary>
        /// The flag crosses as a 4-byte int.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall, MethodCodeType = System.Runtime.CompilerServices.MethodCodeType.Runtime)]
        void SendInterprocessEvents([System.Runtime.InteropServices.In] int bEnabled);

        /// <summary>
        /// The int is passed by reference, so callers must supply a variable rather than a literal.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall, MethodCodeType = System.Runtime.CompilerServices.MethodCodeType.Runtime)]
        void EnableImageInfoFromNet([System.Runtime.InteropServices.In] ref int pVal);

        /// <summary>
        /// Returns a parameters object, which is then passed to FindImages together with the
        /// bAsynch flag.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall, MethodCodeType = System.Runtime.CompilerServices.MethodCodeType.Runtime)]
        [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.Interface)]
        ISearchImagesParameters CreateSearchImagesParameters();
        
        /// <summary>
        /// Takes the search parameters object and a 4-byte int flag, both as inputs.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall, MethodCodeType = System.Runtime.CompilerServices.MethodCodeType.Runtime)]
        void FindImages([System.Runtime.InteropServices.In] [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.Interface)] ISearchImagesParameters pSearchParams, [System.Runtime.InteropServices.In] int bAsynch);
    }
}

namespace EngineLib
{
    /// <summary>
    /// An IUnknown-based callback interface for the subscriber to implement; its methods are called
    /// from native code after the subscriber is registered through IImageCatalog.AddEventHandler.
    /// </summary>
    [System.Runtime.InteropServices.ComImportAttribute()]
    [System.Runtime.InteropServices.GuidAttribute("547F653A-246F-418F-B327-1C486302D35A")]
    [System.Runtime.InteropServices.InterfaceTypeAttribute(System.Runtime.InteropServices.ComInterfaceType.InterfaceIsIUnknown)]
    public interface IImageCatalogEvents
    {
        /// <summary>
        /// Takes no arguments.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall, MethodCodeType = System.Runtime.CompilerServices.MethodCodeType.Runtime)]
        void OnTreeRefreshed();

        /// <summary>
        /// The affected item arrives as an interface pointer, wrapped for managed code.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall, MethodCodeType = System.Runtime.CompilerServices.MethodCodeType.Runtime)]
        void OnItemDelete(
            [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.Interface)] ITreeItem pTreeItem);
        
        /// <summary>
        /// Like OnItemDelete, it receives the affected item as a single interface pointer.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall, MethodCodeType = System.Runtime.CompilerServices.MethodCodeType.Runtime)]
        void OnItemAdd(
            [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.Interface)] ITreeItem pTreeItem);
        
        /// <summary>
        /// Receives the changed item as a single interface pointer.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall, MethodCodeType = System.Runtime.CompilerServices.MethodCodeType.Runtime)]
        void OnItemChanged(
            [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.Interface)] ITreeItem pTreeItem);

        /// <summary>
        /// Takes no arguments.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall, MethodCodeType = System.Runtime.CompilerServices.MethodCodeType.Runtime)]
        void OnNetImagesInfoChanged();
    }
}
