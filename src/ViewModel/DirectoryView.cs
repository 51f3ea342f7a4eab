using System;
using System.Collections.Generic;
using System.Linq;
using MediaManager.SpecializedCollections;

namespace MediaManager.ViewModel
{
    /// <summary>
    /// A folder of the file browser tree: holds every file below the folder and one child view per
    /// sub-folder, created as files of that sub-folder arrive. Selecting it shows the files that
    /// lie directly in it.
    /// </summary>
    public class DirectoryView : InOutCollection<FileVm>, IFilesFilter
    {
        private readonly DeviceVm device;
        private bool isPlaying;

        public DirectoryView(IOutputCollection<FileVm> parent, string path, DeviceVm device = null)
            : this(parent, path, device, true)
        {
        }

        protected DirectoryView(IOutputCollection<FileVm> parent, string path, DeviceVm device, bool filterByPath)
            : base(parent, false)
        {
            this.device = device;
            Path = NormalizePath(path);
            Name = GetName(Path);
            DebugName = "Directory View (" + Path + ")";
            Comparer = FileVm.FileNameComparer;
            children.Comparer = Comparer<IInputCollection<FileVm>>.Create(
                (x, y) => string.Compare((x as DirectoryView)?.Name, (y as DirectoryView)?.Name, StringComparison.CurrentCultureIgnoreCase));
            if (filterByPath)
                InputFilter = f => (this.device == null || f.Device == this.device) && IsBelow(f);
            // Joined only now, so the parent sorts the view in by its name.
            parent?.AddChild(this);
        }

        /// <summary>
        /// The folder's full path, with '\' as separator and without a trailing one.
        /// </summary>
        public string Path { get; }

        /// <summary>
        /// The last part of the path; the whole path for a root folder.
        /// </summary>
        public string Name { get; internal set; }

        /// <summary>
        /// True while a file below the folder is playing.
        /// </summary>
        public bool IsPlaying
        {
            get { return isPlaying; }
            set { SetAndNotify(ref isPlaying, value); }
        }

        /// <summary>
        /// Every file below the folder.
        /// </summary>
        public IEnumerable<FileVm> Files => this;

        /// <summary>
        /// The sub-folder views found so far.
        /// </summary>
        public IEnumerable<DirectoryView> SubDirectories => children.OfType<DirectoryView>();

        /// <summary>
        /// True for a file that lies directly in this folder.
        /// </summary>
        public virtual bool Pass(FileVm file)
        {
            return file != null && string.Equals(GetDirectory(file), Path, StringComparison.OrdinalIgnoreCase)
                && (device == null || file.Device == device);
        }

        /// <summary>
        /// This view and every view below it that holds the file.
        /// </summary>
        public IEnumerable<DirectoryView> GetAllDirectoryViews(FileVm file)
        {
            if (file == null)
                return new DirectoryView[0];

            var result = new List<DirectoryView>();
            if (!(this is RootDirectoryView) && Contains(file))
                result.Add(this);
            foreach (var subDirectory in SubDirectories.ToList())
                result.AddRange(subDirectory.GetAllDirectoryViews(file));
            return result;
        }

        public override void OnParentAdded(FileVm[] items)
        {
            CreateSubDirectories(OnFilterInputItems(items));
            base.OnParentAdded(items);
        }

        protected override void OnReset()
        {
            CreateSubDirectories(OnFilterInputItems(ParentItems));
            base.OnReset();
            // A full rebuild of this view does not reach the sub-folder views by itself.
            ResetChildren();
        }

        /// <summary>
        /// Adds a child view for each sub-folder that holds one of the files and has none yet.
        /// </summary>
        protected virtual void CreateSubDirectories(IEnumerable<FileVm> files)
        {
            var existing = new HashSet<string>(SubDirectories.Select(d => d.Path), StringComparer.OrdinalIgnoreCase);
            foreach (var subPath in files.Select(GetSubDirectoryPath).Where(p => p != null).Distinct(StringComparer.OrdinalIgnoreCase).ToList())
            {
                if (existing.Add(subPath))
                    new DirectoryView(this, subPath, device);
            }
        }

        /// <summary>
        /// True for a file that lies in this folder or below it.
        /// </summary>
        protected bool IsBelow(FileVm file)
        {
            var directory = GetDirectory(file);
            return Path.Length == 0
                || string.Equals(directory, Path, StringComparison.OrdinalIgnoreCase)
                || directory.StartsWith(Path + "\\", StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// The path of the sub-folder of this folder that holds the file, or null when the file
        /// lies directly in this folder or outside it.
        /// </summary>
        private string GetSubDirectoryPath(FileVm file)
        {
            var directory = GetDirectory(file);
            var prefix = Path.Length == 0 ? string.Empty : Path + "\\";
            if (directory.Length <= prefix.Length || !directory.StartsWith(prefix, StringComparison.OrdinalIgnoreCase))
                return null;

            var separator = directory.IndexOf('\\', prefix.Length);
            return separator < 0 ? directory : directory.Substring(0, separator);
        }

        protected static string GetDirectory(FileVm file)
        {
            var path = NormalizePath(file?.Entity.Path);
            var separator = path.LastIndexOf('\\');
            return separator < 0 ? string.Empty : path.Substring(0, separator);
        }

        protected static string NormalizePath(string path)
        {
            return (path ?? string.Empty).Replace('/', '\\').TrimEnd('\\');
        }

        private static string GetName(string path)
        {
            var separator = path.LastIndexOf('\\');
            return separator < 0 ? path : path.Substring(separator + 1);
        }

        public override string ToString()
        {
            return Name;
        }
    }
}
