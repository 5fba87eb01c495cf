/*
 * Wraps one logic-analyzer channel of a bus-scope acquisition and reads its pattern data out of
 * the channel's data buffer. The constructor registers a bridge cell on the run control's setup
 * parameters and marks the channel as in use; CleanUp removes that bridge cell, and Dispose(true)
 * calls CleanUp before disposing the base class. The data getters share one layout: the buffer
 * holds nSamples columns of nRowsPerChannel values each, every column contiguous, so sample s of
 * row r sits at index r + nRowsPerChannel * s. They also share one validity test: the channel is
 * marked in use, the run control exists, and the buffer size equals nSamples times
 * nRowsPerChannel. If that test fails, they throw BusServiceException with NoAcqData.
 */
using System;
using System.Runtime.Remoting.Contexts;
using Zalrotor.LogicAnalyzer.TpiNet;
using Zalrotor.LogicAnalyzer.Common;

namespace Zalrotor.LogicAnalyzer
{
	[Synchronization]
	class BusScopeChannelRecord : TpiProxyCell, IBusScopeChannelRecord
	{
		/// <summary>
		/// Channel block passed in by the caller; it may be null, in which case the constructor
		/// does not mark it in use.
		/// </summary>
		private unsafe CsmBusScopeLAChannel* m_acqChannel;
		private BusScopeAcquisitionData m_acqData;
		/// <summary>
		/// Bridge cell added in the constructor and removed by CleanUp; null once removed.
		/// </summary>
		private unsafe CnetmAfcBridgeCell* m_RunControlBridgeCell;

		public unsafe BusScopeChannelRecord(BusScopeAcquisitionData acqData, CsmBusScopeLAChannel* pChannel) : base(AFC_STATE_PRIORITY)
		{
			Boolean initialized = false;

			// If anything below throws, initialized stays false and the finally block disposes the
			// half-built object before the exception propagates.
			try
			{
				m_acqChannel = pChannel;
				m_acqData = acqData;
				CsmBusScopeSetupParams* pSetupParams = (BusScopeService.GetBusScopeRunControl())->pAFCBusScopeSetupParams;
				// The setup parameters are registered as a bridge cell at AFC_STATE_PRIORITY, the
				// same priority passed to the base constructor.
				m_RunControlBridgeCell = AddBridgeCell((CafcCell*)pSetupParams, AFC_STATE_PRIORITY);
				if (pChannel == null)
				{
					initialized = true;
					return;
				}
				// A non-zero protListUsage is what Triggers, GetRowData, GetColData and GetAllData
				// test before reading the buffer.
				pChannel->protListUsage = 1;
				initialized = true;
			}
			finally
			{
				if (initialized == false)
					Dispose(true);
			}
		}

        private void Constructor_Cleanup()
        {
            CleanUp();
        }
		
		public unsafe void CleanUp()
		{
			// Read once into a local, removed, then cleared, so a second CleanUp call does
			// nothing.
			CnetmAfcBridgeCell* pBridgeCell = m_RunControlBridgeCell;
			if (pBridgeCell != null)
			{
				RemoveBridgeCell(pBridgeCell);
				m_RunControlBridgeCell = null;
			}
		}

		public IBusScopeAcquisitionData AcquisitionData
		{
			get
			{
				return m_acqData;
			}
		}

		public unsafe int Triggers
		{
			get
			{
				CsmBusScopeLAChannel *pChannel = m_acqChannel;
				CcmDataBuffer* pPatternData = pChannel->pPatternData;
				// The trigger count is returned only when the channel is in use and its buffer
				// holds at least one value; an empty buffer or an unused channel raises NoAcqData.
				if ((pChannel->protListUsage != 0) && (pPatternData->m_nSizeInvalues != 0))
				{
					return pChannel->m_signedTriggerCount;
				}
				throw new BusServiceException("Acquired data invalid", BusServiceExceptionReason.NoAcqData);
			}
		}

        public unsafe Int32 [] GetRowData(Int32 row, Int32 start, Int32 count)
        {
            CcmDataBuffer *pPatternData = m_acqChannel->pPatternData;
            Int32 samplesPerRow = 0;
            Int32 rowsPerChannel = 0;
            CsmBusScopeRunControl *pAFCRunControl = BusScopeService.GetBusScopeRunControl();
            
            if (pAFCRunControl != null) 
            {
                samplesPerRow = pAFCRunControl->nSamples;
                rowsPerChannel = pAFCRunControl->nRowsPerChannel;
            }

            if ((m_acqChannel->protListUsage != 0) &&
                (pAFCRunControl != null) && 
                (pPatternData->m_nSizeInvalues == (samplesPerRow * rowsPerChannel)))
            {
                // Checks run from outer to inner, so the first failing one decides which exception
                // is thrown; each of these carries NoAcqRowData.
                if ((row >= 0) && (row < rowsPerChannel))
                {
                    if ((start >= 0) && (start <= samplesPerRow))
                    {
                        // A count of 0 is accepted and yields an empty array, including when start
                        // equals samplesPerRow.
                        if ((count >= 0) && ((start + count) <= samplesPerRow))
                        {
                            // Cells within a row lie rowsPerChannel values apart; the walk starts
                            // at the row's cell for sample start and steps by that stride each time.
                            Int32 *pData = (Int32*)pPatternData->GetPointerXY(row + rowsPerChannel * start,0);
                            Int32[] data = new Int32[count];
                            for (Int32 i = 0; i < count; i++)
                            {
                                data[i] = *pData;                                
                                // Example: with 200 rows, row 7, start 3 and count 2, the reads
                                // hit cell 607 and then cell 807.
                                pData += rowsPerChannel;
                            }
                            return data;
                        }
                        else
                        {
                            throw new BusServiceException("Start + count must be >= 0 and < 500.", 
                                BusServiceExceptionReason.NoAcqRowData);
                        }
                    }
                    else
                    {
                        throw new BusServiceException("Start must be >= 0 and < 500.", 
                            BusServiceExceptionReason.NoAcqRowData);
                    }
                }
                else
                {
                    throw new BusServiceException("Row must be >= 0 and < 200.", 
                        BusServiceExceptionReason.NoAcqRowData);
                }
            }
            else
            {
                throw new BusServiceException("Acquired data invalid", BusServiceExceptionReason.NoAcqData);
            }
        }

        public unsafe Int32 [] GetColData(Int32 col, Int32 start, Int32 count)
        {
            Int32 rowsPerChannel = 0;
            Int32 samplesPerRow = 0;

            CsmBusScopeRunControl* pAFCRunControl = BusScopeService.GetBusScopeRunControl();
            if (pAFCRunControl != null)
            {
                samplesPerRow = pAFCRunControl->nSamples;
                rowsPerChannel = pAFCRunControl->nRowsPerChannel;
            }
            CcmDataBuffer *pPatternData = m_acqChannel->pPatternData;

            if ((m_acqChannel->protListUsage != 0) &&
                (pAFCRunControl != null) &&
                (pPatternData->m_nSizeInvalues == (samplesPerRow * rowsPerChannel)))
            {
                // Here col is bounded by nSamples and start by nRowsPerChannel, the reverse of
                // GetRowData's bounds.
                if ((col >= 0) && (col < samplesPerRow))
                {
                    if ((start >= 0) && (start < rowsPerChannel))
                    {
                        // A count of 0 returns an empty array.
                        if ((count >= 0) && ((start + count) <= rowsPerChannel))
                        {
                            // A column is stored contiguously: column col begins at offset
                            // rowsPerChannel * col, and values are read with stride 1 from row
                            // start. Example: 200 rows, col 3, start 5 begins at cell 605.
                            Int32 *pData = (Int32*)pPatternData->GetPointerXY(rowsPerChannel * col + start,0);
                            Int32[] data = new Int32[count];
                            for (Int32 i = 0; i < count; i++)
                            {
                                data[i] = *pData;
                                pData += 1;
                            }
                            return data;
                        }
                        else
                        {
                            throw new BusServiceException("Start + count must be >= 0 and < 200.", 
                                BusServiceExceptionReason.NoAcqColData);
                        }
                    }
                    else
                    {
                        throw new BusServiceException("Start must be >= 0 and < 200.", 
                            BusServiceExceptionReason.NoAcqColData);
                    }
                }
                else
                {
                    throw new BusServiceException("Col must be >= 0 and < 500.", 
                        BusServiceExceptionReason.NoAcqColData);
                }
            }
            else
            {
                throw new BusServiceException("Acquired data invalid", 
                    BusServiceExceptionReason.NoAcqData);
            }
        }

        public unsafe Int32 [,] GetAllData()
        {
            Int32 bitsPerRow = 0;
            Int32 rowsPerChannel = 0;
            CsmBusScopeRunControl *pAFCRunControl = BusScopeService.GetBusScopeRunControl();
            if (pAFCRunControl != null)
            {
                bitsPerRow = pAFCRunControl->nSamples;
                rowsPerChannel = pAFCRunControl->nRowsPerChannel;
            }

            CcmDataBuffer *pPatternData = m_acqChannel->pPatternData;
            // Expected buffer size; for example 500 samples and 200 rows require exactly 100000
            // values.
            Int32 size = rowsPerChannel * bitsPerRow;

            if ((m_acqChannel->protListUsage != 0) &&
                (pAFCRunControl != null) && 
                (pPatternData->m_nSizeInvalues == size))
            {
                // The result is indexed [row, sample], so its first dimension is nRowsPerChannel
                // and its second is nSamples.
                Int32 [,] bitdata = new Int32[rowsPerChannel,bitsPerRow];

                for (int pos = 0; pos < bitsPerRow; pos++)
                {
                    // Each outer pass starts at the beginning of column pos and copies its
                    // rowsPerChannel contiguous values down the result's column; with 200 rows,
                    // pos 2 starts at cell 400 and cell 400 + r lands in bitdata[r, 2].
                    Int32* pData = (Int32*)pPatternData->GetPointerXY(rowsPerChannel * pos, 0);
                    for (int r = 0; r < rowsPerChannel; r++)
                    {
                        bitdata[r,pos] = *(pData++);
                    }
                }
                return bitdata;
            }
            else
            {
                throw new BusServiceException("Acquired data invalid", 
                    BusServiceExceptionReason.NoAcqData);
            }
        }

        protected override void Dispose(Boolean bDisposing)
        {
            // Explicit disposal removes the bridge cell first, with base.Dispose(true) in a
            // finally so it runs even if removal throws; the finalizer path disposes only the base
            // class.
            if (bDisposing == true)
            {
                try
                {
                    Constructor_Cleanup();
                }
                finally
                {
                    base.Dispose(true);
                }
            }
            else
            {
                base.Dispose(false);
            }
        }
	}
}
