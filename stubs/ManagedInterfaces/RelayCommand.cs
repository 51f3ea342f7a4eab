// Stand-in for the host's relay commands: an ICommand that runs the given action and asks the given predicate.
using System;
using System.Windows.Input;

namespace ManagedInterfaces
{
    public class RelayCommand : RelayCommand<object>
    {
        public RelayCommand(Action execute, Func<bool> canExecute = null)
            : base(execute == null ? null : new Action<object>(_ => execute()), canExecute == null ? null : new Func<object, bool>(_ => canExecute()))
        {
        }
    }

    public class RelayCommand<T> : ICommand
    {
        private readonly Action<T> execute;
        private readonly Func<T, bool> canExecute;

        public RelayCommand(Action<T> execute, Func<T, bool> canExecute = null)
        {
            this.execute = execute ?? throw new ArgumentNullException(nameof(execute));
            this.canExecute = canExecute;
        }

        /// <summary>
        /// WPF asks again whenever its command manager suggests it.
        /// </summary>
        public event EventHandler CanExecuteChanged
        {
            add { CommandManager.RequerySuggested += value; }
            remove { CommandManager.RequerySuggested -= value; }
        }

        public bool CanExecute(object parameter)
        {
            return canExecute == null || canExecute(Convert(parameter));
        }

        public void Execute(object parameter)
        {
            if (CanExecute(parameter))
            {
                execute(Convert(parameter));
            }
        }

        /// <summary>
        /// A missing or unfitting parameter is passed on as default(T).
        /// </summary>
        private static T Convert(object parameter)
        {
            return parameter is T value ? value : default(T);
        }
    }
}
