/*
 * Holds the descriptive strings of a LUN entry plus a check flag that starts set and reports its
 * changes.
 */
using System;
using ObneVik.ViewModel.ImageCatalog.Items.Base;
using JalraLia.NET.Common.Localization;
using ElriNex;

namespace ObneVik.ViewModel.ImageCatalog.Items
{
    public class LUNItem:ISCSIItem
    {
        public LUNItem()
        {
            _isChecked = true;
        }

        public string Type { get; set; }
        public string Vendor { get; set; }
        public string Model { get; set; }
        public string Revision { get; set; }

        private bool _isChecked;
        public bool IsChecked
        {
            get { return _isChecked; }
            set
            {
                // The early return on an equal value means listeners are notified only on a real
                // change.
                if (value == _isChecked) return;
                _isChecked = value;
                OnPropertyChanged("IsChecked");
            }
        }

    }


}
