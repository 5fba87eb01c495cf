using System;
using System.Collections;

using Zalrotor.LogicAnalyzer;
using Zalrotor.LogicAnalyzer.Common;

namespace Zalrotor.LogicAnalyzer.TpiNet
{
    abstract internal partial class LAElement
    {
        #region ctor
        /// <summary>
        /// Wraps a native display element: watches it for name changes and its data source for
        /// filter changes, and finds the LA module of the window's system the data comes from.
        /// </summary>
        protected unsafe LAElement(CcmElement* p_pElement, TlaSystem system)
        {
            if (p_pElement == null)
            {
                throw new ArgumentNullException("p_pElement");
            }

            m_pAfcElement = p_pElement;
            m_pElementPropertyChangeBridge = AddBridgeCell((CafcCell*)p_pElement);

            m_pAfcDataSource = Module1.CcmElement_GetDataSource(p_pElement);
            if (m_pAfcDataSource != null)
            {
                m_pLAModule = FindLAModule(system, m_pAfcDataSource->instrument());
                m_pFilterChangeBridge = AddBridgeCell((CafcCell*)m_pAfcDataSource);
                SyncToFilter();
            }
        }
        #endregion ctor

        #region Helpers
        /// <summary>
        /// The LA module among the system's data sources whose instrument is the given one.
        /// </summary>
        protected static unsafe LAModule FindLAModule(TlaSystem system, CcmInstrument* pInstrument)
        {
            if (system == null || pInstrument == null)
            {
                return null;
            }

            IDataSource[] sources = system.DataSources;
            if (sources == null)
            {
                return null;
            }

            foreach (IDataSource source in sources)
            {
                LAModule module = source as LAModule;
                if (module != null && module.GetCommonInstrument() == pInstrument)
                {
                    return module;
                }
            }
            return null;
        }

        /// <summary>
        /// The module's filter object that wraps the native filter; null when the data source has
        /// no filter or the module has none for it.
        /// </summary>
        protected static unsafe LAFilter GetLAFilter(LAModule laModule, CcmFilter* pFilter)
        {
            if (laModule == null || pFilter == null)
            {
                return null;
            }

            LAFilters filters = laModule.GetLAFiltersObject();
            if (filters == null || filters.List == null)
            {
                return null;
            }

            foreach (object item in filters.List)
            {
                LAFilter filter = item as LAFilter;
                if (filter != null && filter.GetAfcFilter() == pFilter)
                {
                    return filter;
                }
            }
            return null;
        }

        /// <summary>
        /// The element's name as the native element holds it.
        /// </summary>
        protected override unsafe string UIUserName()
        {
            return Module1.CcmElement_GetName(m_pAfcElement);
        }
        #endregion Helpers
    }

    internal partial class ChannelElement
    {
        /// <summary>
        /// The channel bit of the module's channel grouping that wraps the element's native channel.
        /// </summary>
        protected unsafe IChannelBit FindChannel(CcmElement* p_pElement)
        {
            CjmChannel* pChannel = Module1.CcmElement_GetChannel(p_pElement);
            if (m_pLAModule == null || pChannel == null)
            {
                return null;
            }

            ChannelGrouping grouping = m_pLAModule.GetChannelGroupingObject() as ChannelGrouping;
            if (grouping == null)
            {
                return null;
            }

            foreach (object item in grouping.Bits)
            {
                LAChannelBit bit = item as LAChannelBit;
                if (bit != null && bit.AfcChannelBit() == pChannel)
                {
                    return bit;
                }
            }
            return null;
        }
    }

    internal partial class ChannelGroupElement
    {
        /// <summary>
        /// Wraps a native group element: finds the group it shows and watches its radix.
        /// </summary>
        public unsafe ChannelGroupElement(CcmElement* p_pElement, TlaSystem system) : base(p_pElement, system)
        {
            try
            {
                m_pChannelGroup = FindChannelGroup(p_pElement);

                CafcCell* pRadixCell = Module1.CcmElement_GetRadixCell(p_pElement);
                if (pRadixCell != null)
                {
                    m_pRadixChangeBridge = AddBridgeCell(pRadixCell);
                }
            }
            catch
            {
                base.Dispose(true);
                throw;
            }
        }

        /// <summary>
        /// The channel group of the module's channel grouping that wraps the element's native group.
        /// </summary>
        protected unsafe IChannelGroup FindChannelGroup(CcmElement* p_pElement)
        {
            CjmChannelGroup* pGroup = Module1.CcmElement_GetGroup(p_pElement);
            if (m_pLAModule == null || pGroup == null)
            {
                return null;
            }

            ChannelGrouping grouping = m_pLAModule.GetChannelGroupingObject() as ChannelGrouping;
            if (grouping == null)
            {
                return null;
            }

            foreach (object item in grouping.Groups)
            {
                ChannelGroup group = item as ChannelGroup;
                if (group != null && group.AfcChannelGroup() == pGroup)
                {
                    return group;
                }
            }
            return null;
        }
    }
}
