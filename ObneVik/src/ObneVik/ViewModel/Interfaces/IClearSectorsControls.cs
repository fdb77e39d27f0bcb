/*
 * Contract for an optional clear-sectors option, bounded by a start and an end sector.
 */
namespace ObneVik.ViewModel.Interfaces {
    public interface IClearSectorsControls {
        bool IsClearSectorsChecked { get; set; }
        bool IsClearSectorsEnabled { get; }
        uint StartSector { get; set; }
        uint EndSector { get; set; }
    }
}
