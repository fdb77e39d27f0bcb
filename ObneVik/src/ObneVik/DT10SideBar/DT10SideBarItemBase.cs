/*
 * Backs one sidebar entry: a localized name, a command to run, an ordering index and an active
 * flag for the view to highlight. The name is built from a translation id, and its own change
 * notifications are relayed as a change of Name.
 */
using System.ComponentModel;
using System.Windows.Input;
using JalraLia.NET.Common.Localization;
using JalraLia.NET.Common.Utils.Clases;
using DotNetCommon.Utils;

namespace ObneVik.DT10SideBar
{
	public class DT10SideBarItemBase : NotifyPropertyChangedObject
	{
		private Localizable _name;
		private string _uid;
		private int _index;
		private bool _isCurrentActiveItem;

		public Localizable Name
		{
			get { return _name; }
		}

		public string Uid
		{
			get { return _uid; }
			set
			{
				if (_uid == value)
					return;
				_uid = value;
				OnPropertyChanged("Uid");
			}
		}

		public int Index
		{
			get { return _index; }
			set
			{
				if (_index == value)
					return;
				_index = value;
				OnPropertyChanged("Index");
			}
		}

		public ICommand Command { get; set; }

		public readonly string AssocatedTypeString;

		public bool IsCurrentActiveItem
		{
			get { return _isCurrentActiveItem; }
			set
			{
				if (_isCurrentActiveItem == value)
					return;
				_isCurrentActiveItem = value;
				OnPropertyChanged("IsCurrentActiveItem");
			}
		}

		public DT10SideBarItemBase(int nameTranslationId, string assocatedTypeString, ICommand command, int index = 0)
		{
			_name = new Localizable(nameTranslationId);

			_name.PropertyChanged += (sender, args) => OnPropertyChanged("Name");

			Command = command;

			Index = index;

			AssocatedTypeString = assocatedTypeString;
			// The translation id also serves as the Uid, so an id of 100 gives "100", and entries
			// built from the same id share a Uid.
			Uid = nameTranslationId.ToString();
		}
	}
}
