/*
 * A file-type entry with a checked flag, sent over WCF in SetFileAssociations, that raises
 * PropertyChanged only when either value actually changes.
 */
using System.Runtime.Serialization;
using EngineLib;
using System.ComponentModel;

namespace DTUltraHelper.SharedClasses
{
    [DataContract]
    public class ImageExtensionBase : INotifyPropertyChanged
    {
        private SupportedFileType _fileType;
        private bool _checked;

        public ImageExtensionBase()
        {
        }

        /// <summary>
        /// Copies both values through the setters; a new instance has no subscribers yet, so no
        /// events fire.
        /// </summary>
        public ImageExtensionBase(ImageExtensionBase cloneInstance)
        {
            Checked = cloneInstance.Checked;
            FileType = cloneInstance.FileType;
        }

        [DataMember]
        public bool Checked
        {
            get => _checked;
            set
            {
                // Setting the same value does nothing, so no event is raised.
                if (_checked == value) return;
                _checked = value;
                OnPropertyChanged("Checked");
            }
        }

        [DataMember]
        public SupportedFileType FileType
        {
            get => _fileType;
            set
            {
                if (_fileType == value) return;
                _fileType = value;
                OnPropertyChanged("FileType");
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        protected virtual void OnPropertyChanged(string propertyName)
        {
            // Reads the delegate once, so a subscriber removed between the null check and the call
            // cannot cause a null reference.
            var handler = PropertyChanged;
            if (handler == null) return;
            handler(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
