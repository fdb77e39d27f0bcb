/*
 * Wraps one supported file type for the preferences list, reading its extension text and current
 * association state from the daemon engine's file association manager when constructed.
 */
using System;
using DTUltraHelper.SharedClasses;
using EngineLib;

namespace ObneVik.Preferences.ViewModel
{
    public class ImageExtension : ImageExtensionBase
    {
        public ImageExtension(SupportedFileType fileType, string description = null)
        {
            _description = description;
            this.FileType = fileType;
            BaseApp.daemonEngine.GetFileAssociationManager().FileAssociationToString(fileType, out this._extName);
            // Checked starts from whether the type is currently associated.
            this.Checked = Convert.ToBoolean(BaseApp.daemonEngine.GetFileAssociationManager().IsFileAssociated(fileType));
        }

        public string ExtName
        {
            get
            {
                // A null or empty description gives the bare extension; otherwise a space joins
                // the two, so "png" and "Image" give "png Image".
                if (String.IsNullOrEmpty(_description))
                    return _extName;
                return _extName + " " + _description;
            }
        }
    }
}
