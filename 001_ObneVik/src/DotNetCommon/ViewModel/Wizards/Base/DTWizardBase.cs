using JalraLia.NET.Common.Utils.Clases;
using ObneVik.ViewModel.Wizards.Base;

namespace DotNetCommon.ViewModel.Wizards.Base
{
	/// <summary>A wizard as the host and the main window hold it; the wizards bring their pages and steps.</summary>
	public class DTWizardBase : NotifyPropertyChangedObject
	{
		public ProjectType WizardType { get; protected set; }

		/// <summary>False while the wizard may not be closed (an operation runs).</summary>
		public virtual bool CanClose()
		{
			return true;
		}

		/// <summary>Releases what the wizard holds; the host calls it when it drops the wizard.</summary>
		public virtual void Destroy()
		{
		}
	}
}
