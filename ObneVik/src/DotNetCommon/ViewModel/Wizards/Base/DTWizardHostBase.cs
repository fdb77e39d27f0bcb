using System.Collections.Generic;
using JalraLia.NET.Common.Utils.Clases;
using ObneVik.Utils;
using ObneVik.ViewModel.Wizards.Base;

namespace DotNetCommon.ViewModel.Wizards.Base
{
	/// <summary>
	/// Holds the open wizards, one per ProjectType, and the current one. Which wizard a ProjectType makes is the
	/// program host's knowledge (CreateWizard); this base knows none.
	/// </summary>
	public class DTWizardHostBase : NotifyPropertyChangedObject
	{
		protected Dictionary<ProjectType, DTWizardBase> _wizards;
		private DTWizardBase _currentWizard;

		public DTWizardHostBase()
		{
			CreateWizards();
		}

		public Dictionary<ProjectType, DTWizardBase> Wizards => _wizards;

		public DTWizardBase CurrentWizard
		{
			get { return _currentWizard; }
			set
			{
				if (_currentWizard == value)
				{
					return;
				}
				_currentWizard = value;
				OnPropertyChanged("CurrentWizard");
			}
		}

		public object CurrentWizardCatalog { get; set; }

		protected virtual void CreateWizards()
		{
			_wizards = new Dictionary<ProjectType, DTWizardBase>();
		}

		/// <summary>Makes a new wizard of the type; false (and null) when this host has none for it.</summary>
		public virtual bool CreateWizard(ProjectType type, out DTWizardBase wizard)
		{
			wizard = null;
			return false;
		}

		public DTWizardBase GetCurrentOrCreateNewWizard(ProjectType type)
		{
			DTWizardBase wizard;
			if (!_wizards.TryGetValue(type, out wizard) && CreateWizard(type, out wizard))
			{
				_wizards[type] = wizard;
			}
			return wizard;
		}

		/// <summary>False when this host has no wizard of the type.</summary>
		public bool ActivateWizard(ProjectType type)
		{
			DTWizardBase wizard = GetCurrentOrCreateNewWizard(type);
			if (wizard == null)
			{
				return false;
			}
			ActivateWizard(wizard);
			return true;
		}

		/// <summary>
		/// Makes the wizard the current one and shows its panel. The change is announced first: a wizard of another
		/// sidebar section moves the sidebar to that section's catalog, which drops the wizard current until then.
		/// </summary>
		public void ActivateWizard(DTWizardBase wizard)
		{
			EventAggregator.FireWizardChanged(wizard.WizardType.ToString());
			_wizards[wizard.WizardType] = wizard;
			CurrentWizard = wizard;
			EventAggregator.FireShowWizardPanel();
		}

		public void DestroyWizard(DTWizardBase wizard)
		{
			_wizards.Remove(wizard.WizardType);
			if (CurrentWizard == wizard)
			{
				CurrentWizard = null;
			}
			wizard.Destroy();
		}

		public void DestroyCurrentWizard()
		{
			if (CurrentWizard != null)
			{
				DestroyWizard(CurrentWizard);
			}
		}
	}
}
