/*
 * Adds or inserts a sequence into an ObservableCollection one item at a time, so each item raises
 * its own change notification.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace JalraLia.NET.Common.Extensions
{
	public static class ObservableCollectionExtensions
	{
		public static void AddRange<T>(this ObservableCollection<T> collection, IEnumerable<T> items)
		{
			foreach (T item in items)
				collection.Add(item);
		}

		/// <summary>Inserts the items in their order, the first at index.</summary>
		public static void InsertRange<T>(this ObservableCollection<T> collection, int index, IEnumerable<T> items)
		{
			// The index grows after each insert, so the items keep their order: inserting a, b at
			// 2 puts a at 2 and b at 3.
			foreach (T item in items)
				collection.Insert(index++, item);
		}
	}
}
