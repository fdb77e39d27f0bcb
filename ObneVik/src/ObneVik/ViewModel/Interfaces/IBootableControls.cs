/*
 * Contract for view models exposing boot options: whether the item is bootable, a load segment, a
 * sector count, and a selectable emulation type.
 */
using System.Collections.Generic;
using DotNetCommon.ViewModel.Base;
using EngineLib;

namespace ObneVik.ViewModel.Interfaces {
    public interface IBootableControls {
        bool IsBootable { get; }
        string LoadSegment { get; set; }
        uint SectorsCount { get; set; }
        List<ViewModelItem<TEmulationType>> EmulationTypesCollection { get; }
        ViewModelItem<TEmulationType> CurrentEmulationType { get; set; }
    }
}
