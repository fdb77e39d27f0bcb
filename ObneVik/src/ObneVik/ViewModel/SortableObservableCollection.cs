/*
 * Extends ObservableCollection with an in-place quicksort, a bulk add and an optional
 * insert-in-order mode. During a sort or bulk add a flag silences CollectionChanged, and a single
 * Reset follows instead of one event per item. In the ordered mode, built from a SortDescription,
 * each insert ignores the requested index and scans for the place given by the named property,
 * read by reflection.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;

namespace ObneVik.ViewModel
{
    public class SortableObservableCollection<T> : ObservableCollection<T> 
    {
        private bool _suppressNotification = false;
        private readonly SortDescription _sortDescription;

        /// <summary>
        /// Leaves the sort description empty, so PropertyName is null and inserts keep their index
        /// even if AutoSortEnabled is set.
        /// </summary>
        public SortableObservableCollection()
        {
        }

        /// <summary>
        /// Holds the items ordered by the described property; while AutoSortEnabled, an added item
        /// goes to its place in that order.
        /// </summary>
        public SortableObservableCollection(SortDescription sortDescription, IEnumerable<T> items)
        {
            _sortDescription = sortDescription;
            AutoSortEnabled = true;
            AddRange(items);
        }

        public bool AutoSortEnabled { get; set; }

        protected override void InsertItem(int index, T item)
        {
            if (AutoSortEnabled && _sortDescription.PropertyName != null)
            {
                // Scans past every key that sorts before or equal to the new one, so equal keys
                // keep insertion order. Example: ascending keys 1,3,3,5 and a new 3 stop at index
                // 3. Comparer.Default needs comparable keys, and a null key sorts first when
                // ascending.
                int sign = _sortDescription.Direction == ListSortDirection.Ascending ? 1 : -1;
                index = 0;
                while (index < Count && sign * Comparer.Default.Compare(SortKey(this[index]), SortKey(item)) <= 0)
                    index++;
            }
            base.InsertItem(index, item);
        }

        /// <summary>
        /// Looks up the property on the runtime type each time; a null item or a missing property
        /// gives a null key.
        /// </summary>
        private object SortKey(T item)
        {
            return item == null ? null : item.GetType().GetProperty(_sortDescription.PropertyName)?.GetValue(item);
        }

        /// <summary>
        /// Only CollectionChanged is held back; the base class still raises its property change
        /// events.
        /// </summary>
        protected override void OnCollectionChanged(NotifyCollectionChangedEventArgs e)
        {
            if (!_suppressNotification)
                base.OnCollectionChanged(e);
        }

        /// <summary>
        /// Each Add goes through InsertItem, so auto-sort places every item; one Reset follows even
        /// for an empty sequence, and none for null.
        /// </summary>
        public void AddRange(IEnumerable<T> list)
        {
            if (list == null)
                return;

            _suppressNotification = true;

            foreach (T item in list)
            {
                Add(item);
            }
            _suppressNotification = false;
            OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
        }

        #region sorting code

        /// <summary>
        /// Reorders in place through indexer swaps, which do not pass through InsertItem; an empty
        /// collection raises nothing.
        /// </summary>
        public void Sort(Comparison<T> comparison)
        {
            if (this.Count > 0)
            {
                _suppressNotification = true;
                Quicksort(comparison);
                _suppressNotification = false;
                OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
            }
        }

        private void Quicksort(Comparison<T> comparison)
        {
            Quicksort(comparison, 0, this.Count - 1);
        }
        /// <summary>
        /// Partitions around the middle element and is not stable. Trace 3,1,2: pivot 1 swaps
        /// positions 0 and 1 to give 1,3,2, then the right part 3,2 with pivot 3 swaps to give
        /// 1,2,3.
        /// </summary>
        private void Quicksort(Comparison<T> comparison, int left, int right)
        {
            var i = left;
            var j = right;
            var pivot = this[(left + right) / 2];

            while (i <= j)
            {
                while (comparison(this[i], pivot) < 0)
                {
                    i++;
                }

                while (comparison(this[j], pivot) > 0)
                {
                    j--;
                }

                if (i <= j)
                {
                    // Swap
                    if (i < j)
                    {
                        var tmp = this[i];
                        this[i] = this[j];
                        this[j] = tmp;
                    }

                    i++;
                    j--;
                }
            }

            // Recursive calls
            if (left < j)
            {
                Quicksort(comparison, left, j);
            }

            if (i < right)
            {
                Quicksort(comparison, i, right);
            }
        }

        #endregion
    }
}
