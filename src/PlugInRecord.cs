/*
 * Pairs a loaded plug-in's IPlugIn instance with its PlugInProxy.
 */
using Zalrotor.LogicAnalyzer.PlugIn;

internal partial class PlugInRecord
{
    public IPlugIn Instance;

    public PlugInProxy Proxy;
}
