/*
 * Contract for view models whose image path can be set directly or through a browse command.
 */
using System.Windows.Input;

namespace ObneVik.ViewModel.Interfaces {
    public interface IBrowseImageFileModel {
        ICommand BrowseCommand { get; }
        string ImagePath { get; set; }
    }
}
