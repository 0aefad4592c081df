// Stand-in for the vault component's validate export, which can't be had here. With no vault to
// look at it reports nothing wrong: success and an empty detail.
namespace InstallerEvents
{
    public static class TkVaultExport
    {
        public static string Callvalidate(ref bool success)
        {
            success = true;
            return string.Empty;
        }
    }
}
