/*
 * Contract for an optional file split option with a read-only split size.
 */
namespace ObneVik.ViewModel.Interfaces {
    public interface ISplitFileControls {
        bool IsSplitFileChecked { get; set; }
        bool IsSplitFileEnabled { get; }
        uint SplitSize { get; }
    }
}
