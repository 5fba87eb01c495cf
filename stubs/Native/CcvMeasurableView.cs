// Stands in for the native host application: the measurable (waveform or listing) data view.

public unsafe struct CcvMeasurableView
{
    /// <summary>The value of a channel at the point a drag or a measurement names.</summary>
    public enum ChannelValue
    {
    }
}
