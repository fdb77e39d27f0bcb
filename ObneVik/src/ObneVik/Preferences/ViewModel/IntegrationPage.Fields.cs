using System.ComponentModel;
using UacHelper.SharedClasses;

namespace ObneVik.Preferences.ViewModel
{
    public sealed partial class IntegrationPage
    {
        // The list the page shows and its copy as last loaded.
        private BindingList<ImageExtensionBase> _imageExtensions;
        private BindingList<ImageExtensionBase> _imageExtensionsOld;
    }
}
