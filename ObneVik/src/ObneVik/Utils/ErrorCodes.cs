/*
 * Collects integer result codes as constants: a first group of decimal values from 0 to 4323 and a
 * second group in hexadecimal from 0x2002 upward. Since 0x2002 is 8194, the two groups cannot
 * overlap. Neither group is contiguous, so code has to compare against the named constants rather
 * than test a range.
 */
namespace ObneVik.Utils
{
    public static class ErrorCodes
    {
        /// <summary>
        /// Zero is the only success value; every other constant names an error, or for IO_PENDING
        /// an unfinished operation.
        /// </summary>
        public const int VIRTUAL_SCSI_SUCCESS = 0;
        public const int VIRTUAL_SCSI_FILE_NOT_FOUND = 2;
        public const int VIRTUAL_SCSI_INVALID_BUS = 3;
        public const int VIRTUAL_SCSI_TOO_MANY_OPEN_FILES = 4;
        public const int VIRTUAL_SCSI_ACCESS_DENIED = 5;
        public const int VIRTUAL_SCSI_INSUFFICIENT_RESOURCES = 8;
        public const int VIRTUAL_SCSI_GEN_FAILURE = 31;
        public const int VIRTUAL_SCSI_SHARING_VIOLATION = 32;
        public const int VIRTUAL_SCSI_NOT_SUPPORTED = 50;
        public const int VIRTUAL_SCSI_NOT_EXIST  =55;
        public const int VIRTUAL_SCSI_INVALID_PARAMETER= 87;
        public const int VIRTUAL_SCSI_IO_TIMEOUT  =121;
        public const int VIRTUAL_SCSI_ALREADY_EXISTS  =183;
        public const int VIRTUAL_SCSI_OPERATION_ABORTED  =995;
        public const int VIRTUAL_SCSI_IO_PENDING  =997;
        public const int VIRTUAL_SCSI_ERROR_BUS_RESET = 1111;
        public const int VIRTUAL_SCSI_ERROR_IO_DEVICE = 1117;
        public const int VIRTUAL_SCSI_ERROR_LOGON_FAILURE = 1326;
        public const int VIRTUAL_SCSI_ERROR_PASSWORD_REQUIRED  =1514;
        public const int VIRTUAL_SCSI_ERROR_INVALID_PASSWORD  =1515;
        public const int VIRTUAL_SCSI_ERROR_UNRECOGNIZED_MEDIA = 1785;
        public const int VIRTUAL_SCSI_ERROR_IN_USE = 2404;
        /// <summary>
        /// Separate from VIRTUAL_SCSI_REBOOT_REQUIRED (0x2004, 8196): both name a needed restart,
        /// so a check for one does not match the other.
        /// </summary>
        public const int VIRTUAL_SCSI_ERROR_REBOOT_REQUIRED  =3010;
        public const int VIRTUAL_SCSI_MEDIUM_NOT_ACCESSIBLE  =4323;
          

        /* DT10 error codes */



        //UnableToCreateDrive
        public const int VIRTUAL_SCSI_UNABLE_TO_CREATEDEVICE = 0x2002;
        //MaxScsiDeviceLimitReached
        public const int VIRTUAL_SCSI_MAX_SCSI_DEVICE_ADDED = 0x2003;
        //ErrorOccured_RequestRestart
        public const int VIRTUAL_SCSI_REBOOT_REQUIRED = 0x2004;
        //PhyDriveAlreadyAdded
        public const int VIRTUAL_SCSI_PHYS_DEVICE_ALREADY_ATTACHED = 0x2005;
        //MaxIDeDeviceLimitReached
        public const int VIRTUAL_SCSI_MAX_IDE_DEVICE_ADDED = 0x2006; 
        //AOeIscsiTargetAlreadyMounted
        public const int VIRTUAL_ISCSI_TARGET_ALREADY_MOUNTED  = 0x200a;
        // AOeErrorCan'tMountEmptyFile
        public const int VIRTUAL_SCSI_EMPTY_IMAGE_FILE = 0x200b;

        /// <summary>
        /// 0x200c (8204) directly follows the empty-image code 0x200b.
        /// </summary>
        public const int VIRTUAL_SCSI_CUE_NOT_EXIST = 0x200c;

        //VMNotSupportedDisk
        public const int VIRTUAL_MASHINE_DISK_NOT_SUPPORTED = 0x2012;
        //VMDiskSnapshotsNotSupported
        public const int VIRTUAL_MASHINE_DISK_SNAPSHOTS_NOT_SUPPORTED = 0x2013;
        //VMDiskReadOnlyNotSupported
        public const int VIRTUAL_MASHINE_DISK_READONLY_NOT_SUPPORED = 0x2014;
        
        /// <summary>
        /// 0x2015 (8213) is the highest value defined, one above the read-only disk code 0x2014.
        /// </summary>
        public const int VIRTUAL_SERVICE_STOPPED = 0x2015;



    }
}
