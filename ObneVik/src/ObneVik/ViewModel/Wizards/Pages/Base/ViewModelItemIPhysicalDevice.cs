using DotNetCommon.ViewModel.Base;
using EngineLib;

namespace ObneVik.ViewModel.Wizards.Pages.Base
{
	/// <summary>A disc device offered in a page's device list, with its name.</summary>
	public class ViewModelItemIPhysicalDevice : ViewModelItem<IPhysicalDevice>
	{
		public ViewModelItemIPhysicalDevice(string name, IPhysicalDevice device) : base(name, device)
		{
		}

		public ViewModelItemIPhysicalDevice(int translationId, IPhysicalDevice device) : base(translationId, device)
		{
		}
	}
}
