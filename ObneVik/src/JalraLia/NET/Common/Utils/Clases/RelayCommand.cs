using System;
using System.Runtime.CompilerServices;
using System.Windows.Input;

namespace JalraLia.NET.Common.Utils.Clases
{
    /// <summary>
    /// A command that runs an action. CanExecute is asked again whenever WPF re-queries commands,
    /// so callers never raise CanExecuteChanged themselves.
    /// </summary>
    public class RelayCommand : ICommand
    {
        private readonly Action _execute;
        private readonly Func<bool> _canExecute;

        public RelayCommand(Action execute, Func<bool> canExecute = null)
        {
            _execute = execute ?? throw new ArgumentNullException("execute");
            _canExecute = canExecute;
        }

        public event EventHandler CanExecuteChanged
        {
            add { CommandManager.RequerySuggested += value; }
            remove { CommandManager.RequerySuggested -= value; }
        }

        public bool CanExecute(object parameter)
        {
            return _canExecute == null || _canExecute();
        }

        public void Execute(object parameter)
        {
            _execute();
        }

        /// <summary>Has WPF ask CanExecute again now, not only on its next re-query.</summary>
        public void OnCanExecuteChanged()
        {
            try
            {
                InvalidateRequerySuggested();
            }
            catch (Exception)
            {
                // No WPF presentation assembly on this runtime: nothing is bound to re-query.
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void InvalidateRequerySuggested()
        {
            CommandManager.InvalidateRequerySuggested();
        }
    }

    public class RelayCommand<T> : ICommand
    {
        private readonly Action<T> _execute;

        public RelayCommand(Action<T> execute)
        {
            _execute = execute ?? throw new ArgumentNullException("execute");
        }

        public event EventHandler CanExecuteChanged
        {
            add { CommandManager.RequerySuggested += value; }
            remove { CommandManager.RequerySuggested -= value; }
        }

        public bool CanExecute(object parameter)
        {
            return true;
        }

        public void Execute(object parameter)
        {
            _execute(parameter is T value ? value : default(T));
        }
    }
}
