/*
 * Log severity names; their underlying values follow declaration order, starting at zero.
 */
namespace Zenleren.TrueKey.Installer.Library.Support
{
    public enum LogLevel
    {
        Debug,
        Error,
        Info,
        Trace,
        Warn
    }
}
