/*
 * Contract for view models holding drive formatting options: a label and a target file system.
 */
using static DotNetCommon.BaseAppCore;

namespace ObneVik.ViewModel.Interfaces {
    public interface IDriveFormatting {
        bool IsFormatting { get; }
        string DriveLabel { get; set; }
        HDDFS FileSystem { get; set; }
    }
}
