using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using MediaManager.IO;
using MediaManager.Progress;

namespace MediaManager.Scanning
{
    /// <summary>
    /// The folders and files found below one root directory of a device.
    /// </summary>
    internal class FileTree
    {
        public FileTree(IDirectoryInfo rootDirectory)
        {
            Root = new Node(rootDirectory, null);
        }

        public Node Root { get; }

        /// <summary>
        /// Walks the whole tree on a worker thread. Folders that cannot be read stay empty; a stop
        /// request on the progress ends the walk by throwing. A missing root throws, so a folder
        /// that is away for a while does not make all its files look removed.
        /// </summary>
        public Task BuildAsync(ProgressCollection progress)
        {
            return Task.Run(() =>
            {
                progress?.Start();
                try
                {
                    if (!Root.DirectoryInfo.Exists)
                        throw new DirectoryNotFoundException($"The folder '{Root.DirectoryInfo.Path}' does not exist");

                    var pending = new Stack<Node>();
                    pending.Push(Root);

                    while (pending.Count > 0)
                    {
                        progress?.CheckStopOrPaused();

                        var node = pending.Pop();
                        if (progress != null)
                            progress.SecondaryText = node.DirectoryInfo.Path;

                        node.Load();
                        foreach (var child in node.Children)
                            pending.Push(child);
                    }
                }
                finally
                {
                    progress?.Finish();
                }
            });
        }

        public class Node
        {
            private readonly List<Node> children = new List<Node>();

            public Node(IDirectoryInfo directoryInfo, Node parent)
            {
                DirectoryInfo = directoryInfo;
                Parent = parent;
            }

            public IDirectoryInfo DirectoryInfo { get; }

            public Node Parent { get; }

            public IReadOnlyList<Node> Children => children;

            public List<IFileInfo> Files { get; } = new List<IFileInfo>();

            /// <summary>
            /// This node (when includeSelf) and every node below it, parents before children.
            /// </summary>
            public IEnumerable<Node> GetAllChildren(bool includeSelf)
            {
                if (includeSelf)
                    yield return this;

                foreach (var child in children)
                {
                    foreach (var node in child.GetAllChildren(true))
                        yield return node;
                }
            }

            internal void Load()
            {
                children.Clear();
                Files.Clear();

                try
                {
                    if (!DirectoryInfo.Exists)
                        return;

                    Files.AddRange(DirectoryInfo.EnumerateFiles());
                    children.AddRange(DirectoryInfo.EnumerateDirectories().Select(d => new Node(d, this)));
                }
                catch (Exception e)
                {
                    LogHelper.Info($"Cannot read the folder '{DirectoryInfo.Path}'", e);
                }
            }

            public override string ToString()
            {
                return DirectoryInfo.Path;
            }
        }
    }
}
