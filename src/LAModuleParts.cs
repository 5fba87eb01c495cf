/*
 * Adds the LA-specific parts of a module: the common instrument viewed as a CjmInstrument,
 * sub-objects built on demand, support-package access, and channel-setup import and export. The
 * sub-object getters throw after disposal, return null when there is no instrument, and cache the
 * object on first use; ResetInstRefs discards these objects when the instrument changes. Import
 * and export go through NetRoot.Dispatch to handlers that write or read one delimited line per
 * channel. The handlers can also write a summary log beside the data file.
 */
using System;
using System.Collections;
using System.IO;
using Zalrotor.LogicAnalyzer;
using Zalrotor.LogicAnalyzer.TpiNet;
using Zalrotor.LogicAnalyzer.Common;

partial class LAModule
{
    #region Instrument
    /// <summary>
    /// The module's common instrument seen as the LA instrument it is.
    /// </summary>
    public unsafe CjmInstrument* GetLAInstrument()
    {
        // A plain pointer cast, so a null common instrument stays null.
        return (CjmInstrument*)GetCommonInstrument();
    }

    /// <summary>
    /// A new instrument drops the sub-objects built on the old one; they are rebuilt on demand.
    /// </summary>
    protected override unsafe void ResetInstRefs()
    {
        // Saved before the base call, which may replace m_pCommonInstrument; comparing afterwards
        // tells whether the instrument really changed.
        CcmInstrument* previous = m_pCommonInstrument;
        base.ResetInstRefs();
        if (previous != m_pCommonInstrument)
        {
            // Runs only when the instrument differs, so a reset that keeps the same instrument
            // keeps the existing sub-objects and status object.
            CleanUp();
            if (m_pDetailedStatusObject != null)
            {
                m_pDetailedStatusObject.Dispose();
                m_pDetailedStatusObject = null;
            }
            // The filters are built with the instrument, so display elements can find the filter
            // their data source applies.
            if (GetLAInstrument() != null)
            {
                m_pFiltersObject = new LAFilters(this);
            }
        }
    }

    private void ThrowIfGarbage()
    {
        // The sub-object getters and OnGetDetailedStatus call this first, so access after disposal
        // throws ObjectDisposedException.
        if (IsGarbage)
        {
            throw new ObjectDisposedException("LAModule", "LAModule object accessed after being disposed.");
        }
    }

    /// <summary>
    /// The LA instrument's user-name cell, the one its setup window names its undo context after.
    /// </summary>
    protected override unsafe CafcCell* GetUserNameCell()
    {
        CjmInstrument* instrument = GetLAInstrument();
        return instrument != null ? Module1.CjmInstrument_GetUserNameCell(instrument) : null;
    }

    public override unsafe bool IsReadOnlySetup
    {
        get
        {
            CjmInstrument* instrument = GetLAInstrument();
            // A missing instrument counts as read-only.
            return instrument == null || Module1.LAInstrument_IsReadOnly(instrument);
        }
    }
    #endregion Instrument

    #region Sub-objects
    public virtual unsafe ILATrigger GetTriggerObject()
    {
        ThrowIfGarbage();
        CjmInstrument* instrument = GetLAInstrument();
        if (instrument == null)
        {
            return null;
        }
        // Built once and cached; later calls return the same wrapper while the field holds it.
        if (m_pTriggerObject == null)
        {
            m_pTriggerObject = new LATrigger(this, Module1.LAInstrument_GetTrigger(instrument));
        }
        return m_pTriggerObject;
    }

    public virtual unsafe IMemoryDepth GetMemoryDepthObject()
    {
        ThrowIfGarbage();
        if (GetLAInstrument() == null)
        {
            return null;
        }
        if (m_pMemoryDepthObject == null)
        {
            m_pMemoryDepthObject = new LAMemoryDepth(this);
        }
        return m_pMemoryDepthObject;
    }

    public virtual unsafe IClockMode GetClockModeObject()
    {
        ThrowIfGarbage();
        if (GetLAInstrument() == null)
        {
            return null;
        }
        if (m_pClockModeObject == null)
        {
            m_pClockModeObject = new LAClockMode(this);
        }
        return m_pClockModeObject;
    }

    public virtual unsafe IAcquireMode GetAcquireModeObject()
    {
        ThrowIfGarbage();
        if (GetLAInstrument() == null)
        {
            return null;
        }
        if (m_pAcquireModeObject == null)
        {
            m_pAcquireModeObject = new LAAcquireMode(this);
        }
        return m_pAcquireModeObject;
    }

    public override unsafe IAcquisitionData GetAcquisitionDataObject()
    {
        ThrowIfGarbage();
        if (GetLAInstrument() == null)
        {
            return null;
        }
        if (m_pAcquisitionDataObject == null)
        {
            m_pAcquisitionDataObject = new LAAcquisitionData(this);
        }
        return m_pAcquisitionDataObject;
    }

    public override unsafe IChannelGrouping GetChannelGroupingObject()
    {
        ThrowIfGarbage();
        if (GetLAInstrument() == null)
        {
            return null;
        }
        if (m_pChannelGroupingObject == null)
        {
            // The read-only flag is passed only when the grouping is first built.
            m_pChannelGroupingObject = new ChannelGrouping(this, Module1.LAInstrument_IsReadOnly(GetLAInstrument()));
        }
        return m_pChannelGroupingObject;
    }
    #endregion Sub-objects

    #region Support package
    /// <summary>
    /// The name of the support package loaded on the module, or null when none is.
    /// </summary>
    public virtual unsafe string GetSupportPackageName()
    {
        CjmInstrument* instrument = GetLAInstrument();
        if (instrument == null)
        {
            return null;
        }
        return Module1.LAInstrument_GetSupportPackage(instrument);
    }

    public unsafe void OnLoadSupportPackage(string name)
    {
        CjmInstrument* instrument = GetLAInstrument();
        if (instrument == null)
        {
            throw new InvalidOperationException("The module has no instrument to load a support package on.");
        }
        // Both checks happen before the transaction, so a refused load never opens one.
        if (Module1.LAInstrument_IsReadOnly(instrument))
        {
            throw new InvalidOperationException("Instrument setup is read only.");
        }
        try
        {
            // GblEndTransaction in finally closes the transaction even if setting the package
            // throws.
            GblBeginTransaction(0, 0);
            Module1.LAInstrument_SetSupportPackage(instrument, name);
        }
        finally
        {
            GblEndTransaction();
        }
    }
    #endregion Support package

    #region Status
    /// <summary>
    /// The status object of the current instrument; a new one replaces it once it has let go of
    /// a removed instrument.
    /// </summary>
    private LADetailedStatus m_pDetailedStatusObject;

    public unsafe IDetailedStatus OnGetDetailedStatus()
    {
        ThrowIfGarbage();
        if (GetLAInstrument() == null)
        {
            throw new InvalidOperationException("Module has no instrument from which to get detailed status.");
        }
        // The null check and the IsTracking check together mean that both the first call and a
        // call after tracking ended build a new object on the current instrument.
        if (m_pDetailedStatusObject == null || !m_pDetailedStatusObject.IsTracking)
        {
            m_pDetailedStatusObject = new LADetailedStatus(this);
        }
        return m_pDetailedStatusObject;
    }
    #endregion Status

    #region Channel setup import/export
    public virtual int ImportChannelSetup(string fileName, ChannelImportExportOptions options, ref string logFileName)
    {
        // The ref string travels in a StringRef because Dispatch passes arguments as an object
        // array; the handler stores the log name in it, and that name is copied back to
        // logFileName after the call.
        StringRef log = new StringRef();
        log.str = logFileName;
        object result = NetRoot.Dispatch(new ImportExportDelegate(OnImportChannelSetup), new object[] { fileName, options, log });
        logFileName = log.str;
        // The handler's count comes back boxed and is unboxed here.
        return (int)result;
    }

    public virtual int ExportChannelSetup(string fileName, ChannelImportExportOptions options, ref string logFileName)
    {
        StringRef log = new StringRef();
        log.str = logFileName;
        object result = NetRoot.Dispatch(new ImportExportDelegate(OnExportChannelSetup), new object[] { fileName, options, log });
        logFileName = log.str;
        return (int)result;
    }

    private static char DelimiterChar(FieldDelimiter delimiter)
    {
        // Tab, Semicolon and Space map to their characters; any other value falls back to a comma.
        switch (delimiter)
        {
            case FieldDelimiter.Tab:
                return '\t';
            case FieldDelimiter.Semicolon:
                return ';';
            case FieldDelimiter.Space:
                return ' ';
            default:
                return ',';
        }
    }

    /// <summary>
    /// Writes one line per channel: hardware name, then the user name when channel names are
    /// asked for, the polarity and the compare flag as the options say. Returns the number of
    /// channels written.
    /// </summary>
    protected int OnExportChannelSetup(string fileName, ChannelImportExportOptions options, StringRef logFileName)
    {
        IChannelGrouping grouping = GetChannelGroupingObject();
        if (grouping == null)
        {
            throw new InvalidOperationException("The module has no channels to export.");
        }
        char delimiter = DelimiterChar(options.Delimiter);
        int written = 0;
        // false opens the file for overwrite, so an existing export is replaced rather than
        // appended to.
        using (StreamWriter writer = new StreamWriter(fileName, false))
        {
            foreach (LAChannelBit bit in grouping.Bits)
            {
                string line = bit.HardwareName;
                if (options.ChannelNames)
                {
                    // Fields are appended in a fixed order that import reads back the same way.
                    // With all three options on, a line reads hardware name, user name, polarity
                    // and compare flag, separated by the delimiter.
                    line += delimiter + bit.Name;
                }
                if (options.Polarity)
                {
                    // Polarity is written as its enum name, which import parses back with
                    // Enum.Parse.
                    line += delimiter + bit.Polarity.ToString();
                }
                if (options.CompareEnable)
                {
                    // bool.ToString writes True or False, which bool.Parse accepts on import.
                    line += delimiter + bit.CompareEnable.ToString();
                }
                writer.WriteLine(line);
                written++;
            }
        }
        if (options.WriteLog)
        {
            // Only the summary line goes to the log; export logs no per-channel entries.
            logFileName.str = WriteLog(fileName, options, new string[] { "Exported " + written + " channels to " + fileName });
        }
        return written;
    }

    /// <summary>
    /// Reads lines written by export and applies them to the channels with the same hardware
    /// name. Lines naming no channel are logged. Returns the number of channels changed.
    /// </summary>
    protected int OnImportChannelSetup(string fileName, ChannelImportExportOptions options, StringRef logFileName)
    {
        IChannelGrouping grouping = GetChannelGroupingObject();
        if (grouping == null)
        {
            throw new InvalidOperationException("The module has no channels to import into.");
        }
        // Indexes the channels by hardware name; if two channels share a name, the later one
        // replaces the earlier entry.
        Hashtable bitsByHardwareName = new Hashtable();
        foreach (LAChannelBit bit in grouping.Bits)
        {
            bitsByHardwareName[bit.HardwareName] = bit;
        }
        char delimiter = DelimiterChar(options.Delimiter);
        ArrayList log = new ArrayList();
        int changed = 0;
        // Every line is counted, blank ones included, so the logged numbers match line positions
        // in the file, starting at 1.
        int lineNumber = 0;
        foreach (string line in File.ReadAllLines(fileName))
        {
            lineNumber++;
            // Whitespace-only lines are skipped without logging and without counting as a change.
            if (line.Trim().Length == 0)
            {
                continue;
            }
            // Field 0 is the hardware name; a line with no delimiter gives a single field, so only
            // the lookup happens.
            string[] fields = line.Split(delimiter);
            LAChannelBit bit = bitsByHardwareName[fields[0]] as LAChannelBit;
            if (bit == null)
            {
                log.Add("Line " + lineNumber + ": no channel named " + fields[0]);
                continue;
            }
            // field advances only when an option is on and a field remains, so the options must
            // match those used at export. For example, a line holding only a hardware name and a
            // polarity, imported with names on, would set the polarity text as the channel name.
            int field = 1;
            if (options.ChannelNames && field < fields.Length)
            {
                bit.OnSetName(fields[field++]);
            }
            if (options.Polarity && field < fields.Length)
            {
                // Enum.Parse and bool.Parse throw on text they do not recognise, which stops the
                // import at that line; earlier lines have already been applied.
                bit.OnSetPolarity((PolarityValue)Enum.Parse(typeof(PolarityValue), fields[field++]));
            }
            if (options.CompareEnable && field < fields.Length)
            {
                bit.OnCompareEnable(bool.Parse(fields[field++]));
            }
            // A matched line counts as changed even when missing fields meant no setter ran.
            changed++;
        }
        if (options.WriteLog)
        {
            log.Add("Imported " + changed + " channels from " + fileName);
            // The summary is added after any per-line messages, so the log lists unmatched lines
            // first.
            logFileName.str = WriteLog(fileName, options, (string[])log.ToArray(typeof(string)));
        }
        return changed;
    }

    private static string WriteLog(string fileName, ChannelImportExportOptions options, string[] lines)
    {
        // The log sits beside the data file with its extension replaced; for example, setup.csv
        // gives setup.log.
        string logName = Path.ChangeExtension(fileName, ".log");
        // The second argument is append, so OverwriteLog true rewrites the log and false adds to
        // it.
        using (StreamWriter writer = new StreamWriter(logName, !options.OverwriteLog))
        {
            foreach (string line in lines)
            {
                writer.WriteLine(line);
            }
        }
        return logName;
    }
    #endregion Channel setup import/export
}
