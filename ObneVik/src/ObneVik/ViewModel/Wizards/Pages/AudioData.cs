/*
 * Holds one audio track's display and playback state for a bound list, and raises property-change
 * notifications only when a value actually differs. Turning IsPlaying on also asks EventAggregator
 * to scroll this item into view. Through IEditableObject, BeginEdit snapshots Index, Name, Author
 * and Pause into a second AudioData. CancelEdit writes that snapshot back, and EndEdit overwrites
 * it. BeginEdit must run before either of the other two, because it is what creates the snapshot
 * object.
 */
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using ObneVik.Utils;
using JalraLia.NET.Common.Utils.Clases;

namespace ObneVik.ViewModel.Wizards.Pages
{
     public class AudioData : NotifyPropertyChangedObject, IEditableObject
    {
        private bool _isPaused;
        private bool _isPlaying;
        private bool _isSelected;
        private int _index;
        private string _name;
        private string _author;
        private string _duration;
        private string _pause;
        private string _fileName;

        /// <summary>
        /// These are plain public fields rather than notifying properties, so a change to FileSize
        /// or StartPos raises no PropertyChanged event.
        /// </summary>
        public long FileSize;
        public long StartPos;


        public bool IsPaused { 
            get
            {
                return _isPaused;
            }
            set
            {
                // Each setter returns early when given an equal value, so bindings see no event
                // when nothing changed. The string setters compare with ==, which checks string
                // contents rather than references.
                if (value == _isPaused)
                {
                    return;
                }

                _isPaused = value;

                OnPropertyChanged("IsPaused");
            }
        }
        public bool IsPlaying
        {
            get
            {
                return _isPlaying;
            }
            set
            {
                if (value == _isPlaying)
                {
                    return;
                }

                _isPlaying = value;

                // The scroll request fires only on the false-to-true transition and before the
                // IsPlaying notification, so assigning true twice scrolls only once.
                if (_isPlaying)
                {
                    EventAggregator.FireScrollingIntoView(this);
                }

                OnPropertyChanged("IsPlaying");
            }
        }
        public bool IsSelected
        {
            get
            {
                return _isSelected;
            }
            set
            {
                if (value == _isSelected)
                {
                    return;
                }
                _isSelected = value;
                OnPropertyChanged("IsSelected");
            }
        }
        public int Index
        {
            get
            {
                return _index;
            }
            set
            {
                if (_index == value)
                {
                    return;
                }
                _index = value;
                OnPropertyChanged("Index");
            }
        }
        public string Name
        {
            get
            {
                return _name;
            }
            set
            {
                if (_name == value)
                {
                    return;
                }
                _name = value;
                OnPropertyChanged("Name");
            }
        }
        public string Author
        {
            get
            {
                return _author;
            }
            set
            {
                if (_author == value)
                {
                    return;
                }
                _author = value;
                OnPropertyChanged("Author");
            }
        }
        public string Duration
        {
            get
            {
                return _duration;
            }
            set
            {
                if (_duration == value)
                {
                    return;
                }
                _duration = value;
                OnPropertyChanged("Duration");
            }
        }
        public string Pause
        {
            get
            {
                return _pause;
            }
            set
            {
                if (_pause == value)
                {
                    return;
                }
                _pause = value;
                OnPropertyChanged("Pause");
            }
        }
        public string FileName
        {
            get
            {
                return _fileName;
            }
            set
            {
                if (_fileName == value)
                {
                    return;
                }
                _fileName = value;
                OnPropertyChanged("FileName");
            }
        }

        /// <summary>
        /// Snapshot used by the edit methods; it stays null until the first BeginEdit and is then
        /// reused by every later edit.
        /// </summary>
        AudioData _copy;
        

        #region Implementation of IEditableObject

        public void BeginEdit()
        {
            if (_copy == null)
            {
                _copy = new AudioData();
            }
            // Only these four properties are captured, so Duration, FileName, the playback flags
            // and the public fields are not restored by CancelEdit.
            _copy.Index = Index;
            _copy.Name = Name;
            _copy.Author = Author;
            _copy.Pause = Pause;
        }

        public void CancelEdit()
        {
            // Values go back through the public setters, so each property that differs from the
            // snapshot raises its own PropertyChanged. Calling this before any BeginEdit
            // dereferences a null _copy.
            Index = _copy.Index;
            Name = _copy.Name;
            Author = _copy.Author;
            Pause = _copy.Pause;
        }

        public void EndEdit()
        {
            // The snapshot object is overwritten rather than released, so the next BeginEdit
            // reuses this same instance.
            _copy.Index = 0;
            _copy.Name = Name;
            _copy.Author = string.Empty;
            _copy.Pause = string.Empty;            
        }

        #endregion
    }
}
