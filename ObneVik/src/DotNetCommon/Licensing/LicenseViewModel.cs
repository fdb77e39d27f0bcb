using System.Collections.Generic;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using EngineLib;
using JalraLia.NET.Common.Localization;
using JalraLia.NET.Common.Utils;
using JalraLia.NET.Common.Utils.Clases;
using ObneVik.License;
using ObneVik.Utils;

namespace DotNetCommon.Licensing
{
	/// <summary>
	/// The main window's licence page: the licence and the features as the engine reports them. It asks the engine
	/// through BaseAppCore, which holds no WPF type.
	/// </summary>
	public class LicenseViewModel : NotifyPropertyChangedObject
	{
		/// <summary>A feature of the licence. A feature the engine does not list reads as not activated.</summary>
		public class Feature
		{
			public Feature(string id, FeatureLicenseStatus status, int trialDaysLeft)
			{
				Id = id;
				Status = status;
				TrialDaysLeft = trialDaysLeft;
				Description = new Localizable(GetBigName());
			}

			public string Id { get; private set; }
			public FeatureLicenseStatus Status { get; private set; }
			public int TrialDaysLeft { get; private set; }
			public Localizable Description { get; private set; }

			public bool IsActivated => Status == FeatureLicenseStatus.flsPaid || Status == FeatureLicenseStatus.flsTrail;

			public bool CanBeTrial => Status == FeatureLicenseStatus.flsNotActivated && TrialDaysLeft > 0;

			// The feature names are looked up by the feature's id.
			public string GetBigName()
			{
				return DTLocalization.GetString(Id);
			}

			public string BigNameWithTrial => GetBigName();

			public ImageSource Picture => Application.Current?.TryFindResource(Id) as ImageSource;
		}

		private List<Feature> _features = new List<Feature>();
		private LicenseInfo _info;
		private Feature _selectedFeature;

		public List<Feature> Features => _features;

		public LicenseInfo Info => _info;

		/// <summary>The feature the page was opened for (ShowFeatureIntoLicenseWindow, LearnMore).</summary>
		public Feature SelectedFeature
		{
			get { return _selectedFeature; }
			set
			{
				_selectedFeature = value;
				OnPropertyChanged("SelectedFeature");
			}
		}

		public void RefreshLicenseInfo()
		{
			TCheckingResultInfo result;
			BaseAppCore.DaemonEngine.CheckActivation(TCheckType.Regular, out result);
			_info = new LicenseInfo(result);
			OnPropertyChanged("Info");
			EventAggregator.FireLicenseUpdated();
			if (result.NewVersionAvailable != 0)
			{
				EventAggregator.FireUpdateIsAvailable();
			}
		}

		/// <summary>The features as the engine lists them; force asks the engine to check again rather than answer from its last check.</summary>
		public void RefreshFeatures(bool force = false)
		{
			TCheckingResultInfo result;
			BaseAppCore.DaemonEngine.CheckActivation(0, force ? 1 : 0, out result);
			var features = new List<Feature>();
			for (int i = 0; i < result.FeaturesCount; i++)
			{
				FeatureState state = result.FeaturesStates[i];
				features.Add(new Feature(DSUtils.GetStringFromUshortArray(state.pszFeatureId), state.licenseStatus, state.TrialDaysLeft));
			}
			_features = features;
			OnPropertyChanged("Features");
			EventAggregator.FireLicenseStateSavedAndReady();
		}

		public Feature GetFeature(string id)
		{
			return _features.Find(f => f.Id == id) ?? new Feature(id, FeatureLicenseStatus.flsNotActivated, 0);
		}

		private RelayCommand _tryFeatureCommand;
		private RelayCommand _buyFeatureCommand;
		private RelayCommand _showLicenseDialogCommand;

		/// <summary>The selected feature's trial or purchase, as the engine answers it (BaseAppCore.TryFeature / BuyFeature).</summary>
		public ICommand TryFeatureCommand => _tryFeatureCommand ?? (_tryFeatureCommand = new RelayCommand(() => BaseAppCore.TryFeature(SelectedFeature.Id), () => SelectedFeature != null && SelectedFeature.CanBeTrial));

		public ICommand BuyFeatureCommand => _buyFeatureCommand ?? (_buyFeatureCommand = new RelayCommand(() => BaseAppCore.BuyFeature(SelectedFeature.Id), () => SelectedFeature != null && !SelectedFeature.IsActivated));

		/// <summary>The licence wizard at its information page (License.ShowLicenseDialog), whose Activate leads to the serial entry.</summary>
		public ICommand ShowLicenseDialogCommand => _showLicenseDialogCommand ?? (_showLicenseDialogCommand = new RelayCommand(() => BaseAppCore.m_License.ShowLicenseDialog()));
	}

	public static class LicenseUtils
	{
		/// <summary>
		/// A new virtual device is added only while the engine reports the licence in force (a success or a
		/// warning that still lets the program run).
		/// </summary>
		public static bool CheckAddNewDevice()
		{
			TCheckingResultInfo result;
			BaseAppCore.DaemonEngine.CheckActivation(TCheckType.Regular, out result);
			return result.Result == TLicenseCheckingResult.lcrSuccess
				|| result.Result == TLicenseCheckingResult.lcrTrialWarning
				|| result.Result == TLicenseCheckingResult.lcrUncheckedWarning;
		}
	}
}
