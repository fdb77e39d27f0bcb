/*
 * Holds a fixed set of standard Windows folder identifiers and resolves any one of them to its
 * path on this machine through the framework lookup.
 */
namespace ObneVik.ViewModel.Wizards.Pages
{
    using System;

    public static class KnownFolders
    {
        /// <summary>
        /// Entries keep this order; GetPath also accepts SpecialFolder values not listed here.
        /// </summary>
        public static System.Environment.SpecialFolder[] _knownFolderGuids =
        {
            Environment.SpecialFolder.Desktop,
            Environment.SpecialFolder.Personal,
            Environment.SpecialFolder.UserProfile,
            Environment.SpecialFolder.Favorites,
            Environment.SpecialFolder.MyMusic,
            Environment.SpecialFolder.MyPictures,
            Environment.SpecialFolder.MyVideos,
            Environment.SpecialFolder.ProgramFiles,
            Environment.SpecialFolder.ProgramFilesX86
        };

        public static string GetPath(Environment.SpecialFolder folder)
        {
            // Nothing is cached, so every call resolves the folder for the current user.
            return Environment.GetFolderPath(folder);
        }
    }
}
