using System;
using System.Windows.Media;
using JalraLia.NET.Common.Utils;
using JalraLia.NET.Common.Utils.Clases;

namespace ObneVik.ViewModel.ImageCatalog.Base
{
    public enum ListViewModelType { List, Tree }

    public enum eItemViewType { file, folder }

    /// <summary>
    /// A list the catalog page shows (images, iSCSI servers, backup tasks): its root, the node shown, and the column
    /// sort, which is saved under RegistrySaveKey.
    /// </summary>
    public abstract class ListViewModel : NotifyPropertyChangedObject
    {
        private object _icon;
        private SortBy _sortBy = SortBy.Name;
        private bool _ascending = true;

        protected ListViewModel()
        {
            string saved = RegistryHelper.GetString("GuiNamespace", RegistrySaveKey, "");
            if (saved.Length > 1)
            {
                Enum.TryParse(saved.Substring(1), out _sortBy);
                _ascending = saved[0] == '+';
            }
        }

        public abstract ItemModel ItemsModel { get; }

        public abstract ItemModel ParentItemsModel { get; set; }

        public ImageSource Icon
        {
            get { return _icon as ImageSource; }
            set { _icon = value; OnPropertyChanged("Icon"); }
        }

        public SortBy CurrentSortBy => _sortBy;

        public bool SortAscending => _ascending;

        protected virtual string RegistrySaveKey => GetType().Name + "Sort";

        protected virtual bool IsICList => false;

        public virtual void OnShow()
        {
        }

        public virtual void OnHide()
        {
        }

        /// <summary>Applies the saved sort to the loaded items.</summary>
        public void InitFilteredImageCollection()
        {
            ItemsModel.Sort(_ascending, item => SortKey(item, _sortBy), true);
            OnPropertyChanged("ParentItemsModel");
        }

        /// <summary>Sort by a column header's name ("Name", "Format", "nSize", "ImagePath", ...).</summary>
        public void Sort(string header)
        {
            switch (header)
            {
                case "nSize": Sort(SortBy.Size); break;
                case "ImagePath": Sort(SortBy.Path); break;
                default:
                    SortBy by;
                    if (Enum.TryParse(header, out by)) Sort(by);
                    break;
            }
        }

        /// <summary>The same column again reverses the order; the choice is saved.</summary>
        public void Sort(SortBy sortBy)
        {
            _ascending = sortBy != _sortBy || !_ascending;
            _sortBy = sortBy;
            RegistryHelper.SetString("GuiNamespace", RegistrySaveKey, (_ascending ? "+" : "-") + sortBy);
            InitFilteredImageCollection();
            OnPropertyChanged("CurrentSortBy");
            OnPropertyChanged("SortAscending");
        }

        protected virtual IComparable SortKey(ItemModel item, SortBy sortBy)
        {
            return item.Name ?? "";
        }
    }
}
