/*
 * Defines what an object exposes for showing a device's space usage: Visibility flags for each
 * fill and legend item, display strings, and space amounts as long values with percentages. It
 * extends INotifyPropertyChanged so bindings can update when values change, and
 * RefreshDeviceGraphicalInfo asks the implementation to recompute its state.
 */
using System;
using System.Windows;
using System.Windows.Automation;
using System.ComponentModel;
using System.Windows.Controls;

namespace ObneVik.Interfaces
{
    public interface IDeviceGraphicalInfo : INotifyPropertyChanged
    {
        Visibility VisibilityFinalized { get; }
        Visibility VisibilityNoDeviceFill { get; }
        Visibility VisibilityEmptyDeviceFill { get; }
        Visibility VisibilityUsedSpaceFill { get; }
        Visibility VisibilityPlannedSpaceFill { get; }
        Visibility VisibilityExceededSpaceFill { get; }

        Visibility VisibilityLegend { get; }
        Visibility VisibilityFreeSpaceLegend { get; }
        Visibility VisibilityUsedSpaceLegend { get; }
        Visibility VisibilityPlannedSpaceLegend { get; }
        Visibility VisibilityExceededSpaceLegend { get; }

        String MediaTypeStr { get; }
        String MediaSizeStr { get; }
        String FileSystemStr { get; }

        String AvailableSpaceStr { get; }
        String PlannedSpaceStr { get; }
        String ExceededSpaceStr { get; }
        String UsedSpaceStr { get; }
        String DT10YouAreUsingSpaceStr { get; }


        /// <summary>
        /// InfoPanelStatus, FreeSpace, UsedSpace and PlannedSpace are settable through this
        /// interface, while MaxSpace, AvailableSpace, ExceededSpace and both percentages are
        /// read-only here.
        /// </summary>
        BaseApp.DiscInfoPanelStatus InfoPanelStatus { get; set; }
        long MaxSpace { get; }
        long FreeSpace { get; set; }
        long AvailableSpace { get; }
        long UsedSpace {get; set; }
        long PlannedSpace { get; set; }
        long ExceededSpace { get; }
        double UsedSpacePercentage { get; }
        double PlannedSpacePercentage { get; }

        void RefreshDeviceGraphicalInfo();
    }
}
