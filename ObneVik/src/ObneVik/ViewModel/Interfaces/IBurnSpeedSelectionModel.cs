/*
 * Contract for view models that let the user pick one speed from an observable list, with
 * IsSpeedEnabled saying whether the choice is available.
 */
using System.Collections.ObjectModel;
using DotNetCommon.ViewModel.Base;
using EngineLib;

namespace ObneVik.ViewModel.Interfaces {
    interface IBurnSpeedSelectionModel {
        bool IsSpeedEnabled { get; }
        ViewModelItem<TSpeed> CurrentSpeed { get; set; }
        ObservableCollection<ViewModelItem<TSpeed>> SpeedsCollection { get; }
    }
}
