using System;
using System.Collections.Generic;
using Zalrotor.LogicAnalyzer;
using Zalrotor.LogicAnalyzer.TpiNet;
using Zalrotor.WinMEF;

namespace Zalrotor.Gpib.Interop.Tla
{
	namespace Core
	{
		namespace ISignalSampler_Interface
		{
			internal partial class LASignalSampler
			{
				#region Class Members
				// The trigger groups the sampler was opened on; empty when it was opened on channels.
				protected List<IGroupCard> m_contextTrigGroups;
				#endregion

				#region Construction
				/// <summary>
				/// Wraps the signal sampler definition of the setup's instrument: the channel tree,
				/// the sample points, the threshold buttons and presets, each with a bridge cell
				/// that keeps it current.
				/// </summary>
				public unsafe LASignalSampler( LASetup pLASetup )
				{
					m_pLASetup = pLASetup;
					m_canShowDialog = true;
					m_managedSamplePts = new List<ISamplePoint>();
					m_contextTrigGroups = new List<IGroupCard>();
					bool initialized = false;
					try
					{
						CjmSignalSamplerDefinition* pDef = Module1.CjmInstrument_GetSignalSampler( pLASetup.GetInstrument() );
						m_pSignalSampler = pDef;
						if( pDef != null )
						{
							if( pDef->GetRootNode() != null )
								m_managedRootNode = new LATreeNode( pDef->GetRootNode(), pLASetup );

							CjmSignalSamplerChannelSampling* pData = pDef->GetChannelSampling();
							if( pData != null )
							{
								m_pMasterSamplerDiagramBridgeCell = AddBridgeCell( &pData->m_masterClockEdge );
								m_pSecSamplerDiagramBridgeCell = AddBridgeCell( &pData->m_slaveClockEdge );
								if( pData->GetSamplePointInfo() != null )
									m_pSamplePtsBridgeCell = AddBridgeCell( ( CafcCell* )pData->GetSamplePointInfo() );
							}
							UpdateSamplePoints();

							if( pDef->GetThresholdButtons() != null )
								m_pThresholdBtnBridgeCell = AddBridgeCell( ( CafcCell* )pDef->GetThresholdButtons() );
							UpdateThresholdButtons();

							m_pAppPresets = pDef->GetAppPresets();
							if( m_pAppPresets != null )
								m_pPresetsBridgeCell = AddBridgeCell( ( CafcCell* )m_pAppPresets );
							UpdatePresets();
						}
						initialized = true;
					}
					finally
					{
						// A half-built sampler does not keep its cells.
						if( !initialized )
							Dispose( true );
					}
				}
				#endregion

				#region Methods
				/// <summary>
				/// The diagram drawn for a clock edge setting.
				/// </summary>
				private static SamplerDiagramTypeValue EdgeType( JmClockEdges edge )
				{
					switch( edge )
					{
						case JmClockEdges.JmClockEdgeRising:
							return SamplerDiagramTypeValue.Rising;
						case JmClockEdges.JmClockEdgeFalling:
							return SamplerDiagramTypeValue.Falling;
						case JmClockEdges.JmClockEdgeBoth:
							return SamplerDiagramTypeValue.Both;
						default:
							return SamplerDiagramTypeValue.None;
					}
				}

				/// <summary>
				/// Rebuilds the threshold buttons from the native button texts.
				/// </summary>
				private unsafe void UpdateThresholdButtons()
				{
					ClearThresholdButtons();
					CjmSignalSamplerDefinition* pDef = m_pSignalSampler;
					if( pDef == null || pDef->GetThresholdButtons() == null )
						return;

					CafcArrayCell* pButtons = pDef->GetThresholdButtons();
					List<ButtonInfo> buttons = new List<ButtonInfo>();
					int count = pButtons->GetSize();
					for( int i = 0 ; i < count ; i++ )
						buttons.Add( new ButtonInfo( Module1.CafcCell_GetString( ( CafcCell* )pButtons->GetAt( i ) ) ) );
					m_managedThresholdButtons = buttons;
				}

				/// <summary>
				/// Rebuilds the threshold presets from the native presets.
				/// </summary>
				private unsafe void UpdatePresets()
				{
					ClearPresets();
					CtmAppPresets* pPresets = m_pAppPresets;
					if( pPresets == null )
						return;

					CafcArrayCell* pArray = ( CafcArrayCell* )pPresets;
					List<ThresholdPreset> presets = new List<ThresholdPreset>();
					int count = pArray->GetSize();
					for( int i = 0 ; i < count ; i++ )
					{
						CafcCell* pPreset = ( CafcCell* )pArray->GetAt( i );
						presets.Add( new ThresholdPreset( Module1.CafcCell_GetString( pPreset ), Module1.CafcCell_GetValue( pPreset ) ) );
					}
					m_pManagedThresholdPresets = presets;
				}

				/// <summary>
				/// Forgets the trigger groups the sampler was opened on and disposes the channel
				/// tree. The bridge cells stay set; base disposal releases them.
				/// </summary>
				private void ClearContext()
				{
					if( m_contextTrigGroups != null )
						m_contextTrigGroups.Clear();

					if( m_managedRootNode != null )
					{
						m_managedRootNode.Dispose();
						m_managedRootNode = null;
					}
				}
				#endregion

				#region Public Methods
				/// <summary>
				/// True when the sampler was opened on trigger groups rather than on channels.
				/// </summary>
				public bool IsGroupContext
				{
					get
					{
						return m_contextTrigGroups != null && m_contextTrigGroups.Count > 0;
					}
				}

				/// <summary>
				/// Takes the trigger groups selected in the setup as the sampler's context.
				/// </summary>
				public void SetContextTrigGroups()
				{
					m_contextTrigGroups.Clear();
					LAGroupCardManager manager = m_pLASetup.GroupCardManagerObject as LAGroupCardManager;
					if( manager != null )
						m_contextTrigGroups.AddRange( manager.Selected() );
				}

				/// <summary>
				/// Steps the sample point to its next state (none, setup, hold, none ...) under a
				/// transaction.
				/// </summary>
				public unsafe void ModifyState( ISamplePoint samplePoint )
				{
					LASamplePoint point = samplePoint as LASamplePoint;
					if( point == null )
						return;

					SamplePointState next;
					switch( point.State )
					{
						case SamplePointState.NONE:
							next = SamplePointState.SETUP;
							break;
						case SamplePointState.SETUP:
							next = SamplePointState.HOLD;
							break;
						default:
							next = SamplePointState.NONE;
							break;
					}

					Module1.GblBeginTransaction( 0, 0 );
					try
					{
						Module1.CjmUISamplePoint_SetState( point.GetUnmanagedSamplePoint(), ( int )next );
					}
					finally
					{
						Module1.GblEndTransaction();
					}
				}

				/// <summary>
				/// Marks the given nodes selected and the current node focused; every other node of
				/// the tree loses both.
				/// </summary>
				public unsafe void SetNodeStates( List<IChannelTreeNode> selectedNodes, IChannelTreeNode currentNode )
				{
					List<IChannelTreeNode> nodes = new List<IChannelTreeNode>();
					TraverseTree( m_managedRootNode, null, nodes );
					for( int i = 0 ; i < nodes.Count ; ++i )
					{
						LATreeNode node = nodes[i] as LATreeNode;
						if( node == null )
							continue;

						CjmSignalSamplerTreeNode* pNode = node.GetAfcTreeNode();
						int state = ( int )Module1.CafcCell_GetValue( ( CafcCell* )pNode );
						state &= ~( CjmSignalSamplerTreeNode.StateSelected | CjmSignalSamplerTreeNode.StateFocused );
						if( selectedNodes != null && selectedNodes.Contains( node ) )
							state |= CjmSignalSamplerTreeNode.StateSelected;
						if( node == currentNode )
							state |= CjmSignalSamplerTreeNode.StateFocused;
						Module1.CjmSignalSamplerTreeNode_SetState( pNode, state );
					}
				}

				/// <summary>
				/// Checks or unchecks the node under a transaction.
				/// </summary>
				public unsafe void SetNodeChecked( IChannelTreeNode treeNode, bool isChecked )
				{
					LATreeNode node = treeNode as LATreeNode;
					if( node == null )
						return;

					CjmSignalSamplerTreeNode* pNode = node.GetAfcTreeNode();
					int state = ( int )Module1.CafcCell_GetValue( ( CafcCell* )pNode );
					if( isChecked )
						state |= CjmSignalSamplerTreeNode.StateChecked;
					else
						state &= ~CjmSignalSamplerTreeNode.StateChecked;

					Module1.GblBeginTransaction( 0, 0 );
					try
					{
						Module1.CjmSignalSamplerTreeNode_SetState( pNode, state );
					}
					finally
					{
						Module1.GblEndTransaction();
					}
				}

				/// <summary>
				/// The channels whose fuzzband reaches the sample point.
				/// </summary>
				public unsafe List<IChannelCell> GetFuzzbandChannels( ISamplePoint samplePoint )
				{
					List<IChannelCell> channels = new List<IChannelCell>();
					LASamplePoint point = samplePoint as LASamplePoint;
					LAChannelGrid grid = m_pLASetup.ChannelGridObject as LAChannelGrid;
					if( point == null || grid == null )
						return channels;

					CafcArrayCell* pChannels = Module1.CjmUISamplePoint_GetFuzzbandChannels( point.GetUnmanagedSamplePoint() );
					if( pChannels == null )
						return channels;

					int count = pChannels->GetSize();
					for( int i = 0 ; i < count ; i++ )
					{
						IChannelCell cell = grid.GetChannelCell( ( CjmChannelGridCell* )pChannels->GetAt( i ) );
						if( cell != null )
							channels.Add( cell );
					}
					return channels;
				}
				#endregion
			}
		}
	}
}
