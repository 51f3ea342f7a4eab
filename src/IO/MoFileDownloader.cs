/*
 * Downloads a model file to a local path: it reads the file's own stream, asking for the whole
 * file, and writes into a local file that FileMode.Create creates or empties first.
 */
using System.IO;
using MediaManager.Model;

namespace MediaManager.IO
{
    internal class MoFileDownloader : MoFileSynchronizer
    {
        public MoFileDownloader(FileBase file) : base(file) { }

        public MoFileDownloader(string localPath, FileBase file) : base(localPath, file) { }

        protected override Stream GetInputStream()
        {
            return file.FileInfo.OpenRead(true);
        }

        protected override Stream GetOutputStream()
        {
            return new FileStream(LocalPath, FileMode.Create);
        }
    }
}
