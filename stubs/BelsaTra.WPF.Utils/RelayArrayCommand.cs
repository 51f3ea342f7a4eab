// Stand-in for the maker's WPF command that hands its action an array of items, whether it is given one item or a list.
using System;
using System.Collections;
using System.Linq;

namespace BelsaTra.WPF.Utils
{
    public class RelayArrayCommand<T> : ManagedInterfaces.RelayCommand<object>
    {
        public RelayArrayCommand(Action<T[]> execute, Func<T[], bool> canExecute = null)
            : base(execute == null ? null : new Action<object>(p => execute(ToArray(p))), canExecute == null ? null : new Func<object, bool>(p => canExecute(ToArray(p))))
        {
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
