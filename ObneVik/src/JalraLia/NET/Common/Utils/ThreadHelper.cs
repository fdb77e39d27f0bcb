using System;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Threading;

namespace JalraLia.NET.Common.Utils
{
    public static class ThreadHelper
    {
        /// <summary>
        /// Runs the action on the application's UI thread: at once when already there, otherwise
        /// queued, or waited for when synchronous. With no application (a test, a console) the
        /// action runs on the calling thread.
        /// </summary>
        public static void ExecuteInMainDispatcher(Action action, bool synchronous = false)
        {
            Dispatcher dispatcher = MainDispatcher;
            if (dispatcher == null || dispatcher.CheckAccess())
                action();
            else
                Dispatch(dispatcher, action, synchronous);
        }

        // Apart, so the no-dispatcher path also runs where WindowsBase has no Invoke(Action) (Mono).
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void Dispatch(Dispatcher dispatcher, Action action, bool synchronous)
        {
            if (synchronous)
                dispatcher.Invoke(action);
            else
                dispatcher.BeginInvoke(action);
        }

        /// <summary>True in the application, where windows are shown; false in a test or a console.</summary>
        public static bool HasApplication => MainDispatcher != null;

        private static Dispatcher MainDispatcher
        {
            get
            {
                try
                {
                    return ApplicationDispatcher();
                }
                catch (Exception)
                {
                    // No WPF presentation assembly on this runtime.
                    return null;
                }
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static Dispatcher ApplicationDispatcher()
        {
            return Application.Current?.Dispatcher;
        }
    }
}
