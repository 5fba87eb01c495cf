/*
 * Wraps unmanaged grid cells as managed objects. GridCell reads row and column live from its
 * unmanaged cell and copies the cell's GUID once in its constructor; that GUID is the identity
 * that collections compare when syncing. LAChannelCell adds read-only properties that decode
 * numeric fields of the unmanaged channel cell into enums, flags and numbers, each with a fallback
 * for a null cell. It also adds change events that fire only when their raise_ methods are called.
 * Disposal goes through CleanUp, which detaches the bridge cells and disposes the input cells
 * before base disposal.
 */
using System;
using System.Collections.Generic;
using Zalrotor.WinMEF;


using ManagedRowInfo = Zalrotor.LogicAnalyzer.TpiNet.IRowInfo;
using ManagedChannelCell = Zalrotor.LogicAnalyzer.TpiNet.IChannelCell;

using ManagedCollection = System.Collections.Generic.List<Zalrotor.LogicAnalyzer.TpiNet.IGridCell>;


namespace Zalrotor.LogicAnalyzer.TpiNet
{
    unsafe internal partial class GridCell
        : TpiProxyCell
            , IGridCell
    {
        // Unmanaged members
        protected CjmGridCell* m_pGridCell;
        /// <summary>
        /// Setup object the cell was created for; the constructor takes the undo/redo object from
        /// it.
        /// </summary>
        protected LASetup      m_pLASetup;
        /// <summary>
        /// Null when the setup's UndoRedoObject is not an UndoRedo instance, because it is assigned
        /// with as.
        /// </summary>
        protected UndoRedo     m_undoRedo;
        /// <summary>
        /// Managed copy of the unmanaged cell's GUID, taken once at construction and not refreshed
        /// afterwards.
        /// </summary>
        protected Guid         m_cellID;


        /// <summary>
        /// Read straight from the unmanaged cell on every access, with no caching.
        /// </summary>
        public virtual int Row
        {
            get
            {
                return m_pGridCell->nRow;
            }
        }

        public virtual int Column
        {
            get
            {
                return m_pGridCell->nColumn;
            }
        }
		
		/// <summary>
		/// Returns a reference to the stored field, so writing through it would change the identity
		/// that collection diffs compare.
		/// </summary>
		public ref Guid GetID()
		{
			return ref m_cellID;
		}
		
		/// <summary>
		/// Bridge updates are ignored; Row and Column already read live values.
		/// </summary>
		public override void Update(CnetmAfcBridgeCell* bridgeCell)
		{
		}

        /// <summary>
        /// If reading UndoRedoObject or the GUID throws, the finally block disposes the base before
        /// the exception leaves the constructor.
        /// </summary>
        public GridCell(LASetup pLASetup, CjmGridCell* pGridCell)
        {
            // Initialize local members
            m_pGridCell = pGridCell;
            m_pLASetup  = pLASetup;
            // Set only after every step succeeds; a false value in finally marks a partly built
            // object.
            bool initialized = false;
            try
            {
                m_undoRedo = m_pLASetup.UndoRedoObject as UndoRedo;

                // The GUID comes from the cell returned by GetAfcGridCell, converted from its raw
                // __id.
                m_cellID = ManagedInterop.ManagedGuid(&GetAfcGridCell()->__id);
                initialized = true;
            }
            finally
            {
                if (!initialized)
                    base.Dispose(true);
            }
        }
		
		/// <summary>
		/// Adds nothing of its own and only forwards to base disposal on both paths.
		/// </summary>
		protected override void Dispose(bool disposing)
        {
            if ( disposing )
            {
                try
                {
                    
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

    unsafe internal partial class LAChannelCell
        : GridCell
            ,IChannelCell
    {
        // Unmanaged Object References
        protected CnetmAfcBridgeCell* m_pChannelGridCellBridge;
        /// <summary>
        /// Released and set to null in CleanUp.
        /// </summary>
        protected CnetmAfcBridgeCell* m_pChannelDispNameCellBridge;
        protected CnetmAfcBridgeCell* m_pChannelDataSignalCellBridge;

        // Managed Objects
        protected List<IGridCell>  m_pInputCells;

        /// <summary>
        /// Backing delegates for the custom events; each stays null until a handler is added.
        /// </summary>
        protected EventHandler _NameChanged;
        protected EventHandler _GroupParticipationIndicatorChanged;
        protected EventHandler _DataSignalIndicatorChanged;
        protected EventHandler _PolarityChanged;
        protected EventHandler _ThresholdChanged;
        protected EventHandler _SetupHoldChanged;
        protected EventHandler _PipelineDelayChanged;

        /// <summary>
        /// Each bridge pointer is copied, released and then set to null, so calling CleanUp a
        /// second time finds nothing left to release.
        /// </summary>
        public virtual void CleanUp()
        {
            CnetmAfcBridgeCell* pChannelGridCellBridge = m_pChannelGridCellBridge;
            if (pChannelGridCellBridge != null)
            {
                RemoveBridgeCell(pChannelGridCellBridge);
                m_pChannelGridCellBridge = null;
            }

            CnetmAfcBridgeCell* pChannelDispNameCellBridge = m_pChannelDispNameCellBridge;
            if (pChannelDispNameCellBridge != null)
            {
                RemoveBridgeCell(pChannelDispNameCellBridge);
                m_pChannelDispNameCellBridge = null;
            }

            CnetmAfcBridgeCell* pChannelDataSignalCellBridge = m_pChannelDataSignalCellBridge;
            if (pChannelDataSignalCellBridge != null)
            {
                RemoveBridgeCell(pChannelDataSignalCellBridge);
                m_pChannelDataSignalCellBridge = null;
            }

            List<IGridCell> pInputCells = m_pInputCells;
            if (pInputCells != null)
            {
                // The count is read once into e before any item is disposed.
                for (int i = 0, e = pInputCells.Count; i < e; ++i)
                {
                    IDisposable disposableItem = m_pInputCells[i] as IDisposable;
                    if (disposableItem != null)
                    {
                        disposableItem.Dispose();
                    }
                }
                // After clearing, the field is set to null, so InputChannelCells returns null once
                // cleanup has run.
                m_pInputCells.Clear();

                IDisposable disposable = m_pInputCells as IDisposable;
                if (disposable != null)
                    disposable.Dispose();
                
                m_pInputCells = null;
            }
        }

        //  DataSignalIndicator 
        //     
        //  Returns the DataSignalIndicatorType
        public virtual DataSignalIndicatorType DataSignalIndicator
        {
            get
            {
                // Maps 0 to Data, 1 to Clock, 2 to Strobe and 3 to Pattern; any other value, or a
                // null cell, gives None. Example: a stored 2 returns Strobe.
                CjmChannelGridCell* pGridCell = GetAfcChannelCell();
                if (pGridCell != null)
                {
                    switch (pGridCell->nDataSignalIndicator)
                    {
                        case 0:
                            return DataSignalIndicatorType.Data;
                        case 1:
                            return DataSignalIndicatorType.Clock;
                        case 2:
                            return DataSignalIndicatorType.Strobe;
                        case 3:
                            return DataSignalIndicatorType.Pattern;
                        default:
                            break;
                    }
                }

                return DataSignalIndicatorType.None;
            }
        }


        // SetupHoldUsesGlobalValues 
        //     
        //  Returns the true when the SetupHold cells
        //  uses global tpi values.

        public virtual bool SetupHoldUsesGlobalValues
        {
            get
            {
                // A null cell counts as using global values; otherwise a zero
                // storeSetupHoldWithChannel means global.
                CjmChannelGridCell* pGridCell = GetAfcChannelCell();
                if (pGridCell == null)
                    return true;

                return pGridCell->storeSetupHoldWithChannel == 0;
            }
        }

       // SampleClock 
       //     
       //  Returns the SamplerType of the 
       //  clock pod signal pod 
       public virtual SamplerType SampleClock
        {
            get
            {
                CjmChannelGridCell* pGridCell = GetAfcChannelCell();
                // The field is decoded only for a controlling signal pod: 0 gives None and 1 gives
                // Setup. A null cell, a non-controlling pod or any other value (for example 2)
                // gives SetupAndHold.
                if (pGridCell !=  null && 
                    pGridCell->bIsControllingSignalPod != 0)
                {
                    switch (pGridCell->nSampleClock)
                    {
                        case 0:
                            return SamplerType.None;
                        case 1:
                            return SamplerType.Setup;
                    }
                }

                return SamplerType.SetupAndHold;
            }
        }

        // IsPipelineDelaySupported 
        //     
        //  Returns the pipeline hardware support 
        public virtual bool IsPipelineDelaySupported
        {
            get
            {
                // Reports no support when there is no unmanaged cell.
                CjmChannelGridCell* pGridCell = GetAfcChannelCell();
                if (pGridCell == null)
                    return false;

                return pGridCell->bCanStorePipeline != 0;
            }
        }

        // PipelineDelayUsesGlobalValue 
        //     
        //  Returns the true when the Pipelined Delay cell
        //  uses a global pipelien delay value.
        public virtual bool PipelineDelayUsesGlobalValue
        {
            get
            {
                // Falls back to the global value when the cell is null; otherwise a zero
                // storePipelineDelayWithGivenStartClock means global.
                CjmChannelGridCell* pGridCell = GetAfcChannelCell();
                if (pGridCell == null)
                    return true;

                return pGridCell->storePipelineDelayWithGivenStartClock == 0;
            }
        }

        // PipelineDelay 
        //     
        //  Returns the PipelineDelay associated with  this cell
        public virtual long PipelineDelay
        {
            get
            {
                // Returns the raw pipelineDelayPs field, or 0 when there is no unmanaged cell.
                CjmChannelGridCell* pGridCell = GetAfcChannelCell();
                if (pGridCell == null)
                    return 0;

                return pGridCell->pipelineDelayPs;
            }
        }

        // GroupParticipation 
        //     
        //  Returns the GroupParticipationType  
        public virtual GroupParticipationType GroupParticipation
        {
            get
            {
                CjmChannelGridCell* pGridCell = GetAfcChannelCell();
                if (pGridCell != null)
                {
                    // Maps 0 to None, 1 to A, 2 to B and 3 to AB; any other value or a null cell
                    // gives Unexported, which is distinct from None.
                    switch (pGridCell->nGroupParticipationIndicator)
                    {
                        case 0:
                            return GroupParticipationType.None ;
                        case 1:
                            return GroupParticipationType.A;
                        case 2:
                            return GroupParticipationType.B;
                        case 3:
                            return GroupParticipationType.AB;
                        default:
                            break;
                    }
                }

                return GroupParticipationType.Unexported;
            }
        }
 
        //  InputChannelCells
        //     
        //   Inline method to return INPUT CELLS
        public virtual List<IGridCell> InputChannelCells
        {
            // Returns the live list rather than a copy, and null after CleanUp.
            get
            {
                return m_pInputCells;
            }
        }

        /// <summary>
        /// Handlers are combined into the backing delegate with Delegate.Combine; removing a
        /// handler that was never added leaves the delegate unchanged.
        /// </summary>
        public virtual event EventHandler NameChanged
        {
            add { _NameChanged = (EventHandler)Delegate.Combine(_NameChanged, value); }
            remove { _NameChanged = (EventHandler)Delegate.Remove(_NameChanged, value); }
        }

        /// <summary>
        /// Invokes handlers only when some are attached and passes the given sender through instead
        /// of this.
        /// </summary>
        public virtual void raise_NameChanged(object sender, EventArgs ea)
        {      
            if (_NameChanged != null)
            {
                _NameChanged(sender, ea);
            }
        }
     
        /// <summary>
        /// Same add/remove pattern as NameChanged, backed by _DataSignalIndicatorChanged.
        /// </summary>
        public virtual event EventHandler DataSignalIndicatorChanged
        {
            add { _DataSignalIndicatorChanged = (EventHandler)Delegate.Combine(_DataSignalIndicatorChanged, value); }
            remove { _DataSignalIndicatorChanged = (EventHandler)Delegate.Remove(_DataSignalIndicatorChanged, value); }
        }

        public virtual void raise_DataSignalIndicatorChanged(object sender, EventArgs ea)
        {      
            if (_DataSignalIndicatorChanged != null)
            {
                _DataSignalIndicatorChanged(sender, ea);
            }
        }

        /// <summary>
        /// Backed by _PolarityChanged, with the same add/remove pattern.
        /// </summary>
        public virtual event EventHandler PolarityChanged
        {
            add { _PolarityChanged = (EventHandler)Delegate.Combine(_PolarityChanged, value); }
            remove { _PolarityChanged = (EventHandler)Delegate.Remove(_PolarityChanged, value); }
        }

        public virtual void raise_PolarityChanged(object sender, EventArgs ea)
        {      
            if (_PolarityChanged != null)
            {
                _PolarityChanged(sender, ea);
            }
        }


        /// <summary>
        /// Backed by _ThresholdChanged, with the same add/remove pattern.
        /// </summary>
        public virtual event EventHandler ThresholdChanged
        {
            add { _ThresholdChanged = (EventHandler)Delegate.Combine(_ThresholdChanged, value); }
            remove { _ThresholdChanged = (EventHandler)Delegate.Remove(_ThresholdChanged, value); }
        }

        public virtual void raise_ThresholdChanged(object sender, EventArgs ea)
        {      
            if (_ThresholdChanged != null)
            {
                _ThresholdChanged(sender, ea);
            }
        }

        /// <summary>
        /// Backed by _SetupHoldChanged, with the same add/remove pattern.
        /// </summary>
        public virtual event EventHandler SetupHoldChanged
        {
            add { _SetupHoldChanged = (EventHandler)Delegate.Combine(_SetupHoldChanged, value); }
            remove { _SetupHoldChanged = (EventHandler)Delegate.Remove(_SetupHoldChanged, value); }
        }

        public virtual void raise_SetupHoldChanged(object sender, EventArgs ea)
        {      
            if (_SetupHoldChanged != null)
            {
                _SetupHoldChanged(sender, ea);
            }
        }

        /// <summary>
        /// Backed by _PipelineDelayChanged, with the same add/remove pattern.
        /// </summary>
        public virtual event EventHandler PipelineDelayChanged
        {
            add { _PipelineDelayChanged = (EventHandler)Delegate.Combine(_PipelineDelayChanged, value); }
            remove { _PipelineDelayChanged = (EventHandler)Delegate.Remove(_PipelineDelayChanged, value); }
        }

        public virtual void raise_PipelineDelayChanged(object sender, EventArgs ea)
        {      
            if (_PipelineDelayChanged != null)
            {
                _PipelineDelayChanged(sender, ea);
            }
        }

        /// <summary>
        /// CleanUp runs inside try so base disposal still happens if it throws; finalization skips
        /// CleanUp.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if ( disposing )
            {
                try
                {
                    CleanUp();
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
