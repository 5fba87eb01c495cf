using System;
using System.Collections.Generic;
using Zalrotor.LogicAnalyzer;
using Zalrotor.LogicAnalyzer.Common;
using ZalrotorLogicAnalyzer;

/// <summary>
/// The modules of the system: one logical module per instrument of the system model whose kind
/// has one (LA, DSO, external oscilloscope; the serial modules are made by SerialManager), each
/// made of one physical module per module of the instrument. They follow the instruments the
/// host adds and removes.
/// </summary>
unsafe internal partial class TlaSystem
{
    #region Fields
    // The module of each system instrument, in the order of the system model.
    private List<KeyValuePair<IntPtr, Module>> m_modules = new List<KeyValuePair<IntPtr, Module>>();
    private CnetmAfcBridgeCell* m_instrumentArrayBridge;
    #endregion

    #region Modules
    /// <summary>
    /// The module of the instrument's kind, attached to the instrument, with its physical
    /// modules; null for a kind that has no module here.
    /// </summary>
    private Module CreateModule(CsmInstrument* instrument)
    {
        Module module;
        Func<PhysicalModule> newPhysicalModule;
        switch (Module1.CsmInstrumentGetInstrumentType(instrument))
        {
            case SmInstrument.smiLA:
                module = new LAModule(this);
                newPhysicalModule = () => new PhysicalLAModule(this);
                break;
            case SmInstrument.smiDSO:
                module = new DSOModule(this);
                newPhysicalModule = () => new PhysicalDSOModule(this);
                break;
            case SmInstrument.smiExternalOscilloscope:
                module = new ExternalOscilloscopeModule(this);
                newPhysicalModule = () => new PhysicalExternalOscilloscopeModule(this);
                break;
            default:
                return null;
        }
        IPhysicalModule[] physicalModules = new IPhysicalModule[Module1.CsmInstrument_GetModuleCount(instrument)];
        for (int i = 0; i < physicalModules.Length; i++)
        {
            PhysicalModule physicalModule = newPhysicalModule();
            physicalModule.AfcSystemModule(Module1.CsmInstrument_GetModuleAt(instrument, i));
            physicalModule.SetLogicalModule(module);
            physicalModules[i] = physicalModule;
        }
        module.SetPhysicalModules(physicalModules);
        module.AfcSystemModule(instrument);
        return module;
    }

    private static void DisposeModule(Module module)
    {
        foreach (IPhysicalModule physicalModule in module.PhysicalModuleArray)
        {
            ((IDisposable)physicalModule).Dispose();
        }
        module.Dispose();
    }

    /// <summary>
    /// Makes the module of each instrument new in the system model and disposes the ones whose
    /// instrument is gone; each change is announced when asked to.
    /// </summary>
    private void SynchModules(bool notify)
    {
        List<KeyValuePair<IntPtr, Module>> current = new List<KeyValuePair<IntPtr, Module>>();
        List<Module> added = new List<Module>();
        for (CsmInstrument* instrument = m_afcSystem->GetFirstInstrument(); instrument != null; instrument = m_afcSystem->GetNextInstrument(instrument))
        {
            int at = m_modules.FindIndex(e => e.Key == (IntPtr)instrument);
            if (at >= 0)
            {
                current.Add(m_modules[at]);
                m_modules.RemoveAt(at);
                continue;
            }
            Module module = CreateModule(instrument);
            if (module != null)
            {
                current.Add(new KeyValuePair<IntPtr, Module>((IntPtr)instrument, module));
                added.Add(module);
            }
        }
        List<KeyValuePair<IntPtr, Module>> removed = m_modules;
        m_modules = current;

        foreach (KeyValuePair<IntPtr, Module> entry in removed)
        {
            if (notify)
                HandleSourcesChanged(this, new SystemCollectionEventArgs(entry.Value, false));
            DisposeModule(entry.Value);
        }
        if (notify)
        {
            foreach (Module module in added)
                HandleSourcesChanged(this, new SystemCollectionEventArgs(module, true));
        }
    }
    #endregion
}
