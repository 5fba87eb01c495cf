using System;
using Zalrotor.LogicAnalyzer.Common;

/// <summary>
/// Represents a strategy to select the deskew service.
/// </summary>
internal class AutoDeskewDVWSelectStrategy : IBusDeskewDVWSelectStategy, IDisposable
{
    #region Private Members
    private AutoDeskewService m_adservice = null;
    #endregion // Private Members

    #region Protected Members
    #endregion // Protected Members

    #region IDisposable Members

    private void ReleaseResources()
    {
    }

    protected virtual void Dispose(bool disposing)
    {
        if (disposing)
        {
            ReleaseResources();
        }
    }

    /// <summary/>
    public void Dispose()
    {
        // Do not change this code. Put cleanup code in Dispose(bool disposing) above.
        Dispose(true);
        GC.SuppressFinalize(this);
    }

    #endregion IDisposable Members
}
