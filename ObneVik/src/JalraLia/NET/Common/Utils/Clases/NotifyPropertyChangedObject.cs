/*
 * A base for objects that report property changes; a setter calling OnPropertyChanged() with no
 * argument raises the event with its own property name.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace JalraLia.NET.Common.Utils.Clases
{
    public class NotifyPropertyChangedObject : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
