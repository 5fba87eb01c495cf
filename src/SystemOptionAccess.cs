/*
 * Exposes a default-number-of-cursors change event on a TPI proxy cell. Update turns a
 * notification from the bridge cell held in m_numCursorsBridge into that event, and disposal runs
 * this class's cleanup before the base class disposes.
 */
using System;
using System.Windows.Forms;
using Zalrotor.LogicAnalyzer.TpiNet;
using Zalrotor.LogicAnalyzer.Serial;

partial class SystemOptionAccess : TpiProxyCell, ISystemOptionAccess
{
	protected string m_stringSeparator;
	unsafe protected CnetmAfcBridgeCell * m_numCursorsBridge;
	private EventHandler m_NumberOfCursorsChanged;

	///////////////////////////////////////////////////////////

	private void DestructISystemOptionAccess()
	{
		this.CleanUp();
	}

	unsafe public override void Update(CnetmAfcBridgeCell * bridgeCell)
	{
		if (bridgeCell != null)
		{
			// Only the cursors bridge triggers the event; updates from any other bridge cell are
			// ignored.
			if (m_numCursorsBridge == bridgeCell) {
				NetRoot.RaiseEvent(m_NumberOfCursorsChanged, this, new EventArgs());
			}
		}
	}

	public virtual event EventHandler DefaultNumberOfCursorsChanged
	{
		// Handlers are kept in a private delegate field; removing the last one sets it back to
		// null.
		add { m_NumberOfCursorsChanged = (EventHandler) Delegate.Combine(m_NumberOfCursorsChanged, value); }
		remove { m_NumberOfCursorsChanged = (EventHandler) Delegate.Remove(m_NumberOfCursorsChanged, value); }
	}

	//----------------------------------------------------
    // IDisposable implementation
    //
    override protected void Dispose(bool disposing)
    {
        if (disposing)
        {
            try
            {
				DestructISystemOptionAccess();
			}
            finally
            {
                // The finally block makes sure the base class disposes even when this class's
                // cleanup throws.
                base.Dispose(true);
            }
        }
        else
        {
            base.Dispose(false);
        }
    }
};
