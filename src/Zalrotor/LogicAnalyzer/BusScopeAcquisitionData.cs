/*
 * Exposes the timing and voltage parameters of the current bus-scope acquisition by reading them
 * on every call from the run control block that BusScopeService.GetBusScopeRunControl returns.
 * Each property applies the same guard: the run control pointer and its setup-parameter,
 * acquisition-state and acquisition-result pointers must all be non-null. If any of them is null,
 * the property returns a zero or default value instead of throwing. Nothing is cached, so two
 * reads can disagree if the run control changes between them. Disposal runs CleanUp, which
 * disposes the orphan disposer once, before the base class is disposed.
 */
using System;
using System.Runtime.Remoting.Contexts;
using Zalrotor.LogicAnalyzer.TpiNet;

namespace Zalrotor.LogicAnalyzer
{
	[Synchronization]
	partial class BusScopeAcquisitionData : TpiProxyCell, IBusScopeAcquisitionData
	{
		public unsafe BusScopeAcquisitionData() : base()
		{
		}

        /// <summary>
        /// Owned by this object and disposed by CleanUp, which then sets it to null so a later
        /// CleanUp call skips it.
        /// </summary>
        OrphanDisposer m_Orphanage = new OrphanDisposer();
        private void Constructor_Cleanup()
        {
            CleanUp();
        }

        public override unsafe void Update(CnetmAfcBridgeCell* bridgeCell)
        {
        }

		public void CleanUp()
		{
			// The field is read into a local once and cleared after disposal, so a second call
			// finds null and does nothing.
			OrphanDisposer orphanage = m_Orphanage;
			if (orphanage != null)
			{
				orphanage.Dispose();
				m_Orphanage = null;
			}
		}

        public unsafe DateTime AcquisitionTime
        {
            get
            {
                CsmBusScopeRunControl* pAFCRunControl = BusScopeService.GetBusScopeRunControl();

                // Stays at default(DateTime), zero ticks, when the guard below fails.
                DateTime acqTime = new DateTime();

                if (pAFCRunControl != null &&
                    pAFCRunControl->pAFCBusScopeSetupParams != null &&
                    pAFCRunControl->m_psmAcqState != null &&
                    pAFCRunControl->m_psmAcqResults != null)
                {
                    // Passes the address of the stored acquisition time to Module1.djl and returns
                    // what that call produces.
                    acqTime = Module1.djl(&pAFCRunControl->acqTime);
                }

                return acqTime;
            }
        }

        public unsafe decimal HorizontalResolution
        {
            get
            {
                const Int32 nZero = 0;
                // Zero is returned when no complete acquisition is available.
                decimal horizontalResolution = nZero;
                CsmBusScopeRunControl *pAFCRunControl = BusScopeService.GetBusScopeRunControl();

                if (pAFCRunControl != null &&
                    pAFCRunControl->pAFCBusScopeSetupParams != null &&
                    pAFCRunControl->m_psmAcqState != null &&
                    pAFCRunControl->m_psmAcqResults != null)
                {
                    horizontalResolution = pAFCRunControl->nSecondsPerSample;
                }

                return horizontalResolution;
            }
        }

        public unsafe decimal HorizontalRange
        {
            get
            {
                const Int32 nZero = 0;
                decimal range = nZero;
                CsmBusScopeRunControl *pAFCRunControl = BusScopeService.GetBusScopeRunControl();

                if (pAFCRunControl != null &&
                    pAFCRunControl->pAFCBusScopeSetupParams != null &&
                    pAFCRunControl->m_psmAcqState != null &&
                    pAFCRunControl->m_psmAcqResults != null)
                {
                    // The range is the sample count times the time per sample; for example
                    // nSamples 500 and nSecondsPerSample 2 give 1000.
                    range = pAFCRunControl->nSamples * pAFCRunControl->nSecondsPerSample;
                }

                return range;
            }
        }

        public unsafe decimal TriggerPosition
        {
            get
            {
                const Int32 nZero = 0;
                decimal trigpos = nZero;
                CsmBusScopeRunControl *pAFCRunControl = BusScopeService.GetBusScopeRunControl();

                if (pAFCRunControl != null &&
                    pAFCRunControl->pAFCBusScopeSetupParams != null &&
                    pAFCRunControl->m_psmAcqState != null &&
                    pAFCRunControl->m_psmAcqResults != null)
                {
                    // Returned as stored, with no scaling or conversion.
                    trigpos = pAFCRunControl->nTriggerPosOffsetFromMemStart;
                }

                return trigpos;
            }
        }

        public unsafe decimal VerticalResolution
        {
            get
            {
                const Int32 nZero = 0;
                decimal verticalResolution = nZero;
                CsmBusScopeRunControl *pAFCRunControl = BusScopeService.GetBusScopeRunControl();

                if (pAFCRunControl != null &&
                    pAFCRunControl->pAFCBusScopeSetupParams != null &&
                    pAFCRunControl->m_psmAcqState != null &&
                    pAFCRunControl->m_psmAcqResults != null)
                {
                    verticalResolution = pAFCRunControl->nVoltsPerRow;
                }

                return verticalResolution;
            }
        }

        public unsafe VoltsRange VerticalRange
        {
            get
            {
                CsmBusScopeRunControl *pAFCRunControl = BusScopeService.GetBusScopeRunControl();

                // Keeps default Volts1 and Volts2 when the guard fails.
                VoltsRange range = new VoltsRange();

                if (pAFCRunControl != null &&
                    pAFCRunControl->pAFCBusScopeSetupParams != null &&
                    pAFCRunControl->m_psmAcqState != null &&
                    pAFCRunControl->m_psmAcqResults != null)
                {
                    long nVoltsPerRow = pAFCRunControl->nVoltsPerRow;
                    long nBottomVoltage = pAFCRunControl->nOffset;
                    int nRows = pAFCRunControl->nRowsPerChannel;

                    // The offset is the bottom of the range and rows step upward from it.
                    // Example: offset 1000, 200 rows, 10 per row gives Volts1 3000 and Volts2
                    // 1000.
                    // nRows * nVoltsPerRow is promoted to long before the addition because
                    // nVoltsPerRow is long.
                    long top = nBottomVoltage + (nRows * nVoltsPerRow);
                    range.Volts1 = top;

                    long bottom = nBottomVoltage;
                    range.Volts2 = bottom;
                }

                return range;
            }
        }

        public unsafe int SamplesPerRow
        {
            get
            {
                CsmBusScopeRunControl *pAFCRunControl = BusScopeService.GetBusScopeRunControl();

                Int32 nSamplesPerRow = 0;

                if (pAFCRunControl != null &&
                    pAFCRunControl->pAFCBusScopeSetupParams != null &&
                    pAFCRunControl->m_psmAcqState != null &&
                    pAFCRunControl->m_psmAcqResults != null)
                {
                    // Reports nSamples, the same count the channel records use as the number of
                    // samples along a row.
                    nSamplesPerRow = pAFCRunControl->nSamples;
                }
                return nSamplesPerRow;
            }
        }

        public unsafe int SamplesPerCol
        {
            get
            {
                CsmBusScopeRunControl *pAFCRunControl = BusScopeService.GetBusScopeRunControl();

                Int32 nSamplesPerCol = 0;

                if (pAFCRunControl != null &&
                    pAFCRunControl->pAFCBusScopeSetupParams != null &&
                    pAFCRunControl->m_psmAcqState != null &&
                    pAFCRunControl->m_psmAcqResults != null)
                {
                    // Reports nRowsPerChannel, which the channel records use as the length of each
                    // contiguous column in the pattern buffer.
                    nSamplesPerCol = pAFCRunControl->nRowsPerChannel;
                }

                return nSamplesPerCol;
            }
        }

		public IBusScopeChannelRecord[] GetChannelRecords()
		{
			return GetChannelRecords(true);
		}

		protected override void Dispose(Boolean bDisposing)
		{
			// On explicit disposal, cleanup runs first and base.Dispose(true) sits in the finally
			// block, so the base class is disposed even if cleanup throws; on the finalizer path
			// (false) only the base class is disposed.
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
