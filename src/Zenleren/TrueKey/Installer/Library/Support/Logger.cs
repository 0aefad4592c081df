/*
 * Appends tab-separated lines to a log file under the user's temp folder, but only when a registry
 * value under HKLM enables it. GetInstance creates a single Logger lazily, and the enable flag and
 * log directory are fixed at that moment. Each write takes a shared lock, picks a file name if
 * needed, and opens, appends to and closes the file. Log holds one entry's level, message and
 * local-time stamps.
 */
using System;
using System.Linq;
using System.IO;
using System.Runtime.InteropServices;
using Microsoft.Win32;
using Zenleren.TrueKey.Installer.Library;

namespace Zenleren.TrueKey.Installer.Library.Support
{
    public class Logger
    {
        #region "Fields"
        /// <summary>
        /// Guards both the lazy creation in GetInstance and every file write, so writes from
        /// several threads are serialized.
        /// </summary>
        private static readonly object locker = new object();
        private static Logger instance = null;
        private string fileName;
        private string logsDirectory;
        private bool isLoggerEnable = false;
        #endregion

        #region "private methods"
        /// <summary>
        /// Registry or temp-folder changes after construction are not picked up, because both are
        /// read only here.
        /// </summary>
        private Logger()
        {
            if (!Directory.Exists(Path.GetTempPath()))
            {
                Directory.CreateDirectory(Path.GetTempPath());
            }

            //path where the log file will be written
            logsDirectory = Path.Combine(Path.GetTempPath(), Settings.Default.LogsFolder);

            //To know if loger is enabled
            isLoggerEnable = IsLoggingEnabled();
        }

        /// <summary>
        /// Double-checked locking: the second null test inside the lock stops two threads that
        /// passed the first test from both creating a Logger.
        /// </summary>
        public static Logger GetInstance()
        {
            if (instance == null)
            {
                lock (locker)
                {
                    if (instance == null)
                        instance = new Logger();
                }
            }

            return instance;
        }

        public void WriteToLog(LogLevel level, string message)
        {
            if (isLoggerEnable)
            {
                lock (locker)
                {
                    // A name is chosen on the first write (fileName is still null, so File.Exists
                    // returns false) and again whenever the file has been deleted. The name uses
                    // UTC to the second, as in TKInstaller_yyyyMMddHHmmss.log.
                    if (!File.Exists(fileName))
                    {
                        fileName = Path.Combine(logsDirectory, Settings.Default.LogFileName + "_" + DateTime.UtcNow.ToString("yyyyMMddHHmmss") + ".log");
                    }

                    Log log = new Log(level, message);
                    Flush(log);
                }
            }
        }

        public void Info(string message)
        {
            WriteToLog(LogLevel.Info, message);
        }

        public void Error(string message)
        {
            WriteToLog(LogLevel.Error, message);
        }

        public void Debug(string message)
        {
            WriteToLog(LogLevel.Debug, message);
        }
        #endregion

        #region "Flush"
        private void Flush(Log entry)
        {
            // If the logs folder cannot be created, the entry is dropped silently. An exception
            // from File.Open, however, still reaches the caller.
            if (!Directory.Exists(logsDirectory))
            {
                try
                {
                    Directory.CreateDirectory(logsDirectory);
                }
                catch (Exception)
                {
                    return;
                }
            }
            // Opened for append with FileShare.ReadWrite, so the file can be read while the
            // installer is running.
            using (FileStream fs = File.Open(fileName, FileMode.Append, FileAccess.Write, FileShare.ReadWrite))
            {
                using (StreamWriter sw = new StreamWriter(fs))
                {
                    // Each line holds the level, local time and message, separated by tabs.
                    // LogDate is not written.
                    sw.WriteLine(string.Format("{0}\t{1}\t{2}", entry.LogLevel.ToString(), entry.LogTime, entry.Message));
                    sw.Flush();
                }
            }
        }
        #endregion

        ~Logger()
        {
        }

        /// <summary>
        /// Logging is enabled only when the value is a DWORD equal to 1. A value of another type
        /// fails the int unboxing, which is caught and treated as disabled.
        /// </summary>
        public bool IsLoggingEnabled()
        {
            bool isLoggingEnabled = false;
            try
            {
                string keyPath = Settings.Default.WinRegistryYapClientPath + Settings.Default.WinRegistrySettingsSubPath;
                object value = GetRegistryValue(keyPath, "INSTALLER_LOGGER_ENABLE", RegistryHive.LocalMachine);

                if (value != null)
                {
                    isLoggingEnabled = ((int)value == 0x01);
                }
            }
            catch (Exception) { }

            return isLoggingEnabled;
        }

        #region "Registry Methods"

        private object GetRegistryValue(string keyPath, string key, RegistryHive registryHive = RegistryHive.LocalMachine)
        {
            RegistryKey regSubKey = GetRegistryKey(keyPath, registryHive);

            object value = null;

            try
            {
                if (regSubKey != null)
                {
                    value = regSubKey.GetValue(key);
                    regSubKey.Close();
                }
            }
            catch (Exception)
            {
            }

            return value;
        }

        private RegistryKey GetRegistryKey(string keyPath, RegistryHive registryHive)
        {
            RegistryKey regSubKey = null;
            try
            {
                RegistryKey regHive = OpenRegistryHive(registryHive);

                // The key is opened with write access. If that fails, for example without
                // sufficient rights, null is returned and logging stays off.
                regSubKey = regHive.OpenSubKey(keyPath, true);
                regHive.Close();
            }
            catch (Exception)
            { }

            return regSubKey;
        }

        private RegistryKey OpenRegistryHive(RegistryHive regHive)
        {
            RegistryKey regHiveKey = null;
            try
            {
                // The 64-bit view is chosen on a 64-bit OS, so a 32-bit process reads the native
                // key rather than the WOW6432Node copy.
                regHiveKey = RegistryKey.OpenBaseKey(regHive,
                Environment.Is64BitOperatingSystem ? RegistryView.Registry64 : RegistryView.Registry32);
            }
            catch (Exception)
            { }

            return regHiveKey;
        }

        #endregion
    }

    public class Log
    {
        public LogLevel LogLevel
        {
            get;
            set;
        }

        public string Message
        {
            get;
            set;
        }

        public string LogTime
        {
            get;
            set;
        }

        public string LogDate
        {
            get;
            set;
        }

        public Log(LogLevel logLevel, string message)
        {
            this.LogLevel = logLevel;
            this.Message = message;
            this.LogDate = DateTime.Now.ToString("yyyy-MM-dd");
            // Uses local time on a 12-hour clock with AM/PM, while the file name uses UTC.
            this.LogTime = DateTime.Now.ToString("hh:mm:ss.fff tt");
        }
    }
}
