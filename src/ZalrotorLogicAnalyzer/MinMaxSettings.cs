/*
 * Bundles the parameters of a minimum or maximum search into one object whose public fields are
 * read directly. The constructor stores each argument unchanged, and Clear drops the module,
 * channel group and value references. Disposal holds no resources and only suppresses
 * finalization.
 */
using System;

using Common = Zalrotor.LogicAnalyzer.Common;

namespace ZalrotorLogicAnalyzer
{
    class MinMaxSettings : IDisposable
    {
        /// <summary>
        /// No argument is checked, so nulls and any sample range are stored as given.
        /// </summary>
        public MinMaxSettings(
            bool p_bMinOrMax, Zalrotor.LogicAnalyzer.TpiNet.IModule p_pModule,
            Zalrotor.LogicAnalyzer.TpiNet.SearchDataSet p_eDataSet,
            Zalrotor.LogicAnalyzer.TpiNet.IFilter p_pFilter, Zalrotor.LogicAnalyzer.Common.IChannelGroup p_pChannelGroup,
            long p_nFromSample, long p_nMaxSamples, string p_sMinMaxValue )
        {
            m_bMinOrMax = p_bMinOrMax;
            m_pModule = p_pModule;
            m_eDataSet = p_eDataSet;
            m_pFilter = p_pFilter;
            m_pChannelGroup = p_pChannelGroup;
            m_nFromSample = p_nFromSample;
            m_nMaxSamples = p_nMaxSamples;
            m_sMinMaxValue = p_sMinMaxValue;
        }

        /// <summary>
        /// The data set, filter, sample range and min-or-max flag keep their values.
        /// </summary>
        public void Clear()
        {
            m_pModule = null;
            m_pChannelGroup = null;
            m_sMinMaxValue = null;
        }

        #region IDisposable Members

        protected virtual void Dispose( bool explicitFlag )
        {
        }

        #endregion

        #region IDisposable Members

        /// <summary>
        /// Dispose(bool) is empty here, so this call only stops finalization unless a derived class
        /// overrides it.
        /// </summary>
        public void Dispose()
        {
            Dispose( true );
            GC.SuppressFinalize( this );
        }

        #endregion

        public bool m_bMinOrMax;
        public Zalrotor.LogicAnalyzer.TpiNet.IModule m_pModule;
        public Zalrotor.LogicAnalyzer.TpiNet.SearchDataSet m_eDataSet;
        public Zalrotor.LogicAnalyzer.TpiNet.IFilter m_pFilter;
        public Zalrotor.LogicAnalyzer.Common.IChannelGroup m_pChannelGroup;
        public long m_nFromSample;
        public long m_nMaxSamples;
        public string m_sMinMaxValue;
    }
}
