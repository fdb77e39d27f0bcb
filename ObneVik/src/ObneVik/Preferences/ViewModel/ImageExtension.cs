/*
 * Builds a checkable entry for one supported image file type, reading its extension text and
 * whether it is currently associated from the engine's file association manager, and exposes a
 * display name.
 */
using System;
using UacHelper.SharedClasses;
using EngineLib;

namespace ObneVik.Preferences.ViewModel
{
    public class ImageExtension : ImageExtensionBase
    {
        public ImageExtension(SupportedFileType fileType, string description = null)
        {
            _description = description;
            FileType = fileType;
            // Fills _extName through the out parameter, so ExtName has a value.
            BaseApp.daemonEngine.GetFileAssociationManager().FileAssociationToString(fileType, out _extName);
            Checked = Convert.ToBoolean(BaseApp.daemonEngine.GetFileAssociationManager().IsFileAssociated(fileType));
        }

        public string ExtName
        {
            get
            {
                // A null or empty description shows the extension alone; otherwise a single space
                // joins the extension and the description.
                if (string.IsNullOrEmpty(_description))
                    return _extName;
                else
                    return _extName + " " + _description;
            }
        }
    }
}
