namespace EngineLib
{
    using System;
    using System.ComponentModel;
    using System.Runtime.InteropServices;
    using System.Runtime.CompilerServices;
    
    
    /// <summary>
    /// Predefined parameters for manual loop, track hold, etc
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack=4)]
    public struct TProfileParams
    {
        
        /// <summary>
        /// Retries
        /// </summary>
        public int nRetries;
        
        /// <summary>
        /// Indicates if Retries is presented in profile
        /// </summary>
        public int bRetriesExist;
        
        /// <summary>
        /// Retry logic
        /// </summary>
        public int nRetryLogic;
        
        /// <summary>
        /// Indicates if Retry logic is presented in profile
        /// </summary>
        public int bRetryLogicExist;
        
        /// <summary>
        /// Split size
        /// </summary>
        public int nSplitSize;
        
        /// <summary>
        /// Indicates if Split size is presented in profile
        /// </summary>
        public int bSplitSizeExist;
        
        /// <summary>
        /// Dpm speed
        /// </summary>
        public int nDpmSpeed;
        
        /// <summary>
        /// Inicates if Dpm speed is presented in profile
        /// </summary>
        public int bDpmSpeedExist;
        
        /// <summary>
        /// Subchannel
        /// </summary>
        public int nSubchannel;
        
        /// <summary>
        /// Indicates if subchannel is presented in profile
        /// </summary>
        public int bSubchannelExist;
        
        /// <summary>
        /// Dpm high presition
        /// </summary>
        public int bDpmHighPrecision;
        
        /// <summary>
        /// Indicates if dpm high precision is presented in profile
        /// </summary>
        public int bDpmHighPrecisionExist;
        
        /// <summary>
        /// HEC state
        /// </summary>
        public int bHEC;
        
        /// <summary>
        /// Indicates if HEC is presented in profile
        /// </summary>
        public int bHECExist;
    }
    
    [StructLayout(LayoutKind.Sequential, Pack=8)]
    public struct TTrackInfo
    {
        
        public int SessionIdx;
        
        public long TrackIdx;
        
        public TTrackType TrackType;
        
        public int SectorsNum;
        
        public long Size;
        
        public long Index;
        
        public long IndexLength;
        
        public long Index00;
        
        public long Index01;
        
        [MarshalAs(UnmanagedType.BStr)]
        public string bsCDTextAuthor;
        
        [MarshalAs(UnmanagedType.BStr)]
        public string bsCDTextTitle;
    }
    
    [StructLayout(LayoutKind.Sequential, Pack=8)]
    public struct TSpeed
    {
        
        public uint ulSpeedInKBps;
        
        public System.IntPtr pSpeedX;
    }
    
    /// <summary>
    /// Type of virtual disk state
    /// </summary>
    public enum TypeDeviceState
    {
        
        /// <summary>
        /// Virtual disk is empty
        /// </summary>
        vdsEmpty = 0,
        
        /// <summary>
        /// Virtual disk contains media
        /// </summary>
        vdsMediaPresent = 1,
        
        /// <summary>
        /// Virtual disk is ejected - no media available
        /// </summary>
        vdsEjected = 2,
    }
    
    /// <summary>
    /// Result of mount operation for image file
    /// </summary>
    public enum MountResult
    {
        
        /// <summary>
        /// Success
        /// </summary>
        mrSuccess = 0,
        
        /// <summary>
        /// Failed
        /// </summary>
        mrFailed = 1,
        
        /// <summary>
        /// Invalid password
        /// </summary>
        mrInvalidPassword = 2,
        
        /// <summary>
        /// User not authorized to perform this operation
        /// </summary>
        mrAccessDenied = 3,

        mrOk = mrSuccess,
    }
    
    /// <summary>
    /// Emulation type for boot image
    /// </summary>
    public enum TEmulationType
    {
        
        /// <summary>
        /// No emulation. 
        /// </summary>
        etNoEmulation = 0,
        
        /// <summary>
        /// 1,2 MB diskette
        /// </summary>
        et120diskette = 1,
        
        /// <summary>
        /// 1,44 MB diskette
        /// </summary>
        et144diskette = 2,
        
        /// <summary>
        /// 2,88 MB diskette
        /// </summary>
        et288diskette = 3,
        
        /// <summary>
        /// Hard drive
        /// </summary>
        etHardDrive = 4,
    }
    
    /// <summary>
    /// Media type
    /// </summary>
    public enum MediaType
    {
        
        /// <summary>
        /// CD-ROM
        /// </summary>
        dtMediaTypeCDROM = 0,
        
        /// <summary>
        /// CD-R
        /// </summary>
        dtMediaTypeCD_R = 1,
        
        /// <summary>
        /// CD-RW
        /// </summary>
        dtMediaTypeCD_RW = 2,
        
        /// <summary>
        /// DVD-ROM
        /// </summary>
        dtMediaTypeDVD_ROM = 3,
        
        /// <summary>
        /// DVD-RAM
        /// </summary>
        dtMediaTypeDVD_RAM = 4,
        
        /// <summary>
        /// DVD-R
        /// </summary>
        dtMediaTypeDVD_R = 5,
        
        /// <summary>
        /// DVD-RW
        /// </summary>
        dtMediaTypeDVD_RW = 6,
        
        /// <summary>
        /// DVD+R
        /// </summary>
        dtMediaTypeDVDpR = 7,
        
        /// <summary>
        /// DVD+RW
        /// </summary>
        dtMediaTypeDVDpRW = 8,
        
        /// <summary>
        /// DDCD
        /// </summary>
        dtMediaTypeDDCD = 9,
        
        /// <summary>
        /// DDCD-R
        /// </summary>
        dtMediaTypeDDCD_R = 10,
        
        /// <summary>
        /// DDCD-RW
        /// </summary>
        dtMediaTypeDDCD_RW = 11,
        
        /// <summary>
        /// BD-ROM
        /// </summary>
        dtMediaTypeBDROM = 12,
        
        /// <summary>
        /// BD-R
        /// </summary>
        dtMediaTypeBD_R = 13,
        
        /// <summary>
        /// BD-RE
        /// </summary>
        dtMediaTypeBD_RE = 14,
        
        /// <summary>
        /// HD-DVD-ROM
        /// </summary>
        dtMediaTypeHD_DVD_ROM = 15,
        
        /// <summary>
        /// HD-DVD-RAM
        /// </summary>
        dtMediaTypeHD_DVD_RAM = 16,
        
        /// <summary>
        /// HD-DVD-R
        /// </summary>
        dtMediaTypeHD_DVD_R = 17,
        
        /// <summary>
        /// HD-DVD-RW
        /// </summary>
        dtMediaTypeHD_DVD_RW = 18,
        
        /// <summary>
        /// Unknown type
        /// </summary>
        dtMediaTypeUnknown = 19,
    }
    
    /// <summary>
    /// Type of each item in the Track collection
    /// </summary>
    public enum TTrackType
    {
        
        /// <summary>
        /// Maintenance track
        /// </summary>
        ttMaintenance = 0,
        
        /// <summary>
        /// Audio track
        /// </summary>
        ttAudio = 1,
        
        /// <summary>
        /// CD-ROM Mode1 track
        /// </summary>
        ttMode1 = 2,
        
        /// <summary>
        /// CD-ROM XA Mode2 track
        /// </summary>
        ttMode2 = 3,
        
        /// <summary>
        /// CD-ROM XA Mode2 Form1 track
        /// </summary>
        ttMode2Form1 = 4,
        
        /// <summary>
        /// CD-ROM XA Mode2 Form2 track
        /// </summary>
        ttMode2Form2 = 5,
    }
    
    /// <summary>
    /// License type
    /// </summary>
    public enum LicenseType
    {
        
        /// <summary>
        /// Not selected
        /// </summary>
        ltNotSelected = 0,
        
        /// <summary>
        /// Free
        /// </summary>
        ltFree = 1,
        
        /// <summary>
        /// Trial
        /// </summary>
        ltTrial = 2,
        
        /// <summary>
        /// Paid
        /// </summary>
        ltPaid = 3,
        
        /// <summary>
        /// Trial Advanced (old type)
        /// </summary>
        ltTrialAdvanced_old = 4,
        
        /// <summary>
        /// Advanced (old type)
        /// </summary>
        ltAdvanced_old = 5,
        
        /// <summary>
        /// Trial Standard (old type)
        /// </summary>
        ltTrialStandard_old = 6,
        
        /// <summary>
        /// Standard (old type)
        /// </summary>
        ltStandard_old = 7,
    }
    
    [StructLayout(LayoutKind.Sequential, Pack=1)]
    public struct TDiskFileSystem
    {
        
        public byte bUDFPresent;
        
        public byte bJolietPresent;
        
        public byte bISO9660Present;
        
        public byte bElToritoBootRecordPresent;
    }
    
    [StructLayout(LayoutKind.Sequential, Pack=4)]
    public struct InstanceInfo
    {
        
        [MarshalAs(UnmanagedType.ByValArray, SizeConst=33)]
        public ushort[] Serial;
        
        [MarshalAs(UnmanagedType.ByValArray, SizeConst=129)]
        public ushort[] InstallationName;
        
        public LicenseType License;
        
        public LicenseType SecondLicenseType;
        
        [MarshalAs(UnmanagedType.ByValArray, SizeConst=65)]
        public ushort[] HardwareId;
        
        public int TrialDaysLeft;
        
        public int VerifiedLicense;
    }
    
    /// <summary>
    /// Type of virtual device
    /// </summary>
    public enum TDeviceTypes
    {
        
        /// <summary>
        /// Physical CD/DVD-ROM
        /// </summary>
        dtPhysical = 0,
        
        /// <summary>
        /// DAEMON Tools Pro Virtual SCSI device
        /// </summary>
        dtDTPro = 1,
        
        /// <summary>
        /// DAEMON Tools Lite Virtual SCSI device
        /// </summary>
        dtDTLite = 2,
        
        /// <summary>
        /// Virtual SCSI CD/DVD-ROM from Alcohol
        /// </summary>
        dtAlcohol = 3,
        
        /// <summary>
        /// Virtual SCSI CD/DVD-ROM from Nero
        /// </summary>
        dtNero = 4,
    }
    
    /// <summary>
    /// Describe state of media disk in VD
    /// </summary>
    public enum TMediaDiskStatus
    {
        
        /// <summary>
        /// Media disk not present in VD
        /// </summary>
        msEmpty = 0,
        
        /// <summary>
        /// Media disk is not complete and can't be mounted
        /// </summary>
        msIncomplete = 1,
        
        /// <summary>
        /// Media disk is present and complete
        /// </summary>
        msComplete = 2,
    }
    
    [ComImport()]
    [Guid("BA5516E7-98B1-4963-B732-AA0B5395F679")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface ISaveImageParameters
    {
        
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        void SetLogHandler([In()] [MarshalAs(UnmanagedType.Interface)] IMediaProcessLogHandler pVal);
        
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        void GetOutputFileName([MarshalAs(UnmanagedType.BStr)] out string pbsFileName);
        
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        void SetOutputFileName([In()] [MarshalAs(UnmanagedType.BStr)] string bsFileName);
        
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        void SetSplitInfo([In()] int bSplitImage, [In()] int nSplitSizeInKb);
        
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        void SetPassword([In()] int bCryptPassword, [In()] [MarshalAs(UnmanagedType.BStr)] string bsPassword);
        
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        void SetCompress([In()] int bCompress);
        
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        void SetTree([In()] [MarshalAs(UnmanagedType.Interface)] ITree pTree, [In()] DiskFileSystemType fileSystem);
        
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        void SetAudioList([In()] [MarshalAs(UnmanagedType.Interface)] IAudioList pAudioList);
        
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        void SetDiskType([In()] DiskType DiskType);
        
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        void SetAsynchronous([In()] int bAsynch);
    }
    
    [ComImport()]
    [Guid("1B770A85-F1EF-4009-8B15-CCB6181C61BD")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface ISupportedAudio
    {
        
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        [return: MarshalAs(UnmanagedType.BStr)]
        string GetMask();
        
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        [return: MarshalAs(UnmanagedType.BStr)]
        string GetDescription();
    }
    
    [ComImport()]
    [Guid("ED939A8C-25EC-464E-BA4A-301B25DBA9AA")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface ISupportedAudioFiles
    {
        
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        int GetCount();
        
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        [return: MarshalAs(UnmanagedType.Interface)]
        ISupportedAudio GetItem([In()] int Index);
    }
    
    [ComImport()]
    [Guid("1DF875C6-3817-43B5-AAC8-69B1D59D0DAF")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface ITree
    {
        
        [DispId(1610678272)]
        string Label
        {
            [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
            [DispId(1610678272)]
            [return: MarshalAs(UnmanagedType.BStr)]
            get;
            [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
            [DispId(1610678272)]
            [param: In()]
            [param: MarshalAs(UnmanagedType.BStr)]
            set;
        }
        
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        [DispId(1610678274)]
        void GetRootNodeList([MarshalAs(UnmanagedType.Interface)] out INodeList ppNodeList);
        
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        [DispId(1610678275)]
        void MoveNode([In()] [MarshalAs(UnmanagedType.Interface)] INode pSource, [In()] [MarshalAs(UnmanagedType.Interface)] INodeList pDest);
        
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        [DispId(1610678277)]
        void DeleteNode([In()] [MarshalAs(UnmanagedType.Interface)] INode pNode);
        
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        [DispId(1610678279)]
        void DeleteAll();
        
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        [DispId(1610678280)]
        void AddNodeAsFile([In()] [MarshalAs(UnmanagedType.Interface)] INodeList pNodeList, [MarshalAs(UnmanagedType.Interface)] out INode ppNode);
        
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        [DispId(1610678281)]
        void AddNodeAsFolder([In()] [MarshalAs(UnmanagedType.Interface)] INodeList pNodeList, [MarshalAs(UnmanagedType.Interface)] out INode ppNode);
        
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        [DispId(1610678282)]
        void DeleteAllImported();
        
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        [DispId(1610678284)]
        void SetBootImage([In()] [MarshalAs(UnmanagedType.Interface)] INode pNode);
        
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        [DispId(1610678285)]
        void GetBootImage([MarshalAs(UnmanagedType.Interface)] out INode ppNode);
        
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        [DispId(1610678288)]
        void SetBootParameters([In()] TEmulationType EmulationType, [In()] ushort wLoadSegment, [In()] ushort wSectorsCount);
        
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        [DispId(1610678289)]
        void GetBootParameters(out TEmulationType pEmulationType, out ushort pwLoadSegment, out ushort pwSectorsCount);
        
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        [DispId(1610678290)]
        void SortTree();
    }
}
