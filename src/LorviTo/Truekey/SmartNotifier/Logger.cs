using Zenleren.TrueKey.Installer.Library.Support;
using InstallerLogger = Zenleren.TrueKey.Installer.Library.Support.Logger;

namespace LorviTo.Truekey.SmartNotifier
{
    /// <summary>
    /// Writes through the installer library's log, which is on only when the registry enables it.
    /// </summary>
    static class Logger
    {
        public static void Trace(string message)
        {
            InstallerLogger.GetInstance().WriteToLog(LogLevel.Trace, message);
        }

        public static void Info(string message)
        {
            InstallerLogger.GetInstance().WriteToLog(LogLevel.Info, message);
        }

        public static void Error(string message)
        {
            InstallerLogger.GetInstance().WriteToLog(LogLevel.Error, message);
        }
    }
}
