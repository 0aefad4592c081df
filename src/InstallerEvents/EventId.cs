namespace InstallerEvents
{
    public enum EventId
    {
    }
}
