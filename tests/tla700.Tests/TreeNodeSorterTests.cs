using System.Linq;
using System.Windows.Forms;
using Xunit;
using SortOrder = Zalrotor.LogicAnalyzer.TpiNet.SortOrder;

public class TreeNodeSorterTests
{
    static string[] SortedTexts(System.Collections.IComparer sorter, params TreeNode[] nodes)
    {
        TreeView tree = new TreeView();
        tree.Nodes.AddRange(nodes);
        tree.TreeViewNodeSorter = sorter;
        return tree.Nodes.Cast<TreeNode>().Select(n => n.Text).ToArray();
    }

    [Fact]
    public void NumericSorterOrdersByTheDelegatesValueNotTheName()
    {
        TreeNode a = new TreeNode("A") { Tag = 7L }, b = new TreeNode("B") { Tag = -1L }, c = new TreeNode("C") { Tag = 3L };

        Assert.Equal(new[] { "B", "C", "A" },
            SortedTexts(new TreeNodeNumericSorter(SortOrder.Ascending, node => (long)node.Tag), a, b, c));
    }
}
