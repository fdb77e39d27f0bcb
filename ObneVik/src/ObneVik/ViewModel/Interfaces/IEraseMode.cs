/*
 * Contract for picking quick or full erase, with a read-only erase type.
 */
using EngineLib;

namespace ObneVik.ViewModel.Interfaces {
    interface IEraseMode {
        bool IsQuickErase { get; set; }
        bool IsFullErase { get; set; }
        EraseDiskType CurrentEraseType { get; }
    }
}
