using System;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using MediaManager.IO;
using MediaManager.Model;

namespace MediaManager.Utils
{
    /// <summary>
    /// File name, path and content hash helpers shared by the IO, scanning and reorganizing code.
    /// </summary>
    public static class FileUtils
    {
        /// <summary>
        /// Characters Windows does not allow in a file name; they are replaced on every platform so
        /// names stay the same wherever the data is used.
        /// </summary>
        private static readonly char[] invalidNameChars = "<>:\"/\\|?*".ToCharArray().Concat(Enumerable.Range(0, 32).Select(i => (char) i)).ToArray();

        #region Hashes

        /// <summary>
        /// MD5 of the whole file content as lower-case hex; null when the file cannot be read.
        /// </summary>
        public static string BuildFileHash(IFileInfo file)
        {
            try
            {
                Stream stream = file.OpenRead(true);
                try
                {
                    return BuildFileHash(stream);
                }
                finally
                {
                    file.CloseStream(stream);
                }
            }
            catch (Exception e)
            {
                LogHelper.Info($"Cannot build the hash of '{file?.Path}'", e);
                return null;
            }
        }

        /// <summary>
        /// MD5 of the content of a local file; null when it cannot be read.
        /// </summary>
        public static string BuildFileHash(string localPath)
        {
            try
            {
                using (var stream = new FileStream(localPath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                    return BuildFileHash(stream);
            }
            catch (Exception e)
            {
                LogHelper.Info($"Cannot build the hash of '{localPath}'", e);
                return null;
            }
        }

        /// <summary>
        /// MD5 of the stream from its current position to its end; the stream is left at its end.
        /// </summary>
        public static string BuildFileHash(Stream stream)
        {
            using (var md5 = MD5.Create())
                return ToHex(md5.ComputeHash(stream));
        }

        public static string GetMd5(byte[] data)
        {
            using (var md5 = MD5.Create())
                return ToHex(md5.ComputeHash(data ?? new byte[0]));
        }

        private static string ToHex(byte[] hash)
        {
            var sb = new StringBuilder(hash.Length * 2);
            foreach (byte b in hash)
                sb.Append(b.ToString("x2"));
            return sb.ToString();
        }

        #endregion

        #region Names and paths

        /// <summary>
        /// Makes a string usable in a file or folder name: invalid characters become '_', e.g.
        /// "AC/DC: Live" gives "AC_DC_ Live". Nothing is cut, since the string may be only a part
        /// of a name (a rule's "{TrackNumber}" gives "3 " before the title).
        /// </summary>
        public static string AssureValidName(this string name)
        {
            if (string.IsNullOrEmpty(name))
                return name ?? "";

            var sb = new StringBuilder(name.Length);
            foreach (char c in name)
                sb.Append(invalidNameChars.Contains(c) ? '_' : c);

            return sb.ToString();
        }

        /// <summary>
        /// Makes every folder and file name of a path valid and cuts their trailing dots and
        /// spaces; the root ("C:\", "\\server\share\" or "/") is kept, both '\' and '/' separate
        /// parts, and empty parts are dropped.
        /// </summary>
        public static string AssureValidPath(this string path)
        {
            if (string.IsNullOrEmpty(path))
                return path ?? "";

            string root = "";
            try
            {
                root = Path.GetPathRoot(path) ?? "";
            }
            catch (ArgumentException)
            {
            }

            var parts = path.Substring(root.Length)
                            .Split('\\', '/')
                            .Select(p => p.AssureValidName().TrimEnd('.', ' '))
                            .Where(p => p.Length > 0);

            return root + string.Join(Path.DirectorySeparatorChar.ToString(), parts);
        }

        /// <summary>
        /// Gives a path on the device that no other file uses: the path itself when it is free or
        /// is the file's current path, otherwise the first free "name_1.ext", "name_2.ext", ...
        /// A path is used when it exists on the device or a stored file of the device has it.
        /// fileExists, when given, answers the check for the path itself without looking.
        /// </summary>
        public static string GetFinalPath(Device device, string path, string currentPath = null, bool? fileExists = null)
        {
            if (string.IsNullOrEmpty(path))
                return path;

            if (currentPath != null && string.Equals(path, currentPath, StringComparison.OrdinalIgnoreCase))
                return path;

            if (!(fileExists ?? IsPathUsed(device, path)))
                return path;

            string folder = Path.GetDirectoryName(path) ?? "";
            string name = Path.GetFileNameWithoutExtension(path);
            string extension = Path.GetExtension(path);

            for (int i = 1; ; i++)
            {
                string candidate = Path.Combine(folder, $"{name}_{i}{extension}");

                if (currentPath != null && string.Equals(candidate, currentPath, StringComparison.OrdinalIgnoreCase))
                    return candidate;

                if (!IsPathUsed(device, candidate))
                    return candidate;
            }
        }

        private static bool IsPathUsed(Device device, string path)
        {
            if (device == null)
                return File.Exists(path) || Directory.Exists(path);

            var collection = device.Collection;
            if (collection != null && MoManager.Instance.Data.GetFile(collection, path) != null)
                return true;

            try
            {
                return device.IO?.GetFile(path).Exists ?? File.Exists(path);
            }
            catch (Exception e)
            {
                // An unreachable device cannot tell; the path is then taken as free.
                LogHelper.Info($"Cannot check whether '{path}' exists on '{device.Name}'", e);
                return false;
            }
        }

        #endregion
    }
}
