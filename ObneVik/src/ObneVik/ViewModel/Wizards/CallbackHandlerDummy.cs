/*
 * Gives code that needs an IWriteUsbProgressCallback an object it can pass in with no window or
 * page behind it. The class holds no fields, so one instance can serve any number of calls, and
 * each member's result is a fixed constant.
 */
using System;
using EngineLib;
using UacHelper.SharedClasses;

namespace ObneVik.ViewModel.Wizards
{
    /// <summary>The helper's callback while no wizard listens: it ignores the reports, never cancels and confirms nothing.</summary>
    public partial class CallbackHandlerDummy : IWriteUsbProgressCallback
    {
        public void OnBurnMessage(String Message, TMediaProcessLogMessageType MessageType) { }
        public void OnSetProgress(double nPercent) { }
        public int GetIsCanceled() { return 0; }
        public void OnFinish(Int32 hrResult) { }
        public void SetMaxStages(Int32 nMaxStages) { }
        public void SetCurrentStage(Int32 nStage) { }
        public void OnProgress(Int64 nCurrentSector, Int64 nTotalPos) { }
        public void OnSetLogEvent(string bsLogEvent) { }
        public bool AskUserConfirmation(WriteFlashResult writingResult) { return false; }
    }
}
