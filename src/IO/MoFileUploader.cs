/*
 * Uploads a local file into a model file. It uses the shared chunked copy when the target can open
 * a write stream, and otherwise hands the whole local stream to the target's UploadStream. The
 * output stream it opens is kept so it can be handed back to the target's CloseStream when the
 * upload finishes.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using MediaManager.Model;
using ManagedInterfaces;

namespace MediaManager.IO
{
    internal class MoFileUploader : MoFileSynchronizer
    {
        private Stream outputStream;
        private IFileInfo fileInfo;
        public MoFileUploader(FileBase file) : base(file) { }

        public MoFileUploader(string localPath, FileBase file) : base(localPath, file) { }

        protected override Stream GetInputStream()
        {
            // The total is reset from the local file's actual length, so the copy loop stops at
            // what is really there rather than at the size stored on the model.
            TotalSize = new FileInfo(LocalPath).Length;
            return new FileStream(LocalPath, FileMode.Open, FileAccess.Read);
        }

        protected override Stream GetOutputStream()
        {
            fileInfo = base.file.FileInfo;
            outputStream = fileInfo.OpenWrite();
            // The upload replaces the whole content, so the old tail of a longer file goes too.
            outputStream.SetLength(0);
            return outputStream;
        }

        protected override async Task OnSynchronizeInternalOverride()
        {
            fileInfo = file.FileInfo;
            try
            {
                // If the target cannot open a write stream, or the stream copy throws, control
                // falls through to the UploadStream path below.
                if (fileInfo.CanOpenWriteStream)
                {
                    await base.OnSynchronizeInternalOverride();
                    return;
                }
            }
            catch (Exception e)
            {
                LogHelper.Info($"Trying to upload the file '{fileInfo?.Path}' with Upload method", e);
            }

            // UploadStream is synchronous, so it runs through Task.Run to keep the caller from
            // blocking.
            using (Stream input = GetInputStream())
                await Task.Run(() => fileInfo.UploadStream(input), cancellationTokenSource.Token);
        }

        protected override void OnFinished()
        {
            fileInfo.CloseStream(outputStream);
            base.OnFinished();
        }
    }
}
