/*
 * A file or folder node of a data project's tree that the view binds to. Each property setter
 * raises its change notification, and Parent and Children link the nodes both ways. The sort
 * methods reorder Children in place and then recurse into sub-folders. FindPathForItem climbs
 * Parent links, so it depends on each child's Parent being the node that holds it in Children.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using EngineLib;
using JalraLia.NET.Common.Utils.Clases;
using ObneVik.ViewModel.Interfaces;

namespace ObneVik.ViewModel
{
    /// <summary>A file or folder of a data project's tree (FSTreeModel), over the engine's node.</summary>
    public class FSItem : NotifyPropertyChangedObject, ISelectable
    {
        private string _fileName;
        private string _size;
        private long _sizeInBytes;
        private bool _bSelected;
        private bool _isMarked;
        private bool _isMarkedAsBoot;
        private bool _isExpanded;
        private bool _isEditing;

        public FSItem(Window ownerWindow, FSTreeModel treeModel)
        {
            TreeModel = treeModel;
        }

        public FSTreeModel TreeModel { get; }

        public ObservableCollection<FSItem> Children { get; } = new ObservableCollection<FSItem>();

        public FSItem Parent { get; set; }

        /// <summary>The items from this one down to item (both included); empty when item is not under this one.</summary>
        public IEnumerable<FSItem> FindPathForItem(FSItem item)
        {
            // The path is built from item upward, with each ancestor inserted at the front. For
            // root > A > B, root.FindPathForItem(B) gives [root, A, B], and FindPathForItem(this)
            // gives [this].
            List<FSItem> path = new List<FSItem>();
            for (FSItem current = item; current != null; current = current.Parent)
            {
                path.Insert(0, current);
                if (current == this)
                {
                    return path;
                }
            }
            // The climb reached the top without meeting this node, or item was null, so item is
            // outside this subtree.
            return new List<FSItem>();
        }

        public INode fsItem { get; set; }

        public bool IsRoot { get; set; }

        public bool isFolder { get; set; }

        public bool IsImported { get; set; }

        public bool IsImportedFromImage { get; set; }

        public string SourceFileName { get; set; }

        public int IndentationLevel { get; set; }

        public string FileName
        {
            get { return _fileName; }
            set { _fileName = value; OnPropertyChanged("FileName"); }
        }

        public string Size
        {
            get { return _size; }
            set { _size = value; OnPropertyChanged("Size"); }
        }

        public long SizeInBytes
        {
            get { return _sizeInBytes; }
            set { _sizeInBytes = value; OnPropertyChanged("SizeInBytes"); }
        }

        public bool bSelected
        {
            get { return _bSelected; }
            set { _bSelected = value; OnPropertyChanged("bSelected"); }
        }

        public bool IsMarked
        {
            get { return _isMarked; }
            set { _isMarked = value; OnPropertyChanged("IsMarked"); }
        }

        public bool IsMarkedAsBoot
        {
            get { return _isMarkedAsBoot; }
            set { _isMarkedAsBoot = value; OnPropertyChanged("IsMarkedAsBoot"); }
        }

        public bool IsExpanded
        {
            get { return _isExpanded; }
            set { _isExpanded = value; OnPropertyChanged("IsExpanded"); }
        }

        public bool IsEditing
        {
            get { return _isEditing; }
            set { _isEditing = value; OnPropertyChanged("IsEditing"); }
        }

        /// <summary>Folders first, then by size; every sub-folder likewise.</summary>
        public void SortBySize(bool isDescending)
        {
            // OrderBy(!isFolder) puts folders (false) before files (true). OrderBy is stable, so
            // items with equal sizes keep their present order.
            Reorder(isDescending ? Children.OrderBy(i => !i.isFolder).ThenByDescending(i => i.SizeInBytes) : Children.OrderBy(i => !i.isFolder).ThenBy(i => i.SizeInBytes));
            // Only folders have children to sort, and the recursion carries the same direction
            // down.
            foreach (FSItem child in Children.Where(i => i.isFolder))
                child.SortBySize(isDescending);
        }

        /// <summary>Folders first, then by name; every sub-folder likewise.</summary>
        public void SortByName(bool isDescending)
        {
            // Names compare with the default string comparer, separately within the folder group
            // and within the file group.
            Reorder(isDescending ? Children.OrderBy(i => !i.isFolder).ThenByDescending(i => i.FileName) : Children.OrderBy(i => !i.isFolder).ThenBy(i => i.FileName));
            foreach (FSItem child in Children.Where(i => i.isFolder))
                child.SortByName(isDescending);
        }

        private void Reorder(IOrderedEnumerable<FSItem> order)
        {
            // The order is materialized first because Children changes as items are moved.
            FSItem[] sorted = order.ToArray();
            for (int i = 0; i < sorted.Length; i++)
            {
                // Each Move puts one item at its final index. Items before i are already placed,
                // so each search finds the item at i or later. For [c, a, b] by name, a moves from
                // 1 to 0 giving [a, c, b], b moves from 2 to 1 giving [a, b, c], and c stays.
                // Moving rather than clearing and re-adding keeps the same item objects in the
                // bound collection.
                int old = Children.IndexOf(sorted[i]);
                if (old != i) Children.Move(old, i);
            }
        }
    }
}
