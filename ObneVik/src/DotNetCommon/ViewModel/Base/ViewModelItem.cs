using JalraLia.NET.Common.Localization;
using JalraLia.NET.Common.Utils.Clases;

namespace DotNetCommon.ViewModel.Base
{
    /// <summary>
    /// A value offered in a list, with the name shown for it (a fixed text or a string id).
    /// </summary>
    public class ViewModelItem<T> : NotifyPropertyChangedObject
    {
        private readonly Localizable _name;

        public ViewModelItem(string name, T value)
        {
            _name = new Localizable(name);
            Value = value;
        }

        public ViewModelItem(int translationId, T value)
        {
            _name = new Localizable(translationId);
            Value = value;
        }

        public T Value { get; private set; }

        public string DisplayName
        {
            get { return _name.Value; }
        }

        public override string ToString()
        {
            return DisplayName;
        }
    }

    /// <summary>
    /// A selectable value with a name and a description, both string ids.
    /// </summary>
    public class ViewModelItemWithDescription<T> : ViewModelItem<T>
    {
        private bool _isSelected;

        public ViewModelItemWithDescription(int nameId, int descriptionId, T value) : base(nameId, value)
        {
            Description = new Localizable(descriptionId);
        }

        public Localizable Description { get; private set; }

        public bool IsSelected
        {
            get { return _isSelected; }
            set
            {
                _isSelected = value;
                OnPropertyChanged("IsSelected");
            }
        }
    }
}
