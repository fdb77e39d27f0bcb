/*
 * Serves as the shared base for the preference pages: a bindable item with a localized name, two
 * icons and a selected flag, plus an error block of two Localizable texts with derived
 * visibilities. Subclasses supply InitValues, IsAnyOptionChanged and Apply(bool); IsOptionChanged
 * simply asks the subclass each time it is read. Every property-change notification except
 * IsItemSelected also raises OptionChanged, so an owner that subscribes learns of any edit. The
 * error text and description are chained: changing the text's TranslationId clears the
 * description.
 */
#region Using

using System.ComponentModel;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using JalraLia.NET.Common.Localization;
using JalraLia.NET.Common.Utils.Clases;

#endregion

namespace ObneVik.Preferences.ViewModel.Base
{
    public abstract class PreferencesBasePage : NotifyPropertyChangedObject
    {
        #region ReadonlyProperties

        /// <summary>
        /// Compares current values with those last loaded or saved; IsOptionChanged reads it on
        /// every get, with no caching.
        /// </summary>
        protected abstract bool IsAnyOptionChanged();

        /// <summary>
        /// Loads the page's values from storage; subclasses call it themselves, as neither base
        /// constructor does.
        /// </summary>
        protected abstract void InitValues();

        public bool IsOptionChanged { get { return IsAnyOptionChanged();} }


        /// <summary>
        /// When throwErrorMessages is false, a subclass is expected to fail without showing message
        /// boxes, as ProxyPage does.
        /// </summary>
        public abstract void Apply(bool throwErrorMessages);


        #endregion

        #region Fields

        private Localizable _nameBinding;
        private ImageSource _icon;
        private ImageSource _iconActive;
        private bool _isItemSeleted;
        private bool _requiresAdminRights;
        private RelayCommand _additionalCommand;
        private Localizable _errorText;
        private Localizable _errorDescription;

        #endregion Fields

      

        #region Constructors
        
        public PreferencesBasePage()
        {
            InitLocalizableErrorProperties();
        }

        /// <summary>
        /// The icon name is a resource key; its active variant is the same key with "Active"
        /// appended, e.g. "PrefProxy" and "PrefProxyActive". A missing resource leaves the icon
        /// null.
        /// </summary>
        public PreferencesBasePage(string icon, Localizable nameBinding)
            : this()
        {
            _icon = Application.Current.MainWindow.TryFindResource(icon) as ImageSource;
            _iconActive = Application.Current.MainWindow.TryFindResource(icon + "Active") as ImageSource;
            _nameBinding = nameBinding;

            // Re-raising as "Name" lets a binding to Name refresh when the localized text changes;
            // through the override below this also raises OptionChanged.
            _nameBinding.PropertyChanged += (sender, args) =>
                OnPropertyChanged("Name");
        }

        #endregion Constructors

        #region Readonly properties

        public bool IsItemSelected
        {
            get
            {
                return _isItemSeleted;
            }
            set
            {
                if (_isItemSeleted == value) return;

                _isItemSeleted = value;
                OnPropertyChanged("IsItemSelected");
            }
        }
        public Localizable Name
        {
            get
            {
                return _nameBinding;
            }
        }
        public ImageSource Icon
        {
            get
            {
                return _icon;
            }
        }
        public ImageSource IconActive
        {
            get
            {
                return _iconActive;
            }
        }

        public bool RequiresAdminRights
        {
            get
            {
                return _requiresAdminRights;
            }
            set
            {
                if (_requiresAdminRights == value)
                    return;
                _requiresAdminRights = value;
                OnPropertyChanged("RequiresAdminRights");
            }
        }

        public ICommand AdditionalCommand
        {
            get
            {
                // Created lazily on first read, so the two virtual methods are bound once and
                // later overrides are used through virtual dispatch.
                return _additionalCommand ?? (_additionalCommand = new RelayCommand(OnAdditionalCommand, CanExecuteAdditionalCommand));
            }
        }

        /// <summary>
        /// With this default the command stays disabled unless a subclass overrides it.
        /// </summary>
        protected virtual bool CanExecuteAdditionalCommand()
        {
            return false;
        }
        protected virtual void OnAdditionalCommand()
        {

        }

        public Localizable AdditionalCommandText { get; }

        public bool IsAdditionalCommandExist
        {
            get
            {
                return false;
            }
        }

        #endregion

        #region Overrides

        #region Base Overrides
        /// <summary>
        /// Every notification except IsItemSelected counts as an option change, including Name and
        /// error-text notifications, so OptionChanged can fire without any setting being edited.
        /// </summary>
        protected override void OnPropertyChanged(string propertyName)
        {
            if (propertyName != "IsItemSelected")
            {
                FireOptionChanged();
            }
            base.OnPropertyChanged(propertyName);
        }
        #endregion Base Overrides

        #endregion Overrides

        #region Events


        public delegate void OptionChangedDelegate();
        public event OptionChangedDelegate OptionChanged;


        protected void FireOptionChanged()
        {
            if (OptionChanged != null)
                OptionChanged();
        }
        #endregion Events

        /// <summary>
        /// Resetting ErrorText to translation 0 also clears ErrorDescription and hides the error
        /// visuals through the handler below.
        /// </summary>
        public virtual bool CanApply()
        {
            ErrorText.TranslationId = 0;
            return true;
        }
        public virtual void Apply()
        {
            Apply(true);
        }
        #region Error Properties

        private void InitLocalizableErrorProperties()
        {
            _errorText = new Localizable();
            _errorText.PropertyChanged += (sender, args) =>
            {
                // Changing the text clears the description, so a description must be set after its
                // text or it is wiped.
                if (args.PropertyName == "TranslationId")
                    ErrorDescription.TranslationId = 0;
                OnPropertyChanged("ErrorText");
                OnPropertyChanged("ErrorTextVisibility");
                OnPropertyChanged("ErrorTextInvertedVisibility");
                OnPropertyChanged("ErrorIcoVisibility");
            };

            _errorDescription = new Localizable();
            _errorDescription.PropertyChanged += (sender, args) =>
            {
                OnPropertyChanged("ErrorDescription");
                OnPropertyChanged("ErrorDescriptionVisibility");
            };
        }

        /// <summary>
        /// Starts as Warning, so IcoErrorBlock shows the warning icon until a subclass picks
        /// another image.
        /// </summary>
        private MessageBoxImage _errorMessageImage = MessageBoxImage.Warning;
        private Brush _errorTextColor = Brushes.Red;

        public ImageSource IcoErrorBlock
        {
            get
            {
                // MessageBoxImage.Hand and Stop share Error's value and take that branch; None
                // falls to default and gives no icon.
                switch (ErrorMessageImage)
                {
                    case MessageBoxImage.Information:
                        return Application.Current.TryFindResource("IcoInformation") as ImageSource;
                    case MessageBoxImage.Error:
                        return Application.Current.TryFindResource("IcoError") as ImageSource;
                    case MessageBoxImage.Warning:
                        return Application.Current.TryFindResource("IcoWarning") as ImageSource;
                    case MessageBoxImage.Question:
                        return Application.Current.TryFindResource("IcoQuestion") as ImageSource;
                    default:
                        return null;
                }
            }
        }
        public MessageBoxImage ErrorMessageImage
        {
            get { return _errorMessageImage; }
            set
            {
                if (_errorMessageImage == value)
                    return;
                _errorMessageImage = value;
                OnPropertyChanged("ErrorMessageImage");
                OnPropertyChanged("IcoErrorBlock");
            }
        }
        public Visibility ErrorIcoVisibility
        {
            get
            {
                // Hidden keeps the icon's layout space when there is no error, while the text
                // visibilities below collapse it.
                return ErrorText.TranslationId == 0 ? Visibility.Hidden : Visibility.Visible;
            }
        }
        public Localizable ErrorText
        {
            get
            {
                return _errorText;
            }
        }
        public Visibility ErrorTextVisibility
        {
            get
            {
                return ErrorText.TranslationId == 0 ? Visibility.Collapsed : Visibility.Visible;
            }
        }
        public Visibility ErrorTextInvertedVisibility
        {
            get
            {
                // Shows content only when no error text is set, the opposite of
                // ErrorTextVisibility.
                return ErrorText.TranslationId == 0 ? Visibility.Visible : Visibility.Collapsed;
            }
        }
        public Localizable ErrorDescription
        {
            get { return _errorDescription; }
        }
        public Visibility ErrorDescriptionVisibility
        {
            get
            {
                return ErrorDescription.TranslationId == 0 ? Visibility.Collapsed : Visibility.Visible;
            }
        }
        #endregion Error Properties
    }
}
