// Stands in for the native host application: its status-message calls into the bridge.

public unsafe struct CnetmStatusMessages
{
    /// <summary>The kind of message a native caller creates.</summary>
    public enum StatusMessageType
    {
        StatusMessageInfo,
        StatusMessageWarning,
        StatusMessageError,
    }
}
