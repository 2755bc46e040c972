/*
 * Reads, writes and removes the program's value under the current user's Run key; the value holds
 * the quoted path of the running executable.
 */
using Microsoft.Win32;

namespace WorkScheduler.Base.Util
{
    /// <summary>
    /// Starts the program when the user logs on to Windows (the user's Run key).
    /// </summary>
    public static class AutoStarter
    {
        private const string c_RunKey = @"Software\Microsoft\Windows\CurrentVersion\Run";
        private const string c_Name = "WorkScheduler";

        public static bool IsAutoStartEnabled
        {
            get
            {
                using var key = Registry.CurrentUser.OpenSubKey(c_RunKey);
                // Counts as enabled only if the stored path, with its quotes trimmed, equals
                // Environment.ProcessPath ignoring case. A value written by an executable at
                // another path reads as disabled.
                return key?.GetValue(c_Name) is string path && string.Equals(path.Trim('"'), Environment.ProcessPath, StringComparison.OrdinalIgnoreCase);
            }
        }

        public static void SetAutoStart()
        {
            using var key = Registry.CurrentUser.CreateSubKey(c_RunKey);
            key.SetValue(c_Name, $"\"{Environment.ProcessPath}\"");
        }

        public static void UnSetAutoStart()
        {
            using var key = Registry.CurrentUser.OpenSubKey(c_RunKey, true);
            // The key is opened writable; a missing key or a missing value is ignored rather than
            // thrown.
            key?.DeleteValue(c_Name, false);
        }
    }
}
