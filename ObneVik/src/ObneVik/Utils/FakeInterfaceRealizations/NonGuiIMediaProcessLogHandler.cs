/*
 * Implements the media-process log callback interface without any user interface. Messages,
 * progress, buffer and stage updates are discarded. The job is always reported as not canceled.
 * Text prompts are answered with empty text and a zero result. Only completion is passed on: when
 * the engine calls OnFinish, its result code is raised through OnActionFinished to any
 * subscribers.
 */
using EngineLib;

namespace ObneVik.Utils.FakeInterfaceRealizations
{
    internal class NonGuiIMediaProcessLogHandler : IMediaProcessLogHandler
    {
        public delegate void ActionFinishedHandler(int result);
        public event ActionFinishedHandler OnActionFinished;
        public void FireOnActionFinished(int result)
        {
            // The null check skips raising the event when nobody has subscribed, which would
            // otherwise throw.
            if (OnActionFinished != null) OnActionFinished(result);
        }

        #region IMediaProcessLogHandler Members

        public void OnBurnMessage(string Message, TMediaProcessLogMessageType MessageType)
        {
        }

        public void OnSetProgress(double nPercent)
        {

        }

        public void OnSetBuferStatus(int nPercent)
        {

        }

        public void OnMessageBox(string Message, int MessageType)
        {

        }

        public void GetIsCanceled(out int pbIsCanceled)
        {
            // Zero means not canceled, so a job driven through this handler always runs to its
            // end.
            pbIsCanceled = 0;
        }

        public void OnFinish(int hrResult)
        {
            FireOnActionFinished(hrResult);
        }

        public void SetMaxStages(int nMaxStages)
        {
            
        }

        public void SetCurrentStage(int nStage)
        {
            
        }

        public void GetMaxStages(out int pnMaxStages)
        {
            // Reports a single stage, so callers always see stage 1 of 1.
            pnMaxStages = 1;
        }

        public void GetCurrentStage(out int pnStage)
        {
            pnStage = 1;
        }

        public void OnMessageEdit(string Caption, string Label, out string Text, int TextSize, string ImageFile, int IsPassword, out int bRet)
        {
            Text = "";
            // Returns an empty string and a zero flag, so every edit prompt gets the same answer
            // without showing a dialog.
            bRet = 0;
        }
        #endregion
    }
}
