using System;
using Zalrotor.LogicAnalyzer.Common;

/// <summary>
/// class for internal tracking of BusDeskewServiceService services
/// </summary>
internal class BusDeskewServiceItem
{
    #region Constructor / Destructor

    /// <summary>
    /// Constructor
    /// </summary>
    /// <param name="handle">handle for service</param>
    /// <param name="service">BusDeskewService instance</param>
    public BusDeskewServiceItem(ValueType handle, IBusDeskewService service)
    {
        m_bdsHandle = null;
        m_bdService = null;

        m_bdsHandle = handle;
        m_bdService = service;
    }

    /// <summary>
    /// default Constructor
    /// </summary>
    public BusDeskewServiceItem()
    {
        m_bdsHandle = null;
        m_bdService = null;
    }

    #endregion // Constructor / Destructor

    #region Class Data

    ValueType m_bdsHandle;        // individual BusDeskewService instance handle
    IBusDeskewService m_bdService;  // BusDeskewService instance itself

    #endregion // Class Data

    #region Class Methods

    #endregion // Class Methods
}
