/*
 * The bindable state of a catalog node: name, header, expansion, tree and list selection, and list
 * editing. Each of these raises its change notification only when the value actually changes.
 * Remove and Sort act on both of a node's collections together. Sorting reorders in place with
 * Move, so bound views keep the same item objects.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Media;
using JalraLia.NET.Common.Localization;
using JalraLia.NET.Common.Utils.Clases;

namespace ObneVik.ViewModel.ImageCatalog.Base
{
    /// <summary>
    /// One node of a catalog list (image catalog, iSCSI, backup tasks). Children are the node's sub-folders (the tree),
    /// ListChildren everything shown in the list when the node is open.
    /// </summary>
    public abstract class ItemModel : NotifyPropertyChangedObject
    {
        private string _name = "";
        private bool _isExpanded;
        private bool _isSelectedInTree;
        private bool _isSelectedInList;
        private bool _isEditingInList;

        public ItemType itemType;

        public bool IsRoot { get; set; }

        public bool IsTreeItem { get; set; }

        public ItemModel Parent { get; set; }

        public ObservableCollection<ItemModel> Children { get; } = new ObservableCollection<ItemModel>();

        public ObservableCollection<ItemModel> ListChildren { get; } = new ObservableCollection<ItemModel>();

        public virtual string Name
        {
            get { return _name; }
            set
            {
                // Equal values return early so no change is reported. Header is raised as well
                // because by default it is Name.
                if (_name == value) return;
                _name = value;
                OnPropertyChanged("Name");
                OnPropertyChanged("Header");
            }
        }

        /// <summary>The name is the localized string of this id.</summary>
        public int NameTranslationID
        {
            // This property is write-only: setting an id looks up the localized string and stores
            // it through Name, which raises Name and Header.
            set { Name = DTLocalization.GetString(value); }
        }

        public virtual string Header => Name;

        public virtual ImageSource Icon => null;

        public virtual bool IsRefreshing { get; set; }

        public bool IsExpanded
        {
            get { return _isExpanded; }
            set { if (_isExpanded == value) return; _isExpanded = value; OnPropertyChanged("IsExpanded"); }
        }

        public bool IsSelectedInTree
        {
            get { return _isSelectedInTree; }
            set { if (_isSelectedInTree == value) return; _isSelectedInTree = value; OnPropertyChanged("IsSelectedInTree"); }
        }

        public bool IsSelectedInList
        {
            get { return _isSelectedInList; }
            set { if (_isSelectedInList == value) return; _isSelectedInList = value; OnPropertyChanged("IsSelectedInList"); }
        }

        public bool IsEditingInList
        {
            get { return _isEditingInList; }
            set { if (_isEditingInList == value) return; _isEditingInList = value; OnPropertyChanged("IsEditingInList"); }
        }

        public virtual void Remove()
        {
            // The node leaves both of its parent's collections, but its own Parent reference is
            // left as it is. A node without a Parent is not changed.
            Parent?.Children.Remove(this);
            Parent?.ListChildren.Remove(this);
        }

        public virtual void Refresh()
        {
        }

        public void Sort(bool ascending)
        {
            Sort(ascending, null, false);
        }

        /// <summary>
        /// Sorts Children and ListChildren, folders first, by the key (the name when null); recursive also sorts
        /// every sub-folder.
        /// </summary>
        public void Sort(bool ascending, Func<ItemModel, IComparable> key, bool recursive)
        {
            // Without a key, nodes sort by name, and a null name counts as empty.
            Func<ItemModel, IComparable> by = key ?? (item => item.Name ?? "");
            SortCollection(Children, ascending, by);
            SortCollection(ListChildren, ascending, by);
            if (recursive)
            {
                // Only Children (the sub-folders) are descended into. The original key is passed
                // down, so a null key still means a name sort at each level.
                foreach (ItemModel child in Children)
                    child.Sort(ascending, key, true);
            }
        }

        private static void SortCollection(ObservableCollection<ItemModel> items, bool ascending, Func<ItemModel, IComparable> by)
        {
            // Key 0 for tree items puts folders first. OrderBy returns an IOrderedEnumerable,
            // which is why the casts below succeed and ThenBy orders within each group.
            IEnumerable<ItemModel> folders = items.OrderBy(i => i.IsTreeItem ? 0 : 1);
            List<ItemModel> sorted = (ascending ? ((IOrderedEnumerable<ItemModel>)folders).ThenBy(by) : ((IOrderedEnumerable<ItemModel>)folders).ThenByDescending(by)).ToList();
            for (int i = 0; i < sorted.Count; i++)
            {
                // Items before i are already in place, so each Move brings the next sorted item
                // from i or later to index i. For [b, Folder, a] ascending, Folder moves to 0, a
                // moves to 1, and b stays.
                int old = items.IndexOf(sorted[i]);
                if (old != i) items.Move(old, i);
            }
        }
    }
}
