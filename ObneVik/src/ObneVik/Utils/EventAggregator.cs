/*
 * Gives separate parts of the client one static place to announce and hear about wizard, drive,
 * mount, image, burn, window and license events. Each notification is a public static event paired
 * with a Fire method that raises it: publishers call the Fire method, and listeners attach with +=
 * on the event. Nothing is queued or stored, because a Fire call runs every attached handler
 * synchronously on the calling thread, in the order they were attached. Because the events are
 * static, a listener stays referenced here until it detaches with -=.
 */
using DotNetCommon.Structs;
using ObneVik.ViewModel.Wizards.Base;
using ObneVik.ViewModel.Wizards.Pages;

namespace ObneVik.Utils
{
    /// <summary>
    /// Has no instance state. The only state is each event's delegate list, which is shared by the
    /// whole application domain.
    /// </summary>
    public static class EventAggregator
    {
        //delegates
        public delegate void VirtualDeviceRemovedOrAddedHandler();
        /// <summary>
        /// WizardChangedHandler and WizardClosedHandler have the same string signature but are
        /// distinct types, so each event accepts only its own delegate type. A method with that
        /// signature can still be attached to either event.
        /// </summary>
        public delegate void WizardChangedHandler(string wizardProjectType);
        public delegate void WizardClosedHandler(string wizardProjectType);
        public delegate void ScrollingIntoViewHanler(AudioData item);
        public delegate void MountFinishedHandler(string fileName, bool succeeded);
        /// <summary>
        /// Unlike the completion delegates that pair a cancel flag with result, this one carries
        /// nCurrentStage in the int slot, and FireConvertFinished passes it on untouched.
        /// </summary>
        public delegate void ConvertFinishedHandler(bool bCancelled, int nCurrentStage);
        public delegate void DevicesRefreshedHandler();
        public delegate void MakeDiscImageFinishedHandler(bool bCancelled, int result);
        /// <summary>
        /// These delegate types lack the Handler suffix but are used exactly like the others: each
        /// pairs a cancel flag with an int result that the aggregator forwards without reading.
        /// </summary>
        public delegate void CreateVHDFinished(bool isCanceling, int result);
        public delegate void CreateTrueCryptFinished(bool isCanceling, int result);
        public delegate void BurnDataFinished(bool isCanceling, int result);
        public delegate void WriteProtectedDataFinished(bool isCanceling, int result);
        public delegate void BurnAudioFinished(bool isCanceling, int result);
        public delegate void CreateDataImageFinishedHandler(bool isCanceling, int result);
        public delegate void EditDataImageFinished(bool isCanceling, int result);
        public delegate void CreateAudioImageFinishedHandler(bool isCanceling, int result);
        public delegate void EditAudioImageFinishedHandler(bool isCanceling, int result);
        public delegate void WritableRomCreationFinishedHandler(DTWizardBase wizard, bool bCancelled, int result);
        public delegate void WindowStateChangedHanler();
        public delegate void ApplicationClosingHanler();
        public delegate void DiskAddedRemovedHanler();
        public delegate void WizardOperationStartedHandler();
        public delegate void WizardOperationFinishedHandler(ProjectType projectType, bool isCanceling, int result);

        /// <summary>
        /// Both license delegates take no arguments, so these events only signal that something
        /// happened and carry no license data.
        /// </summary>
        public delegate void LicenseUpdatedHandler();
        public delegate void LicenseStateSavedAndReadyHandler();

        //events
        public static event VirtualDeviceRemovedOrAddedHandler OnVirtualDeviceRemovedOrAdded;
        public static void FireVirtualDeviceRemovedOrAdded()
        {
            // A field-like event with no handlers is null, so invoking it without this check would
            // throw NullReferenceException. With the check, firing before anyone subscribes does
            // nothing.
            if (OnVirtualDeviceRemovedOrAdded != null)
                OnVirtualDeviceRemovedOrAdded();
        }

        public static event WizardChangedHandler OnWizardChanged;
        /// <summary>
        /// Passes wizardProjectType to every handler unchanged, including null or an empty string;
        /// any checking of it is left to the handlers.
        /// </summary>
        public static void FireWizardChanged(string wizardProjectType)
        {
            if (OnWizardChanged != null)
                OnWizardChanged(wizardProjectType);
        }

        public static event WizardClosedHandler OnWizardClosed;
        public static void FireWizardClosed(string wizardProjectType)
        {
            if (OnWizardClosed != null)
                OnWizardClosed(wizardProjectType);
        }

        public static event ScrollingIntoViewHanler OnScrollingIntoView;
        public static void FireScrollingIntoView(AudioData item)
        {
            if (OnScrollingIntoView != null)
                OnScrollingIntoView(item);
        }

        public static event MountFinishedHandler OnMountFinished;
        public static void FireMountFinished(string fileName, bool succeeded)
        {
            // If a handler throws, the exception leaves this method and the handlers attached
            // after it are not called, so the caller of FireMountFinished receives the failure.
            if (OnMountFinished != null)
                OnMountFinished(fileName, succeeded);
        }
        
        public static event ConvertFinishedHandler OnConvertFinished;
        public static void FireConvertFinished(bool bCancelled, int nCurrentStage)
        {
            if (OnConvertFinished != null)
                OnConvertFinished(bCancelled, nCurrentStage);
        }

        public static event DevicesRefreshedHandler OnDevicesRefreshed;
        public static void FireDevicesRefreshed()
        {
            if (OnDevicesRefreshed != null)
                OnDevicesRefreshed();
        }
        
        public static event MakeDiscImageFinishedHandler OnMakeDiscImageFinished;
        /// <summary>
        /// bCancelled and result are forwarded as given. The aggregator interprets neither, so each
        /// handler must tell cancelled runs and result codes apart itself.
        /// </summary>
        public static void FireMakeDiscImageFinished(bool bCancelled, int result)
        {
            if (OnMakeDiscImageFinished != null)
                OnMakeDiscImageFinished(bCancelled, result);
        }
        
        public static event CreateVHDFinished OnCreateVHDFinished; 
        public static void FireCreateVHDFinished(bool isCanceling, int result)
        {
            if (OnCreateVHDFinished != null)
                OnCreateVHDFinished(isCanceling, result);
        }

        public static event CreateTrueCryptFinished OnCreateTrueCryptFinished;
        public static void FireCreateTrueCryptFinished(bool isCanceling, int result)
        {
            if (OnCreateTrueCryptFinished != null)
                OnCreateTrueCryptFinished(isCanceling, result);
        }

        public static event BurnDataFinished OnBurnDataFinished;
        public static void FireBurnDataFinished(bool isCanceling, int result)
        {
            if (OnBurnDataFinished != null)
                OnBurnDataFinished(isCanceling, result);
        }

        public static event WriteProtectedDataFinished OnWriteProtectedDataFinished;
        public static void FireWriteProtectedDataFinished(bool isCanceling, int result)
        {
            if (OnWriteProtectedDataFinished != null)
                OnWriteProtectedDataFinished(isCanceling, result);
        }

        public static event BurnAudioFinished OnBurnAudioFinished;
        public static void FireBurnAudioFinished(bool isCanceling, int result)
        {
            if (OnBurnAudioFinished != null)
                OnBurnAudioFinished(isCanceling, result);
        }

        public static event CreateDataImageFinishedHandler OnCreateDataImageFinished;
        public static void FireCreateDataImageFinished(bool isCanceling, int result)
        {
            if (OnCreateDataImageFinished != null)
                OnCreateDataImageFinished(isCanceling, result);
        }

        /// <summary>
        /// Each event here has its own delegate list, so a handler attached to
        /// OnCreateDataImageFinished is not called when this one fires.
        /// </summary>
        public static event EditDataImageFinished OnEditDataImageFinished;
        public static void FireEditDataImageFinished(bool isCanceling, int result)
        {
            if (OnEditDataImageFinished != null)
                OnEditDataImageFinished(isCanceling, result);
        }

        public static event CreateAudioImageFinishedHandler OnCreateAudioImageFinished;
        public static void FireCreateAudioImageFinished(bool isCanceling, int result)
        {
            if (OnCreateAudioImageFinished != null)
                OnCreateAudioImageFinished(isCanceling, result);
        }

        public static event EditAudioImageFinishedHandler OnEditAudioImageFinished;
        public static void FireEditAudioImageFinished(bool isCanceling, int result)
        {
            if (OnEditAudioImageFinished != null)
                OnEditAudioImageFinished(isCanceling, result);
        }

        public static event WritableRomCreationFinishedHandler OnWritableRomCreationFinished;
        public static void FireWritableRomCreationFinished(DTWizardBase wizard, bool bCancelled, int result)
        {
            if (OnWritableRomCreationFinished != null)
                OnWritableRomCreationFinished(wizard, bCancelled, result);
        }

        public static event WindowStateChangedHanler OnWindowStateChanged;
        public static void FireWindowStateChanged()
        {
            if (OnWindowStateChanged != null)
                OnWindowStateChanged();
        }

        public static event ApplicationClosingHanler OnApplicationClosing;
        /// <summary>
        /// Handlers run before this call returns, so code that fires it and then shuts down can
        /// rely on them having finished, unless one throws and skips the rest.
        /// </summary>
        public static void FireApplicationClosing()
        {
            if (OnApplicationClosing != null)
                OnApplicationClosing();
        }

        public static event DiskAddedRemovedHanler OnDiskAddedRemoved;
        public static void FireDiskAddedRemoved()
        {
            if (OnDiskAddedRemoved != null)
                OnDiskAddedRemoved();
        }

        public static event WizardOperationStartedHandler OnWizardOperationStarted;
        /// <summary>
        /// Nothing pairs this with FireWizardOperationFinished, because the aggregator keeps no
        /// count or flag. Listeners that track an operation in progress must match the two calls
        /// themselves.
        /// </summary>
        public static void FireWizardOperationStarted()
        {
            if (OnWizardOperationStarted != null)
                OnWizardOperationStarted();
        }

        public static event WizardOperationFinishedHandler OnWizardOperationFinished;
        public static void FireWizardOperationFinished(ProjectType projectType, bool isCanceling, int result)
        {
            if (OnWizardOperationFinished != null)
                OnWizardOperationFinished(projectType, isCanceling, result);
        }

        public static event LicenseUpdatedHandler OnLicenseUpdated;
        /// <summary>
        /// Raised separately from OnLicenseStateSavedAndReady below, so a listener waiting for the
        /// saved state must subscribe to that event, not this one.
        /// </summary>
        public static void FireLicenseUpdated()
        {
            if (OnLicenseUpdated != null)
                OnLicenseUpdated();
        }

        public static event LicenseStateSavedAndReadyHandler OnLicenseStateSavedAndReady;
        public static void FireLicenseStateSavedAndReady()
        {
            if (OnLicenseStateSavedAndReady != null)
                OnLicenseStateSavedAndReady();
        }

        // Signals without arguments that the main window, its view model and the pages listen to.
        public delegate void SignalHandler();

        public static event SignalHandler OnTransparencyChanged;
        public static void FireTransparencyChanged()
        {
            if (OnTransparencyChanged != null)
                OnTransparencyChanged();
        }

        public static event SignalHandler OnRecheckWinIntegration;
        public static void FireRecheckWinIntegration()
        {
            if (OnRecheckWinIntegration != null)
                OnRecheckWinIntegration();
        }

        public static event SignalHandler OnBeforeMainContentChanged;
        public static void FireBeforeMainContentChanged()
        {
            if (OnBeforeMainContentChanged != null)
                OnBeforeMainContentChanged();
        }

        public static event SignalHandler OnShowWizardPanel;
        public static void FireShowWizardPanel()
        {
            if (OnShowWizardPanel != null)
                OnShowWizardPanel();
        }

        public static event SignalHandler OnUpdateIsAvailable;
        public static void FireUpdateIsAvailable()
        {
            if (OnUpdateIsAvailable != null)
                OnUpdateIsAvailable();
        }

        public delegate void WizardPanelHandler(DTWizardBase wizard);

        /// <summary>
        /// A wizard asks to leave its panel; the main window's model answers by firing
        /// OnWizardTabMoveBack for it, whose handler picks the page to return to.
        /// </summary>
        public static event WizardPanelHandler OnHideWizardPanel;
        public static void FireHideWizardPanel(DTWizardBase wizard)
        {
            if (OnHideWizardPanel != null)
                OnHideWizardPanel(wizard);
        }

        public static event WizardPanelHandler OnWizardTabMoveBack;
        public static void FireWizardTabMoveBack(DTWizardBase wizard)
        {
            if (OnWizardTabMoveBack != null)
                OnWizardTabMoveBack(wizard);
        }

        public static event SignalHandler OnBackupSourceCategoryChanged;
        public static void FireBackupSourceCategoryChanged()
        {
            if (OnBackupSourceCategoryChanged != null)
                OnBackupSourceCategoryChanged();
        }

        /// <summary>
        /// The backup's target device changed; the source page re-reads what depends on it.
        /// </summary>
        public static event SignalHandler OnBackupSourceDeviceChanged;
        public static void FireBackupDeviceChanged()
        {
            if (OnBackupSourceDeviceChanged != null)
                OnBackupSourceDeviceChanged();
        }

        public delegate void NetworkDeviceHandler(NetworkDevice device);

        /// <summary>
        /// The main window shows this device's files; the sidebar drops its current item.
        /// </summary>
        public static event NetworkDeviceHandler OnNetworkDevicePageChanged;
        public static void FireNetworkDevicePageChanged(NetworkDevice device)
        {
            if (OnNetworkDevicePageChanged != null)
                OnNetworkDevicePageChanged(device);
        }

        public static event NetworkDeviceHandler OnNetworkDevicePageClosed;
        public static void FireNetworkDevicePageClosed(NetworkDevice device)
        {
            if (OnNetworkDevicePageClosed != null)
                OnNetworkDevicePageClosed(device);
        }

        public static event NetworkDeviceHandler OnNetworkDeviceStoppedBrowsing;
        public static void FireOnNetworkDeviceStoppedBrowsing(NetworkDevice device)
        {
            if (OnNetworkDeviceStoppedBrowsing != null)
                OnNetworkDeviceStoppedBrowsing(device);
        }

    }
}
