/*
 * Declares the .NET side of a native engine's COM interfaces and the enums shared with them. With
 * these, managed code can query and switch languages, receive progress and message callbacks
 * during media processing, read network image details, inspect physical devices, set up image
 * searches and walk a tree of items. Every interface is IUnknown-based, so the runtime calls each
 * member by its vtable slot in declaration order, not by name. A failed HRESULT from a native call
 * surfaces as a COMException, and BSTR results are converted to managed strings by the marshaler.
 */
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace EngineLib
{
    /// <summary>
    /// Language interface.
    /// </summary>
    [Guid("4BA1A44F-7A5B-471F-8BFA-46DA7CE35D99")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    [ComImport]
    public interface ILanguage
    {
        /// <summary>
        /// Slots follow declaration order, so GetName must stay before GetNativeName; swapping the
        /// two would send each call to the other native method.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        // Get the language name
        [return: MarshalAs(UnmanagedType.BStr)]
        string GetName();

        [MethodImpl(MethodImplOptions.InternalCall)]
        // Get the native name - named in own language
        [return: MarshalAs(UnmanagedType.BStr)]
        string GetNativeName();
    }

    /// <summary>
    /// Language management interface.
    /// </summary>
    [Guid("A857AA74-512F-438B-9A54-16FF6F0FCD18")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    [ComImport]
    public interface ILanguageManager
    {
        /// <summary>
        /// Declared without PreserveSig, so the runtime checks the native HRESULT and hands back
        /// the count as the return value; a failure throws instead of yielding a number.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        int GetLanguagesCount();

        /// <summary>
        /// The returned interface arrives wrapped in a runtime callable wrapper that holds a native
        /// reference until it is released or garbage-collected.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        [return: MarshalAs(UnmanagedType.Interface)]
        // Get language by Idx
        ILanguage GetLanguageByIdx([In] int Index);

        [MethodImpl(MethodImplOptions.InternalCall)]
        // Get the active language
        [return: MarshalAs(UnmanagedType.Interface)]
        ILanguage GetActiveLanguage();

        [MethodImpl(MethodImplOptions.InternalCall)]
        // Set the active language
        void SetActiveLanguage([In] [MarshalAs(UnmanagedType.Interface)] ILanguage pLang);
    }
    
    /// <summary>
    /// The numeric values must match the type library's native ones exactly.
    /// </summary>
    public enum ImageValidation
    {
        /// <summary>
        /// Zero is also the default of any unset ImageValidation field, so a value that was never
        /// assigned reads as ivNotValidated.
        /// </summary>
        ivNotValidated = 0,
        ivNotExist = 1,
        ivNotValid = 2,
        ivValid = 3,
        ivPasswordProtected = 4,
        ivNetImage = 5
    }

    /// <summary>
    /// Type of Image check.
    /// </summary>
    public enum TCheckType
    {
        /// <summary>
        /// As the zero member, Regular is what an unassigned TCheckType holds.
        /// </summary>
        Regular = 0,
        Offline = 1,
        Online = 2
    }

    /// <summary>
    /// Callback interface that native code calls back into during a media process; an
    /// implementation is handed over through SetLogHandler. Its slot order is fixed by this
    /// declaration, and an exception thrown from a managed implementation is returned to the native
    /// caller as a failed HRESULT.
    /// </summary>
    [ComImport]
    [Guid("6DD934FE-018A-40C5-870F-1D544F26FFA4")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IMediaProcessLogHandler
    {
        [MethodImpl(MethodImplOptions.InternalCall)]
        void OnBurnMessage([In][MarshalAs(UnmanagedType.BStr)] string Message, TMediaProcessLogMessageType MessageType);

        [MethodImpl(MethodImplOptions.InternalCall)]
        void OnSetProgress([In] double nPercent);

        /// <summary>
        /// Buffer status arrives as a whole-number int percent, while OnSetProgress receives a
        /// double, so progress can carry fractions such as 42.5.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        void OnSetBuferStatus([In] int nPercent);

        [MethodImpl(MethodImplOptions.InternalCall)]
        void OnMessageBox([In][MarshalAs(UnmanagedType.BStr)] string Message, [In] int MessageType);

        /// <summary>
        /// The implementation writes the flag into the out int, and the caller reads it once the
        /// call returns; nothing is pushed to the handler here.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        void GetIsCanceled(out int pbIsCanceled);

        /// <summary>
        /// MarshalAs Error marks the int as an HRESULT: zero or other non-negative values are
        /// success codes, and negative values are failures.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        void OnFinish([MarshalAs(UnmanagedType.Error)] int hrResult);

        [MethodImpl(MethodImplOptions.InternalCall)]
        void SetMaxStages([In] int nMaxStages);

        [MethodImpl(MethodImplOptions.InternalCall)]
        void SetCurrentStage([In] int nStage);

        /// <summary>
        /// Stage values come back through out parameters rather than return values; the
        /// implementation must assign them before returning.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        void GetMaxStages(out int pnMaxStages);

        [MethodImpl(MethodImplOptions.InternalCall)]
        void GetCurrentStage(out int pnStage);

        /// <summary>
        /// Event on message edit request
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        void OnMessageEdit([In][MarshalAs(UnmanagedType.BStr)] string Caption, [In][MarshalAs(UnmanagedType.BStr)] string Label, [MarshalAs(UnmanagedType.BStr)] out string Text, [In] int TextSize, [In][MarshalAs(UnmanagedType.BStr)] string ImageFile, [In] int IsPassword, out int bRet);
    }
    
    /// <summary>
    /// Its properties have only getters, so the record's fields change only through SetImageInfo.
    /// </summary>
    [ComImport]
    [Guid("4FFB7200-5B7A-4636-A3D9-72439CCF2B1F")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface INetImageInfo
    {
        [DispId(1610678272)]
        string Name
        {
            [MethodImpl(MethodImplOptions.InternalCall)]
            [return: MarshalAs(UnmanagedType.BStr)]
            get;
        }

        [DispId(1610678273)]
        string Description
        {
            [MethodImpl(MethodImplOptions.InternalCall)]
            [return: MarshalAs(UnmanagedType.BStr)]
            get;
        }

        [DispId(1610678274)]
        string URL
        {
            [MethodImpl(MethodImplOptions.InternalCall)]
            [return: MarshalAs(UnmanagedType.BStr)]
            get;
        }

        [DispId(1610678275)]
        string Genre
        {
            [MethodImpl(MethodImplOptions.InternalCall)]
            [return: MarshalAs(UnmanagedType.BStr)]
            get;
        }

        [DispId(1610678276)]
        string PictureSmall
        {
            [MethodImpl(MethodImplOptions.InternalCall)]
            [return: MarshalAs(UnmanagedType.BStr)]
            get;
        }

        [DispId(1610678277)]
        string PictureMedium
        {
            [MethodImpl(MethodImplOptions.InternalCall)]
            [return: MarshalAs(UnmanagedType.BStr)]
            get;
        }

        /// <summary>
        /// Reserves one vtable slot so the members below land on their native positions; the
        /// DispIds skip from 1610678277 to 1610678279 across it. Removing or moving it would shift
        /// every later call to the wrong method.
        /// </summary>
        void _VtblGap1_1();

        [DispId(1610678279)]
        BoxArtImageSource ImageSourceType
        {
            [MethodImpl(MethodImplOptions.InternalCall)]
            get;
        }

        [DispId(1610678280)]
        BoxArtImagePosition ImagePositionType
        {
            [MethodImpl(MethodImplOptions.InternalCall)]
            get;
        }

        /// <summary>
        /// The argument order is name, description, genre, URL, then the small, big and medium
        /// pictures. This differs from the getter order above, so arguments must follow this list.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        void SetImageInfo([In] int bFromNet, [In][MarshalAs(UnmanagedType.BStr)] string bsName, [In][MarshalAs(UnmanagedType.BStr)] string bsDescription, [In][MarshalAs(UnmanagedType.BStr)] string bsGenre, [In][MarshalAs(UnmanagedType.BStr)] string bsUrl, [In][MarshalAs(UnmanagedType.BStr)] string bsPictureSmall, [In][MarshalAs(UnmanagedType.BStr)] string bsPictureBig, [In][MarshalAs(UnmanagedType.BStr)] string bsPictureMedium, [In] BoxArtImagePosition position, [In] BoxArtImageSource source);
    }
    
    /// <summary>
    /// No member is 0, so default(SupportedFileType) or an unset field holds a value that matches
    /// no named type, and Enum.IsDefined returns false for it.
    /// </summary>
    public enum SupportedFileType
    {
        sftMDS = 1,
        sftMDF = 2,
        sftMDX = 3,
        sftISO = 4,
        sftISZ = 5,
        sftB5T = 6,
        sftB6T = 7,
        sftBWT = 8,
        sftCCD = 9,
        sftCDI = 10,
        sftCUE = 11,
        sftNRG = 12,
        sftAPE = 13,
        sftFLAC = 14,
        sftVHD = 15,
        sftiSCSI = 16,
        sftTC = 17,
        sftVMDK = 18,
        sftZIP = 19,
        sftVDI = 20,
        sftIMG = 21,
        sftRAR = 22,
        sft7Z = 23,
        sft7Z001 = 24,
        sftHC = 25,
        sftWIM = 26,
        sftDAA = 27,
        sftBIN = 28,
        sftISOWV = 29
    }
    
    /// <summary>
    /// Describes one physical device. Most members return strings marshaled from BSTRs;
    /// GetDeviceInfo returns a separate interface object.
    /// </summary>
    [ComImport]
    [Guid("65356C4E-774C-43AA-80FD-C7AB9EB55064")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IPhysicalDevice
    {
        /// <summary>
        /// The letter comes back as a signed 8-bit code, so it must be cast, for example to char,
        /// before display; codes above 127 arrive as negative numbers.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        sbyte GetLetter();

        [MethodImpl(MethodImplOptions.InternalCall)]
        [return: MarshalAs(UnmanagedType.BStr)]
        string GetDeviceId();

        /// <summary>
        /// The properties argument crosses as the enum's integer value, and the result is a new
        /// wrapped interface rather than data on this device object.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        [return: MarshalAs(UnmanagedType.Interface)]
        IDeviceInfo GetDeviceInfo([In] TypeVolumeProperties properties);

        [MethodImpl(MethodImplOptions.InternalCall)]
        [return: MarshalAs(UnmanagedType.BStr)]
        string GetMediaLabel();

        /// <summary>
        /// The state is returned directly as the enum's integer, so a value the native side adds
        /// beyond the declared members still arrives, just without a name.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        TypeDeviceState GetState();

        [MethodImpl(MethodImplOptions.InternalCall)]
        [return: MarshalAs(UnmanagedType.BStr)]
        string GetId();

        [MethodImpl(MethodImplOptions.InternalCall)]
        [return: MarshalAs(UnmanagedType.BStr)]
        string GetVendor();

        [MethodImpl(MethodImplOptions.InternalCall)]
        [return: MarshalAs(UnmanagedType.BStr)]
        string GetModel();
    }
    
    /// <summary>
    /// Criteria are built up incrementally: extensions and folders are added one call at a time,
    /// and the two search flags are set separately.
    /// </summary>
    [Guid("A8ECFCE5-8B55-47AF-BB7B-EF549FBD17F5")]
    [ComImport]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface ISearchImagesParameters
    {
        [MethodImpl(MethodImplOptions.InternalCall)]
        void SetLogHandler([In][MarshalAs(UnmanagedType.Interface)] IMediaProcessLogHandler pVal);

        /// <summary>
        /// Add file extension by search list.
        /// </summary>
        /// <param name="bsFileExtension">File extension</param>
        [MethodImpl(MethodImplOptions.InternalCall)]
        void AddExtension(
            [In][MarshalAs(UnmanagedType.BStr)] string bsFileExtension);

        /// <summary>
        /// Add folder name by search folder.
        /// </summary>
        /// <param name="bsFolder">Folder name</param>
        [MethodImpl(MethodImplOptions.InternalCall)]
        void AddFolder(
            [In][MarshalAs(UnmanagedType.BStr)] string bsFolder);

        /// <summary>
        /// The found count comes back through the out parameter, since the method itself returns
        /// nothing.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        void GetFindedCount(
            out int pnCount);

        /// <summary>
        /// The flag is a plain int rather than a marshaled bool, so callers pass 1 or 0 explicitly;
        /// the same holds for SetSearchSystemFolders.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        void SetSearchSubFolders(
            [In] int bSearch);

        [MethodImpl(MethodImplOptions.InternalCall)]
        void SetSearchSystemFolders(
            [In] int bSearch);

        [MethodImpl(MethodImplOptions.InternalCall)]
        void Clear();
    }
    
    /// <summary>
    /// Name has both a getter and a setter, each taking its own slot, while IsFavorite is an int
    /// rather than a bool.
    /// </summary>
    [Guid("70A2A954-20EF-4936-9956-3674E52A1625")]
    [ComImport]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface ITreeItem
    {
        [DispId(1610678272)]
        string Name
        {
            [MethodImpl(MethodImplOptions.InternalCall)]
            [return: MarshalAs(UnmanagedType.BStr)]
            get;
            [MethodImpl(MethodImplOptions.InternalCall)]
            [param: In]
            [param: MarshalAs(UnmanagedType.BStr)]
            set;
        }

        /// <summary>
        /// Reserves two vtable slots between Name and IsFavorite so that IsFavorite and
        /// GetImageInfo reach their native positions; changing the count shifts every later call.
        /// </summary>
        void _VtblGap1_2();

        /// <summary>
        /// Carried as an int in both directions, so callers read and write numeric values rather
        /// than a bool.
        /// </summary>
        [DispId(1610678276)]
        int IsFavorite
        {
            [MethodImpl(MethodImplOptions.InternalCall)]
            get;
            [MethodImpl(MethodImplOptions.InternalCall)]
            [param: In]
            set;
        }

        /// <summary>
        /// The image info comes back through an out interface parameter, wrapped like any other
        /// returned COM object.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        void GetImageInfo(
            [MarshalAs(UnmanagedType.Interface)] out IImageInfo ppImageInfo);
    }
    
    [Guid("0F383BCC-7B65-456F-A109-F095E63E80BA")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    [ComImport]
    public interface ITreeItems
    {
        // Gets the total number of child items
        [MethodImpl(MethodImplOptions.InternalCall)]
        void Count(out int pnCount);

        // Gets a child item by index
        [MethodImpl(MethodImplOptions.InternalCall)]
        void GetItem(
            [In] int nIndex,
            [MarshalAs(UnmanagedType.Interface)] out ITreeItem ppTreeItem);

        /// <summary>
        /// The proposed name goes in as a BSTR and a name comes back through pbsOutputName. The
        /// marshaler frees the input string after the call and converts and frees the returned one.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        void GetUniqueName(
            [In][MarshalAs(UnmanagedType.BStr)] string bsName,
            [MarshalAs(UnmanagedType.BStr)] out string pbsOutputName);

        // Find item by field
        [MethodImpl(MethodImplOptions.InternalCall)]
        void FindItem(
            [In][MarshalAs(UnmanagedType.BStr)] string bsField,
            [In] FieldType ftType,
            [MarshalAs(UnmanagedType.Interface)] out ITreeItem ppTreeItem);

        // Find item by field; bIgnoreCase compares the field without case
        [MethodImpl(MethodImplOptions.InternalCall)]
        void FindItem(
            [In][MarshalAs(UnmanagedType.BStr)] string bsField,
            [In] FieldType ftType,
            [In][MarshalAs(UnmanagedType.Bool)] bool bIgnoreCase,
            [MarshalAs(UnmanagedType.Interface)] out ITreeItem ppTreeItem);

        // Returns number of items with path specified.
        [MethodImpl(MethodImplOptions.InternalCall)]
        void CountItems(
            [In][MarshalAs(UnmanagedType.BStr)] string bsPath,
            out int pnCount);
    }
}
