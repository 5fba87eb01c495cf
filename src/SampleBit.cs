/*
 * A channel bit that holds a user name, a hardware name and an alignment in public fields and
 * exposes them through ISampleBit. Through the properties the names are read-only, while Alignment
 * can be read and set. NameChanged is raised only through raise_NameChanged.
 */
using System.Runtime.InteropServices;

using Zalrotor.LogicAnalyzer.Common;

internal class SampleBit : TpiProxyCell, ISampleBit
{
    public string m_strUsername;
    public string m_strHardwarename;
    public long m_nAlignment;

    public virtual event ObjectEventHandler NameChanged;

    public SampleBit(string strUsername, string strHardwarename, long nAlignment)
    {
        // If an assignment threw, the finally disposes the base before the exception propagates.
        bool constructed = false;
        try
        {
            m_strUsername = strUsername;
            m_strHardwarename = strHardwarename;
            m_nAlignment = nAlignment;
            constructed = true;
        }
        finally
        {
            if (!constructed)
            {
                base.Dispose(true);
            }
        }
    }

    public SampleBit([MarshalAs(UnmanagedType.U1)] bool bReadOnlySetup)
    {
    }

    public virtual string Name => m_strUsername;

    public virtual string HardwareName => m_strHardwarename;

    public virtual long Alignment
    {
        get
        {
            return m_nAlignment;
        }
        set
        {
            m_nAlignment = value;
        }
    }

    public override unsafe void Update(CnetmAfcBridgeCell* bridgeCell)
    {
    }

    public void CleanUp()
    {
    }

    protected virtual void raise_NameChanged(object sender, ObjectEventArgs e)
    {
        // The null-conditional call raises nothing when no handler is attached.
        NameChanged?.Invoke(sender, e);
    }

    protected override void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
    {
        // The disposing flag is passed unchanged to the base in both branches.
        if (disposing)
        {
            try
            {
            }
            finally
            {
                base.Dispose(true);
            }
        }
        else
        {
            base.Dispose(false);
        }
    }
}
