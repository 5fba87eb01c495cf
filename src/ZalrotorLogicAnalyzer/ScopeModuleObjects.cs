namespace ZalrotorLogicAnalyzer
{
    // The sub-objects DSOModule and ExternalOscilloscopeModule hold: the modules leave them null
    // and only dispose them in CleanUp, so each is a bare proxy.

    /// <summary>
    /// A DSO module's record length.
    /// </summary>
    internal class DSOMemoryDepth : TpiProxyCell
    {
    }

    /// <summary>
    /// A DSO module's sample period.
    /// </summary>
    internal class DSOSamplePeriod : TpiProxyCell
    {
    }

    /// <summary>
    /// A DSO module's channel grouping.
    /// </summary>
    internal class DSOChannelGrouping : TpiProxyCell
    {
    }

    /// <summary>
    /// An external oscilloscope's channel grouping.
    /// </summary>
    internal class ExternalOscilloscopeChannelGrouping : TpiProxyCell
    {
    }
}
