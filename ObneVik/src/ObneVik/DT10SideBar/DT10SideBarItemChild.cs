/*
 * Sidebar child entry that marks itself active whenever the wizard change event reports a type
 * string equal to its own.
 */
using System.Windows.Input;
using ObneVik.Utils;

namespace ObneVik.DT10SideBar
{
	public class DT10SideBarItemChild : DT10SideBarItemBase
	{
		public DT10SideBarItemChild(int nameTranslationId, ICommand command,
									string assocatedTypeString = " ") :
			base(nameTranslationId, assocatedTypeString, command)
		{
			// The default " " passes this check; only an explicit null skips the subscription.
			if (AssocatedTypeString != null)
			{
				EventAggregator.OnWizardChanged += (string type) =>
													{
														IsCurrentActiveItem = AssocatedTypeString == type;
													};
			}
		}
	}
}
