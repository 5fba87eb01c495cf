/*
 * Mirrors one logic-analyzer channel's name, polarity and compare-enable state.
 * AfcSystemChannelBit binds the object to native channel and instrument pointers, registers a
 * bridge cell and seeds polarity and compare-enable from two flags in the channel. Property
 * setters do not store anything themselves: each one passes its value to NetRoot.Dispatch with a
 * handler delegate. updatePolarity and updateCompareEnable store a new value and raise the
 * matching event only when it differs from the cached one. Dispose removes the bridge cell before
 * calling the base Dispose.
 */
using System;
using Zalrotor.LogicAnalyzer.Common;
using System.Runtime.CompilerServices;
using System.Windows.Forms;

internal partial class ChannelBit : TpiProxyCell, Zalrotor.LogicAnalyzer.Common.IChannelBit {
    public string m_channelBitUsername;
    public string m_channelBitHardwareName;
    public Zalrotor.LogicAnalyzer.Common.PolarityValue m_polarityValue;
    public bool m_compareEnable;

    // Pointers to External things 
    public unsafe CjmChannel* m_pChan;
    public unsafe CjmInstrument* m_pLaInst;
    public unsafe CnetmAfcBridgeCell* m_pChannelBridge;

    public bool m_readOnlySetup;
    public bool m_canGroup;
    public bool m_fromProbe;

    /// <summary>
    /// Stores readOnlySetup; CanGroup and FromProbe start false.
    /// </summary>
    public ChannelBit(bool readOnlySetup) {
        this.m_readOnlySetup = readOnlySetup;
        m_canGroup = false;
        m_fromProbe = false;
    }
    public override string Name {
        get {
            return m_channelBitUsername;
        }
        set {
            object[] args = {
                value
            };
            // The value goes through NetRoot.Dispatch to OnSetName, so the getter returns
            // m_channelBitUsername until that field changes.
            NetRoot.Dispatch(new SetNameDelegate(this.OnSetName), args);
        }
    }
    public delegate void SetNameDelegate(string name);

    public override string HardwareName {
        get {
            return m_channelBitHardwareName;
        }
    }
    public override Zalrotor.LogicAnalyzer.Common.PolarityValue Polarity {
        get {
            return this.m_polarityValue;
        }
        set {
            object[] args = {
                value
            };
            // The field is not written here; the cached polarity changes only when updatePolarity
            // is called.
            NetRoot.Dispatch(new SetPolarityDelegate(this.OnSetPolarity), args);
        }
    }
    public delegate void SetPolarityDelegate(Zalrotor.LogicAnalyzer.Common.PolarityValue polarity);

    public override bool CompareEnable {
        get {
            return m_compareEnable;
        }
        set {
            object[] args = {
                value
            };
            NetRoot.Dispatch(new CompareEnableDelegate(this.OnCompareEnable), args);
        }
    }
    public delegate void CompareEnableDelegate(bool enable);

    public override bool CanGroup {
        get {
            return m_canGroup;
        }
    }
    public override bool FromProbe {
        get {
            return m_fromProbe;
        }
    }
    /// <summary>
    /// Call once, after construction, before reading Polarity or CompareEnable. Otherwise they
    /// return field defaults.
    /// </summary>
    public unsafe void AfcSystemChannelBit(CjmChannel* pChan, CjmInstrument* pLaInst) {
        m_pChan = pChan;
        m_pLaInst = pLaInst;

        // The bridge cell is kept in m_pChannelBridge so that Dispose can pass the same pointer to
        // RemoveBridgeCell.
        m_pChannelBridge = AddBridgeCell((CafcCell*)pChan);

        // Reads the int at byte offset 148 of the channel and passes it to ReadFlag. A result of 0
        // selects Noninverted, and anything else selects Inverted.
        if (modImport.ReadFlag(*(int*)((byte*)m_pChan + 148)) == 0) {
            updatePolarity(Zalrotor.LogicAnalyzer.Common.PolarityValue.Noninverted);
        } else {
            updatePolarity(Zalrotor.LogicAnalyzer.Common.PolarityValue.Inverted);
        }
        // Same pattern at byte offset 152: a ReadFlag result of 0 disables compare, and any other
        // result enables it.
        if (modImport.ReadFlag(*(int*)((byte*)m_pChan + 152)) == 0) {
            updateCompareEnable(false);
        } else {
            updateCompareEnable(true);
        }
    }
    // Cleanup
    public override unsafe void Dispose() {
        // The null check and reset mean a second Dispose skips RemoveBridgeCell. An object never
        // bound by AfcSystemChannelBit skips it too.
        if ( m_pChannelBridge != null )
        {
            RemoveBridgeCell(m_pChannelBridge);
            m_pChannelBridge = null;
        }
        base.Dispose();
    }
    public void updatePolarity(Zalrotor.LogicAnalyzer.Common.PolarityValue polarity) {
        // The event is raised only on a real change, so repeated identical updates raise nothing.
        if (m_polarityValue != polarity)
        {
            m_polarityValue = polarity;
			// The event arguments are null, so handlers must read the new value back from the
			// sender.
			raise_PolarityChanged(this, null);
        }
    }
    public void updateCompareEnable(bool enable) {
        // Example: on a new object m_compareEnable is false, so a flag of 0 at bind time calls
        // updateCompareEnable(false) and raises no event. A flag of 1 sets the field to true and
        // raises CompareEnableChanged once.
        if (m_compareEnable != enable)
        {
            m_compareEnable = enable;
			raise_CompareEnableChanged(this, null);
        }
    }
    // Events

    // NameChanged Event
    private ObjectEventHandler m_nameChanged;
    public override event ObjectEventHandler NameChanged {
        // Synchronized locks this instance for add, remove and raise alike. Handlers therefore run
        // while that lock is held, and a subscription change from another thread waits until they
        // return.
        [MethodImpl(MethodImplOptions.Synchronized)]
        add {
            this.m_nameChanged = (ObjectEventHandler) Delegate.Combine(this.m_nameChanged, value);
        }
        [MethodImpl(MethodImplOptions.Synchronized)]
        remove {
            this.m_nameChanged = (ObjectEventHandler) Delegate.Remove(this.m_nameChanged, value);
        }
    }
    [MethodImpl(MethodImplOptions.Synchronized)]
    protected virtual void raise_NameChanged(object obj, ObjectEventArgs args) {
        if (null != this.m_nameChanged)
            this.m_nameChanged(obj, args);
    }




    // PolarityChanged Event
    private ObjectEventHandler m_polarityChanged;
    public override event ObjectEventHandler PolarityChanged {
        [MethodImpl(MethodImplOptions.Synchronized)]
        add {
            this.m_polarityChanged = (ObjectEventHandler) Delegate.Combine(this.m_polarityChanged, value);
        }
        [MethodImpl(MethodImplOptions.Synchronized)]
        remove {
            this.m_polarityChanged = (ObjectEventHandler) Delegate.Remove(this.m_polarityChanged, value);
        }
    }
    [MethodImpl(MethodImplOptions.Synchronized)]
    protected virtual void raise_PolarityChanged(object obj, ObjectEventArgs args) {
        if (null != this.m_polarityChanged)
            this.m_polarityChanged(obj, args);
    }



    // CompareEnableChanged Event
    private ObjectEventHandler m_compareEnableChanged;
    public override event ObjectEventHandler CompareEnableChanged {
        [MethodImpl(MethodImplOptions.Synchronized)]
        add {
            this.m_compareEnableChanged = (ObjectEventHandler) Delegate.Combine(this.m_compareEnableChanged, value);
        }
        [MethodImpl(MethodImplOptions.Synchronized)]
        remove {
            this.m_compareEnableChanged = (ObjectEventHandler) Delegate.Remove(this.m_compareEnableChanged, value);
        }
    }
    [MethodImpl(MethodImplOptions.Synchronized)]
    protected virtual void raise_CompareEnableChanged(object obj, ObjectEventArgs args) {
        if (null != this.m_compareEnableChanged)
            this.m_compareEnableChanged(obj, args);
    }

}
