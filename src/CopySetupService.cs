/*
 * Copies chosen acquisition settings (memory depth, trigger position, trigger program and module
 * setup) from one logic-analyzer module to another. The public CopySettings call goes through
 * NetRoot.Dispatch, which runs OnCopySettings on the dispatcher's thread. That method checks the
 * source and the option list, tests every compatibility rule in a fixed order, and only then
 * clones the requested options one by one. Rules about support package, clock mode and grouping
 * pass at once when no option that needs them is requested. Delegate fields bound in the
 * constructor are the handles given to the dispatcher.
 */
using System;
using System.Collections;
using System.Runtime.InteropServices;
using Zalrotor.LogicAnalyzer.Common;
using Zalrotor.LogicAnalyzer.TpiNet;

internal partial class CopySetupService : MarshalByRefObject, ICopySetupService, IDisposable
{
	/// <summary>
	/// Delegate shapes for the private handlers; the U1 attribute marshals each bool result as a
	/// single byte.
	/// </summary>
	[return: MarshalAs(UnmanagedType.U1)]
	protected delegate bool CheckRuleDelegate(IModule source, IModule destination, CompatabilityRule rule, CopyOption[] options);

	[return: MarshalAs(UnmanagedType.U1)]
	protected delegate bool CheckRulesDelegate(IModule source, IModule destination, CopyOption[] options);

	protected delegate void CopySettingsDelegate(IModule source, IModule destination, CopyOption[] options);

	[return: MarshalAs(UnmanagedType.U1)]
	protected delegate bool IsValidSourceDelegate(IModule source, CopyOption[] options);

	protected CopySetupService.IsValidSourceDelegate m_isValidSourceDelegate;

	protected CopySetupService.CheckRuleDelegate m_checkRuleDelegate;

	protected CopySetupService.CheckRulesDelegate m_checkRulesDelegate;

	protected CopySetupService.CopySettingsDelegate m_copySettingsDelegate;

	/// <summary>
	/// Binds each delegate field once to its private handler, so the same delegate instance can be
	/// passed to NetRoot.Dispatch on every call.
	/// </summary>
	public CopySetupService()
	{
		m_isValidSourceDelegate = OnIsValidSource;
		m_checkRuleDelegate = OnCheckRule;
		m_checkRulesDelegate = OnCheckRules;
		m_copySettingsDelegate = OnCopySettings;
	}

	/// <summary>
	/// Packs the arguments in parameter order because Dispatch invokes the delegate dynamically
	/// with this array. No result is returned, so a rejected source, failed rule or bad option
	/// leaves the destination unchanged without any signal to the caller.
	/// </summary>
	public virtual void CopySettings(IModule source, IModule destination, CopyOption[] options)
	{
		object[] args = new object[3]
		{
			source,
			destination,
			options
		};
		NetRoot.Dispatch(m_copySettingsDelegate, args);
	}

	[return: MarshalAs(UnmanagedType.U1)]
	private bool OnIsValidSource(IModule source, CopyOption[] options)
	{
		if (!(source is ILAModule sourceModule))
		{
			return false;
		}
		if (!((IValidity)sourceModule).IsValid)
		{
			return false;
		}
		if (options != null)
		{
			int i = 0;
			int count = options.Length;
			if (i < count)
			{
				do
				{
					switch (options[i])
					{
					default:
						return false;
					case CopyOption.MemoryDepth:
					case CopyOption.TriggerPosition:
					case CopyOption.TriggerProgram:
					case CopyOption.SetupMemorySettings:
						i++;
						break;
					}
				}
				while (i < count);
			}
		}
		return true;
	}

	[return: MarshalAs(UnmanagedType.U1)]
	private bool OnCheckRule(IModule source, IModule destination, CompatabilityRule rule, CopyOption[] options)
	{
		ILAModule sourceModule = source as ILAModule;
		ILAModule destinationModule = destination as ILAModule;
		if (sourceModule != null && destinationModule != null)
		{
			if (((IValidity)sourceModule).IsValid && ((IValidity)destinationModule).IsValid && !((IDataSource)destinationModule).IsReadOnlySetup)
			{
				bool result = false;
				switch (rule)
				{
				case CompatabilityRule.ModuleType:
					result = CheckModuleType(source, destination);
					break;
				case CompatabilityRule.MemoryDepth:
					result = CheckMemoryDepth(source, destination);
					break;
				case CompatabilityRule.SupportPackage:
					result = CheckSupportPackage(source, destination, options);
					break;
				case CompatabilityRule.ClockMode:
					result = CheckClockMode(source, destination, options);
					break;
				case CompatabilityRule.Grouping:
					result = CheckGrouping(source, destination, options);
					break;
				}
				return result;
			}
			return false;
		}
		return false;
	}

	[return: MarshalAs(UnmanagedType.U1)]
	private bool OnCheckRules(IModule source, IModule destination, CopyOption[] options)
	{
		if (OnCheckRule(source, destination, CompatabilityRule.ModuleType, options) && OnCheckRule(source, destination, CompatabilityRule.MemoryDepth, options) && OnCheckRule(source, destination, CompatabilityRule.SupportPackage, options) && OnCheckRule(source, destination, CompatabilityRule.ClockMode, options) && OnCheckRule(source, destination, CompatabilityRule.Grouping, options))
		{
			return true;
		}
		return false;
	}

	/// <summary>
	/// Options are applied in the order given, and a repeated option is applied again. With null
	/// options the checks still run, but the final null test skips the copy loop.
	/// </summary>
	private void OnCopySettings(IModule source, IModule destination, CopyOption[] options)
	{
		if (OnIsValidSource(source, options) && OnCheckRules(source, destination, options) && options != null)
		{
			int i = 0;
			if (i < options.Length)
			{
				do
				{
					switch (options[i])
					{
					case CopyOption.MemoryDepth:
						CloneMemoryDepth(source, destination);
						break;
					case CopyOption.TriggerPosition:
						CloneTriggerPosition(source, destination);
						break;
					case CopyOption.TriggerProgram:
						CloneTriggerProgram(source, destination);
						break;
					case CopyOption.SetupMemorySettings:
						CloneModuleSetup(source, destination);
						break;
					}
					i++;
				}
				while (i < options.Length);
			}
		}
	}

	[return: MarshalAs(UnmanagedType.U1)]
	private bool CheckModuleType(IModule source, IModule destination)
	{
		IPhysicalModule[] sourceModules = source.PhysicalModuleArray;
		IPhysicalModule[] destinationModules = destination.PhysicalModuleArray;
		if (sourceModules != null && destinationModules != null)
		{
			int count = sourceModules.Length;
			if (count != 0 && count == destinationModules.Length)
			{
				int i = 0;
				if (i < count)
				{
					do
					{
						IPhysicalModule sourceModule = sourceModules[i];
						IPhysicalModule destinationModule = destinationModules[i];
						if (sourceModule != null && destinationModule != null)
						{
							string modelName = sourceModule.ModelName;
							string destinationModelName = destinationModule.ModelName;
							if (modelName != null && destinationModelName != null)
							{
								if (modelName.CompareTo(destinationModelName) != 0)
								{
									return false;
								}
								i++;
								continue;
							}
							return false;
						}
						return false;
					}
					while (i < count);
				}
				return true;
			}
			return false;
		}
		return false;
	}

	[return: MarshalAs(UnmanagedType.U1)]
	private bool CheckMemoryDepth(IModule source, IModule destination)
	{
		ILAModule sourceModule = source as ILAModule;
		ILAModule destinationModule = destination as ILAModule;
		if (sourceModule != null && destinationModule != null)
		{
			IMemoryDepth memoryDepthObject = sourceModule.GetMemoryDepthObject();
			IMemoryDepth destinationMemoryDepthObject = destinationModule.GetMemoryDepthObject();
			if (memoryDepthObject != null && destinationMemoryDepthObject != null)
			{
				if (memoryDepthObject.MaximumMemoryDepth != destinationMemoryDepthObject.MaximumMemoryDepth)
				{
					return false;
				}
				return true;
			}
			return false;
		}
		return false;
	}

	[return: MarshalAs(UnmanagedType.U1)]
	private bool CheckSupportPackage(IModule source, IModule destination, CopyOption[] options)
	{
		if (!OptionInSet(CopyOption.MemoryDepth, options) && !OptionInSet(CopyOption.TriggerPosition, options) && !OptionInSet(CopyOption.TriggerProgram, options))
		{
			return true;
		}
		ILAModule sourceModule = source as ILAModule;
		ILAModule destinationModule = destination as ILAModule;
		if (sourceModule != null && destinationModule != null)
		{
			string supportPackageName = sourceModule.GetSupportPackageName();
			string destinationSupportPackageName = destinationModule.GetSupportPackageName();
			if (supportPackageName == null && destinationSupportPackageName == null)
			{
				return true;
			}
			if (supportPackageName != null && destinationSupportPackageName != null)
			{
				int result;
				if (supportPackageName.CompareTo(destinationSupportPackageName) == 0)
				{
					result = 1;
				}
				else
				{
					result = 0;
				}
				return result != 0;
			}
			return false;
		}
		return false;
	}

	[return: MarshalAs(UnmanagedType.U1)]
	private bool CheckClockMode(IModule source, IModule destination, CopyOption[] options)
	{
		if (!OptionInSet(CopyOption.MemoryDepth, options) && !OptionInSet(CopyOption.TriggerPosition, options) && !OptionInSet(CopyOption.TriggerProgram, options))
		{
			return true;
		}
		ILAModule sourceModule = source as ILAModule;
		ILAModule destinationModule = destination as ILAModule;
		if (sourceModule != null && destinationModule != null)
		{
			IClockMode clockModeObject = sourceModule.GetClockModeObject();
			IClockMode destinationClockModeObject = destinationModule.GetClockModeObject();
			if (clockModeObject != null && destinationClockModeObject != null)
			{
				int result;
				if (clockModeObject.ClockMode == destinationClockModeObject.ClockMode)
				{
					result = 1;
				}
				else
				{
					result = 0;
				}
				return result != 0;
			}
			return false;
		}
		return false;
	}

	[return: MarshalAs(UnmanagedType.U1)]
	private bool CheckGrouping(IModule source, IModule destination, CopyOption[] options)
	{
		if (!OptionInSet(CopyOption.TriggerProgram, options))
		{
			return true;
		}
		IChannelGrouping channelGroupingObject = ((IStandardDataSource)source).GetChannelGroupingObject();
		IChannelGrouping destinationGroupingObject = ((IStandardDataSource)destination).GetChannelGroupingObject();
		if (channelGroupingObject != null && destinationGroupingObject != null)
		{
			ArrayList groups = channelGroupingObject.Groups;
			ArrayList destinationGroups = destinationGroupingObject.Groups;
			ArrayList bits = channelGroupingObject.Bits;
			ArrayList destinationBits = destinationGroupingObject.Bits;
			if (groups != null && destinationGroups != null && bits != null && destinationBits != null)
			{
				if (groups.Count <= destinationGroups.Count && bits.Count <= destinationBits.Count)
				{
					Hashtable groupTable = new Hashtable();
					int i;
					for (i = 0; i < destinationGroups.Count; i++)
					{
						if (!(destinationGroups[i] is IChannelGroup destinationGroup))
						{
							continue;
						}
						string destinationGroupName = destinationGroup.Name;
						if (!String.IsNullOrEmpty(destinationGroupName))
						{
							// If two destination groups share a name, Add throws
							// ArgumentException, which propagates out of the check instead of
							// producing false.
							groupTable.Add(destinationGroupName, destinationGroup);
						}
					}
					for (i = 0; i < groups.Count; i++)
					{
						if (!(groups[i] is IChannelGroup sourceGroup))
						{
							continue;
						}
						string sourceGroupName = sourceGroup.Name;
						if (String.IsNullOrEmpty(sourceGroupName))
						{
							continue;
						}
						// The Hashtable indexer returns null for a missing key, so a source group
						// name absent from the destination fails this pattern match and rejects
						// the copy.
						if (!(groupTable[sourceGroupName] is IChannelGroup matchingGroup))
						{
							return false;
						}
						string bitsAssigned = sourceGroup.BitsAssigned;
						string matchingBitsAssigned = matchingGroup.BitsAssigned;
						// Empty and null BitsAssigned are treated alike; when either side has
						// text, both strings must compare equal.
						if (String.IsNullOrEmpty(bitsAssigned))
						{
							if (!String.IsNullOrEmpty(matchingBitsAssigned))
							{
								return false;
							}
						}
						else
						{
							if (String.IsNullOrEmpty(matchingBitsAssigned))
							{
								return false;
							}
							if (bitsAssigned.CompareTo(matchingBitsAssigned) != 0)
							{
								return false;
							}
						}
					}
					Hashtable bitTable = new Hashtable();
					for (i = 0; i < destinationBits.Count; i++)
					{
						if (destinationBits[i] is IChannelBit destinationBit)
						{
							string destinationBitName = destinationBit.Name;
							if (!String.IsNullOrEmpty(destinationBitName))
							{
								bitTable.Add(destinationBitName, destinationBit);
							}
						}
					}
					for (i = 0; i < bits.Count; i++)
					{
						if (!(bits[i] is IChannelBit sourceBit))
						{
							continue;
						}
						string sourceBitName = sourceBit.Name;
						// Bits are matched by name only; no other property of a bit is compared.
						if (!String.IsNullOrEmpty(sourceBitName) && !(bitTable[sourceBitName] is IChannelBit))
						{
							return false;
						}
					}
					return true;
				}
				return false;
			}
			return false;
		}
		return false;
	}

	/// <summary>
	/// Copies the selected MemoryDepth. It does nothing if either module is not an ILAModule or
	/// lacks a memory-depth object.
	/// </summary>
	private void CloneMemoryDepth(IModule source, IModule destination)
	{
		ILAModule sourceModule = source as ILAModule;
		ILAModule destinationModule = destination as ILAModule;
		if (sourceModule != null && destinationModule != null)
		{
			IMemoryDepth memoryDepthObject = sourceModule.GetMemoryDepthObject();
			IMemoryDepth destinationMemoryDepthObject = destinationModule.GetMemoryDepthObject();
			if (memoryDepthObject != null && destinationMemoryDepthObject != null)
			{
				destinationMemoryDepthObject.MemoryDepth = memoryDepthObject.MemoryDepth;
			}
		}
	}

	/// <summary>
	/// Copies the trigger Position through the IDataSourceTrigger view. It does nothing if either
	/// trigger object is missing.
	/// </summary>
	private void CloneTriggerPosition(IModule source, IModule destination)
	{
		ILAModule sourceModule = source as ILAModule;
		ILAModule destinationModule = destination as ILAModule;
		if (sourceModule != null && destinationModule != null)
		{
			ILATrigger triggerObject = sourceModule.GetTriggerObject();
			ILATrigger destinationTriggerObject = destinationModule.GetTriggerObject();
			if (triggerObject != null && destinationTriggerObject != null)
			{
				((IDataSourceTrigger)destinationTriggerObject).Position = ((IDataSourceTrigger)triggerObject).Position;
			}
		}
	}

	[return: MarshalAs(UnmanagedType.U1)]
	private bool OptionInSet(CopyOption which, CopyOption[] options)
	{
		if (null == options)
		{
			return false;
		}
		int result;
		if (Array.IndexOf(options, which) >= 0)
		{
			result = 1;
		}
		else
		{
			result = 0;
		}
		return result != 0;
	}

	/// <summary>
	/// Empty here; derived classes can override it to release their own resources.
	/// </summary>
	protected virtual void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
	{
	}

	/// <summary>
	/// Standard dispose pattern: calls the virtual overload with true and suppresses finalization.
	/// </summary>
	public void Dispose()
	{
		Dispose(true);
		GC.SuppressFinalize(this);
	}
}
