using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;

using GalaSoft.MvvmLight.Messaging;

using MediaManager.ItemDisplay;
using MediaManager.Model;
using MediaManager.ViewModel;

namespace MediaManager.Commands
{
	/// <summary>
	/// Sets one column of media files to a new value. The parameter is an array of media file view
	/// models; the value can depend on the file. Files that already have the value are left alone,
	/// so the command can run only while some file would change. Changed files are saved, and
	/// their tags are written to the files when the column is a tag.
	/// </summary>
	public class EditTagCommand : ICommand
	{
		private readonly Func<MediaFile, object> getter;
		private readonly Action<MediaFile, object> setter;
		private readonly bool isTag;
		private readonly Func<MediaFileVm, object> newValueGetter;

		private EditTagCommand(Func<MediaFile, object> getter, Action<MediaFile, object> setter, bool isTag, Func<MediaFileVm, object> newValueGetter)
		{
			this.getter = getter;
			this.setter = setter;
			this.isTag = isTag;
			this.newValueGetter = newValueGetter;
		}

		/// <summary>
		/// Null when the column cannot be edited this way.
		/// </summary>
		public static EditTagCommand CreateNew(MoColumns moColumn, object newValue)
		{
			return CreateNew(moColumn, f => newValue);
		}

		/// <summary>
		/// Null when the column cannot be edited this way.
		/// </summary>
		public static EditTagCommand CreateNew(MoColumns moColumn, Func<MediaFileVm, object> newValueGetter)
		{
			switch (moColumn)
			{
				case MoColumns.Genre:
					return new EditTagCommand(f => f.Genre, (f, v) => f.Genre = v as string, true, newValueGetter);
				case MoColumns.Reviewed:
					return new EditTagCommand(f => f.IsReviewed, (f, v) => f.IsReviewed = (bool)v, false, newValueGetter);
				case MoColumns.MediaType:
					return new EditTagCommand(f => f.MediaType, (f, v) => f.MediaType = (MediaTypes)v, false, newValueGetter);
				default:
					return null;
			}
		}

		public event EventHandler CanExecuteChanged
		{
			add { CommandManager.RequerySuggested += value; }
			remove { CommandManager.RequerySuggested -= value; }
		}

		public bool CanExecute(object parameter)
		{
			return this.GetChanges(parameter).Any();
		}

		public void Execute(object parameter)
		{
			var changed = new List<MediaFile>();
			foreach (var change in this.GetChanges(parameter).ToList())
			{
				this.setter(change.Key, change.Value);
				changed.Add(change.Key);
			}

			if (changed.Count == 0)
				return;

			Messenger.Default.Send(
				new DataUpdateMessage(changed.Cast<EntityBase>().ToArray()) { SaveToDataBase = DataUpdateMessage.SaveMode.Soon },
				MessengerTokens.DataUpdate);

			if (this.isTag)
				MoManager.Instance.BackgroundJobs.SaveTags(changed.ToArray());
		}

		/// <summary>
		/// Each file whose value differs from its new value, with that new value. A value that does
		/// not fit the column changes nothing.
		/// </summary>
		private IEnumerable<KeyValuePair<MediaFile, object>> GetChanges(object parameter)
		{
			var files = (parameter as IEnumerable<MediaFileVm>) ?? Enumerable.Empty<MediaFileVm>();
			foreach (var file in files)
			{
				var entity = file?.Entity;
				if (entity == null)
					continue;

				var newValue = this.newValueGetter(file);
				if (!Fits(this.getter(entity), newValue) || Equals(this.getter(entity), newValue))
					continue;

				yield return new KeyValuePair<MediaFile, object>(entity, newValue);
			}
		}

		/// <summary>
		/// A new value fits when it has the type of the current value; null fits reference values.
		/// </summary>
		private static bool Fits(object currentValue, object newValue)
		{
			if (newValue == null)
				return !(currentValue is ValueType);

			return currentValue == null || currentValue.GetType() == newValue.GetType();
		}
	}
}
