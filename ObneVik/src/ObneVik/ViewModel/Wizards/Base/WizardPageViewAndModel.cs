using System;
using System.Collections.Generic;
using System.Windows.Controls;

namespace ObneVik.ViewModel.Wizards.Base
{
	/// <summary>
	/// A wizard page: its view model and its view. A view given as a maker is made the first time it is read, so a
	/// wizard and its page models also run where no view can be made. The view is held as object for the same reason.
	/// </summary>
	public class WizardPageViewAndModel
	{
		private object _view;
		private readonly Func<object> _makeView;

		public WizardPageViewAndModel(UserControl view, DTWizardPageBaseVM model)
		{
			_view = view;
			Model = model;
		}

		public WizardPageViewAndModel(Func<object> makeView, DTWizardPageBaseVM model)
		{
			_makeView = makeView;
			Model = model;
		}

		public DTWizardPageBaseVM Model { get; private set; }

		public UserControl View
		{
			get
			{
				if (_view == null && _makeView != null)
				{
					_view = _makeView();
				}
				UserControl view = (UserControl)_view;
				if (view != null && view.DataContext != Model)
				{
					// The page view works on its page model.
					view.DataContext = Model;
				}
				return view;
			}
		}
	}

	public class WizardPageList : List<WizardPageViewAndModel>
	{
		public WizardPageViewAndModel FindFirstByModel(DTWizardPageBaseVM model)
		{
			return Find(page => page.Model == model);
		}
	}
}
