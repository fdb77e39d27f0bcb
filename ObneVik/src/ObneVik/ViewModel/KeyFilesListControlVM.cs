using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace ObneVik.ViewModel
{
	/// <summary>
	/// The key files list: the paths added, and the ones selected, which RemoveItem takes away.
	/// </summary>
	public class KeyFilesListControlVM
	{
		private List<string> _selected = new List<string>();

		public ObservableCollection<string> KeyFilesItemsControlCollection { get; } = new ObservableCollection<string>();

		public void Select(IList items)
		{
			_selected = items.Cast<string>().ToList();
		}

		public void DeSelectAll()
		{
			_selected.Clear();
		}

		public void RemoveItem()
		{
			foreach (string item in _selected)
				KeyFilesItemsControlCollection.Remove(item);
			_selected.Clear();
		}
	}
}
