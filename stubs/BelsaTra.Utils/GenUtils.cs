// Stand-in for the maker's general helpers: number conversion, the log folder and copying a folder tree.
using System;
using System.Globalization;
using System.IO;
using System.Reflection;

namespace BelsaTra.Utils
{
    public static class GenUtils
    {
        /// <summary>
        /// Converts a number or numeric text to int; anything else gives 0.
        /// </summary>
        public static int ObjectToInt(object value)
        {
            switch (value)
            {
                case null:
                    return 0;
                case int i:
                    return i;
                case string s:
                    return int.TryParse(s.Trim(), NumberStyles.Integer, CultureInfo.InvariantCulture, out int parsed) ? parsed : 0;
                case IConvertible convertible:
                    try
                    {
                        return convertible.ToInt32(CultureInfo.InvariantCulture);
                    }
                    catch (Exception)
                    {
                        return 0;
                    }
                default:
                    return 0;
            }
        }

        /// <summary>
        /// The folder for log files: "Logs" in the program's folder under the local application
        /// data. It is created when missing.
        /// </summary>
        public static string GetLogFolder()
        {
            var program = Assembly.GetEntryAssembly()?.GetName().Name ?? "MediaManager";
            var folder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), program, "Logs");
            Directory.CreateDirectory(folder);
            return folder;
        }

        /// <summary>
        /// Copies the folder with all its files and subfolders into the target folder, overwriting
        /// files that exist there. A missing source folder copies nothing.
        /// </summary>
        public static void XCopy(string sourceFolder, string targetFolder)
        {
            if (string.IsNullOrEmpty(sourceFolder) || !Directory.Exists(sourceFolder))
            {
                return;
            }
            Directory.CreateDirectory(targetFolder);
            foreach (var file in Directory.GetFiles(sourceFolder))
            {
                File.Copy(file, Path.Combine(targetFolder, Path.GetFileName(file)), true);
            }
            foreach (var folder in Directory.GetDirectories(sourceFolder))
            {
                XCopy(folder, Path.Combine(targetFolder, Path.GetFileName(folder)));
            }
        }
    }
}
