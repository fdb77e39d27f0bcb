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
        private Enum _translationName;
        private string _formatString;
        private bool _isUpperCase;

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

        public Localizable(Enum id) : this()
        {
            _translationName = id;
        }

        public int TranslationId
        {
            get { return _translationId; }
            set
            {
                _translationId = value;
                _translationName = null;
                _text = null;
                OnPropertyChanged("TranslationId");
                OnPropertyChanged("Value");
            }
        }

        /// <summary>A named id (no number in the repo), looked up by name.</summary>
        public Enum TranslationName
        {
            get { return _translationName; }
            set
            {
                _translationName = value;
                _text = null;
                OnPropertyChanged("TranslationName");
                OnPropertyChanged("Value");
            }
        }

        /// <summary>Put in place of the text's {0}.</summary>
        public string FormatString
        {
            get { return _formatString; }
            set
            {
                _formatString = value;
                OnPropertyChanged("FormatString");
                OnPropertyChanged("Value");
            }
        }

        public bool IsUpperCase
        {
            get { return _isUpperCase; }
            set
            {
                _isUpperCase = value;
                OnPropertyChanged("IsUpperCase");
                OnPropertyChanged("Value");
            }
        }

        public string Value
        {
            get
            {
                // Id 0 is no text (the pages clear an error with it).
                string value = _text ?? (_translationName != null ? DTLocalization.GetString(_translationName)
                    : _translationId == 0 ? "" : DTLocalization.GetString(_translationId));
                if (_formatString != null)
                    value = value.Replace("{0}", _formatString);
                return _isUpperCase ? value.ToUpper() : value;
            }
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
