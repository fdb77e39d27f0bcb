/*
 * Reports whether either Shift key or either Ctrl key is down, as WPF's keyboard state has it at
 * the moment of reading.
 */
using System.Windows.Input;

namespace JalraLia.NET.Common.Utils
{
    public static class KeysState
    {
        public static bool IsShiftHold
        {
            get { return Keyboard.IsKeyDown(Key.LeftShift) || Keyboard.IsKeyDown(Key.RightShift); }
        }

        public static bool IsCtrlHold
        {
            get { return Keyboard.IsKeyDown(Key.LeftCtrl) || Keyboard.IsKeyDown(Key.RightCtrl); }
        }
    }
}
