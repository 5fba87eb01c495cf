/*
 * Keeps a cached array of data sources in step with a native bridge cell. When Update reaches that
 * cell, SyncToDataSourceSet diffs the cache against GetDataSources. It raises
 * DataSourceReferenceChanged once per removed source (false second argument), then once per newly
 * present source (true), and stores the new array. CleanUp detaches the cell and drops the cache,
 * and Dispose(true) runs it before base disposal.
 */
using System;
using System.Runtime.InteropServices;

using Zalrotor.LogicAnalyzer;
using Zalrotor.LogicAnalyzer.TpiNet;
using Zalrotor.LogicAnalyzer.PlugIn;

using Zalrotor.LogicAnalyzer.Common;

#pragma warning disable 1591

/// <threadsafety static="false" instance="false"/>

internal partial class DataWindowExtension: MeasurableWindow, IDataWindowExtension
{
#region DataSourceReferenceChanged_Event

    // DataSourceReferenceChanged Event
    private event CommonCollectionChangedHandler _DataSourceReferenceChanged = null;

    public virtual event CommonCollectionChangedHandler DataSourceReferenceChanged
    {
	add { _DataSourceReferenceChanged = (CommonCollectionChangedHandler)System.Delegate.Combine(_DataSourceReferenceChanged, value); }
	remove { _DataSourceReferenceChanged = (CommonCollectionChangedHandler)System.Delegate.Remove(_DataSourceReferenceChanged, value); }
    }
#endregion DataSourceReferenceChanged_Event

    unsafe public override void Update(CnetmAfcBridgeCell *bridgeCell)
    {
	base.Update (bridgeCell);	

	// Only the data-source-set cell triggers a resync; every other cell is left to the base
	// Update.
	if (m_dataSourceSetBridge == bridgeCell)
	{
	    SyncToDataSourceSet();
	}
	
    }
    
    unsafe public void CleanUp()
    {
	if (m_dataSourceSetBridge != null)
	{
	    RemoveBridgeCell(m_dataSourceSetBridge);
	    // Clearing the pointer makes a repeated CleanUp skip RemoveBridgeCell.
	    m_dataSourceSetBridge = null;
	}
	
	m_pDataSourcesList = null;
    }
    
//-----------------------------
// protected and private methods
//-----------------------------

    private void SyncToDataSourceSet()
    {
	int i, j;
	
	IDataSource[] pDataSourceList = GetDataSources();
	
	// With no earlier cache, or a null new list, no events fire and the list is only stored.
	if (m_pDataSourcesList != null && pDataSourceList != null)
	{
	    int nOldCount = m_pDataSourcesList.GetLength(0);
	    int nNewCount = pDataSourceList.GetLength(0);

	    // Sources match by ==, which is reference equality on interfaces. For old {A,B} and new
	    // {B,C}, A is reported removed, then C added.
	    for (i = 0; i < nOldCount; ++i)
	    {
			IDataSource pDataSource = m_pDataSourcesList[i];
			for (j = 0; j < nNewCount; ++j)
			{
				if (pDataSource == pDataSourceList[j])
				{
					break;
				}
			}

			// j equals nNewCount only when the inner loop found no match.
			if (j == nNewCount)
			{
				CommonCollectionChangedEventArgs dsremE = new CommonCollectionChangedEventArgs(pDataSource, false, false);
				NetRoot.RaiseEvent(_DataSourceReferenceChanged, this, dsremE);
			}
	    }
	    
	    for (i = 0; i < nNewCount; ++i)
	    {
			IDataSource pDataSource = pDataSourceList[i];
			for (j = 0; j < nOldCount; ++j)
			{
				if (pDataSource == m_pDataSourcesList[j])
				{
					break;
				}
			}

			if (j == nOldCount)
			{
				CommonCollectionChangedEventArgs dsaddE = new CommonCollectionChangedEventArgs(pDataSource, true, false);
				NetRoot.RaiseEvent(_DataSourceReferenceChanged, this, dsaddE);
			}
	    }
	}
	
	// This must follow both loops, which read the old cache.
	m_pDataSourcesList = pDataSourceList;
    }
    
    protected override void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing) 
    {
		if (disposing) 
		{
			// The finally block still disposes the base if CleanUp throws.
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
//-----------------------------
// data
//-----------------------------	

    protected IDataSource[] m_pDataSourcesList;
    unsafe protected CnetmAfcBridgeCell *m_dataSourceSetBridge;

}

#pragma warning restore 1591
