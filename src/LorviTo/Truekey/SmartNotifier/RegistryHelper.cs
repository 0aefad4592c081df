using System;
using System.Collections.Generic;
using System.Security.Principal;
using Microsoft.Win32;

namespace LorviTo.Truekey.SmartNotifier
{
    /// <summary>
    /// Registry access for the tasks. Paths may hold doubled backslashes, which Windows folds into
    /// one; they are folded here too, so both spellings reach one key.
    /// </summary>
    static class RegistryHelper
    {
        /// <summary>
        /// The current user's key under HKEY_USERS, named by the user's SID where the system gives
        /// one, else by the user name, joined to path.
        /// </summary>
        public static string WithCurrentUserPath(string path)
        {
            string user;
            try
            {
                user = WindowsIdentity.GetCurrent().User.Value;
            }
            catch (NotImplementedException)
            {
                user = Environment.UserName;
            }

            return user + "\\" + path;
        }

        private static string Fold(string path)
        {
            return path.Replace("\\\\", "\\");
        }

        internal static RegistryKey OpenKey(RegistryKey hive, string path, bool writable = false)
        {
            return hive.OpenSubKey(Fold(path), writable);
        }

        public static string[] GetRegistrySubKeys(RegistryKey hive, string path)
        {
            using (var key = OpenKey(hive, path))
            {
                return key != null ? key.GetSubKeyNames() : new string[0];
            }
        }

        /// <summary>
        /// The named values that are present; missing ones are left out.
        /// </summary>
        public static Dictionary<string, object> ReadRegistryValues(RegistryKey hive, string path, IEnumerable<string> names)
        {
            var values = new Dictionary<string, object>();
            using (var key = OpenKey(hive, path))
            {
                if (key != null)
                {
                    foreach (var name in names)
                    {
                        var value = key.GetValue(name);
                        if (value != null)
                        {
                            values[name] = value;
                        }
                    }
                }
            }

            return values;
        }

        /// <summary>
        /// Writes only into a key that exists, false when it is gone; a long is written as a QWORD,
        /// an int as a DWORD.
        /// </summary>
        public static bool WriteRegistryValues(RegistryKey hive, string path, Dictionary<string, object> values)
        {
            try
            {
                using (var key = OpenKey(hive, path, true))
                {
                    if (key == null)
                    {
                        return false;
                    }

                    foreach (var value in values)
                    {
                        if (value.Value is long)
                            key.SetValue(value.Key, value.Value, RegistryValueKind.QWord);
                        else
                            key.SetValue(value.Key, value.Value);
                    }
                }

                return true;
            }
            catch (Exception ex)
            {
                Logger.Error("WriteRegistryValues [" + path + "] " + ex.Message);
                return false;
            }
        }

        public static void RemoveRegistryKeyValue(RegistryKey hive, string path, string name)
        {
            using (var key = OpenKey(hive, path, true))
            {
                if (key != null)
                {
                    key.DeleteValue(name, false);
                }
            }
        }
    }
}
