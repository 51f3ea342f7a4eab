// Stand-in for the maker's WPF command that hands its action an array of items, whether it is given one item or a list.
using System;
using System.Collections;
using System.Linq;
using System.Windows.Input;

namespace BelsaTra.WPF.Utils
{
    public class RelayArrayCommand<T> : ICommand
    {
        private readonly Action<T[]> execute;
        private readonly Func<T[], bool> canExecute;

        public RelayArrayCommand(Action<T[]> execute, Func<T[], bool> canExecute = null)
        {
            this.execute = execute ?? throw new ArgumentNullException(nameof(execute));
            this.canExecute = canExecute;
        }

        public event EventHandler CanExecuteChanged
        {
            add { CommandManager.RequerySuggested += value; }
            remove { CommandManager.RequerySuggested -= value; }
        }

        public bool CanExecute(object parameter)
        {
            return canExecute == null || canExecute(ToArray(parameter));
        }

        public void Execute(object parameter)
        {
            var items = ToArray(parameter);
            if (canExecute == null || canExecute(items))
            {
                execute(items);
            }
        }

        /// <summary>
        /// A single item becomes a one-item array, a list keeps its items of type T, anything else
        /// gives an empty array.
        /// </summary>
        private static T[] ToArray(object parameter)
        {
            switch (parameter)
            {
                case T item:
                    return new[] { item };
                case IEnumerable items:
                    return items.OfType<T>().ToArray();
                default:
                    return new T[0];
            }
        }
    }
}
