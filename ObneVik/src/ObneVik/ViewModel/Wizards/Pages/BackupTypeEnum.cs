/*
 * Marks a backup type as either local or network.
 */
namespace ObneVik.ViewModel.Wizards.Pages
{
    public enum BackupTypeEnum { Local, Network };
}
