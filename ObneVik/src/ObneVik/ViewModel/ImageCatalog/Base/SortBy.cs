/*
 * Lists the fields by which image catalog entries can be sorted.
 */
namespace ObneVik.ViewModel.ImageCatalog.Base {
    public enum SortBy {
        Name, Size, Format, Path, State, LMT, Port
    }
}
