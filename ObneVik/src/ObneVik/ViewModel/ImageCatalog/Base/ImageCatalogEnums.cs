/*
 * Kinds of image-catalog items, plus a sort direction for columns.
 */
namespace ObneVik.ViewModel.ImageCatalog.Base
{
    public enum ItemType
    {
        IC,
        RU,
        ISCSI,
        Backup
    }
    public enum Sorting { Ascending, Descending } //for columns sorting
}
