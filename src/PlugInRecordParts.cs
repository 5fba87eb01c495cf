using System;

internal partial class PlugInRecord
{
    /// <summary>Disposes the proxy and, when it is disposable, the plug-in instance.</summary>
    public void Dispose()
    {
        if (Proxy != null)
        {
            Proxy.Dispose();
            Proxy = null;
        }
        IDisposable disposable = Instance as IDisposable;
        Instance = null;
        if (disposable != null)
        {
            disposable.Dispose();
        }
    }
}
