using System;
using System.Runtime.InteropServices;
using System.Text;

namespace InstallerEvents
{
    internal static class Win32Export
    {
        public const UInt32 SEM_FAILCRITICALERRORS = 0x0001;
        public const UInt32 SEM_NOGPFAULTERRORBOX = 0x0002;
        public const UInt32 SEM_NOOPENFILEERRORBOX = 0x8000;

        [DllImport("kernel32")]
        public static extern UInt32 SetErrorMode(UInt32 uMode);

        [DllImport("kernel32")]
        public static extern IntPtr LoadLibrary(string lpFileName);

        [DllImport("kernel32")]
        public static extern bool FreeLibrary(IntPtr hModule);

        [DllImport("kernel32")]
        public static extern int GetLastError();

        [DllImport("kernel32")]
        public static extern int GetShortPathName(string lpszLongPath, StringBuilder lpszShortPath, int cchBuffer);
    }
}
