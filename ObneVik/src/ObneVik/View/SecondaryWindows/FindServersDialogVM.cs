/*
 * Holds the dialog's IsRefreshing flag. It is false during a scan and true after one, and it
 * raises a change notification only when the value actually differs.
 */
using JalraLia.NET.Common.Utils.Clases;

namespace ObneVik.View.SecondaryWindows
{
    class FindServersDialogVM : NotifyPropertyChangedObject
    {
        public FindServersDialogVM() {}

        private bool _isRefreshing;
        public bool IsRefreshing
        {
            get {
                return _isRefreshing;
            }

            set {
                if (_isRefreshing == value) {
                    return;
                }
                _isRefreshing = value;
                OnPropertyChanged("IsRefreshing");}
        }
    }
}
