/*
 * Carries one image file type and whether it is checked, as a WCF data contract. Only Checked and
 * FileType are data members, so they are the only values that cross the pipe in
 * SetFileAssociations; _description and _extName stay on the side that set them. Each property
 * setter returns early when the value is unchanged and otherwise raises PropertyChanged, so bound
 * views refresh only on real changes.
 */
using System.ComponentModel;
using System.Runtime.Serialization;

namespace UacHelper.SharedClasses
{
    [DataContract]
    public class ImageExtensionBase : INotifyPropertyChanged
    {
        private EngineLib.SupportedFileType _fileType;
        private bool _checked;

        // Set by the program's ImageExtension: the extension text the engine gives and an optional description.
        protected string _description;
        protected string _extName;

        public ImageExtensionBase()
        {
        }

        /// <summary>
        /// Copies just Checked and FileType. The protected text fields are left null here.
        /// </summary>
        public ImageExtensionBase(ImageExtensionBase cloneInstance)
        {
            Checked = cloneInstance.Checked;
            FileType = cloneInstance.FileType;
        }

        [DataMember]
        public bool Checked
        {
            get { return _checked; }
            set
            {
                if (_checked == value)
                {
                    return;
                }

                _checked = value;
                OnPropertyChanged("Checked");
            }
        }

        [DataMember]
        public EngineLib.SupportedFileType FileType
        {
            get { return _fileType; }
            set
            {
                if (_fileType == value)
                {
                    return;
                }

                _fileType = value;
                OnPropertyChanged("FileType");
            }
        }

        #region Implement INotifyPropertyChanged.

        public event PropertyChangedEventHandler PropertyChanged;

        protected virtual void OnPropertyChanged(string propertyName)
        {
            // Copying the delegate to a local first means an unsubscribe on another thread between
            // the null check and the call cannot cause a NullReferenceException.
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null) handler(this, new PropertyChangedEventArgs(propertyName));
        }

        #endregion
    }
}
