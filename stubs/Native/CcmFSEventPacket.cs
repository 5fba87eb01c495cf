// Stands in for the native host application: the packet event of a search clause.

/// <summary>
/// The packet event; the bridge names only its sideband-sample kinds.
/// </summary>
public unsafe struct CcmFSEventPacket
{
    public enum SidebandSample
    {
        PACKET_SIDEBAND_SAMPLE_NONE,
        PACKET_SIDEBAND_SAMPLE_BEGIN,
        PACKET_SIDEBAND_SAMPLE_END,
    }
}
