using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using JalraLia.NET.Common.Localization;
using JalraLia.NET.Common.Utils.Clases;

namespace ObneVik.ViewModel
{
    /// <summary>
    /// An entry of the main catalog page: header and description by string id, the command it runs, and its icon
    /// (the locked icon while the entry's feature is not activated; blank while the resource is missing).
    /// </summary>
    public class MainCatalogItem : NotifyPropertyChangedObject
    {
        private readonly string _icon;
        private readonly string _lockedIcon;
        private readonly string _featureId;
        private bool _isVisible = true;

        public MainCatalogItem(int headerId, int descriptionId, ICommand command, object toolTip, string icon, string lockedIcon = null, string featureId = null)
        {
            Header = DTLocalization.GetString(headerId);
            Description = DTLocalization.GetString(descriptionId);
            Command = command;
            ToolTip = toolTip;
            _icon = icon;
            _lockedIcon = lockedIcon;
            _featureId = featureId;
        }

        public string Header { get; private set; }

        public string Description { get; private set; }

        public ICommand Command { get; private set; }

        public object ToolTip { get; private set; }

        public bool IsLocked => _featureId != null && !BaseApp.IsFeatureActivated(_featureId);

        public ImageSource Icon => Application.Current?.TryFindResource(IsLocked ? _lockedIcon : _icon) as ImageSource;

        public bool IsVisible
        {
            get { return _isVisible; }
            set
            {
                if (_isVisible == value)
                    return;
                _isVisible = value;
                OnPropertyChanged("IsVisible");
            }
        }
    }
}
