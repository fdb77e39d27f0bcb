/*
 * Runs a two-page disc copy wizard: a copy settings page, then a progress page. Arriving at the
 * progress page through Next copies the choices from the settings page into a new disk copy
 * parameter object. Those choices are the source and target devices, the speed, the copy mode, the
 * finalize and cleanup options, the image file and the number of copies. The object is then handed
 * to the media manager as an asynchronous copy, with the progress page receiving the log. The
 * wizard keeps no other state.
 */
using ObneVik.Utils;
using ObneVik.View.SecondaryWindows;
using ObneVik.ViewModel.Wizards.Base;
using ObneVik.ViewModel.Wizards.Pages;
using ElriNex;
using EngineLib;
using Localization = ObneVik.Localization;

namespace ObneVik.ViewModel.Wizards
{
    internal class CopyDiscWizard : DTWizardBase
    {
        private CopyDiscVM _copyDiscVM;
        private ProgressPageVM _progressPageVM;

        public override string FeatureGUID
        {
            get { return "disc-burn"; }
        }


        public CopyDiscWizard(DotNetCommon.ViewModel.Wizards.Base.DTWizardHostBase wizardModel) : base(wizardModel, ProjectType.CopyDisc)
        {
        }

        protected override void CreatePages()
        {
            base.CreatePages();
            _copyDiscVM = new CopyDiscVM(this);
            pages.Add(new WizardPageViewAndModel(() => WizardViewFactory.CreateCopyDiscPage(), _copyDiscVM));
            _progressPageVM = new ProgressPageVM(this);
            pages.Add(new WizardPageViewAndModel(() => WizardViewFactory.CreateProgressPage(), _progressPageVM));
        }

        public override void OnShowPage(WizardPageViewAndModel pageViewAndModelPair)
        {
            // The copy starts only when the progress page is reached through Next; other ways of
            // showing it go straight to the base call.
            if (ReferenceEquals(_progressPageVM, pageViewAndModelPair.Model) && BaseApp.NextPressed)
            {
                IMediaManager media;
                media = BaseApp.daemonEngine.GetMediaManager();

                IDiskCopyParameters copyParams;
                media.CreateDiskCopyParameters(out copyParams);
                // The read and write devices and the speed are taken from the .Value of the page's
                // current selections.
                copyParams.SetReadDevice(_copyDiscVM.CurrentSourcePhysicalDevice.Value);

                copyParams.SetWriteDevice(_copyDiscVM.CurrentPhysicalDevice.Value);
                copyParams.SetWriteSpeed(_copyDiscVM.CurrentSpeed.Value);
                copyParams.SetFlyCopy(_copyDiscVM.CopyOnFly);
                // Finalize is the one choice turned from a bool into 1 or 0 here; the other flags
                // are passed as the page gives them.
                copyParams.SetFinalize((_copyDiscVM.Finalize ? 1 : 0));
                copyParams.SetDeleteSource(_copyDiscVM.ClearOnFinish);
                copyParams.SetImageFileName(_copyDiscVM.ImagePath);
                // Passing 1 asks for asynchronous copying; the log goes to the progress page set
                // on the next line.
                copyParams.SetAsynchronous(1);
                copyParams.SetLogHandler(_progressPageVM);
                copyParams.SetNumberOfCopies(_copyDiscVM.GetNumberOfCopies());
                
                media.CopyDisk(copyParams);
            }


            base.OnShowPage(pageViewAndModelPair);
        }
    }
}
