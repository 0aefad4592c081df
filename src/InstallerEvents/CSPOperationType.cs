namespace InstallerEvents
{
    internal enum CSPOperationType
    {
    }
}
