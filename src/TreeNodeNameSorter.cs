/*
 * Orders TreeNode objects by their Text using string.Compare. The arguments are swapped for any
 * order other than Ascending, which reverses the result.
 */
using System;
using System.Collections;
using System.Windows.Forms;
using Zalrotor.LogicAnalyzer.TpiNet;
using SortOrder = Zalrotor.LogicAnalyzer.TpiNet.SortOrder;

internal class TreeNodeNameSorter : IComparer, IDisposable
{
	protected SortOrder m_sortOrder;

	public TreeNodeNameSorter(SortOrder sortOrder)
	{
		m_sortOrder = sortOrder;
	}

	private void Finalize()
	{
	}

	public virtual int Compare(object objX, object objY)
	{
		TreeNode treeNode = objX as TreeNode;
		TreeNode treeNode2 = objY as TreeNode;
		if (m_sortOrder == SortOrder.Ascending)
		{
			// For example, with Ascending, "Bus" sorts before "Clk".
			return string.Compare(treeNode.Text, treeNode2.Text);
		}
		return string.Compare(treeNode2.Text, treeNode.Text);
	}

	protected virtual void Dispose(bool explicitDisposing)
	{
		if (!explicitDisposing)
		{
			Finalize();
		}
	}

	public void Dispose()
	{
		Dispose(true);
		GC.SuppressFinalize(this);
	}
}
