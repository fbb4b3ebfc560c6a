namespace Seagull.Framework.IPC.NamedPipes
{
    public enum InterProcessConnectionState
    {
        NotSet,
        Listening,
        Connected,
        Closed
    }
}
