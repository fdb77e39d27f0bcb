/*
 * Burns an audio CD: the audio project page (tracks, device, speed), then the progress page. Next into the progress
 * page burns the track list.
 */
using System;
using DotNetCommon.Utils;
using ObneVik.Utils;
using EngineLib;
using ObneVik.ViewModel.Wizards.Base;
using ObneVik.ViewModel.Wizards.Pages;

namespace ObneVik.ViewModel.Wizards
{
    internal class BurnAudioDiscWizard : DTWizardBase
    {
        /// <summary>
        /// The data project page's model, where OnShowPage reads the files, device, speed, file
        /// system, flags and password for the burn. It stays null until CreatePages runs.
        /// </summary>
        private AudioProjectVM _audioProjectVM;
        private ProgressPageVM _progressPageVM;

        public BurnAudioDiscWizard(DotNetCommon.ViewModel.Wizards.Base.DTWizardHostBase wizardModel)
            : base(wizardModel, ProjectType.BurnAudio)
        {
            // A finished audio burn reports here. OnBurnAudioFinished clears the project only when
            // the burn succeeded.
            EventAggregator.OnBurnAudioFinished += OnBurnAudioFinished;
        }

        public override string FeatureGUID => "disc-burn";

        /// <summary>
        /// DTWizardPageBaseVM.SetNextButtonText gives this text to the Next button of the page just
        /// before the last one, which is the audio project page.
        /// </summary>
        public override int PreProgressPageNextBtnTextTranslationId => 8479;

        protected override void CreatePages()
        {
            base.CreatePages();
            _audioProjectVM = new AudioProjectVM(this, true, false);
            // Because the view is given as a maker, it is built only when first read, and it is
            // then bound to this model.
            pages.Add(new WizardPageViewAndModel(() => WizardViewFactory.CreateAudioProjectPage(), _audioProjectVM));
            _progressPageVM = new ProgressPageVM(this);
            pages.Add(new WizardPageViewAndModel(() => WizardViewFactory.CreateProgressPage(), _progressPageVM));
        }

        public override void ClearProject()
        {
            // The null check lets ClearProject run before CreatePages has made the page.
            if (_audioProjectVM != null)
            {
                _audioProjectVM.Clear();
            }
            base.ClearProject();
        }

        public override void OnShowPage(WizardPageViewAndModel pageViewAndModelPair)
        {
            // The burn starts only when the progress page is shown as the result of Next, not on
            // any other showing of it.
            if (_progressPageVM == pageViewAndModelPair.Model && BaseApp.NextPressed)
            {
                Settings.SetValue("GuiNamespace", "CurrentDevice", BaseApp.CurrentDevice);
                IMediaManager mediaManager = BaseApp.daemonEngine.GetMediaManager();
                IBurnParameters burnParameters;
                mediaManager.CreateBurnParameters(out burnParameters);
                // A device must already be selected on the audio page, because its Value is read
                // here without a check.
                burnParameters.SetDevice(_audioProjectVM.CurrentPhysicalDevice.Value);
                // When no speed is chosen, no write speed is set on the parameters.
                if (_audioProjectVM.CurrentSpeed != null)
                {
                    burnParameters.SetWriteSpeed(_audioProjectVM.CurrentSpeed.Value);
                }
                burnParameters.SetEraseBeforeBurning(Convert.ToInt32(_audioProjectVM.NeedErase));
                burnParameters.SetFinalize(Convert.ToInt32(_audioProjectVM.Finalize));
                burnParameters.SetAsynchronous(1);
                burnParameters.SetLogHandler(_progressPageVM);
                mediaManager.BurnAudioList(burnParameters, _audioProjectVM.m_AudioList);
                // This marks the project as burnt. The audio page's Reload sets it back to false
                // whenever the track list changes.
                _audioProjectVM.CurrentPlannedOperationFinished = true;
            }
            base.OnShowPage(pageViewAndModelPair);
        }

        private void OnBurnAudioFinished(bool isCanceling, int result)
        {
            // Result 0 without cancelling counts as success. After a failed or cancelled burn the
            // tracks stay in the list.
            if (!isCanceling && result == 0)
            {
                ClearProject();
            }
        }
    }
}
