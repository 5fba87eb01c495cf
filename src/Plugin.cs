/*
 * Wraps an arbitrary plugin object in a proxy that mirrors the plugin's own valid and garbage
 * state, caches its type's custom attributes, and can be tied to a native proxy cell through
 * CellMapper. The proxy starts invalid and garbage; Initialize copies the plugin's validity,
 * subscribes OnValidityChanged only when the plugin is valid and no handler is held, then rebuilds
 * the attribute cache. PlugIn adds a native cell when GetIPlugIn yields an interface and forwards
 * form and initialization calls through it. CleanUp marks the proxy garbage, detaches its handler,
 * passes the cell to UnmapPlugInProxyCell and drops the plugin.
 */
using System;
using System.Collections;
using System.Runtime.Remoting.Contexts;
using System.Runtime.InteropServices;
using Zalrotor.LogicAnalyzer.Common;
using Zalrotor.LogicAnalyzer.PlugIn;
using System.Windows.Forms;

/// <summary>
/// Both structs reserve a fixed block of bytes, 24 and 12, with no named fields.
/// </summary>
[StructLayout(LayoutKind.Sequential, Size = 24)]
unsafe struct CcmTimestamp
{
}

[StructLayout(LayoutKind.Sequential, Size = 12)]
unsafe struct CcmSymbolOffset
{
}

[Synchronization]
abstract partial class PlugInProxy : IValidity, IDisposable
{
    #region Protected Members

    protected object m_pPlugInInstance;
    protected Hashtable m_pCustomAttributes;
    protected unsafe CnetmPlugInProxyCell* m_pAfcCell;
    protected bool m_IsValid;
    protected bool m_IsGarbage;
    /// <summary>
    /// Set by LogException; the validity and garbage accessors and PlugIn's forwarding members
    /// clear it when they start.
    /// </summary>
    protected bool m_CaughtException;
    public EventHandler m_pValidityChangedEventDelegate;

    public unsafe PlugInProxy(object pPlugInInstance)
    {
        m_pPlugInInstance = pPlugInInstance;
        m_pCustomAttributes = new Hashtable();

        m_pAfcCell = null;
        m_IsValid = false;
        // Starts garbage, and it is cleared only through SetIsValid(true) or SetIsGarbage(false).
        m_IsGarbage = true;
        m_CaughtException = false;

        m_pValidityChangedEventDelegate = null;

        Initialize();
    }

    private void OnFinalize()
    {
        CleanUp();
    }

    public object GetPlugInInstance()
    {
        return m_pPlugInInstance;
    }

    public virtual void SetPlugInInstance(object plugIn)
    {
        // The handler moves to the new instance: CreateIValidityConnections attaches one only
        // when none is held.
        IValidity iValidity = GetIValidity();
        if (null != iValidity && null != m_pValidityChangedEventDelegate)
        {
            iValidity.ValidityChanged -= m_pValidityChangedEventDelegate;
            m_pValidityChangedEventDelegate = null;
        }
        m_pPlugInInstance = plugIn;
        Initialize();
    }

    public unsafe CnetmPlugInProxyCell* GetPlugInProxyCell()
    {
        return m_pAfcCell;
    }

    protected void CaughtException([System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)] bool hadException)
    {
        m_CaughtException = hadException;
    }

    [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
    // Used by some of the derived classes.  Therefore can't be private.
    public bool CaughtException()
    {
        return m_CaughtException;
    }

    public virtual bool IsValid
    {
        [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
        get
        {
            CaughtException(false);
            return m_IsValid;
        }
    }

    public void SetIsValid([System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)] bool isValid)
    {
        CaughtException(false);

        // Repeated calls with the current value do nothing, so clients are notified only on a real
        // change; becoming valid also clears garbage, while becoming invalid leaves the garbage
        // flag alone.
        if (isValid != m_IsValid)
        {
            m_IsValid = isValid;

            // Can't be garbage if this object is valid
            if (isValid)
            {
                m_IsGarbage = false;
            }

            NotifyClientsValidityChanged();
        }
    }

    public virtual bool IsGarbage
    {
        [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
        get
        {
            CaughtException(false);
            return m_IsGarbage;
        }

    }

    public void SetIsGarbage([System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)] bool isGarbage)
    {
        // wasGarbage never changes, so the test reduces to isGarbage: true also forces the proxy
        // invalid, while false only clears the flag and leaves validity as it was.
        bool wasGarbage = true;

        CaughtException(false);
        m_IsGarbage = isGarbage;

        // A garbage object is by default invalid
        if (wasGarbage == isGarbage)
        {
            SetIsValid(false);
        }
    }

    public unsafe void CleanUp()
    {
        SetIsGarbage(true);

        // The handler is detached before the plugin reference is dropped, since GetIValidity reads
        // that reference and would find nothing afterwards.
        IValidity iValidity = GetIValidity();
        if (null != iValidity)
        {
            EventHandler del = m_pValidityChangedEventDelegate;
            if (null != del)
            {
                iValidity.ValidityChanged -= del;
                m_pValidityChangedEventDelegate = null;
            }
        }

        CnetmPlugInProxyCell* pAfcCell;
        pAfcCell = m_pAfcCell;

        if (null != pAfcCell)
        {
            UnmapPlugInProxyCell(pAfcCell);
        }

        if (null != m_pPlugInInstance)
        {
            m_pPlugInInstance = null;
        }

        // Object has been destroyed!
        GC.SuppressFinalize(this);
    }


    public void OnValidityChanged(object sender, EventArgs e)
    {
        // Events whose sender is not the current plugin instance are ignored.
        if (null == sender || GetPlugInInstance() != sender)
            return;

        IValidity iValid = GetIValidity();
        if (null != iValid)
        {
            bool isGarbage = iValid.IsGarbage;

            // Garbage is copied first so that a garbage plugin ends invalid; for a valid plugin,
            // SetIsValid(true) then clears garbage and notifies if the proxy was invalid.
            SetIsGarbage(isGarbage);
            SetIsValid(iValid.IsValid);
        }
        else
        {
            // A plugin that no longer exposes IValidity is treated as gone.
            SetIsGarbage(true);
        }
    }

    #endregion

    #region Protected Members

    protected void Initialize()
    {
        CreateIValidityConnections();

        object pObj = m_pPlugInInstance;
        if (null != pObj)
        {
            Type pType = pObj.GetType();
            if (null != pType)
            {
                object[] customAttrs = pType.GetCustomAttributes(true);

                // The cache is rebuilt for each instance and includes attributes the type
                // inherits.
                m_pCustomAttributes.Clear();

                for (int i = 0; i < customAttrs.Length; ++i)
                {
                    try
                    {
                        object pCustomAttr = customAttrs[i];
                        pType = pCustomAttr.GetType();

                        // This will fail if multiple custom attributes exist on
                        // the plugin with the same type
                        m_pCustomAttributes.Add(pType, pCustomAttr);
                    }
                    catch (Exception e)
                    {
                        // The first attribute of a repeated type stays cached; the failed add only
                        // sets the caught-exception flag.
                        LogException(e);
                    }
                }
            }
        }
    }

    protected unsafe void MapPlugInProxyCell(CnetmPlugInProxyCell* pProxyCell)
    {
        // Once a cell is held, later calls are ignored; a null cell is stored without an
        // association and can still be replaced.
        if (null != m_pAfcCell)
            return;

        m_pAfcCell = pProxyCell;
        if (null != pProxyCell)
        {
            CellMapper.AddAssociation((CafcCell*)pProxyCell, this);
        }
    }
    protected virtual IValidity GetIValidity()
    {
        return GetPlugInInstance() as IValidity;
    }
    protected void CreateIValidityConnections()
    {
        IValidity iValid = GetIValidity();
        if (null != iValid)
        {
            // Assigned directly, so no clients are notified and the garbage flag is left as it
            // was.
            m_IsValid = iValid.IsValid;
        }

        EventHandler del = m_pValidityChangedEventDelegate;
        // A plugin that is invalid at this point gets no handler, so its later validity changes
        // are not mirrored.
        if (m_IsValid && null != iValid && null == del)
        {
            // Delegate isn't manually deleted.  Resource will be released
            // when parent (iValidity) disappears.
            del = new EventHandler(OnValidityChanged);
            m_pValidityChangedEventDelegate = del;
            iValid.ValidityChanged += del;
        }
    }

    protected void LogEvent(string eventName)
    {
        // This has not been implemented because these plugin classes will
        // not do any interop to the TPI / AFC.
    }

    protected void LogException(object exception)
    {
        // Only the flag is recorded; the exception object itself is not kept.
        CaughtException(true);
    }

    [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
    protected bool IsCustomAttributeAvailable(Type pType)
    {
        // I don't feel like writing this thing out to the log
        //  for each custom attribute it searches
        bool searchResult = false;

        try
        {
            // A null type makes the lookup throw, and the catch turns that into false with the
            // caught-exception flag set.
            searchResult = m_pCustomAttributes.ContainsKey(pType);
        }
        catch (Exception e)
        {
            LogException(e);
        }

        return searchResult;
    }

    protected object GetCustomAttribute(Type pType)
    {
        object pCustomAttr = null;

        try
        {
            // A missing type yields null from the Hashtable indexer; only a null type throws and
            // is logged.
            pCustomAttr = m_pCustomAttributes[pType];
        }
        catch (Exception e)
        {
            LogException(e);
        }

        return pCustomAttr;
    }

    #endregion

    //Implement IDisposable.
    protected virtual void Dispose([System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)] bool disposing)
    {
        // Disposal and CleanUp share one path; the non-disposing call does nothing here.
        if (disposing)
        {
            // Don't call Finalize - we want our inherited objects to
            // do their cleanup
            OnFinalize();
        }
    }
    #region IDisposable Members

    public void Dispose()
    {
        Dispose(true);
        GC.SuppressFinalize(this);
    }

    #endregion

    #region IValidity Members

    public virtual event EventHandler ValidityChanged;

    #endregion
}

[Synchronization]
partial class PlugIn : PlugInProxy, IPlugIn
{
    #region Public Methods

    public unsafe PlugIn(object pPlugInInstance)
        : base(pPlugInInstance)
    {
        bool constructed = false;
        try
        {
            // A native cell is made only when GetIPlugIn returns an interface; if allocation
            // fails, a null cell is mapped and the proxy has no native side.
            if (null != GetIPlugIn())
            {
                CnetmPlugIn* pCell = Module1.NativeNew<CnetmPlugIn>();
                CnetmPlugInProxyCell* proxyCell = null;
                // When allocation succeeds, the memory is overwritten with a default-initialized
                // value before it is used as a proxy cell.
                if (null != pCell)
                {
                    *pCell = new CnetmPlugIn();
                    proxyCell = (CnetmPlugInProxyCell*)pCell;
                }
                MapPlugInProxyCell(proxyCell);
            }

            // Without a result from GetAfcPlugIn, the proxy keeps whatever validity Initialize
            // copied; otherwise it becomes valid and stops being garbage.
            if (null == GetAfcPlugIn())
            {
                constructed = true;
                return;
            }
            else
            {
                SetIsValid(true);
            }
            constructed = true;
        }
        finally
        {
            if (!constructed)
                base.Dispose(true);
        }
    }

    #endregion

    #region Private Members

    private void OnDispose()
    {
    }
    #endregion

    public virtual Form PrimaryForm
    {
        get
        {
            CaughtException(false);

            Form pForm = null;
            IPlugIn iPlugIn = GetIPlugIn();
            // With no IPlugIn there is no form, so null is returned.
            if (null != iPlugIn)
            {
                pForm = iPlugIn.PrimaryForm;
            }

            return pForm;
        }
    }

    [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
    public virtual bool Initialize(Zalrotor.LogicAnalyzer.TpiNet.ITlaPlugInSupport support, [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)] bool userInit)
    {
        CaughtException(false);

        IPlugIn iPlugIn = GetIPlugIn();
        bool result = false;
        if (null != iPlugIn)
        {
            // Forwards both arguments; without IPlugIn the result is false and nothing is
            // initialized.
            result = iPlugIn.Initialize(support, userInit);
        }

        return result;
    }

    public override string ToString()
    {
        return base.ToString();
    }

    protected override void Dispose([System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)] bool disposing)
    {
        if (disposing)
        {
            // OnDispose is empty; the finally still hands off to PlugInProxy, whose disposing path
            // runs CleanUp.
            try
            {
                OnDispose();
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
