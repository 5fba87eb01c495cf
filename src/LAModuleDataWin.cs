using System;
using Zalrotor.LogicAnalyzer.TpiNet;

partial class LAModule
{
    /// <summary>
    /// The module's filters object, which display elements search for the filter their data
    /// source applies; null until the module has built it.
    /// </summary>
    internal LAFilters GetLAFiltersObject()
    {
        return m_pFiltersObject;
    }
}
