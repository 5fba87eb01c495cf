/*
 * Owns a set of objects that are both disposable and report validity, dropping each one that
 * reports itself garbage and disposing whatever remains when it is itself disposed. Add subscribes
 * one shared handler to each object's ValidityChanged, and OnValidityChanged removes the sender
 * and unsubscribes once it is garbage. Disposal empties the list from the end, disposing each
 * entry, and afterwards further adds are ignored.
 */
using System;
using System.Collections;
using Zalrotor.LogicAnalyzer.Common;

class OrphanDisposer : IDisposable
{
    private bool m_disposed;
    private ArrayList m_orphans;
    /// <summary>
    /// Created once and reused for every subscribe and unsubscribe; cleanup sets it to null, which
    /// also makes Add and OnValidityChanged return early.
    /// </summary>
    private EventHandler m_pValidityChangedEventDelegate;

    public OrphanDisposer()
    {
        m_disposed = false;
        m_orphans = null;
        m_pValidityChangedEventDelegate = null;

        // Create the delegate used in the Validity Changed events
        m_pValidityChangedEventDelegate = new EventHandler(OnValidityChanged);

        m_orphans = new ArrayList();
    }

    private void OnFinalize()
    {
        CleanUp();
        GC.SuppressFinalize(this);
    }

    public void Add(object obj)
    {
        if (m_disposed || null == m_orphans)
            return;

        if (null == m_pValidityChangedEventDelegate)
            return;

        lock (m_orphans)
        {
            IDisposable disposable = obj as IDisposable;
            IValidity validity = obj as IValidity;
            // Objects lacking either interface, already garbage, or already held are ignored, so
            // each held object carries the handler once.
            if (null == disposable || null == validity)
                return;

            if (validity.IsGarbage)
                return;

            if (m_orphans.Contains(obj))
                return;

            validity.ValidityChanged += m_pValidityChangedEventDelegate;
            m_orphans.Add(obj);
        }
    }

    public object[] Orphans
    {
        get
        {
            if (m_disposed)
                throw new ObjectDisposedException("Orphanage");

            if (null == m_orphans)
                return null;

            lock (m_orphans)
            {
                // Returns a copy taken under the lock, so callers can iterate while entries come
                // and go; after disposal, reading it throws.
                return m_orphans.ToArray();
            }
        }
    }

    #region Private Members

    private void OnValidityChanged(object sender, EventArgs e)
    {
        if (m_disposed || null == m_orphans)
            return;

        if (null == m_pValidityChangedEventDelegate)
            return;

        IValidity validity = sender as IValidity;
        // A change that leaves the sender non-garbage, such as only turning invalid, keeps it in
        // the list.
        if (null == validity || !validity.IsGarbage)
            return;

        lock (m_orphans)
        {
            m_orphans.Remove(sender);
            validity.ValidityChanged -= m_pValidityChangedEventDelegate;
        }
    }

    private void CleanUp()
    {
        if (m_disposed)
            return;

        if (null != m_orphans)
        {
            int size = m_orphans.Count;
            while(size > 0)
            {
                int i = size - 1;
                object obj = m_orphans[i];
                // Example: with three entries, index 2 is removed and disposed first; if that
                // disposal adds an entry, the count reads 3 again and the new entry is handled
                // next.
                m_orphans.RemoveAt(i);

                IValidity validity = obj as IValidity;
                EventHandler evtHandler = m_pValidityChangedEventDelegate;
                if (null != validity && null != evtHandler)
                    validity.ValidityChanged -= evtHandler;

                IDisposable disposable = obj as IDisposable;
                if (null != disposable)
                    disposable.Dispose();

                // The disposable object might have decided to add another 
                //  item to our list.
                size = m_orphans.Count;
            }
            m_orphans = null;
        }

        m_pValidityChangedEventDelegate = null;
        m_disposed = true;
    }
    #endregion

    //Implement IDisposable.
    protected virtual void Dispose([System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)] bool disposing)
    {
        // Only the disposing path does work, through OnFinalize, which cleans up and suppresses
        // finalization.
        if (disposing)
        {
            // Don't call Finalize - we want our inherited objects to
            // do their cleanup
            OnFinalize();
        }
    }

    public void Dispose()
    {
        Dispose(true);
        GC.SuppressFinalize(this);
    }
}
