/*
 * Wraps an unmanaged signal sampler definition and exposes its clock sampling data to managed
 * callers: diagram types derived from the master and slave clock edges, the clock rate, flags for
 * which panes can be shown, and managed lists of sample points, threshold buttons and presets.
 * Update is handed a bridge cell and, by comparing it against the stored bridge cell pointers,
 * rebuilds the matching managed list or raises a diagram type change event. Channel queries walk
 * the managed channel tree from m_managedRootNode depth first and filter it with static
 * predicates. Dispose(true) runs CleanUp, which releases the managed lists and the presets bridge
 * cell, and then always runs the base Dispose.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using Zalrotor.Gpib;
using Zalrotor.Gpib.Interop;
using Zalrotor.Gpib.Interop.Tla.Core;
using Zalrotor.Gpib.Interop.Tla.Core.ISignalSampler_Interface;
using Zalrotor.LogicAnalyzer.TpiNet;
using Zalrotor.LogicAnalyzer;
using Zalrotor.WinMEF;


namespace Zalrotor.Gpib.Interop.Tla
{
	namespace Core
	{
		namespace ISignalSampler_Interface
		{
			internal partial class LASignalSampler : TpiProxyCell, ISignalSampler
			{
				#region Class Members
				/// <summary>
				/// Every getter checks this pointer for null and returns a default (None, 0, false)
				/// instead of reading from it.
				/// </summary>
				protected unsafe CjmSignalSamplerDefinition* m_pSignalSampler;
				protected LATreeNode m_managedRootNode;
				/// <summary>
				/// Refilled from the native sample point list by UpdateSamplePoints. CleanUp sets
				/// it to null, after which SamplePoints returns null and FindSamplePoint returns
				/// null.
				/// </summary>
				protected List<ISamplePoint> m_managedSamplePts;
				/// <summary>
				/// Searched case-insensitively by GetButtonIndex. ClearThresholdButtons disposes
				/// its items and sets it to null.
				/// </summary>
				protected IList<ButtonInfo> m_managedThresholdButtons;
				protected unsafe CtmAppPresets* m_pAppPresets;
				protected List<ThresholdPreset> m_pManagedThresholdPresets;
				protected LASetup m_pLASetup;
				protected unsafe CafcUndoContext* m_pAFCUndoContext;
				/// <summary>
				/// These bridge cell pointers are the keys Update compares against to decide what
				/// to refresh. A pointer set to null never matches.
				/// </summary>
				protected unsafe CnetmAfcBridgeCell* m_pSamplePtsBridgeCell;
				protected unsafe CnetmAfcBridgeCell* m_pThresholdBtnBridgeCell;
				protected unsafe CnetmAfcBridgeCell* m_pPresetsBridgeCell;
				protected unsafe CnetmAfcBridgeCell* m_pMasterSamplerDiagramBridgeCell;
				protected unsafe CnetmAfcBridgeCell* m_pSecSamplerDiagramBridgeCell;
				/// <summary>
				/// Written through the CanShowDialog setter so that listeners are told of each real
				/// change.
				/// </summary>
				protected bool m_canShowDialog;
				#endregion 

				#region Events
				protected EventHandler _CanShowDialogChanged;
				protected EventHandler _MasterSamplerDiagramTypeChanged;
				protected EventHandler _SecSamplerDiagramTypeChanged;
				#endregion

				#region Methods
				private void DisposeManaged()
				{
					CleanUp();
				}

				/// <summary>
				/// Follows definition, then channel sampling, then sample point info. If any link
				/// is null it returns before clearing, so the existing managed list is left
				/// unchanged.
				/// </summary>
				private unsafe void UpdateSamplePoints()
				{
					// Update our managed signal sampler definition.
					CjmSignalSamplerDefinition* pSS = m_pSignalSampler;
					if ( pSS == null )
						return;
					CjmSignalSamplerChannelSampling* pSSData = pSS->GetChannelSampling();
					if ( pSSData == null )
						return;
					CjmSignalSamplerSamplePoints* pSamplePoints = pSSData->GetSamplePointInfo();
					if ( pSamplePoints == null )
						return;
					
					// Clear out the sample points.
					ClearSamplePoints();
					// Builds one LASamplePoint per native entry, in native order, each sharing
					// m_pLASetup.
					int count = (int)pSamplePoints->Count();
					for( int i = 0 ; i < count ; i++ )
					{
						LASamplePoint SP = new LASamplePoint( ( CjmUISamplePoint* )pSamplePoints->GetAt( i ), m_pLASetup );
						m_managedSamplePts.Add( SP );
					}
				}

				/// <summary>
				/// Disposes each element that implements IDisposable and then empties the list. The
				/// list object itself is kept so it can be refilled, unlike ClearThresholdButtons
				/// and ClearPresets, which drop their list reference.
				/// </summary>
				private void ClearSamplePoints()
				{
					if( m_managedSamplePts != null )
					{
						int count = m_managedSamplePts.Count;
						for( int i = 0 ; i < count ; i++ )
						{
							if( m_managedSamplePts[i] is IDisposable )
								(m_managedSamplePts[i] as IDisposable).Dispose();
							m_managedSamplePts[i] = null;
						}
						m_managedSamplePts.Clear();
					}
				}

				private void ClearThresholdButtons()
				{
					if (m_managedThresholdButtons != null)
					{
						int count = m_managedThresholdButtons.Count;
						for (int i = 0; i < count; i++)
						{
							if (m_managedThresholdButtons[i] is IDisposable)
								(m_managedThresholdButtons[i] as IDisposable).Dispose();
							m_managedThresholdButtons[i] = null;
						}

						if (m_managedThresholdButtons is IDisposable)
							(m_managedThresholdButtons as IDisposable).Dispose();
						m_managedThresholdButtons = null;
					}
				}

				/// <summary>
				/// Returns the index of the first button whose text matches ignoring case, or -1 if
				/// none does. For example, "ttl" matches a button with the text "TTL". Expects
				/// m_managedThresholdButtons to be set.
				/// </summary>
				private int GetButtonIndex(string pButtonText)
				{
					int i;
					int iIndex = -1;
					for (i = 0; i < m_managedThresholdButtons.Count; i++)
					{
						ButtonInfo pInfo = m_managedThresholdButtons[i];
						if (0 == string.Compare(pInfo.Text, pButtonText, true))
						{
							iIndex = i;
							break;
						}
					}
					return iIndex;
				}

				private void ClearPresets()
				{
					if( m_pManagedThresholdPresets != null )
					{
						int count = m_pManagedThresholdPresets.Count;
						for( int i = 0 ; i < count ; i++ )
						{
							if( m_pManagedThresholdPresets[i] is IDisposable )
								(m_pManagedThresholdPresets[i] as IDisposable).Dispose();
							m_pManagedThresholdPresets[i] = null;
						}
						if( m_pManagedThresholdPresets is IDisposable )
							(m_pManagedThresholdPresets as IDisposable).Dispose();
						m_pManagedThresholdPresets = null;
					}
				}

				#endregion

				#region ISignalSampler Members

				/// <summary>
				/// Reads the master clock edge from the channel sampling data and maps it through
				/// EdgeType. Returns None when the definition or its sampling data is missing.
				/// </summary>
				public virtual unsafe SamplerDiagramTypeValue MasterSamplerDiagramType
				{
					get
					{
						SamplerDiagramTypeValue type = SamplerDiagramTypeValue.None;
						CjmSignalSamplerDefinition* pDef = m_pSignalSampler;
						if( pDef != null )
						{
							CjmSignalSamplerChannelSampling* pData = pDef->GetChannelSampling();
							if( pData != null )
							{
								JmClockEdges edge = ( JmClockEdges )pData->GetMasterClockEdge();
								type = EdgeType( edge );
							}
						}

						return type;
					}
				}

				/// <summary>
				/// Same as MasterSamplerDiagramType, but maps the slave clock edge.
				/// </summary>
				public virtual unsafe SamplerDiagramTypeValue SecSamplerDiagramType
				{
					get
					{
						SamplerDiagramTypeValue type = SamplerDiagramTypeValue.None;
						CjmSignalSamplerDefinition* pDef = m_pSignalSampler;
						if( pDef != null )
						{
							CjmSignalSamplerChannelSampling* pData = pDef->GetChannelSampling();
							if( pData != null )
							{
								JmClockEdges edge = ( JmClockEdges )pData->GetSlaveClockEdge();
								type = EdgeType( edge );
							}
						}

						return type;
					}
				}

				/// <summary>
				/// Returns the root's children rather than the root itself, or null when there is
				/// no root node.
				/// </summary>
				public virtual ObservableCollection<IChannelTreeNode> ChannelTreeNodes
				{
					get 
					{
						if( m_managedRootNode == null )
							return null;

						return m_managedRootNode.SubNodes;
					}
				}

				public virtual List<ISamplePoint> SamplePoints
				{
					get 
					{
						return m_managedSamplePts;
					}
				}

				public virtual List<ThresholdPreset> ThresholdPresets
				{
					get 
					{
						return m_pManagedThresholdPresets;
					}
				}

				/// <summary>
				/// True only when a definition exists and GetDataTimeRun returns a nonzero value.
				/// </summary>
				public virtual unsafe bool CanShowThresholdPane
				{
					get
					{
						bool canShow = false;
						
						CjmSignalSamplerDefinition* pDef = m_pSignalSampler;
						if (pDef != null && 0 != pDef->GetDataTimeRun())
						{
							canShow = true;
						}
						return canShow;
					}
				}

				/// <summary>
				/// True whenever the definition has channel sampling data, whatever its contents.
				/// </summary>
				public virtual unsafe bool CanShowSamplingDiagram
				{
					get
					{
						bool canShow = false;

						CjmSignalSamplerDefinition* pDef = m_pSignalSampler;
						if (pDef != null && null != pDef->GetChannelSampling())
						{
							canShow = true;
						}
						return canShow;
					}
				}

				/// <summary>
				/// The setter raises CanShowDialogChanged only when the value actually changes, so
				/// setting the same value twice notifies once.
				/// </summary>
				public virtual bool CanShowDialog
				{
					get
					{
						return m_canShowDialog;
					}
					set
					{
						if( m_canShowDialog != value )
						{
							m_canShowDialog = value;
							raise_CanShowDialogChanged( this, EventArgs.Empty );
						}
					}
				}

				/// <summary>
				/// Returns 0 when the definition or its sampling data is missing, so 0 also stands
				/// for no rate being available.
				/// </summary>
				public virtual unsafe long ClockRate
				{
					get 
					{
						long clockRate = 0;
						
						CjmSignalSamplerDefinition* pDef = m_pSignalSampler;
						if (pDef != null)
						{
							CjmSignalSamplerChannelSampling* pData = pDef->GetChannelSampling();
							if (pData != null)
							{
								clockRate = pData->GetClockRate();
							}
						}
						return clockRate;
					}
				}

				/// <summary>
				/// Returns the stored list itself, not a copy. It is null after
				/// ClearThresholdButtons.
				/// </summary>
				public virtual IList<ButtonInfo> GetThresholdButtons()
				{
					return m_managedThresholdButtons;
				}

				/// <summary>
				/// Collects every node flagged IsChannelCell, root included, in depth-first
				/// pre-order. It then keeps only those whose NodeObject is an IChannelCell, so a
				/// flagged node holding another object type is dropped.
				/// </summary>
				public virtual List<IChannelCell> GetChannels()
				{
					List<IChannelTreeNode> treeNodes = new List<IChannelTreeNode>();
					IChannelCell pCell;
					List<IChannelCell> cells = new List<IChannelCell>();
					TraverseTree( m_managedRootNode, IsChannelCell, treeNodes );
					
					for (int i = 0; i < treeNodes.Count; ++i )
					{
						pCell = treeNodes[i].NodeObject as IChannelCell;
						if( pCell != null )
							cells.Add( pCell );
					}

					return cells;
				}

				/// <summary>
				/// Like GetChannels, but only nodes that are both channel cells and selected pass
				/// the traversal filter.
				/// </summary>
				public virtual List<IChannelCell> GetSelectedChannels()
				{
					List<IChannelTreeNode> treeNodes = new List<IChannelTreeNode>();
					List<IChannelCell> cells = new List<IChannelCell>();
					TraverseTree( m_managedRootNode, IsSelectedChannelCell, treeNodes );
					for ( int i = 0; i < treeNodes.Count; ++i )
					{
						IChannelCell pCell = treeNodes[i].NodeObject as IChannelCell;
						if( pCell != null )
							cells.Add( pCell );
					}

					return cells;
				}

				/// <summary>
				/// Returns every selected node, channel or not, in pre-order, and returns the nodes
				/// rather than their cells.
				/// </summary>
				public virtual List<IChannelTreeNode> GetSelectedTreeNodes()
				{
					List<IChannelTreeNode> treeNodes = new List<IChannelTreeNode>();
					TraverseTree( m_managedRootNode, IsNodeSelected, treeNodes );
                    return treeNodes;
				}

				/// <summary>
				/// Builds the full channel list first and then filters it, keeping the tree's
				/// pre-order.
				/// </summary>
				public virtual List<IChannelCell> FindChannels( Predicate<IChannelCell> match )
				{
					List<IChannelCell> channels = GetChannels();
					List<IChannelCell> matchingChannels = new List<IChannelCell>();
					for( int i = 0 ; i < channels.Count ; ++i )
					{
						// The match can be null - see what I'm doing? I handle this case.
						if( match == null || match( channels[i] ) )
							matchingChannels.Add( channels[i] );
					}

					return matchingChannels;
				}

				/// <summary>
				/// Returns the first channel in pre-order that matches, the first channel overall
				/// when match is null, or null when nothing matches.
				/// </summary>
				public virtual IChannelCell FindChannel( Predicate<IChannelCell> match )
				{
					List<IChannelCell> channels = GetChannels();
					IChannelCell matchingChannel = null;
					for( int i = 0 ; i < channels.Count ; ++i )
					{
						// The match can be null - see what I'm doing? I handle this case.
						if( match == null || match( channels[i] ) )
						{
							matchingChannel = channels[i];
							break;
						}
					}
					
					return matchingChannel;
				}

				public virtual event EventHandler CanShowDialogChanged
				{
					add
					{
						_CanShowDialogChanged += value;
					}
					remove
					{
						_CanShowDialogChanged -= value;
					}
				}
				
				/// <summary>
				/// Copies the delegate to a local first so an unsubscribe between the null check
				/// and the call cannot leave it null at invocation.
				/// </summary>
				public virtual void raise_CanShowDialogChanged( object sender, EventArgs ea )
				{
					EventHandler handler = _CanShowDialogChanged;
					if( handler != null )
						handler( sender, ea );
				}

				public virtual event EventHandler MasterSamplerDiagramTypeChanged
				{
					add
					{
						_MasterSamplerDiagramTypeChanged += value;
					}
					remove
					{
						_MasterSamplerDiagramTypeChanged -= value;
					}
				}

				public virtual void raise_MasterSamplerDiagramTypeChanged( object sender, EventArgs ea )
				{
					EventHandler handler = _MasterSamplerDiagramTypeChanged;
					if( handler != null )
						handler( sender, ea );
				}

				public virtual event EventHandler SecSamplerDiagramTypeChanged
				{
					add
					{
						_SecSamplerDiagramTypeChanged += value;
					}
					remove
					{
						_SecSamplerDiagramTypeChanged -= value;
					}
				}

				public virtual void raise_SecSamplerDiagramTypeChanged( object sender, EventArgs ea )
				{
					EventHandler handler = _SecSamplerDiagramTypeChanged;
					if( handler != null )
						handler( sender, ea );
				}

				#endregion

				#region Protected Methods
				/// <summary>
				/// Recursive pre-order walk in which a parent is added before its children. For
				/// example, root R with children A (which has child A1) and B yields R, A, A1, B. A
				/// null match adds every node, and a null node adds nothing.
				/// </summary>
				protected void TraverseTree( IChannelTreeNode node, Predicate<IChannelTreeNode> match,
					List<IChannelTreeNode> matchingNodes )
				{
					if( node != null )
					{
						if( match == null || match( node ) )
							matchingNodes.Add( node );

						int count = node.SubNodes.Count;
						for( int i = 0; i < count ; ++i )
							TraverseTree( node.SubNodes[i], match, matchingNodes );
					}
				}

				/// <summary>
				/// The U1 attribute marshals the bool return as a single byte when it crosses into
				/// native code.
				/// </summary>
				[return: MarshalAs(UnmanagedType.U1)]
				protected static bool IsNodeSelected( IChannelTreeNode pNode )
				{
					return pNode.IsSelected;
				}

				[return: MarshalAs(UnmanagedType.U1)]
				protected static bool IsChannelCell( IChannelTreeNode pNode )
				{
					return pNode.IsChannelCell;
				}

				[return: MarshalAs(UnmanagedType.U1)]
				protected static bool IsSelectedChannelCell( IChannelTreeNode pNode )
				{
					return pNode.IsChannelCell && pNode.IsSelected;
				}
				#endregion

				#region Public Methods
				/// <summary>
				/// Returns the first sample point whose clock edge and edge position both match.
				/// Returns null if the list is null or nothing matches.
				/// </summary>
				public ISamplePoint FindSamplePoint( LAClockEdgeType clockEdge, LAClockEdgePos edgePosition )
				{
					if( m_managedSamplePts == null )
						return null;

					int count = m_managedSamplePts.Count;
					for( int i = 0 ; i < count ; ++i )
					{
						ISamplePoint SP = m_managedSamplePts[i];
						if( SP.ClockEdge == clockEdge && SP.ClockEdgePosition == edgePosition)
							return SP;
					}

					return null;
				}

				/// <summary>
				/// Hands out the raw native pointer, which may be null.
				/// </summary>
				public unsafe CjmSignalSamplerDefinition* GetUnmanagedSampler()
				{
					return m_pSignalSampler;
				}

				/// <summary>
				/// Drops the setup and undo context references, disposes the sample points and
				/// drops their list, then clears the context and presets. Last, it removes the
				/// presets bridge cell and nulls its pointer so Update can no longer route to
				/// UpdatePresets. The other bridge cell pointers are left as they are.
				/// </summary>
				public virtual unsafe void CleanUp()
				{
					m_pLASetup = null;
					m_pAFCUndoContext = null;

					if( m_managedSamplePts != null )
					{
						ClearSamplePoints();
						if( m_managedSamplePts is IDisposable )
							(m_managedSamplePts as IDisposable).Dispose();
						m_managedSamplePts = null;
					}

					ClearContext();

					ClearPresets();

					CnetmAfcBridgeCell* pPresetsBridge = m_pPresetsBridgeCell;
					if( pPresetsBridge != null )
					{
						RemoveBridgeCell( pPresetsBridge );
						m_pPresetsBridgeCell = null;
					}
				}

				/// <summary>
				/// For the sample point bridge, only the field edit, list add and list delete
				/// reasons trigger a rebuild, and every other reason is ignored. Diagram type
				/// events are raised with null event args.
				/// </summary>
				public override unsafe void Update( CnetmAfcBridgeCell* bridgeCell )
				{
					if( bridgeCell == m_pSamplePtsBridgeCell )
					{
						AfcChangeReason reason = CAfcUpdating.GetReason( bridgeCell );
						switch( reason )
						{
							case AfcChangeReason.AFC_AFTER_FIELD_EDIT:
							case AfcChangeReason.AFC_AFTER_LIST_ADD_ITEM:
							case AfcChangeReason.AFC_AFTER_LIST_DELETE_ITEM:
								UpdateSamplePoints();
								break;
						}
					}
					else if( bridgeCell == m_pThresholdBtnBridgeCell )
						UpdateThresholdButtons();
					else if( bridgeCell == m_pPresetsBridgeCell )
						UpdatePresets();
					else if (bridgeCell == m_pMasterSamplerDiagramBridgeCell)
						raise_MasterSamplerDiagramTypeChanged( this, null );
					else if (bridgeCell == m_pSecSamplerDiagramBridgeCell)
						raise_SecSamplerDiagramTypeChanged( this, null );
				}
				#endregion

				/// <summary>
				/// Managed cleanup runs inside try so that base.Dispose(true) still runs in finally
				/// if CleanUp throws. The finalizer path only calls base.Dispose(false).
				/// </summary>
				protected override void Dispose( bool disposing )
				{
					if( disposing )
					{
						try
						{
							DisposeManaged();
						}
						finally
						{
							base.Dispose( true );
						}
					}
					else
						base.Dispose( false );
				}
			}
		}
	}
}
