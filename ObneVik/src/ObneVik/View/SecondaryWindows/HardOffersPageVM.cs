/*
 * HardOffer exposes one feature, identified by its Id GUID, for display. Title, Description and
 * Icon are looked up through GetFeatureByGUID on every read and are null when no feature matches;
 * their setters ignore the value. The margin field feeds CalcMargin, and StartTrialCommand starts
 * the trial for Id. HardOffersPageVM holds the offers for binding and notifies only when a
 * different collection instance is assigned.
 */
using System.Collections.ObjectModel;
using System.Windows.Input;
using System.Windows.Media;
using JalraLia.NET.Common.Utils.Clases;
using ObneVik.ViewModel.ImageCatalog.Items;
using DotNetCommon;

namespace ObneVik.View.SecondaryWindows
{
    public class HardOffer : NotifyPropertyChangedObject
    {
        /// <summary>
        /// A plain field with no change notification, so it must be set before the offer is bound.
        /// The default is 5.
        /// </summary>
        public int margin;
        public HardOffer()
        {
            margin = 5;
        }

        public string Id { get; set; }

        public string Title {
            get { return DotNetCommon.BaseAppCore.GetFeatureByGUID(Id)?.BigNameWithTrial; }
            set { }
        }
        public string Description {
            get
            {
                return DotNetCommon.BaseAppCore.GetFeatureByGUID(Id)?.Description.Value;
            }
            set { }
        }

        public ImageSource Icon {
            get { return DotNetCommon.BaseAppCore.GetFeatureByGUID(Id)?.Picture; }
            set {}
        }


        private RelayCommand _startTrialCommand;
        public ICommand StartTrialCommand
        {
            // The command is created on first read and reused afterwards.
            get { return _startTrialCommand ?? (_startTrialCommand = new RelayCommand(OnStartTrialCommand)); }
        }

        protected void OnStartTrialCommand()
        {
            BaseApp.StartTryFeature(Id);
        }
        // Space between cells varry accroding to rows count
        public System.Windows.Thickness CalcMargin {
            // Top and bottom get the same spacing; a margin of 15 gives Thickness(0, 15, 0, 15).
            get { return new System.Windows.Thickness(0, margin, 0, margin); }
        }

        public override string ToString()
        {
            // Produces "Title. Description"; each part is empty when no feature matches Id.
            return string.Format("{0}. {1}", Title, Description);
        }
    }

    class HardOffersPageVM : NotifyPropertyChangedObject
    {
        protected ObservableCollection<HardOffer> _hardOffers = new ObservableCollection<HardOffer>();
        public HardOffersPageVM()
        {
        }

        public ObservableCollection<HardOffer> HardOffers
        {
            get
            {
                return _hardOffers;
            }

            set
            {
                // Assigning the same instance again raises nothing, while a different collection
                // with identical contents still notifies.
                if (ReferenceEquals(_hardOffers, value))
                {
                    return;
                }

                _hardOffers = value;
                OnPropertyChanged("HardOffers");
            }
        }
    }
}
