using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using Xunit;
using Zalrotor.LogicAnalyzer.TpiNet;

public unsafe class TreeNodeListTests
{
    // The smallest concrete list: each node owns the managed mirrors of its native children.
    class Node : TreeNodeList, IChannelTreeNode
    {
        Guid m_id;
        public Node(CjmSignalSamplerTreeNode* pNode)
        {
            m_pUnmanagedCollection = (TpiTrackVectorCell*)pNode;
            m_id = *(Guid*)pNode->GetID_ptr();
            m_ownsChildren = true;
            Initialize();
        }
        public ObservableCollection<IChannelTreeNode> SubNodes { get { return m_pManagedCollection; } }
        public Guid ID { get { return m_id; } }
        protected override IChannelTreeNode CreateManagedItem(CjmSignalSamplerTreeNode* pNode) { return new Node(pNode); }
        protected override CjmSignalSamplerTreeNode* GetUnmanagedItem(IChannelTreeNode item) { return (CjmSignalSamplerTreeNode*)((Node)item).m_pUnmanagedCollection; }
        protected override ref Guid GetManagedID(IChannelTreeNode item) { return ref ((Node)item).m_id; }
        protected override _GUID* GetUnmanagedID(CjmSignalSamplerTreeNode* pNode) { return pNode->GetID_ptr(); }
    }

    static CjmSignalSamplerTreeNode* NewNode(CjmSignalSamplerTreeNode* parent)
    {
        CjmSignalSamplerTreeNode* pNode = Module1.NativeNew<CjmSignalSamplerTreeNode>();
        *(Guid*)pNode->GetID_ptr() = Guid.NewGuid();
        if (parent != null)
            Module1.TpiTrackVectorCell_Add((TpiTrackVectorCell*)parent, pNode);
        return pNode;
    }

    static Guid[] NativeIDs(CjmSignalSamplerTreeNode* parent)
    {
        TpiTrackVectorCell* vector = (TpiTrackVectorCell*)parent;
        return Enumerable.Range(0, vector->Count()).Select(i => *(Guid*)((CjmSignalSamplerTreeNode*)vector->GetAt(i))->GetID_ptr()).ToArray();
    }

    [Fact]
    public void SingleNativeAdditionArrivesInPlaceAsOneAdd()
    {
        CjmSignalSamplerTreeNode* root = NewNode(null);
        NewNode(root);
        Node node = new Node(root);
        var changes = new List<NotifyCollectionChangedAction>();
        node.SubNodes.CollectionChanged += (s, e) => changes.Add(e.Action);

        NewNode(root);
        node.UpdateManaged();

        Assert.Equal(NotifyCollectionChangedAction.Add, Assert.Single(changes));
        Assert.Equal(NativeIDs(root), node.SubNodes.Select(n => ((Node)n).ID));
    }

    [Fact]
    public void MixedChangesArriveAsOneResetAndDisposeTheRemoved()
    {
        CjmSignalSamplerTreeNode* root = NewNode(null);
        NewNode(root);
        NewNode(root);
        Node node = new Node(root);
        Node removed = (Node)node.SubNodes[0];
        var changes = new List<NotifyCollectionChangedAction>();
        node.SubNodes.CollectionChanged += (s, e) => changes.Add(e.Action);

        Module1.TpiTrackVectorCell_RemoveAt((TpiTrackVectorCell*)root, 0);
        NewNode(root);
        NewNode(root);
        node.UpdateManaged();

        Assert.Equal(NotifyCollectionChangedAction.Reset, Assert.Single(changes));
        Assert.Equal(NativeIDs(root), node.SubNodes.Select(n => ((Node)n).ID));
        Assert.True(removed.IsGarbage);
    }

    [Fact]
    public void ResetFlagRebuildsEveryOwnedNode()
    {
        CjmSignalSamplerTreeNode* root = NewNode(null);
        NewNode(root);
        Node node = new Node(root);
        Node before = (Node)node.SubNodes[0];

        Module1.TpiTrackVectorCell_SetUpdateFlags((TpiTrackVectorCell*)root, TpiTrackVectorCell.UpdateReset);
        node.UpdateManaged();

        Assert.True(before.IsGarbage);
        Assert.NotSame(before, node.SubNodes[0]);
        Assert.Equal(NativeIDs(root), node.SubNodes.Select(n => ((Node)n).ID));
    }
}
