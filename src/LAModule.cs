/*
 * Logic analyzer module that owns a set of child setup objects and exposes the custom clock
 * options of its instrument. Readers of the options walk the native instrument each time through
 * GetCustomClockOptions and return null, -1 or 0 when there is no custom clock or the index is out
 * of range. Changes such as loading a support package or selecting an option are packed into
 * argument arrays and sent through NetRoot.Dispatch to their On handlers. Dispose runs CleanUp,
 * which disposes and clears every child object, before disposing the base module.
 */
using System;
using System.Runtime.Remoting.Contexts;
using Zalrotor.LogicAnalyzer;
using Zalrotor.LogicAnalyzer.TpiNet;
using Zalrotor.LogicAnalyzer.Common;

[Synchronization]
partial class LAModule : Module, ILAModule
{
    public LAModule(TlaSystem tlaSystem)
        : base(tlaSystem)
    {
    }

    public override unsafe void Update(CnetmAfcBridgeCell* bridgeCell)
    {
        base.Update(bridgeCell);
    }

    public void CleanUp()
    {
        // Each child is set to null after Dispose, so calling CleanUp again skips it.
        if (m_pTriggerObject != null)
        {
            m_pTriggerObject.Dispose();
            m_pTriggerObject = null;
        }
        if (m_pMemoryDepthObject != null)
        {
            m_pMemoryDepthObject.Dispose();
            m_pMemoryDepthObject = null;
        }
        if (m_pSamplePeriodObject != null)
        {
            m_pSamplePeriodObject.Dispose();
            m_pSamplePeriodObject = null;
        }
        if (m_pFiltersObject != null)
        {
            m_pFiltersObject.Dispose();
            m_pFiltersObject = null;
        }
        if (m_pAcquireModeObject != null)
        {
            m_pAcquireModeObject.Dispose();
            m_pAcquireModeObject = null;
        }
        if (m_pClockModeObject != null)
        {
            m_pClockModeObject.Dispose();
            m_pClockModeObject = null;
        }
        if (m_pThresholdsObject != null)
        {
            m_pThresholdsObject.Dispose();
            m_pThresholdsObject = null;
        }
        if (m_pCompareSetupObject != null)
        {
            m_pCompareSetupObject.Dispose();
            m_pCompareSetupObject = null;
        }
        if (m_pAcquisitionDataObject != null)
        {
            m_pAcquisitionDataObject.Dispose();
            m_pAcquisitionDataObject = null;
        }
        if (m_pChannelGroupingObject != null)
        {
            m_pChannelGroupingObject.Dispose();
            m_pChannelGroupingObject = null;
        }
        if (m_pLACaptureGroupingObject != null)
        {
            m_pLACaptureGroupingObject.Dispose();
            m_pLACaptureGroupingObject = null;
        }
        if (m_pLAInputSignalGroupingObject != null)
        {
            m_pLAInputSignalGroupingObject.Dispose();
            m_pLAInputSignalGroupingObject = null;
        }
    }

    public virtual IPhysicalLAModule[] PhysicalLAModules
    {
        get
        {
            // Returns a new typed array each call, so callers cannot replace entries in
            // m_PhysicalModules. Array.Copy casts each element and throws InvalidCastException if
            // any physical module does not implement IPhysicalLAModule.
            IPhysicalModule[] physicalModules = m_PhysicalModules;
            int count = physicalModules.Length;
            IPhysicalLAModule[] laModules = new IPhysicalLAModule[count];
            Array.Copy(physicalModules, laModules, count);
            return laModules;
        }
    }

    public virtual void LoadSupportPackage(string name)
    {
        object[] args = new object[1];
        args[0] = name;
        NetRoot.Dispatch(new LoadSupportPackageDelegate(OnLoadSupportPackage), args);
    }

    /// <summary>
    /// Returns null at the first missing link in the chain of instrument, clock, custom clock and
    /// options, and also when the clock type is not Custom.
    /// </summary>
    private unsafe CjmCustomOptions* GetCustomClockOptions()
    {
        CjmInstrument* instrument = GetLAInstrument();
        if (instrument == null)
        {
            return null;
        }
        CjmClock* clock = instrument->m_pClock;
        if (clock == null || clock->GetClockType() != ClockType.Custom)
        {
            return null;
        }
        CjmCustomClock* customClock = clock->m_pCustomClock;
        if (customClock == null)
        {
            return null;
        }
        return customClock->m_pCustomOptions;
    }

    public virtual unsafe string GetSupportPackageClockOptName(int index)
    {
        CjmCustomOptions* options = GetCustomClockOptions();
        // Valid indices run from 0 to GetCount() - 1; anything else, or no custom clock, gives
        // null.
        if (options != null && index >= 0 && index < options->GetCount())
        {
            return new string(options->GetName(index, OptionOrSelectionType.Name));
        }
        return null;
    }

    public virtual unsafe string[] GetSupportPackageClockOptSelNames(int index)
    {
        CjmCustomOptions* options = GetCustomClockOptions();
        if (options != null && index >= 0 && index < options->GetCount())
        {
            int selectionCount = options->GetSelectionCount(index);
            // An option with no selections yields null, not an empty array. Example: an option
            // with 3 selections yields 3 names in selection order.
            if (selectionCount > 0)
            {
                string[] names = new string[selectionCount];
                for (int selection = 0; selection < selectionCount; selection++)
                {
                    names[selection] = new string(
                        options->GetSelectionName(index, selection, OptionOrSelectionType.Name)->GetString());
                }
                return names;
            }
        }
        return null;
    }

    public virtual unsafe int GetSupportPackageClockOptSel(int index)
    {
        CjmCustomOptions* options = GetCustomClockOptions();
        if (options != null && index >= 0 && index < options->GetCount())
        {
            return options->CurrentSelection(index);
        }
        // -1 means no custom clock or an index out of range.
        return -1;
    }

    public virtual void SetSupportPackageClockOptSel(int index, int select)
    {
        // Argument order must match OnSetSupportPackageClockOptSel(index, select); the values are
        // boxed into the array.
        object[] args = new object[2];
        args[0] = index;
        args[1] = select;
        NetRoot.Dispatch(new SetSupportPackageClockOptSelDelegate(OnSetSupportPackageClockOptSel), args);
    }

    public unsafe void OnSetSupportPackageClockOptSel(int index, int select)
    {
        CjmCustomOptions* options = GetCustomClockOptions();
        // A bad index is ignored without error; select itself is not range-checked here and goes
        // straight to CurrentSelection.
        if (options != null && index >= 0 && index < options->GetCount())
        {
            try
            {
                // The change is made inside a transaction, and the finally ends it even if
                // CurrentSelection throws.
                GblBeginTransaction(0, 0);
                options->CurrentSelection(index, select);
            }
            finally
            {
                GblEndTransaction();
            }
        }
    }

    public virtual unsafe int SupportPackageClockOptCount
    {
        get
        {
            CjmCustomOptions* options = GetCustomClockOptions();
            if (options != null)
            {
                return options->GetCount();
            }
            // 0 when the clock is not a custom one.
            return 0;
        }
    }

    public override IDetailedStatus GetDetailedStatus()
    {
        // Cast with as, so a dispatched result that is not an IDetailedStatus comes back as null.
        return NetRoot.Dispatch(new GetDetailedStatusDelegate(OnGetDetailedStatus)) as IDetailedStatus;
    }

    public virtual int ImportChannelSetup(string fileName, ref string logFileName)
    {
        // Import and export use the same fixed option set, with the default FieldDelimiter value,
        // and forward to the overloads that take explicit options.
        ChannelImportExportOptions options = new ChannelImportExportOptions(default(FieldDelimiter), true, false, false, false, true, true);
        return ImportChannelSetup(fileName, options, ref logFileName);
    }

    public virtual int ExportChannelSetup(string fileName, ref string logFileName)
    {
        ChannelImportExportOptions options = new ChannelImportExportOptions(default(FieldDelimiter), true, false, false, false, true, true);
        return ExportChannelSetup(fileName, options, ref logFileName);
    }

    protected override void Dispose(bool disposing)
    {
        if (disposing)
        {
            try
            {
                CleanUp();
            }
            finally
            {
                // In finally so the base module is disposed even if a child's Dispose throws; the
                // finalizer path skips CleanUp.
                base.Dispose(true);
            }
        }
        else
        {
            base.Dispose(false);
        }
    }

    /// <summary>
    /// Child setup objects owned by this module; CleanUp disposes each one and clears its field.
    /// </summary>
    protected LATrigger m_pTriggerObject;
    protected LAFilters m_pFiltersObject;
    protected LAAcquireMode m_pAcquireModeObject;
    protected LAClockMode m_pClockModeObject;
    protected LAThresholds m_pThresholdsObject;
    protected LACompareSetup m_pCompareSetupObject;
    protected LAAcquisitionData m_pAcquisitionDataObject;
    protected LAMemoryDepth m_pMemoryDepthObject;
    protected LASamplePeriod m_pSamplePeriodObject;
    protected ChannelGrouping m_pChannelGroupingObject;
    protected LACaptureGrouping m_pLACaptureGroupingObject;
    protected LAInputSignalGrouping m_pLAInputSignalGroupingObject;

    /// <summary>
    /// Mutable holder for a string; ImportExportDelegate takes one in place of a ref string
    /// parameter.
    /// </summary>
    protected class StringRef
    {
        public string str;
    }

    public delegate IDetailedStatus GetDetailedStatusDelegate();
    protected delegate int ImportExportDelegate(string fileName, ChannelImportExportOptions options, StringRef logFileName);
    public delegate void LoadSupportPackageDelegate(string name);
    public delegate void SetSupportPackageClockOptSelDelegate(int index, int select);
}
