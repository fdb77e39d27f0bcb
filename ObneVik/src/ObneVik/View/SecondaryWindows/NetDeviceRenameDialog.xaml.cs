/*
 * Reuses the create-folder dialog's prefill, selection and validation, and only replaces the
 * heading text with another localized string.
 */
using JalraLia.NET.Common.Localization;
using JalraLia.NET.Common.View.SecondaryWindows.Base;
using ObneVik.ViewModel.Wizards.Pages;

namespace ObneVik.View.SecondaryWindows
{
    public class NetDeviceRenameDialog : NetDeviceCreateFolderDialog
    {
        public NetDeviceRenameDialog()
        {
            textBlockTitle.Text = DTLocalization.GetString(4619);
        }
    }
}
