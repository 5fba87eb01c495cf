/*
 * Orders TreeNode objects by a long key that a supplied delegate computes for each node. The order
 * is ascending when the sort order is Ascending and reversed for any other value.
 */
using System;
using System.Collections;
using System.Windows.Forms;
using Zalrotor.LogicAnalyzer.TpiNet;
using SortOrder = Zalrotor.LogicAnalyzer.TpiNet.SortOrder;

internal class TreeNodeNumericSorter : IComparer, IDisposable
{
	protected SortOrder m_sortOrder;

	protected TreeNodeNumericDelegate m_numericFn;

	public TreeNodeNumericSorter(SortOrder sortOrder, TreeNodeNumericDelegate numericFn)
	{
		m_sortOrder = sortOrder;
		m_numericFn = numericFn;
	}

	private void Finalize()
	{
	}

	public virtual int Compare(object objX, object objY)
	{
		TreeNode treeNode = objX as TreeNode;
		TreeNode treeNode2 = objY as TreeNode;
		// The delegate is called once per node on every comparison. With keys 5 and 12, Ascending
		// returns a negative value so 5 comes first; otherwise the operands are swapped and 12
		// comes first.
		long xValue = m_numericFn(treeNode);
		long yValue = m_numericFn(treeNode2);
		if (m_sortOrder == SortOrder.Ascending)
		{
			return xValue.CompareTo(yValue);
		}
		return yValue.CompareTo(xValue);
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
