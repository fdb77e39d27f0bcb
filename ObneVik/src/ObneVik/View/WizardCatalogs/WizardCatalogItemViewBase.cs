/*
 * Base control for wizard catalog entries that decides whether an entry's feature is activated.
 * Setting WizardCatalogType runs OnWizardCatalogTypeChanged, which chooses a license check from
 * the catalog type and the current ProjectType and writes the result to IsFeatureActivated. For
 * gated entries it also subscribes to EventAggregator.OnLicenseStateSavedAndReady, so the same
 * check reruns after the license state is saved. ProjectType has no change callback, so it should
 * be set before WizardCatalogType; otherwise the branch is chosen from its earlier value.
 */
using System.Windows;
using System.Windows.Controls;
using DotNetCommon;
using DotNetCommon.Utils;
using DotNetCommon.ViewModel.Wizards.Base;
using ObneVik.Utils;
using ObneVik.ViewModel.Wizards.Base;

namespace ObneVik.View.WizardCatalogs
{
    public class WizardCatalogItemViewBase : UserControl
    {
        #region Dependency properties 

        /// <summary>
        /// Defaults to WizardUndefined, which the callback treats as activated; WPF calls the
        /// callback only when the effective value actually changes.
        /// </summary>
        public static readonly DependencyProperty WizardCatalogTypeProperty =
            DependencyProperty.Register("WizardCatalogType", typeof(WizardCatalogType), typeof(WizardCatalogItemViewBase),
            new PropertyMetadata(WizardCatalogType.WizardUndefined, OnWizardCatalogTypeChanged));
        /// <summary>
        /// Registered with empty metadata, so it defaults to the enum's zero value, and changing it
        /// never reruns the activation check by itself.
        /// </summary>
        public static readonly DependencyProperty ProjectTypeProperty =
            DependencyProperty.Register("ProjectType", typeof(ProjectType), typeof(WizardCatalogItemViewBase),
            new PropertyMetadata());

        /// <summary>
        /// Defaults to true, so an entry whose catalog type is never set reads as activated.
        /// </summary>
        public static readonly DependencyProperty IsFeatureActivatedProperty =
            DependencyProperty.Register("IsFeatureActivated", typeof(bool), typeof(WizardCatalogItemViewBase),
            new PropertyMetadata(true));

        #endregion

        #region Properties

        public WizardCatalogType WizardCatalogType
        {
            get { return (WizardCatalogType)GetValue(WizardCatalogTypeProperty); }
            set { SetValue(WizardCatalogTypeProperty, value); }
        }
        public ProjectType ProjectType
        {
            get { return (ProjectType)GetValue(ProjectTypeProperty); }
            set { SetValue(ProjectTypeProperty, value); }
        }
        public bool IsFeatureActivated
        {
            get { return (bool) GetValue(IsFeatureActivatedProperty); }
            set { SetValue(IsFeatureActivatedProperty, value); }
        }

        #endregion

        private static void OnWizardCatalogTypeChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var control = (WizardCatalogItemViewBase)d;
            if (control.WizardCatalogType != WizardCatalogType.WizardUndefined)
            {
                // In the Virtual catalog only ConvertDiskImage is license-gated; any other project
                // type is reported as activated without a license lookup.
                if (control.WizardCatalogType == WizardCatalogType.Virtual)
                {
                    switch (control.ProjectType)
                    {
                        //Not free features
                        case ProjectType.ConvertDiskImage:
                            {
                                // The handler reads control.ProjectType when the event fires, so
                                // it uses the project type current at that moment, not necessarily
                                // the one that chose this branch.
                                EventAggregator.OnLicenseStateSavedAndReady += () =>
                                {
                                    control.IsFeatureActivated = BaseApp.IsFeatureActivated(BaseApp.GetFeatureGUID(control.ProjectType));
                                };
                                control.IsFeatureActivated = BaseApp.IsFeatureActivated(BaseApp.GetFeatureGUID(control.ProjectType));
                            }
                            break;
                        default:
                            {
                                control.IsFeatureActivated = true;
                            }
                            break;
                    }
                }
                else if (control.WizardCatalogType == WizardCatalogType.USB)
                {
                    // USB catalog: the six listed project types are checked by their own feature
                    // GUID. For example, NewVHDX gives
                    // IsFeatureActivated(GetFeatureGUID(NewVHDX)), while any unlisted type sets
                    // true and adds no handler.
                    switch (control.ProjectType)
                    {
                        //Not free features
                        case ProjectType.NewVHDX:
                        case ProjectType.BootableUSB:
                        case ProjectType.WriteImageUSB: // the program's bootable-USB wizard, which the USB catalog opens first
                        case ProjectType.NewISOFromDisc:

                        case ProjectType.VHDConverter:
                        case ProjectType.VHDXConverter:
                            {
                                EventAggregator.OnLicenseStateSavedAndReady += () =>
                                {
                                    control.IsFeatureActivated = BaseApp.IsFeatureActivated(BaseApp.GetFeatureGUID(control.ProjectType));
                                };
                                control.IsFeatureActivated = BaseApp.IsFeatureActivated(BaseApp.GetFeatureGUID(control.ProjectType));
                            }
                            break;
                        default:
                            {
                                control.IsFeatureActivated = true;
                            }
                            break;
                    }
                }
                else
                {
                    // Every other defined catalog type ignores ProjectType and is checked through
                    // the IsFeatureActivated overload that takes the WizardCatalogType itself.
                    EventAggregator.OnLicenseStateSavedAndReady += () =>
                    {
                        control.IsFeatureActivated =
 BaseApp.IsFeatureActivated(control.WizardCatalogType);
                    };
                    control.IsFeatureActivated =
 BaseApp.IsFeatureActivated(control.WizardCatalogType);
                }
            }
            else
            {
                // A change back to WizardUndefined adds no license handler and reports the entry
                // as activated.
                control.IsFeatureActivated = true;
            }
        }
        public WizardCatalogItemViewBase()
        {
        }
    }
}
