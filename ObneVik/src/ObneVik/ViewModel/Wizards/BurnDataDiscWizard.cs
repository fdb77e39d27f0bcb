/*
 * Burns a data disc: the data project page (files, device, speed, optional password), then the progress page. Next
 * into the progress page burns the project tree (protected by the password when one is set).
 */
using System;
using DotNetCommon.Utils;
using ObneVik.Utils;
using EngineLib;
using ObneVik.ViewModel.Wizards.Base;
using ObneVik.ViewModel.Wizards.Pages;

namespace ObneVik.ViewModel.Wizards
{
    internal class BurnDataDiscWizard : DTWizardBase
    {
        /// <summary>
        /// The data project page's model, which is the source of every burn parameter and of the
        /// project tree. It stays null until CreatePages runs.
        /// </summary>
        private WriteDataProjectVM _dataProjectVM;
        private ProgressPageVM _progressPageVM;

        public BurnDataDiscWizard(DotNetCommon.ViewModel.Wizards.Base.DTWizardHostBase wizardModel)
            : base(wizardModel, ProjectType.BurnData)
        {
            // A finished data burn reports here. OnBurnDataFinished clears the project only when
            // the burn succeeded.
            EventAggregator.OnBurnDataFinished += OnBurnDataFinished;
        }

        public override string FeatureGUID => "disc-burn";

        /// <summary>
        /// SetNextButtonText in the page base gives this text to the Next button of the data
        /// project page, because that page is second to last.
        /// </summary>
        public override int PreProgressPageNextBtnTextTranslationId => 8479;

        protected override void CreatePages()
        {
            base.CreatePages();
            _dataProjectVM = new WriteDataProjectVM(this, true, false);
            // The view is made from the factory the first time it is read, so the page model
            // exists even without a view.
            pages.Add(new WizardPageViewAndModel(() => WizardViewFactory.CreateDataProjectPage(), _dataProjectVM));
            _progressPageVM = new ProgressPageVM(this);
            pages.Add(new WizardPageViewAndModel(() => WizardViewFactory.CreateProgressPage(), _progressPageVM));
        }

        public override void ClearProject()
        {
            // The null check covers a ClearProject call made before CreatePages.
            if (_dataProjectVM != null)
            {
                _dataProjectVM.Clear();
            }
            base.ClearProject();
        }

        public override void OnShowPage(WizardPageViewAndModel pageViewAndModelPair)
        {
            // Showing the progress page starts the burn only when it follows a press of Next.
            if (_progressPageVM == pageViewAndModelPair.Model && BaseApp.NextPressed)
            {
                Settings.SetValue("GuiNamespace", "CurrentDevice", BaseApp.CurrentDevice);
                IMediaManager mediaManager = BaseApp.daemonEngine.GetMediaManager();
                IBurnParameters burnParameters;
                mediaManager.CreateBurnParameters(out burnParameters);
                // A device must already be selected on the data page, because its Value is read
                // without a check.
                burnParameters.SetDevice(_dataProjectVM.CurrentPhysicalDevice.Value);
                if (_dataProjectVM.CurrentSpeed != null)
                {
                    burnParameters.SetWriteSpeed(_dataProjectVM.CurrentSpeed.Value);
                }
                // Convert.ToInt32 turns the erase, finalize and verify flags into 1 for true and 0
                // for false.
                burnParameters.SetEraseBeforeBurning(Convert.ToInt32(_dataProjectVM.NeedErase));
                burnParameters.SetFinalize(Convert.ToInt32(_dataProjectVM.Finalize));
                burnParameters.SetVerify(Convert.ToInt32(_dataProjectVM.Verify));
                burnParameters.SetAsynchronous(1);
                burnParameters.SetLogHandler(_progressPageVM);
                // With the password box checked, the tree is burnt through BurnProtectedTree with
                // the page's Password. Otherwise BurnTree is used. Both calls take the file system
                // chosen on the page.
                if (_dataProjectVM.IsSetPasswordChecked)
                {
                    mediaManager.BurnProtectedTree(burnParameters, _dataProjectVM.ProjectTree, _dataProjectVM.CurrentFileSystem.Value, _dataProjectVM.Password);
                }
                else
                {
                    mediaManager.BurnTree(burnParameters, _dataProjectVM.ProjectTree, _dataProjectVM.CurrentFileSystem.Value);
                }
                // This marks the project as burnt, so the page knows its planned operation is
                // done.
                _dataProjectVM.CurrentPlannedOperationFinished = true;
            }
            base.OnShowPage(pageViewAndModelPair);
        }

        private void OnBurnDataFinished(bool isCanceling, int result)
        {
            // Only result 0 without cancelling clears the project. A failed or cancelled burn
            // keeps the files for another try.
            if (!isCanceling && result == 0)
            {
                ClearProject();
            }
        }
    }
}
