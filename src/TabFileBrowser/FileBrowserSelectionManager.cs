using System;
using System.Windows.Input;

using ManagedInterfaces;

using MediaManager.ViewModel;

namespace MediaManager.TabFileBrowser
{
	/// <summary>
	/// Keeps the directory selected in one file browser. Only files of that directory pass; with
	/// no directory selected no file passes.
	/// </summary>
	public class FileBrowserSelectionManager : BindableObject
	{
		private IFilesFilter selectedDirectory;

		public FileBrowserSelectionManager()
		{
			this.SelectDirectoryCommand = new RelayCommand<IFilesFilter>(this.SelectDirectory);
		}

		internal event EventHandler SelectionChanged;

		public IFilesFilter SelectedDirectory
		{
			get { return this.selectedDirectory; }
		}

		public ICommand SelectDirectoryCommand { get; private set; }

		public bool PassDirectory(FileVm file)
		{
			var directory = this.selectedDirectory;
			return directory != null && directory.Pass(file);
		}

		internal void SelectRootDirectory(IFilesFilter directory)
		{
			this.SelectDirectory(directory);
		}

		internal void AfterSelectionChanged(Action action)
		{
			// Handlers are only ever added, so each call adds one more run of its action per
			// selection change.
			this.SelectionChanged += (s, e) => action();
		}

		/// <summary>
		/// Subscribers run before the SelectedDirectory notification is raised.
		/// </summary>
		private void SelectDirectory(IFilesFilter directory)
		{
			if (this.selectedDirectory == directory)
				return;

			this.selectedDirectory = directory;
			this.SelectionChanged?.Invoke(this, EventArgs.Empty);
			this.Notify(nameof(this.SelectedDirectory));
		}
	}
}
