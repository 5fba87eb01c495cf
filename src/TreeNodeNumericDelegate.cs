using System.Windows.Forms;
using Zalrotor.LogicAnalyzer.TpiNet;

// ReSharper disable once CheckNamespace
public delegate long TreeNodeNumericDelegate(TreeNode node);
