/*
 * Checks how the managed channel tree follows the host's native child vectors. One new child
 * appended since the last sync arrives as a single Add event in its native position. Any other mix
 * of changes arrives as one Reset, and the wrappers that were dropped are disposed. The reset
 * update flag forces every wrapper and its subtree to be rebuilt. The helpers build nodes, raise
 * the host's change notice and read node IDs on both sides so the two orders can be compared.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using Xunit;
using Zalrotor.LogicAnalyzer.TpiNet;

// The sampler's channel tree as the program builds it: the setup the host made for an LA instrument
// mirrors the host's root node, kept in line with the native children through its link cell when
// the host notifies a change.
[Collection("NetRoot")]
public unsafe class TreeNodeListTests
{
    /// <summary>
    /// Appends a new child under the parent, with zero and null for the other arguments.
    /// </summary>
    static CjmSignalSamplerTreeNode* NewNode(CjmSignalSamplerTreeNode* parent) => LASetupWindowTests.NewNode(parent, 0, null);

    /// <summary>
    /// Follows the instrument's signal sampler to its root node; those fields are held as integers,
    /// hence the casts.
    /// </summary>
    static CjmSignalSamplerTreeNode* Root(CjmInstrument* inst) => (CjmSignalSamplerTreeNode*)((CjmSignalSamplerDefinition*)inst->m_pSignalSampler)->m_pRootNode;

    static ObservableCollection<IChannelTreeNode> Tree(CjmInstrument* inst) => ((ILAConfig)LAConfig.FromInstrument(inst)).LASetupObject.SignalSampler.ChannelTreeNodes;

    // The host tells the watchers of the child vector that it changed.
    static void Notify(CjmSignalSamplerTreeNode* parent)
    {
        // Gives the after-edit reason on the child vector cell itself, so the watchers of that
        // parent's vector hear the change.
        Module1.CafcCell_NotifyWatchers((CafcCell*)&parent->m_children, AfcChangeReason.AFC_AFTER_FIELD_EDIT);
    }

    static Guid[] NativeIDs(CjmSignalSamplerTreeNode* parent)
    {
        TpiTrackVectorCell* vector = &parent->m_children;
        // Reads each native child's GUID in vector order.
        return Enumerable.Range(0, vector->Count()).Select(i => *(Guid*)((CjmSignalSamplerTreeNode*)vector->GetAt(i))->GetID_ptr()).ToArray();
    }

    static Guid[] ManagedIDs(IEnumerable<IChannelTreeNode> nodes)
    {
        // Reads the GUIDs in the order of the managed collection, for comparison with the native
        // order.
        return nodes.Select(n => ((LATreeNode)n).GetID()).ToArray();
    }

    [Fact]
    public void SingleNativeAdditionArrivesInPlaceAsOneAdd()
    {
        using (new InProcessHost())
        {
            CjmInstrument* inst = LASetupWindowTests.NewInstrument("LA T1", false);
            CjmSignalSamplerTreeNode* root = Root(inst);
            NewNode(root);
            // The tree is read after the first child exists, so only the second child counts as a
            // change.
            ObservableCollection<IChannelTreeNode> tree = Tree(inst);
            var changes = new List<NotifyCollectionChangedAction>();
            tree.CollectionChanged += (s, e) => changes.Add(e.Action);

            NewNode(root);
            Notify(root);

            Assert.Equal(NotifyCollectionChangedAction.Add, Assert.Single(changes));
            Assert.Equal(NativeIDs(root), ManagedIDs(tree));
            Module1.CjmInstrumentDelete(inst);
        }
    }

    [Fact]
    public void MixedChangesArriveAsOneResetAndDisposeTheRemoved()
    {
        using (new InProcessHost())
        {
            CjmInstrument* inst = LASetupWindowTests.NewInstrument("LA T2", false);
            CjmSignalSamplerTreeNode* root = Root(inst);
            NewNode(root);
            NewNode(root);
            ObservableCollection<IChannelTreeNode> tree = Tree(inst);
            LATreeNode removed = (LATreeNode)tree[0];
            var changes = new List<NotifyCollectionChangedAction>();
            tree.CollectionChanged += (s, e) => changes.Add(e.Action);

            // Taking away the first child and appending two cannot be described as one append, so
            // the sync falls back to a reset.
            Module1.TpiTrackVectorCell_RemoveAt(&root->m_children, 0);
            NewNode(root);
            NewNode(root);
            Notify(root);

            Assert.Equal(NotifyCollectionChangedAction.Reset, Assert.Single(changes));
            Assert.Equal(NativeIDs(root), ManagedIDs(tree));
            // The wrapper of the removed native child is disposed.
            Assert.True(removed.IsGarbage);
            Module1.CjmInstrumentDelete(inst);
        }
    }

    [Fact]
    public void ResetFlagRebuildsEveryOwnedNodeAndItsSubtree()
    {
        using (new InProcessHost())
        {
            CjmInstrument* inst = LASetupWindowTests.NewInstrument("LA T3", false);
            CjmSignalSamplerTreeNode* root = Root(inst);
            CjmSignalSamplerTreeNode* child = NewNode(root);
            NewNode(child);
            ObservableCollection<IChannelTreeNode> tree = Tree(inst);
            LATreeNode before = (LATreeNode)tree[0];
            Assert.Equal(NativeIDs(child), ManagedIDs(before.SubNodes));

            // Sets the reset flag without any structural change, yet the notice still rebuilds
            // every wrapper.
            Module1.TpiTrackVectorCell_SetUpdateFlags(&root->m_children, TpiTrackVectorCell.UpdateReset);
            Notify(root);

            Assert.True(before.IsGarbage);
            LATreeNode after = (LATreeNode)tree[0];
            // A new wrapper stands for the same native node.
            Assert.NotSame(before, after);
            Assert.Equal(NativeIDs(root), ManagedIDs(tree));
            // The rebuilt child mirrors its own children, and a disposed node no longer follows the host.
            Assert.Equal(NativeIDs(child), ManagedIDs(after.SubNodes));
            int count = before.SubNodes.Count;
            NewNode(child);
            Notify(child);
            Assert.Equal(NativeIDs(child), ManagedIDs(after.SubNodes));
            // The disposed wrapper stops listening, so its subnode count stays where it was.
            Assert.Equal(count, before.SubNodes.Count);
            Module1.CjmInstrumentDelete(inst);
        }
    }
}
