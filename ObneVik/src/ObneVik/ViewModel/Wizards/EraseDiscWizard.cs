/*
 * Runs the erase-disc wizard: an erase settings page followed by a progress page. When the user
 * moves forward onto the progress page, the wizard saves the chosen device and builds erase
 * parameters from the settings page's device, erase type and speed. It then starts an asynchronous
 * erase that reports to the progress page, and fills that page's disc type, size and description.
 * CreatePages must run before OnShowPage, because OnShowPage reads the page models that
 * CreatePages stores in the two fields.
 */
using System;
using System.Collections.Generic;
using EngineLib;
using ObneVik.ViewModel.Wizards.Base;
using ObneVik.ViewModel.Wizards.Pages;
using ObneVik.Utils;
using DotNetCommon.Utils;

namespace ObneVik.ViewModel.Wizards
{
    /// <summary>
    /// <see cref="IDTWizard"/> - implementations of the wizard for erase disc
    /// </summary>
    class EraseDiscWizard : DTWizardBase
    {
        #region Constructors

        /// <summary>
        /// Passes ProjectType.EraseDisc to the base so this wizard identifies itself as the
        /// erase-disc project.
        /// </summary>
        public EraseDiscWizard(DotNetCommon.ViewModel.Wizards.Base.DTWizardHostBase wizardModel)
            : base(wizardModel, ProjectType.EraseDisc)
        {
        }

        #endregion

        #region Override methods
        protected override void CreatePages()
        {
            // Base pages are added first, so the erase settings page and the progress page follow
            // whatever the base contributes.
            base.CreatePages();

            // Kept in a field because OnShowPage reads the user's device, erase type and speed
            // from it.
            _eraseDiscVM = new EraseDiscVM(this);
            pages.Add(new WizardPageViewAndModel(() => WizardViewFactory.CreateEraseDiscPage(), _eraseDiscVM));

            // Kept in a field both to detect when the progress page is being shown and to act as
            // the erase log handler.
            _progressPageVM = new ProgressPageVM(this);
            pages.Add(new WizardPageViewAndModel(() => WizardViewFactory.CreateProgressPage(), _progressPageVM));
        }
        
        /// <summary>
        /// The erase starts only when the progress page is entered through Next, so showing that
        /// page any other way does not start a second erase.
        /// </summary>
        public override void OnShowPage(WizardPageViewAndModel pageViewAndModelPair)
        {
            //if Next button was clicked and our new page coming now is Progress
            if (_progressPageVM == pageViewAndModelPair.Model && BaseApp.NextPressed)
            {
                // Persists the selected device under GuiNamespace/CurrentDevice before the erase
                // is started.
                Settings.SetValue("GuiNamespace", "CurrentDevice", BaseApp.CurrentDevice);

                //EraseDisc
                IMediaManager mediaManager = BaseApp.daemonEngine.GetMediaManager();
                IEraseParameters eraseparams; //initialisation
                // The media manager fills the out parameter with a fresh parameter object, which
                // is then configured step by step.
                mediaManager.CreateEraseParameters(out eraseparams);//initialisation

                //Device
                eraseparams.SetDevice(_eraseDiscVM.CurrentPhysicalDevice.Value); 
                //Type Of Erasing
                eraseparams.SetEraseType(_eraseDiscVM.CurrentEraseType);
                //Speed
                eraseparams.SetEraseSpeed(_eraseDiscVM.CurrentSpeed.Value);
                //Synchronous(0) or Asynchronous(1)
                eraseparams.SetAsynchronous(1);
                //Handler for progress
                eraseparams.SetLogHandler(_progressPageVM);

                // Because asynchronous mode was set, this call does not wait for the erase;
                // progress arrives through the log handler set just above.
                mediaManager.Erase(eraseparams);

                //Disc Type
                _progressPageVM.DiscTypeStr = _eraseDiscVM.MediaTypeStr;
                // The disc type and size strings are copied from the erase page after the erase
                // has been started.
                _progressPageVM.DiscSizeStr = _eraseDiscVM.MediaSizeStr;
                SetProgressDetailsDictionary();
            }

            // The base handling runs for every page shown, including the progress page after the
            // erase has started.
            base.OnShowPage(pageViewAndModelPair);
        }
        #endregion

        #region private methods

        private void SetProgressDetailsDictionary()
        {
            //Erase Disc specific data( Device, Speed)
            Dictionary<string, string> operationDescriptionDictionary = new Dictionary<string, string>();
            // Keys are localized labels, so Dictionary.Add would throw ArgumentException if both
            // label ids resolved to the same text.
            operationDescriptionDictionary.Add(Localization.GetString(5184), _eraseDiscVM.CurrentPhysicalDevice.DisplayName);
            operationDescriptionDictionary.Add(Localization.GetString(5326), _eraseDiscVM.CurrentSpeed.DisplayName);
            
            // The whole dictionary is replaced rather than edited in place.
            _progressPageVM.OperationDescriptionDictionary = operationDescriptionDictionary;
        }

        #endregion

        #region Private fields
        private EraseDiscVM _eraseDiscVM; //model for erase disc page
        private ProgressPageVM _progressPageVM; //model for progress page

        #endregion

        #region Properties

        /// <summary>
        /// Shares the same feature id as the burn-image wizard.
        /// </summary>
        public override string FeatureGUID => "disc-burn";

        #endregion
    }
}
