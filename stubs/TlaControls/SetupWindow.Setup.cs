// Stands in for the maker's LA setup-window assemblies: the setup/hold violation control, its diagram and model.
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using Zalrotor.LogicAnalyzer.TpiNet;

namespace Zalrotor.EICore
{
    /// <summary>The clickable marker of one sample point on the setup/hold diagram.</summary>
    public class Selector
    {
        public Selector(LAClockEdgeType clockEdge, LAClockEdgePos clockEdgePosition, SamplePointState state)
        {
            ClockEdge = clockEdge;
            ClockEdgePosition = clockEdgePosition;
            State = state;
        }

        public LAClockEdgeType ClockEdge { get; }

        public LAClockEdgePos ClockEdgePosition { get; }

        public SamplePointState State { get; set; }
    }

    /// <summary>One sample point drawn on the diagram: its setup and hold window and its fuzzband.</summary>
    public class SamplePoint
    {
        private readonly List<IChannelCell> m_fuzzbandChannels = new List<IChannelCell>();

        public SamplePoint(LAClockEdgeType clockEdge, LAClockEdgePos clockEdgePosition)
        {
            ClockEdge = clockEdge;
            ClockEdgePosition = clockEdgePosition;
        }

        public LAClockEdgeType ClockEdge { get; }

        public LAClockEdgePos ClockEdgePosition { get; }

        public long SetupTime { get; set; }

        public long HoldTime { get; set; }

        /// <summary>The channels drawn inside the fuzzband of this sample point.</summary>
        public IList<IChannelCell> FuzzbandChannels
        {
            get { return m_fuzzbandChannels; }
        }

        public void SetFuzzbandData(List<IChannelCell> channels)
        {
            m_fuzzbandChannels.Clear();
            if (channels != null)
                m_fuzzbandChannels.AddRange(channels);
        }
    }
}

namespace Zalrotor.LA.SetupWindow.Model
{
    /// <summary>The data the setup/hold violation control shows: the signal sampler of one LA setup.</summary>
    public class SetupModel
    {
        public SetupModel(ISignalSampler sampler)
        {
            Sampler = sampler;
        }

        public ISignalSampler Sampler { get; }
    }
}

namespace Zalrotor.LA.SetupWindow.Controls.SetupHold
{
    using Zalrotor.EICore;

    public class DiagramSelectorClickedEventArgs : EventArgs
    {
        public DiagramSelectorClickedEventArgs(Selector selector)
        {
            Selector = selector;
        }

        public Selector Selector { get; }
    }

    public class FuzzbandSelectionChangedArgs : EventArgs
    {
        public FuzzbandSelectionChangedArgs(List<IChannelCell> selectedChannels, IChannelCell focusedChannel)
        {
            SelectedChannels = selectedChannels;
            FocusedChannel = focusedChannel;
        }

        public List<IChannelCell> SelectedChannels { get; }

        public IChannelCell FocusedChannel { get; }
    }

    public class SamplePointValueChangedEventArgs : EventArgs
    {
        public SamplePointValueChangedEventArgs(SamplePoint samplePoint)
        {
            SamplePoint = samplePoint;
        }

        public SamplePoint SamplePoint { get; }
    }

    /// <summary>
    /// The setup/hold diagram: one selector and one sample point per sample point of the model.
    /// Clicks and edits on it are raised as events; the owner writes them to the model.
    /// </summary>
    public class SetupHoldDiagram : UserControl
    {
        private readonly List<Selector> m_selectors = new List<Selector>();
        private readonly List<SamplePoint> m_samplePoints = new List<SamplePoint>();

        public event EventHandler<DiagramSelectorClickedEventArgs> SelectorClicked;
        public event EventHandler<SamplePointValueChangedEventArgs> SamplePointValueChanged;
        public event EventHandler<FuzzbandSelectionChangedArgs> FuzzbandSelectionChanged;

        public void Clear()
        {
            m_selectors.Clear();
            m_samplePoints.Clear();
        }

        public void AddSamplePoint(SamplePoint samplePoint, Selector selector)
        {
            m_samplePoints.Add(samplePoint);
            m_selectors.Add(selector);
        }

        public Selector FindSelector(LAClockEdgeType clockEdge, LAClockEdgePos clockEdgePosition)
        {
            return m_selectors.Find(s => s.ClockEdge == clockEdge && s.ClockEdgePosition == clockEdgePosition);
        }

        public SamplePoint FindSamplePoint(LAClockEdgeType clockEdge, LAClockEdgePos clockEdgePosition)
        {
            return m_samplePoints.Find(s => s.ClockEdge == clockEdge && s.ClockEdgePosition == clockEdgePosition);
        }

        /// <summary>Redraws the diagram from its sample points.</summary>
        public void UpdateControls()
        {
            Invalidate();
        }

        public void ClickSelector(Selector selector)
        {
            SelectorClicked?.Invoke(this, new DiagramSelectorClickedEventArgs(selector));
        }

        public void ChangeSamplePoint(SamplePoint samplePoint, long setupTime, long holdTime)
        {
            samplePoint.SetupTime = setupTime;
            samplePoint.HoldTime = holdTime;
            Invalidate();
            SamplePointValueChanged?.Invoke(this, new SamplePointValueChangedEventArgs(samplePoint));
        }

        public void SelectFuzzbandChannels(List<IChannelCell> selectedChannels, IChannelCell focusedChannel)
        {
            FuzzbandSelectionChanged?.Invoke(this, new FuzzbandSelectionChangedArgs(selectedChannels, focusedChannel));
        }
    }
}

namespace Zalrotor.LA.TriggerSHViolationControl
{
    using Zalrotor.LA.SetupWindow.Controls.SetupHold;
    using Zalrotor.LA.SetupWindow.Model;
    using Zalrotor.LogicAnalyzer.Controls;

    /// <summary>The status line of the violation control.</summary>
    public class SHPanelStatus : Panel
    {
        private readonly Label m_label = new Label();

        public void InitializePanel()
        {
            if (!Controls.Contains(m_label))
            {
                m_label.Dock = DockStyle.Fill;
                Controls.Add(m_label);
            }
            m_label.Text = string.Empty;
        }
    }

    /// <summary>The setup/hold violation control: channel tree, diagram, store check box, undo and close.</summary>
    public class SHViolationControl : UserControl
    {
        public Tree trChannelTree = new Tree();
        public SetupHoldDiagram dgSHDiagram = new SetupHoldDiagram();
        public Zalrotor.LogicAnalyzer.Controls.CheckBox cbStoreViolations = new Zalrotor.LogicAnalyzer.Controls.CheckBox();
        public Zalrotor.LogicAnalyzer.Controls.Button btClose = new Zalrotor.LogicAnalyzer.Controls.Button();
        public DropOpen btnUndo = new DropOpen();
        public SHPanelStatus panelStatus = new SHPanelStatus();

        public SHViolationControl()
        {
            Controls.Add(trChannelTree);
            Controls.Add(dgSHDiagram);
            Controls.Add(cbStoreViolations);
            Controls.Add(btClose);
            Controls.Add(btnUndo);
            Controls.Add(panelStatus);
        }

        /// <summary>The data the control shows; set by its owner once the model exists.</summary>
        public SetupModel Model { get; set; }
    }
}
