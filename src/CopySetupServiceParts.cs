using System;
using Zalrotor.LogicAnalyzer.Common;
using Zalrotor.LogicAnalyzer.TpiNet;

internal partial class CopySetupService
{
	/// <summary>
	/// Copies the trigger program of the source module's instrument onto the destination's, in
	/// one transaction.
	/// </summary>
	private unsafe void CloneTriggerProgram(IModule source, IModule destination)
	{
		CopyInstrument(source, destination, &Module1.CsmInstrument_CopyTriggerProgram);
	}

	/// <summary>
	/// Copies the setup and memory settings of the source module onto the destination, in one
	/// transaction.
	/// </summary>
	private unsafe void CloneModuleSetup(IModule source, IModule destination)
	{
		CopyInstrument(source, destination, &Module1.CsmInstrument_CopyModuleSetup);
	}

	private static unsafe void CopyInstrument(IModule source, IModule destination, delegate*<CsmInstrument*, CsmInstrument*, void> copy)
	{
		Zalrotor.LogicAnalyzer.Module sourceModule = source as Zalrotor.LogicAnalyzer.Module;
		Zalrotor.LogicAnalyzer.Module destinationModule = destination as Zalrotor.LogicAnalyzer.Module;
		if (sourceModule != null && destinationModule != null)
		{
			Module1.GblBeginTransaction(0, 0);
			try
			{
				copy(sourceModule.GetSystemInstrument(), destinationModule.GetSystemInstrument());
			}
			finally
			{
				Module1.GblEndTransaction();
			}
		}
	}
}
