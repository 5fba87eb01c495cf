using Zalrotor.LogicAnalyzer.TpiNet;
using Zalrotor.LogicAnalyzer;
using Tpi = Zalrotor.LogicAnalyzer.Serial;
using Zalrotor.LogicAnalyzer.Common;
using System;
using ATL;
using Zalrotor.LogicAnalyzer.Serial;

/// <summary>
/// This is a class used by the shared serial support to 
/// interface to the SAModule class of the Tla700 application
/// </summary>
internal partial class SAModule : Module, ISAModule
{
    protected SAAcquisitionData[] m_acquisitionDataObjects;
    protected SAChannelGrouping[] m_channelGroupingObjects;
    protected SADetailedStatus m_status; 

    // Synchronization objects used to ensure thread safety
    protected readonly object m_acqDataLock = new object();
    protected readonly object m_chanGroupLock = new object();

    /// <summary>
    /// SAModule constructor
    /// </summary>
    /// <param name="tlaSystem">parent system</param>
    public SAModule(TlaSystem tlaSystem)
        : base(tlaSystem)
    { }

    /// <summary>
    /// Gets the ChannelGrouping object for the first ChannelGroup in the
    /// PhysicalModule array
    /// </summary>
    /// <returns>IChannelGrouping interface object</returns>
    public override unsafe IChannelGrouping GetChannelGroupingObject()
    {
        // A module without a common instrument never builds its channel groupings, so callers get
        // null rather than an empty object.
        var common = GetCommonInstrument();

        if (common == null)
        {
            return null;
        }

        // The check, the lazy build and the read of element zero share one lock so CleanUp cannot
        // null the array between them.
        lock (m_chanGroupLock)
        {
            if (m_channelGroupingObjects == null)
            {
                InitChannelGrouping();
            }

            // Only the first grouping is handed out; this assumes the build left a non-empty
            // array.
            return m_channelGroupingObjects[0];
        }
    }

    /// <summary>
    /// Gets the AcquisitionData object for the first ChannelGroup in the
    /// PhysicalModule array
    /// </summary>
    /// <returns>IAcquisitionData interface object</returns>
    public override IAcquisitionData GetAcquisitionDataObject()
    {
        SAAcquisitionData[] acqData;

        // The check, the lazy build and the read all happen under one lock; CleanUp takes the same
        // lock before disposing these objects.
        lock (m_acqDataLock)
        {
            if (m_acquisitionDataObjects == null)
            {
                InitAcquisitionData();
            }

            acqData = m_acquisitionDataObjects;
            // The build can leave the array null, so this is checked again after the lazy build.
            if (acqData == null)
            {
                return null;
            }
            else
            {
                return acqData[0];
            }
        }
    }

    /// <summary>
    /// GetDetailedStatus
    /// </summary>
    /// <returns>IDetailedStatus</returns>
    public override IDetailedStatus GetDetailedStatus()
    {
        // A disposed module throws instead of rebuilding status from hardware setup references it
        // has already released.
        if (!IsValid)
        {
            throw (new ObjectDisposedException("SAModule object accessed after being disposed."));
        }
        // A status object left invalid, for example after its timebase went away, is replaced
        // rather than returned.
        if (!(m_status != null && m_status.IsValid))
        {
            CreateDetailedStatus();
        }

        if (m_status != null && m_status.IsValid)
        {
            return m_status;
        }

        // Reached when no hardware setup, link or valid timebase exists, so no status could be
        // built.
        throw (new InvalidOperationException("Module has no valid timebase from which to get detailed status."));
    }

    /// <summary>
    /// GetSerialSetupObject
    /// </summary>
    /// <returns>Tpi.IHWSetup</returns>
    public virtual Tpi.IHWSetup GetSerialSetupObject()
    {
        var hwSetup = GetHWSetup();

        if (hwSetup != null)
        {
            return hwSetup.GetIHWSetup();
        }
        else
        {
            return null;
        }
    }

    /// <summary>
    /// Cleans up the arrays of Acquisition data and Channel grouping
    /// </summary>
    public void CleanUp()
    {
        // Clean up AcquisitionData array
        lock (m_acqDataLock)
        {
            // The null test runs under the lock, so of two CleanUp calls only the first disposes.
            if (null != m_acquisitionDataObjects)
            {
                int arrayLen = m_acquisitionDataObjects.Length;
                for (int i = 0; i < arrayLen; ++i)
                {
                    if (m_acquisitionDataObjects[i] != null)
                    {
                        m_acquisitionDataObjects[i].Dispose();
                    }
                }
                // Clearing before dropping the reference means anyone still holding the old array
                // sees nulls instead of disposed objects.
                Array.Clear(m_acquisitionDataObjects, 0, arrayLen);
                m_acquisitionDataObjects = null;
            }
        }

        // Clean up ChannelGrouping array
        lock (m_chanGroupLock)
        {
            if (null != m_channelGroupingObjects)
            {
                int arrayLen = m_channelGroupingObjects.Length;
                for (int i = 0; i < arrayLen; ++i)
                {
                    if (m_channelGroupingObjects[i] != null)
                    {
                        m_channelGroupingObjects[i].Dispose();
                    }
                }
                Array.Clear(m_channelGroupingObjects, 0, arrayLen);
                m_channelGroupingObjects = null;
            }
        }
    }

    /// <summary>
    /// Returns a new array so callers cannot replace entries in the module's own array.
    /// </summary>
    public virtual IPhysicalSAModule[] PhysicalSAModules
    {
        get
        {
            IPhysicalSAModule[] retVal;

            // Read once into a local so the length and the copy use the same array.
            IPhysicalModule[] tempPhysicalModules = m_PhysicalModules;

            int len = tempPhysicalModules.Length;

            retVal = new IPhysicalSAModule[len];

            // Array.Copy casts each element and throws if any physical module does not implement
            // IPhysicalSAModule.
            Array.Copy(tempPhysicalModules, retVal, len);

            return retVal;
        }
    }

    /// <summary>
    /// RunState
    /// </summary>
    public override RunStateValue RunState
    {
        get
        {
            throw new NotSupportedException("Property is not supported");
        }
    }

    /// <summary>
    /// Gets the Protocol name associated with the currently loaded
    /// support package
    /// </summary>
    public virtual string Protocol
    {
        get
        {
            Tpi.IHWSetup theHwSetup = null;
            string theProtocol = String.Empty;

            var hwSetup = GetHWSetup();
            if (hwSetup != null)
            {
                theHwSetup = hwSetup.GetIHWSetup();
            }
            if (theHwSetup != null)
            {
                IProtocolSupport protocolSupport = theHwSetup as IProtocolSupport;
                if (protocolSupport != null)
                {
                    // A package that names its protocol itself is preferred over the
                    // directory-name fallback below.
                    theProtocol = protocolSupport.Protocol;
                }
                else
                {
                    // Inferring protocol from the support directory.
                    string theBaseDir = theHwSetup.BaseDirectory;
                    char[] splitChars = new char[] { System.IO.Path.DirectorySeparatorChar };
                    // The last path segment is taken as the protocol, e.g. "...\Serial\I2C" gives
                    // "I2C". A trailing separator leaves an empty last segment, so the result is
                    // empty.
                    string[] splitPath = theBaseDir.Split(splitChars);
                    int len = splitPath.Length;
                    if (len > 0)
                    {
                        theProtocol = splitPath[len - 1];
                    }
                }
            }

            return theProtocol;
        }
    }

    /// <summary>
    /// Update function, calls the base class's and does sa module specific things
    /// </summary>
    public override unsafe void Update(CnetmAfcBridgeCell* bridgeCell)
    {
        // Instrument and status references are reset only when the loaded bridge cell is the one
        // being updated, before the base class processes it.
        if (bridgeCell == m_pLoadedBridge)
        {
            ResetInstRefs();
            ResetHWSetupRefs();
        }

        base.Update(bridgeCell);
    }

    /// <summary>
    /// ResetHWSetupRefs
    /// </summary>
    private void ResetHWSetupRefs()
    {
        // An existing status is re-pointed at the current timebase, which may be null, instead of
        // being recreated.
        if (m_status != null)
        {
            var tb = GetTimebase();
            m_status.Reinitialize(tb);
        }
    }

    /// <summary>
    /// Creates the detailed status object (only creates it if there is a channel)
    /// </summary>
    private void CreateDetailedStatus()
    {
        var tb = GetTimebase();

        // No status is created without a valid timebase, so m_status stays as it was.
        if (tb != null && tb.IsValid)
        {
            m_status = new SADetailedStatus(tb);
        }
    }

    /// <summary>
    /// Gets the timebase, assuming there is only one (or if there are more, just to
    /// grab the first one)
    /// </summary>
    /// <returns>IHWTimebase</returns>
    private Tpi.IHWTimebase GetTimebase()
    {
        Tpi.IHWLink theHwLink;
        Tpi.IHWSetup theHwSetup;
        Tpi.IHWTimebase theTimebase;

        var hwSetup = GetHWSetup();
        theHwSetup = null;
        theHwLink = null;
        theTimebase = null;

        if (hwSetup != null)
        {
            theHwSetup = hwSetup.GetIHWSetup();
        }
        if (theHwSetup != null)
        {
            // Only link 0 and timebase 0 are used. Indexing an empty collection throws instead of
            // returning null.
            theHwLink = theHwSetup.Links[0];
        }
        if (theHwLink != null)
        {
            theTimebase = theHwLink.Timebases[0];
        }

        return theTimebase;
    }
    #region IDisposable Members

    protected override void Dispose(
        bool disposing)
    {
        if (disposing == true)
        {
            // The base class is disposed in the finally block even if disposing a grouping or
            // acquisition object throws.
            try
            {
                CleanUp();
            }
            finally
            {
                base.Dispose(true);  // allow for potential sub-classing.
            }
        }
        else
        {
            base.Dispose(false);
        }
    }

    #endregion
}
