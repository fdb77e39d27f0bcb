using System;
using System.ComponentModel;

namespace JalraLia.NET.Common.Localization
{
    /// <summary>
    /// A text shown on screen: either a string id of the language resource or a fixed text.
    /// Value follows a change of the id or of the UI language.
    /// </summary>
    public class Localizable : INotifyPropertyChanged
    {
        private int _translationId;
        private string _text;

        public event PropertyChangedEventHandler PropertyChanged;

        public Localizable()
        {
            TranslationManager.Instance.Register(this);
        }

        public Localizable(int id) : this()
        {
            _translationId = id;
        }

        public Localizable(string text) : this()
        {
            _text = text;
        }

        public Localizable(Enum id) : this(DTLocalization.GetString(id))
        {
        }

        public int TranslationId
        {
            get { return _translationId; }
            set
            {
                _translationId = value;
                _text = null;
                OnPropertyChanged("TranslationId");
                OnPropertyChanged("Value");
            }
        }

        public string Value
        {
            get { return _text ?? DTLocalization.GetString(_translationId); }
        }

        public override string ToString()
        {
            return Value;
        }

        internal void OnLanguageChanged()
        {
            OnPropertyChanged("Value");
        }

        protected void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
