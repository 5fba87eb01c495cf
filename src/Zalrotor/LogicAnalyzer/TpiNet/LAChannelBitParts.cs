/*
 * Mirrors one native channel for managed callers. AfcSystemChannelBit binds the proxy to a channel
 * and instrument and registers a bridge cell on the channel. Update runs SyncFromChannel when that
 * bridge reports a change, and SyncFromChannel copies the name, hardware name, polarity and
 * compare flag into cached fields. Each setter first passes CheckWritable and then writes the
 * native channel inside a transaction. No setter touches the cached fields; only SyncFromChannel
 * changes them.
 */
using System;
using System.Runtime.InteropServices;
using Zalrotor.LogicAnalyzer;

namespace Zalrotor.LogicAnalyzer.TpiNet
{
    unsafe internal partial class LAChannelBit
    {
        /// <summary>
        /// Starts with no native channel; AfcSystemChannelBit attaches it.
        /// </summary>
        public LAChannelBit([MarshalAs(UnmanagedType.U1)] bool readOnlySetup)
            : base(AFC_STATE_PRIORITY)
        {
            m_readOnlySetup = readOnlySetup;
        }

        /// <summary>
        /// Binds this proxy to a native channel and its instrument, watches the channel and seeds
        /// the cached values from it.
        /// </summary>
        public void AfcSystemChannelBit(CjmChannel* pChan, CjmInstrument* pInstrument)
        {
            // Drops the old bridge before rebinding, so a second call stops notices from the
            // previous channel.
            if (m_pChannelBridge != null)
            {
                RemoveBridgeCell(m_pChannelBridge);
                m_pChannelBridge = null;
            }
            m_pChan = pChan;
            m_pInstrument = pInstrument;
            // A null channel gets no bridge, and SyncFromChannel then returns at once, so the
            // cached values and events stay as they were.
            if (pChan != null)
            {
                m_pChannelBridge = AddBridgeCell((CafcCell*)pChan, AFC_STATE_PRIORITY);
            }
            // Seeds the cache right after binding. An event is raised for each value that differs
            // from the cache, so a first bind to a channel whose name is non-null raises
            // NameChanged.
            SyncFromChannel();
        }

        public override void Update(CnetmAfcBridgeCell* bridgeCell)
        {
            // Only the bridge of the bound channel counts. The null check stops a null argument
            // from matching while no bridge exists.
            if (!IsGarbage && bridgeCell != null && bridgeCell == m_pChannelBridge)
            {
                SyncFromChannel();
            }
        }

        /// <summary>
        /// Refreshes the cached values from the native channel; each event is raised only when its
        /// value really changed.
        /// </summary>
        private void SyncFromChannel()
        {
            CjmChannel* pChan = m_pChan;
            if (pChan == null)
            {
                return;
            }
            string name = Module1.CjmChannel_GetName(pChan);
            // String inequality compares text, so a refresh that returns the same name raises
            // nothing.
            if (name != m_channelBitUsername)
            {
                m_channelBitUsername = name;
                NetRoot.RaiseEvent(NameChanged, this, new Common.ObjectEventArgs(this));
            }
            string hardwareName = Module1.CjmChannel_GetHardwareName(pChan);
            if (hardwareName != m_channelBitHardwareName)
            {
                m_channelBitHardwareName = hardwareName;
                NetRoot.RaiseEvent(HardwareNameChanged, this, new Common.ObjectEventArgs(this));
            }
            // A zero from ReadFlag maps to Noninverted and any other value to Inverted.
            // OnSetPolarity writes through the same offset, so reads and writes use one flag.
            Common.PolarityValue polarity = Module1.ReadFlag(*(int*)((byte*)pChan + 148)) == 0
                ? Common.PolarityValue.Noninverted
                : Common.PolarityValue.Inverted;
            if (polarity != m_polarityValue)
            {
                m_polarityValue = polarity;
                NetRoot.RaiseEvent(PolarityChanged, this, new Common.ObjectEventArgs(this));
            }
            // Any nonzero flag value counts as enabled.
            bool compareEnable = Module1.ReadFlag(*(int*)((byte*)pChan + 152)) != 0;
            if (compareEnable != m_compareEnable)
            {
                m_compareEnable = compareEnable;
                NetRoot.RaiseEvent(CompareEnableChanged, this, new Common.ObjectEventArgs(this));
            }
        }

        private void CheckWritable()
        {
            // The disposed check runs before the read-only check, so a disposed read-only proxy
            // reports disposal.
            if (IsGarbage || m_pChan == null)
            {
                throw new InvalidOperationException("Object has been disposed.");
            }
            if (m_readOnlySetup)
            {
                throw new InvalidOperationException("Instrument Setup is Read-only");
            }
        }

        /// <summary>
        /// "force" set of the Name property: writes the native channel under a transaction; the
        /// cache and NameChanged follow from the channel's change notice.
        /// </summary>
        public void OnSetName(string name)
        {
            CheckWritable();
            try
            {
                Module1.GblBeginTransaction(0, 0);
                Module1.CjmChannel_SetName(m_pChan, name);
            }
            finally
            {
                // Ending in finally closes the transaction even when the native write throws.
                Module1.GblEndTransaction();
            }
        }

        public void OnSetPolarity(Common.PolarityValue polarity)
        {
            CheckWritable();
            try
            {
                Module1.GblBeginTransaction(0, 0);
                // Inverted writes true; Noninverted and any other enum value write false.
                Module1.CjmChannel_WriteFlag(m_pChan, *(int*)((byte*)m_pChan + 148), polarity == Common.PolarityValue.Inverted);
            }
            finally
            {
                Module1.GblEndTransaction();
            }
        }

        public void OnCompareEnable([MarshalAs(UnmanagedType.U1)] bool enable)
        {
            CheckWritable();
            try
            {
                Module1.GblBeginTransaction(0, 0);
                Module1.CjmChannel_WriteFlag(m_pChan, *(int*)((byte*)m_pChan + 152), enable);
            }
            finally
            {
                Module1.GblEndTransaction();
            }
        }

        /// <summary>
        /// The channel's offset in picoseconds (true) or sample clock ticks (false).
        /// </summary>
        private long GetChannelOffset([MarshalAs(UnmanagedType.U1)] bool picoSeconds)
        {
            // Unlike the setters, this read skips the read-only check, so offsets stay readable on
            // a read-only setup.
            if (IsGarbage || m_pChan == null)
            {
                throw new InvalidOperationException("Object has been disposed.");
            }
            return Module1.CjmChannel_GetOffset(m_pChan, picoSeconds);
        }

        private delegate void SetChannelOffsetDelegate(long offset, bool picoSeconds);

        /// <summary>
        /// Dispatched like the other setters; the write happens under a transaction.
        /// </summary>
        private void SetChannelOffset(long offset, [MarshalAs(UnmanagedType.U1)] bool picoSeconds)
        {
            // The boxed arguments follow the delegate's parameter order, offset then unit.
            // CheckWritable runs inside the dispatched call, so its exceptions come from there.
            NetRoot.Dispatch(new SetChannelOffsetDelegate(OnSetChannelOffset), new object[] { offset, picoSeconds });
        }

        private void OnSetChannelOffset(long offset, bool picoSeconds)
        {
            CheckWritable();
            try
            {
                Module1.GblBeginTransaction(0, 0);
                Module1.CjmChannel_SetOffset(m_pChan, offset, picoSeconds);
            }
            finally
            {
                Module1.GblEndTransaction();
            }
        }
    }
}
