/*
 * FilteredWizard pairs a ProjectType with a wizard host and exposes a localized name, a
 * description and one launch command, so a list of such items can be bound to. When the command
 * runs, it calls an optional caller-supplied action if one is set. Otherwise it activates the
 * matching wizard on the host and tells that wizard's current page it is being shown. The two
 * converters are XAML markup extensions that turn a bound value into an ImageSource from the
 * application's resources. Each converter hands every XAML use the same cached instance.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Markup;
using System.Windows.Media;
using JalraLia.NET.Common.Localization;
using JalraLia.NET.Common.Utils.Clases;
using JalraLia.NET.Common.ViewModel.BindableBase;
using DotNetCommon.Utils;
using DotNetCommon.ViewModel.Wizards.Base;
using ObneVik.Utils;
using ObneVik.ViewModel.Wizards.Base;

namespace ObneVik.MainWindow
{
    public class FilteredWizard:ZBindableBase
    {
        /// <summary>
        /// Name and description come from EngineHelper lookups keyed by the project type.
        /// CustomAction is left null here, so launching always goes through the wizard host.
        /// </summary>
        public FilteredWizard(ProjectType projectType, DTLiteUltraWizardHost wizardHost)
        {
            _projectType = projectType;
            _wizardHost = wizardHost;
            WizardName = new Localizable(EngineHelper.GetWizardTabNameStrigConstByWizardType(projectType));
            WizardDescription = new Localizable(EngineHelper.GetWizardPageNameStrigConstByWizardType(projectType));
        }

        /// <summary>
        /// The caller supplies the texts and the optional action. A non-null action replaces wizard
        /// activation entirely, while a null action makes launching behave as it does for the first
        /// constructor.
        /// </summary>
        public FilteredWizard(ProjectType projectType, DTLiteUltraWizardHost wizardHost, Localizable name, Localizable description, Action action)
        {
            _projectType = projectType;
            _wizardHost = wizardHost;
            WizardName = name;
            WizardDescription = description;
            CustomAction = action;
        }

        private ProjectType _projectType;
        /// <summary>
        /// This field stays null until LaunchCommand is first read. After that, the same command
        /// object is reused.
        /// </summary>
        private RelayCommand _launchCommand;
        private DTLiteUltraWizardHost _wizardHost;



        public Localizable WizardName  { get; set; }

        public Localizable WizardDescription { get; set; }

        public ProjectType ProjectType
        {
            get { return _projectType; }
        }

        /// <summary>
        /// Every read returns the same RelayCommand instance, so all bindings share one command.
        /// </summary>
        public ICommand LaunchCommand
        {
            get
            {
                if (_launchCommand == null)
                {
                    // The lambda reads fields at execution time, not when the command is created.
                    _launchCommand = new RelayCommand((() =>
                                                        {
                                                            // CustomAction is checked on each execution.
                                                            // Assigning the public field after the command
                                                            // already exists still changes what the next launch
                                                            // does.
                                                            if (CustomAction != null)
                                                            {
                                                                CustomAction.Invoke();
                                                                // The early return keeps a custom action from also
                                                                // activating a host wizard.
                                                                return;
                                                            }

                                                            // Activation must come first, because the next line
                                                            // reads CurrentWizard, which refers to the wizard
                                                            // for this project type only after ActivateWizard
                                                            // has run.
                                                            _wizardHost.ActivateWizard(_projectType);
                                                            // OnShowPage is called on the model of the activated
                                                            // wizard's current page, so that page starts with
                                                            // the wizard.
                                                            _wizardHost.CurrentWizard.CurrentPage.Model.OnShowPage();
                                                        }));
                }
                return _launchCommand;
            }
        }
        /// <summary>
        /// This is a public field rather than a property, so it can be set or cleared at any time,
        /// and the launch command picks up whatever value it holds at execution time.
        /// </summary>
        public Action CustomAction;
    }

    [MarkupExtensionReturnType(typeof(IValueConverter))]
    public class FilterIconConverter:MarkupExtension, IValueConverter
    {
        /// <summary>
        /// A single static instance is shared by every XAML place that uses this extension.
        /// </summary>
        private static FilterIconConverter _converter = null;

        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            // The first call creates and stores the converter, and later calls return the stored
            // object. XAML therefore receives the converter itself as the value.
            return _converter ?? (_converter = new FilterIconConverter());
        }

        public object Convert(object o, Type type, object parameter, CultureInfo culture)
        {
            // The input value is ignored, and the same sidebar resource is returned for every
            // item. TryFindResource yields null for a missing key, and the cast yields null for a
            // resource that is not an ImageSource, so the binding then receives null.
            return (Application.Current.TryFindResource("ICSideBarAll")) as ImageSource;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }

    [MarkupExtensionReturnType(typeof(IValueConverter))]
    public class WizardIconConverter : MarkupExtension, IValueConverter
    {
        /// <summary>
        /// This is the same single-instance caching as FilterIconConverter, kept separately for
        /// this converter type.
        /// </summary>
        private static WizardIconConverter _converter = null;

        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            return _converter ?? (_converter = new WizardIconConverter());
        }

        public object Convert(object o, Type type, object parameter, CultureInfo culture)
        {
            // Inputs that are not a ProjectType, including null, skip the switch and end at the
            // final return of null.
            if (o is ProjectType)
            {
                // Each case maps one project type to one resource key, and some types share a key.
                // For example, CreateAudioLockWizard and CreateAudioImageWizard both resolve to
                // "IcoWizardAudioImage", and CreateDataLockWizard and CreateDataImageWizard both
                // resolve to "IcoWizardDataImage". A missing key or a resource that is not an
                // image produces null, as in the filter converter.
                switch ((ProjectType)o)
                {
                    case ProjectType.AddTrueCryptWizard:
                        return (Application.Current.TryFindResource("IcoWizardAddTrueCrypt")) as ImageSource;
                    case ProjectType.AddVHDImageWizard:
                        return (Application.Current.TryFindResource("IcoWizardAddVHD")) as ImageSource;
                    case ProjectType.AddWriteableOverlayWizard:
                        return (Application.Current.TryFindResource("IcoWizardCreateWritable")) as ImageSource;
                    case ProjectType.BootDiskVirtualizationWizard:
                        return (Application.Current.TryFindResource("IcoWizardCreateRAM")) as ImageSource;
                    case ProjectType.BurnAudioWizard:
                        return (Application.Current.TryFindResource("IcoWizardBurnAudio")) as ImageSource;
                    case ProjectType.BurnImageWizard:
                        return (Application.Current.TryFindResource("IcoWizardBurnImage")) as ImageSource;
                    case ProjectType.BurnUserDataWizard:
                        return (Application.Current.TryFindResource("IcoWizardBurnData")) as ImageSource;
                    case ProjectType.ConvertImageWizard:
                        return (Application.Current.TryFindResource("IcoWizardConvertImage")) as ImageSource;
                    case ProjectType.CopyDiskWizard:
                        return (Application.Current.TryFindResource("IcoWizardCopy")) as ImageSource;
                    case ProjectType.CreateAudioImageWizard:
                        return (Application.Current.TryFindResource("IcoWizardAudioImage")) as ImageSource;
                    case ProjectType.CreateAudioLockWizard:
                        return (Application.Current.TryFindResource("IcoWizardAudioImage")) as ImageSource;
                    case ProjectType.CreateBootableUSBWizard:
                        return (Application.Current.TryFindResource("IcoWizardBootableUSB")) as ImageSource;
                    case ProjectType.CreateDataImageWizard:
                        return (Application.Current.TryFindResource("IcoWizardDataImage")) as ImageSource;
                    case ProjectType.CreateDataLockWizard:
                        return (Application.Current.TryFindResource("IcoWizardDataImage")) as ImageSource;
                    case ProjectType.CreateTaskFromExistWizard:
                        return (Application.Current.TryFindResource("IcoWizardBackupTask")) as ImageSource;
                    case ProjectType.EraseDiscWizard:
                        return (Application.Current.TryFindResource("IcoWizardEraseDisc")) as ImageSource;
                    case ProjectType.GrabDiskWizard:
                        return (Application.Current.TryFindResource("IcoWizardGrabDisc")) as ImageSource;
                    case ProjectType.LockUSBDiskWizard:
                        return (Application.Current.TryFindResource("IcoWizardProtectUSB")) as ImageSource;
                    case ProjectType.GrabCreateBootableUSBWizard:
                        return (Application.Current.TryFindResource("IcoWizardGrabFormatUSB")) as ImageSource;
                    case ProjectType.RestoreTasksWizard:
                        return (Application.Current.TryFindResource("IcoWizardBackupTasks")) as ImageSource;
                    case ProjectType.IndexImageWizard:
                        return (Application.Current.TryFindResource("IcoWizardImageCatalog")) as ImageSource;
                    case ProjectType.MountImageWizard:
                        return (Application.Current.TryFindResource("IcoWizardMountImage")) as ImageSource;
                    case ProjectType.MountVHDImageWizard:
                        return (Application.Current.TryFindResource("IcoWizardMountVHD")) as ImageSource;
                    case ProjectType.PreferencesGeneralWizard:
                        return (Application.Current.TryFindResource("IcoWizardPreferencesGeneral")) as ImageSource;
                    case ProjectType.PreferencesConfirmationWizard:
                        return (Application.Current.TryFindResource("IcoWizardPreferencesConfirmation")) as ImageSource;
                    case ProjectType.PreferencesConnectionWizard:
                        return (Application.Current.TryFindResource("IcoWizardPreferencesConnection")) as ImageSource;
                    case ProjectType.PreferencesHookWizard:
                        return (Application.Current.TryFindResource("IcoWizardPreferencesCatch")) as ImageSource;
                    case ProjectType.PreferencesServerWizard:
                        return (Application.Current.TryFindResource("IcoWizardPreferencesMail")) as ImageSource;
                    case ProjectType.PreferencesSystemWizard:
                        return (Application.Current.TryFindResource("IcoWizardPreferencesIntegration")) as ImageSource;
                    case ProjectType.PreferencesTaskWizard:
                        return (Application.Current.TryFindResource("IcoWizardPreferencesFolders")) as ImageSource;
                    // Project types without a case here fall through to null, so their binding
                    // gets no icon.
                    default:
                        break;
                }
            }
            return null;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
