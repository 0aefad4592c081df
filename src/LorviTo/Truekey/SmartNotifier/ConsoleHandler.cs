/*
 * Declares the Win32 SetConsoleCtrlHandler import, its callback delegate and the logoff and
 * shutdown control codes, so a process can register a console control handler.
 */
using System.Runtime.InteropServices;

namespace LorviTo.Truekey.SmartNotifier
{
    static class ConsoleHandler
    {
        public enum CtrlTypes
        {
            CTRL_LOGOFF_EVENT = 5,
            CTRL_SHUTDOWN_EVENT = 6
        }

        public delegate bool HandlerFunc(CtrlTypes CtrlType);

        [DllImport("Kernel32", EntryPoint = "SetConsoleCtrlHandler")]
        public static extern bool SetConsoleCtrlHandler(HandlerFunc handler, bool add);

    }
}
