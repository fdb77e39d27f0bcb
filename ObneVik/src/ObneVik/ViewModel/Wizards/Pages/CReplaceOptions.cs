using System;
using System.Windows;
using EngineLib;
using ObneVik.View.SecondaryWindows;

namespace ObneVik.ViewModel.Wizards.Pages
{
    /// <summary>
    /// Answers the engine when a file added to a project is there already: the replace prompt asks, and a "... all"
    /// answer is kept for the rest of the operation.
    /// </summary>
    internal class CReplaceOptions : IReplaceItemEvents
    {
        private readonly Window _owner;
        private IntPtr _hwnd;
        private AddReplaceResult _forAll = AddReplaceResult.NotDefined;

        public CReplaceOptions(Window owner)
        {
            _owner = owner;
        }

        public void SetHWND(IntPtr hWnd)
        {
            _hwnd = hWnd;
        }

        public void GetHWND(out IntPtr phWnd)
        {
            phWnd = _hwnd;
        }

        /// <summary>1 to replace the file, 0 to keep it.</summary>
        public int NeedReplaceFile(string bsFileName)
        {
            AddReplaceResult answer = _forAll;
            if (answer == AddReplaceResult.NotDefined)
            {
                answer = AddReplaceDialog.Show(_owner, bsFileName, false);
                if (answer == AddReplaceResult.ReplaceAll || answer == AddReplaceResult.LeaveAll)
                {
                    _forAll = answer;
                }
            }
            return answer == AddReplaceResult.Replace || answer == AddReplaceResult.ReplaceAll ? 1 : 0;
        }
    }
}
