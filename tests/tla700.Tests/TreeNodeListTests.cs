using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using Xunit;
using Zalrotor.LogicAnalyzer.TpiNet;

// The sampler's channel tree as the program builds it: an LATreeNode on the native root node,
// kept in line with the native children through its link cell when the host notifies a change.
public unsafe class TreeNodeListTests
{
    static CjmSignalSamplerTreeNode* NewNode(CjmSignalSamplerTreeNode* parent)
    {
        CjmSignalSamplerTreeNode* pNode = Module1.NativeNew<CjmSignalSamplerTreeNode>();
        *(Guid*)pNode->GetID_ptr() = Guid.NewGuid();
        if (parent != null)
            Module1.TpiTrackVectorCell_Add(&parent->m_children, pNode);
        return pNode;
    }

    // The host tells the watchers of the child vector that it changed.
    static void Notify(CjmSignalSamplerTreeNode* parent)
    {
        Module1.CafcCell_NotifyWatchers((CafcCell*)&parent->m_children, AfcChangeReason.AFC_AFTER_FIELD_EDIT);
    }

    static Guid[] NativeIDs(CjmSignalSamplerTreeNode* parent)
    {
        TpiTrackVectorCell* vector = &parent->m_children;
        return Enumerable.Range(0, vector->Count()).Select(i => *(Guid*)((CjmSignalSamplerTreeNode*)vector->GetAt(i))->GetID_ptr()).ToArray();
    }

    static Guid[] ManagedIDs(LATreeNode node)
    {
        return node.SubNodes.Select(n => ((LATreeNode)n).GetID()).ToArray();
    }

    [Fact]
    public void SingleNativeAdditionArrivesInPlaceAsOneAdd()
    {
        CjmSignalSamplerTreeNode* root = NewNode(null);
        NewNode(root);
        using (LATreeNode node = new LATreeNode(root, null))
        {
            var changes = new List<NotifyCollectionChangedAction>();
            node.SubNodes.CollectionChanged += (s, e) => changes.Add(e.Action);

            NewNode(root);
            Notify(root);

            Assert.Equal(NotifyCollectionChangedAction.Add, Assert.Single(changes));
            Assert.Equal(NativeIDs(root), ManagedIDs(node));
            Assert.True(node.HasChildren);
        }
    }

    [Fact]
    public void MixedChangesArriveAsOneResetAndDisposeTheRemoved()
    {
        CjmSignalSamplerTreeNode* root = NewNode(null);
        NewNode(root);
        NewNode(root);
        using (LATreeNode node = new LATreeNode(root, null))
        {
            LATreeNode removed = (LATreeNode)node.SubNodes[0];
            var changes = new List<NotifyCollectionChangedAction>();
            node.SubNodes.CollectionChanged += (s, e) => changes.Add(e.Action);

            Module1.TpiTrackVectorCell_RemoveAt(&root->m_children, 0);
            NewNode(root);
            NewNode(root);
            Notify(root);

            Assert.Equal(NotifyCollectionChangedAction.Reset, Assert.Single(changes));
            Assert.Equal(NativeIDs(root), ManagedIDs(node));
            Assert.True(removed.IsGarbage);
        }
    }

    [Fact]
    public void ResetFlagRebuildsEveryOwnedNodeAndItsSubtree()
    {
        CjmSignalSamplerTreeNode* root = NewNode(null);
        CjmSignalSamplerTreeNode* child = NewNode(root);
        NewNode(child);
        using (LATreeNode node = new LATreeNode(root, null))
        {
            LATreeNode before = (LATreeNode)node.SubNodes[0];
            Assert.Equal(NativeIDs(child), ManagedIDs(before));

            Module1.TpiTrackVectorCell_SetUpdateFlags(&root->m_children, TpiTrackVectorCell.UpdateReset);
            Notify(root);

            Assert.True(before.IsGarbage);
            LATreeNode after = (LATreeNode)node.SubNodes[0];
            Assert.NotSame(before, after);
            Assert.Equal(NativeIDs(root), ManagedIDs(node));
            // The rebuilt child mirrors its own children, and a disposed node no longer follows the host.
            Assert.Equal(NativeIDs(child), ManagedIDs(after));
            int count = before.SubNodes.Count;
            NewNode(child);
            Notify(child);
            Assert.Equal(NativeIDs(child), ManagedIDs(after));
            Assert.Equal(count, before.SubNodes.Count);
        }
    }
}
