using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using Zalrotor.LogicAnalyzer.Common;
using Zalrotor.LogicAnalyzer.PlugIn;
using Zalrotor.LogicAnalyzer.TlaPlugInInfra;
using Zalrotor.LogicAnalyzer.TpiNet;

/// <summary>
/// Copies the configuration of one LA module to other LA modules of the system: the setup
/// (memory depth, memory settings and trigger position) or, from a trigger window, the trigger
/// program. The user picks the destinations; the copy itself goes through CopySetupService.
/// </summary>
internal class DuplicateModuleConfigurationWindow : Form
{
	private readonly IModule m_source;
	private readonly CopyOption[] m_options;
	private readonly List<IModule> m_destinations = new List<IModule>();
	private readonly CheckedListBox m_destinationList;
	private readonly Button m_okButton;
	private readonly Button m_cancelButton;

	public DuplicateModuleConfigurationWindow(IModule source, string sourceName, List<IModule> candidates, bool bTriggerContext)
	{
		m_source = source;
		m_options = bTriggerContext
			? new CopyOption[] { CopyOption.TriggerProgram }
			: new CopyOption[] { CopyOption.MemoryDepth, CopyOption.SetupMemorySettings, CopyOption.TriggerPosition };

		Text = (bTriggerContext ? "Duplicate Trigger of " : "Duplicate Setup of ") + sourceName;
		FormBorderStyle = FormBorderStyle.FixedDialog;
		MinimizeBox = false;
		MaximizeBox = false;
		StartPosition = FormStartPosition.CenterParent;
		ClientSize = new Size(300, 240);

		m_destinationList = new CheckedListBox();
		m_destinationList.CheckOnClick = true;
		m_destinationList.SetBounds(8, 8, 284, 184);
		foreach (IModule candidate in candidates)
		{
			m_destinations.Add(candidate);
			m_destinationList.Items.Add(((IDataSource)candidate).UserName);
		}

		m_okButton = new Button();
		m_okButton.Text = "OK";
		m_okButton.DialogResult = DialogResult.OK;
		m_okButton.SetBounds(136, 204, 75, 25);
		m_cancelButton = new Button();
		m_cancelButton.Text = "Cancel";
		m_cancelButton.DialogResult = DialogResult.Cancel;
		m_cancelButton.SetBounds(217, 204, 75, 25);

		Controls.Add(m_destinationList);
		Controls.Add(m_okButton);
		Controls.Add(m_cancelButton);
		AcceptButton = m_okButton;
		CancelButton = m_cancelButton;
	}

	/// <summary>Copies the source's configuration to every checked destination.</summary>
	public void CopyToCheckedDestinations()
	{
		using (CopySetupService service = new CopySetupService())
		{
			foreach (int index in m_destinationList.CheckedIndices)
			{
				service.CopySettings(m_source, m_destinations[index], m_options);
			}
		}
	}

	/// <summary>
	/// Opens the window for the module of that name and copies to the destinations chosen when
	/// the user confirms. Nothing happens when the system has no such LA module or no other LA
	/// module to copy to.
	/// </summary>
	public static void CloneConfiguration(TlaPlugInSupport plugInSupport, string moduleName, bool bTriggerContext)
	{
		if (plugInSupport == null || moduleName == null)
		{
			return;
		}
		TlaSystem system = plugInSupport.System as TlaSystem;
		if (system == null)
		{
			return;
		}
		IModule source = null;
		List<IModule> candidates = new List<IModule>();
		foreach (IDataSource dataSource in system.DataSources)
		{
			IModule module = dataSource as IModule;
			if (module == null || !(dataSource is ILAModule))
			{
				continue;
			}
			if (source == null && dataSource.UserName == moduleName)
			{
				source = module;
			}
			else
			{
				candidates.Add(module);
			}
		}
		if (source == null || candidates.Count == 0)
		{
			return;
		}
		using (DuplicateModuleConfigurationWindow window = new DuplicateModuleConfigurationWindow(source, moduleName, candidates, bTriggerContext))
		{
			if (window.ShowDialog() == DialogResult.OK)
			{
				window.CopyToCheckedDestinations();
			}
		}
	}
}
