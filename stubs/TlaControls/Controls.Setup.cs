// Stands in for the maker's controls assembly: the tree, button and drop-down of the Zalrotor.LogicAnalyzer.Controls namespace.
using System;
using System.Collections.Generic;
using System.Windows.Forms;

namespace Zalrotor.LogicAnalyzer.Controls
{
    /// <summary>The maker's push button.</summary>
    public class Button : System.Windows.Forms.Button
    {
    }

    /// <summary>A button with a drop-down list of entries (the undo list).</summary>
    public class DropOpen : ComboBox
    {
    }

    /// <summary>Tells that the tree has finished applying a selection change.</summary>
    public class NodeProcessedEventArgs : EventArgs
    {
        public NodeProcessedEventArgs(TreeNodeTek node)
        {
            Node = node;
        }

        public TreeNodeTek Node { get; }
    }

    /// <summary>A tree node that can be selected (several at once), current and outlined.</summary>
    public class TreeNodeTek : TreeNode
    {
        public TreeNodeTek(string text)
            : base(text)
        {
        }

        public bool IsSelected { get; set; }

        public bool IsCurrent { get; set; }

        public bool IsOutlined { get; set; }

        public void AddChild(TreeNodeTek child)
        {
            Nodes.Add(child);
        }
    }

    /// <summary>
    /// A tree of TreeNodeTek nodes with multiple selection and one current node. A click selects
    /// the clicked node (Ctrl adds it to the selection) and makes it current, then raises
    /// NodeSelectionProcessed.
    /// </summary>
    public class Tree : TreeView
    {
        private TreeNodeTek m_currentNode;

        public event EventHandler<NodeProcessedEventArgs> NodeSelectionProcessed;

        public TreeNodeTek CurrentNode
        {
            get { return m_currentNode; }
            set
            {
                if (m_currentNode != null)
                    m_currentNode.IsCurrent = false;
                m_currentNode = value;
                if (m_currentNode != null)
                    m_currentNode.IsCurrent = true;
            }
        }

        /// <summary>Every node of the tree, depth first.</summary>
        public IEnumerable<TreeNodeTek> AllNodes
        {
            get
            {
                var result = new List<TreeNodeTek>();
                Collect(Nodes, result);
                return result;
            }
        }

        public void AddNode(TreeNodeTek node)
        {
            Nodes.Add(node);
        }

        /// <summary>Applies a click on the node to the selection and tells the listeners.</summary>
        public void ProcessNodeSelection(TreeNodeTek node, bool addToSelection)
        {
            if (!addToSelection)
            {
                foreach (TreeNodeTek n in AllNodes)
                    n.IsSelected = false;
            }
            if (node != null)
                node.IsSelected = !addToSelection || !node.IsSelected;
            CurrentNode = node;
            Invalidate();
            NodeSelectionProcessed?.Invoke(this, new NodeProcessedEventArgs(node));
        }

        protected override void OnNodeMouseClick(TreeNodeMouseClickEventArgs e)
        {
            base.OnNodeMouseClick(e);
            if (e.Button == MouseButtons.Left && e.Node is TreeNodeTek node)
                ProcessNodeSelection(node, (ModifierKeys & Keys.Control) != 0);
        }

        private static void Collect(TreeNodeCollection nodes, List<TreeNodeTek> result)
        {
            foreach (TreeNode n in nodes)
            {
                if (n is TreeNodeTek t)
                    result.Add(t);
                Collect(n.Nodes, result);
            }
        }
    }
}
