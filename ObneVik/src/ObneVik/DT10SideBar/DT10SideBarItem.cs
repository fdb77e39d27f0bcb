using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;

namespace ObneVik.DT10SideBar
{
	/// <summary>A sidebar entry with its icon (an application resource; blank while the resource is missing) and its child entries.</summary>
	public class DT10SideBarItem : DT10SideBarItemBase
	{
		private readonly string _iconResourceKey;

		public DT10SideBarItem(int nameTranslationId, ICommand command, string iconResourceKey, string assocatedTypeString,
							   ObservableCollection<DT10SideBarItemChild> children, int index)
			: base(nameTranslationId, assocatedTypeString, command, index)
		{
			_iconResourceKey = iconResourceKey;
			Children = children;
		}

		public ObservableCollection<DT10SideBarItemChild> Children { get; private set; }

		public ImageSource Icon => Application.Current?.TryFindResource(_iconResourceKey) as ImageSource;
	}
}
