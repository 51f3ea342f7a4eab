/*
 * Locates media player executables through the Windows registry. Each check returns the found path
 * through its out parameter and is true only when that path is non-empty and an existing file.
 * GetPlayerApp reads the Clients\Media command for the player, then the App Paths entry for its
 * executable. Winamp adds a per-user key as a further fallback. VLC reads its command line and
 * keeps the first quoted part. iTunes defers to AudialsInfo.
 */
using System;
using AudialsComponents;
using Microsoft.Win32;
using System.Text.RegularExpressions;
using System.IO;

namespace MediaManager.Utils
{
    static public class PlayerAppHelper
    {
        const string HKEY_CURRENT_USER = "HKEY_CURRENT_USER";
        const string HKEY_LOCAL_MACHINE = "HKEY_LOCAL_MACHINE";
        const string HKEY_CLASSES_ROOT = "HKEY_CLASSES_ROOT";
        public static bool IsWinampAvailable(out String path)
        {
            path = GetPlayerApp("Winamp", "winamp.exe");
            if (string.IsNullOrEmpty(path))
                path = Registry.GetValue(HKEY_CURRENT_USER + @"\SOFTWARE\Winamp", "winamp.exe", "") as string;

            return !String.IsNullOrEmpty(path) && File.Exists(path);
        }

        public static bool IsWmpAvailable(out String path)
        {
            path = GetPlayerApp("Windows Media Player", "wmplayer.exe");

            return !String.IsNullOrEmpty(path) && File.Exists(path);
        }

        public static bool IsITunesAvailable()
        {
            return AudialsInfo.Instance.IsITunesInstalled;
        }

        public static bool IsRealPlayerAvailable(out String path)
        {
            path = GetPlayerApp("RealOne Player", "RealPlay.exe");

            return !String.IsNullOrEmpty(path) && File.Exists(path);
        }

        public static bool IsVlcAvailable(out String path)
        {
            // Registry.GetValue returns null when the key itself is absent, and the "" default
            // only when the key exists without the value, so both outcomes are handled.
            path = Registry.GetValue(HKEY_CLASSES_ROOT + @"\Applications\vlc.exe\shell\Open\command", "", "") as string;
            if (path == null)
                return false;

            // For a command such as "C:\vlc\vlc.exe" "%1", the first quoted group yields the
            // executable path. Without quotes, the whole string is tested as the path.
            var match = Regex.Match(path, "\"(.*?)\"");
            
            if (match.Success)
                path = match.Groups[1].Value;

            return !String.IsNullOrEmpty(path) && File.Exists(path);
        }

        public static bool IsMediaMonkeyAvailable(out String path)
        {
            path = GetPlayerApp("MediaMonkey", "MediaMonkey.exe");

            return !String.IsNullOrEmpty(path) && File.Exists(path);
        }

        private static string GetPlayerApp(string regPlayerName, string regPlayerFileName)
        {
            // The stored command string is returned unchanged, and the file existence check is
            // left to the callers.
            var path = Registry.GetValue(HKEY_LOCAL_MACHINE + @"\SOFTWARE\Clients\Media\" + regPlayerName + @"\shell\open\command", "", "") as string;
            if (string.IsNullOrEmpty(path))
                path = Registry.GetValue(HKEY_LOCAL_MACHINE + @"\SOFTWARE\Microsoft\Windows\CurrentVersion\App Paths\" + regPlayerFileName, "", "") as string;
            return path;
        }
    }
}
