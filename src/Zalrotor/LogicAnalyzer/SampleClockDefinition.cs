using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using Zalrotor.LogicAnalyzer.TpiNet;
using Zalrotor.WinMEF;

namespace Zalrotor.LogicAnalyzer
{
    ///////////////////////////////////////////////////////////////////////////
    ///
    /// <summary>
    /// This class provides the managed interface for a sample clock definition
    /// in the Logic Analyzer application.
    /// </summary>
    ///
    ///////////////////////////////////////////////////////////////////////////
    internal partial class SampleClockDefinition : TpiProxyCell, ISampleClockDefinition
    {
        #region Member Data

        // Align unmanaged clock definition pointer
        protected unsafe CjmClockDefinition* m_pAFCClockDefinition;

        // Align managed list of clock expressions
        protected List<ClockExpression> m_pExpressionList;

        // Align managed reference to accessory class
        protected LASetup m_pLASetup;

        // Align channel grid
        protected LAChannelGrid m_pChannelGrid;

        // Align unmanaged undo context
        protected unsafe CafcUndoContext* m_pAFCUndoContext;

        // Align clock definition bridge cell
        protected unsafe CnetmAfcBridgeCell* m_pClockDefinitionBridgeCell;

        // Align grid notification delegate
        protected ObservableCollection<IRowInfo> m_pRowInfo;
        protected NotifyCollectionChangedEventHandler<IRowInfo> m_pGridChangedDelegate;

        // Align events
        protected EventHandler _DefinitionChanged;

        #endregion

        #region SampleClockDefinition Members

        /// <summary>
        /// This method updates this object's state.
        /// </summary>
        /// <param name="bridgeCell">AFC Bridge cell to update.</param>
        public override unsafe void Update(CnetmAfcBridgeCell* bridgeCell)
        {
            // Any signal on the clock definition cell rebuilds the whole managed expression list
            // rather than patching it.
            if (bridgeCell == m_pClockDefinitionBridgeCell)
            {
                ChangeDefinition();
            }
        }

        #endregion

        #region ISampleClockDefinition Members

        /// <summary>
        /// Gets the maximum number of clock expressions supported.			
        /// </summary>
        public virtual unsafe Int32 MaxClockExpressions
        {
            // Each read goes to native code, so the value follows the current native definition.
            get { return AFCAPICLR.GetClockDefinitionMaxClockExpressions(m_pAFCClockDefinition); }
        }

        /// <summary>
        /// Returns the maximum number of events per clock expressions.
        /// </summary>
        public virtual unsafe Int32 MaxEventsPerExpression
        {
            get { return AFCAPICLR.GetClockDefinitionMaxEventsPerExpression(m_pAFCClockDefinition); }
        }

         /// <summary>
        /// This method gets the list of current clock expressions in the sample
        /// clock definition		
        /// </summary>
        public virtual List<ClockExpression> Definition
        {
            // The list returned here is replaced on every definition change, so a caller holding
            // it keeps a disposed, null-filled list.
            get { return m_pExpressionList; }
        }

        /// <summary>
        /// Event to notify when sample clock definition has changed.			
        /// </summary>
        public virtual event EventHandler DefinitionChanged
        {
            add { _DefinitionChanged += value; }
            remove { _DefinitionChanged -= value; }
        }

        /// <summary>
        /// This method raises the event DefinitionChanged.
        /// </summary>
        public virtual void raise_DefinitionChanged(Object sender, EventArgs ea)
        {
            EventHandler ev = _DefinitionChanged;
            if (ev != null)
            {
                ev(sender, ea);
            }
        }
        #endregion

        /// <summary>
        /// This method performs cleanup for this object.
        /// </summary>
        protected unsafe void CleanUp()
        {
            // Clear the list of clock expressions first
            ClearClockExpressionList();

            // Release unmanaged bridge cell
            RemoveBridgeCell(m_pClockDefinitionBridgeCell);
            m_pClockDefinitionBridgeCell = null;
          
            // Deregister from change event on row info collection.
            m_pRowInfo.CollectionChanged -= m_pGridChangedDelegate;
            m_pGridChangedDelegate = null;
        }	

        /// <summary>
        /// This method initializes the list of managed clock expression based
        /// on event-level unmanaged information.
        /// </summary>
        protected unsafe void InitializeManagedDefinition()
        {
            // Create the list of clock expressions
            m_pExpressionList = new List<ClockExpression>();

            // Each element in the list contains a list of managed clock events
            int maxClockExpressions = MaxClockExpressions;
            // Expressions are read in index order up to the native maximum; the break stops at the
            // first index whose list comes back null, so later indexes are not read.
            for (int index = 0; index < maxClockExpressions; ++index)
            {
                CafcArrayCell* pUnmanagedArrayEvents = AFCAPICLR.GetClockDefinitionExpression(m_pAFCClockDefinition, index);
                List<ClockExpressionEvent> list = CreateManagedExpression(pUnmanagedArrayEvents);
                // CreateManagedExpression returns an empty list for a null pointer, so a null
                // pointer adds an empty expression rather than ending the loop.
                if (null == list)
                {
                    break;
                }

                ClockExpression expression = new ClockExpression(list);

                m_pExpressionList.Add(expression);
            }
        }	

        /// <summary>
        /// This method creates a managed list of clock expression events from a 
        /// single unmanaged CafcArrayCell of structures. The first element in the list
        /// is expected to be a pattern trigger, thus it'll be parsed as a clock event.
        /// The remaining elements in the list will be parsed as qual events.
        /// </summary>
        /// <param name="pUnmanagedExp">pointer to unmanaged list of expression 
        /// events</param>
        /// <returns>managed list of expression events</returns>
        protected unsafe List<ClockExpressionEvent> CreateManagedExpression(
           CafcArrayCell* pUnmanagedExp)
        {
            // Create list
           List<ClockExpressionEvent> list = new List<ClockExpressionEvent>();
            if (pUnmanagedExp == null) return list;

            // Go through the list of unmanaged clock expressions events
            int count = AFCAPICLR.GetCafcArrayCellSize(pUnmanagedExp);
            for (int i = 0; i < count; ++i)
            {                
                // Element 0 goes through CreateClockEvent and elements 1 and up through
                // CreateQualEvent; for example a cell of size 3 gives one clock event followed by
                // up to two qual events.
                if (i == 0)
                {
                    // The first expression is the pattern triggers
                    CjmClockExpressionEvent* pClockExpEvent = 
                        (CjmClockExpressionEvent*) AFCAPICLR.GetCafcArrayCellIndex(pUnmanagedExp, 0); 

                    ClockExpressionEvent eEvent = CreateClockEvent(pClockExpEvent);

                    // If we don't have a clock expression, we're done
                    if (null == eEvent) break;

                    list.Add(eEvent);
                }
                else
                {
                    CjmClockExpressionEvent* pQualExpEvent = 
                        (CjmClockExpressionEvent*) AFCAPICLR.GetCafcArrayCellIndex(pUnmanagedExp, i);

                    ClockExpressionEvent eEvent = CreateQualEvent(pQualExpEvent);

                    // If the qual expression is not defined, don't add it
                    if (null != eEvent) list.Add(eEvent);
                }
            }

            return list;
        }

        /// <summary>
        /// This method clears all existing clock expressions stored on the 
        /// local list.
        /// </summary>
        protected void ClearClockExpressionList()
        {
            // Remove items... this is a list, not a collection, so we can dispose
            // them ourselves.
            if (null != m_pExpressionList)
            {
                int numExpressions = m_pExpressionList.Count;
                for (int index = 0; index < numExpressions; ++index)
                {
                    IDisposable iDispose = m_pExpressionList[index] as IDisposable;
                    if (iDispose != null)
                    {
                        iDispose.Dispose();
                    }

                    // Slots are nulled after disposal so nothing in the old list still refers to a
                    // disposed expression.
                    m_pExpressionList[index] = null;
                }

                // And finally the list itself
                IDisposable lDispose = m_pExpressionList as IDisposable;
                if (lDispose != null)
                {
                    lDispose.Dispose();
                }

                // Setting the field to null lets this method run again safely, such as from
                // CleanUp after ChangeDefinition.
                m_pExpressionList = null;
            }
        }

        /// <summary>
        /// Method called when row info objects are added or removed from 
        /// the grid.
        /// </summary>
        protected void OnGridChanged(Object sender, NotifyCollectionChangedEventArgs<IRowInfo> args)
        {
            // A change to grid rows also rebuilds the clock definition and raises
            // DefinitionChanged.
            ChangeDefinition();
        }

        /// <summary>
        /// This method changes the managed definition to reflect the currently
        /// bounded unmanaged definition.
        /// </summary>
        protected void ChangeDefinition()
        {
            // Clearing comes before rebuilding so the old expressions are disposed before new ones
            // are created; the event fires only after the new list is in place.
            ClearClockExpressionList();
            InitializeManagedDefinition();

            raise_DefinitionChanged(this, null);
        }

         /// <summary>
        /// This method disposes of the object.
        /// </summary>
        /// <param name="disposing">value specifying wheter this object is being 
        /// being disposed or finalized</param>
        [System.Diagnostics.CodeAnalysis.SuppressMessage(
           "Microsoft.Design", 
           "CA1063:ImplementIDisposableCorrectly", 
           Justification = "We are using this override to call a locking Update operation prior to disposing..."), 
        MethodImpl(MethodImplOptions.Synchronized)]
        protected override void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
        {
            // CleanUp runs only on an explicit dispose, and the finally block makes sure the base
            // Dispose(true) runs even if CleanUp throws.
            if (disposing)
            {
                try
                {
                    CleanUp();
                }
                finally
                {
                    // then call our base class's Dispose()
                    base.Dispose(true);
                }
            }
            else
            {
                // then call our base class's Dispose()
                base.Dispose(false);
            }
        }
    }
}
