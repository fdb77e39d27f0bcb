/*
 * Contract for view models choosing a size as an unsigned whole number paired with a
 * SizeMeasurement value.
 */
using static DotNetCommon.BaseAppCore;

namespace ObneVik.ViewModel.Interfaces {
    public interface ISizeSelectionControls {
        bool IsSizeSelectionEnabled { get; }
        SizeMeasurement SizeMeasurement { get; set; }
        uint Size { get; set; }
    }
}
