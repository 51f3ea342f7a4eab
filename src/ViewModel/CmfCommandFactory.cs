using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;

using BelsaTra.WPF.Utils;

namespace MediaManager.ViewModel
{
	/// <summary>
	/// Commands over the selected items of a list. The command parameter may be one item or a
	/// list of items; items of other types are left out. A command is disabled while no item is
	/// given.
	/// </summary>
	public static class CmfCommandFactory
	{
		/// <summary>
		/// The action gets all items at once.
		/// </summary>
		public static ICommand CreateCommand<T>(Action<IEnumerable<T>> action, Func<IEnumerable<T>, bool> canExecute = null)
		{
			return new RelayArrayCommand<T>(
				items => action(items),
				items => items.Length > 0 && (canExecute == null || canExecute(items)));
		}

		/// <summary>
		/// The action runs once for each item it can run on; the command is enabled as soon as
		/// one item qualifies.
		/// </summary>
		public static ICommand CreateArrayCommand<T>(Action<T> action, Func<T, bool> canExecute = null)
		{
			return new RelayArrayCommand<T>(
				items =>
				{
					foreach (var item in items.Where(i => canExecute == null || canExecute(i)).ToList())
						action(item);
				},
				items => items.Any(i => canExecute == null || canExecute(i)));
		}
	}
}
