// Stands in for the SDK assembly: the Zalrotor.LogicAnalyzer.TpiNet types that the proxies of the setup, symbol files and status messages implement.
using System;
using System.Collections.Generic;

namespace Zalrotor.LogicAnalyzer.TpiNet
{
    #region Undo/redo

    public interface IUndoRedo
    {
        string[] UndoItems { get; }
        string[] RedoItems { get; }
        void Undo();
        void Redo();
        void Undo(int count);
        void Redo(int count);
        event EventHandler UndoItemsChanged;
        event EventHandler RedoItemsChanged;
    }

    #endregion

    #region Symbol files

    public enum GroupRadix
    {
        Binary,
        Octal,
        Hex,
        Decimal,
        Ascii,
        SRecord,
        GROUPRADIX_BINARY = Binary,
        GROUPRADIX_OCTAL = Octal,
        GROUPRADIX_HEX = Hex,
        GROUPRADIX_DECIMAL = Decimal,
        GROUPRADIX_ASCII = Ascii,
        GROUPRADIX_SYMBOL = 6,
    }

    public interface ISymbolFile
    {
        string FilePath { get; }
        bool IsPreventingUnload { get; }
        bool IsPatternFile { get; }
        GroupRadix SymbolRadix { get; }
        event EventHandler Reloaded;
    }

    public interface IPatternSymbolFile : ISymbolFile
    {
    }

    public interface IRangeSymbolFile : ISymbolFile
    {
    }

    #endregion
}

namespace Zalrotor.LogicAnalyzer.TpiNet
{
    #region Status messages

    /// <summary>Kinds of status message; a higher value is shown above a lower one.</summary>
    public enum MessageTypeValue
    {
        Info,
        Warning,
        Error,
    }

    /// <summary>Called when the user presses a button of a status message.</summary>
    public delegate void StatusMsgActionCallbackDelegate();

    /// <summary>Asked for the progress, in percent, that a message's progress bar shows.</summary>
    public delegate int ProgressBarCallbackDelegate();

    public class StatusMessageAction
    {
        public string Text { get; set; }
        public StatusMsgActionCallbackDelegate ActionCallback { get; set; }
    }

    /// <summary>One status message with its buttons and progress bar; each gets a new ID.</summary>
    public class StatusMessage
    {
        private readonly Guid m_messageID = Guid.NewGuid();
        private readonly List<StatusMessageAction> m_actions = new List<StatusMessageAction>();

        public StatusMessage()
            : this(MessageTypeValue.Info, String.Empty)
        {
        }

        public StatusMessage(MessageTypeValue type, string text)
        {
            MessageType = type;
            Message = text;
        }

        public Guid MessageID { get { return m_messageID; } }
        public MessageTypeValue MessageType { get; set; }
        public string Message { get; set; }
        public List<StatusMessageAction> Actions { get { return m_actions; } }
        public bool ShowProgressBar { get; set; }
        public ProgressBarCallbackDelegate ProgressBarCallback { get; set; }
    }

    public interface IStatusMessages
    {
        Guid PostInformationMessage(string text);
        Guid CreateMessage(MessageTypeValue type, string text);
        Guid CreateMessage();
        void MessageType(Guid msgID, MessageTypeValue type);
        MessageTypeValue MessageType(Guid msgID);
        void MessageText(Guid msgID, string text);
        string MessageText(Guid msgID);
        void AddAckButton(Guid msgID);
        void AddButton(Guid msgID, string text, StatusMsgActionCallbackDelegate callback);
        void AddProgressBar(Guid msgID, ProgressBarCallbackDelegate callback);
        void ShowMessage(Guid msgID);
        void RemoveMessage(Guid msgID);
        bool IsMessageShown(Guid msgID);
        StatusMessage TopShownMessage { get; }
        event EventHandler ShownMessagesChanged;
    }

    #endregion
}

namespace Zalrotor.LogicAnalyzer.TpiNet
{
    #region Modules, filters, search and mainframes

    public interface IModule
    {
        Zalrotor.LogicAnalyzer.Common.IPhysicalModule[] PhysicalModuleArray { get; }
    }

    public interface IFilter
    {
        string Name { set; }
        string Description { set; }
        bool ContainsShowOrHide();
        event Zalrotor.LogicAnalyzer.Common.ObjectEventHandler NameChanged;
        event Zalrotor.LogicAnalyzer.Common.ObjectEventHandler DescriptionChanged;
        event Zalrotor.LogicAnalyzer.Common.ObjectEventHandler DefinitionChanged;
    }

    /// <summary>The data a search runs over; its values are named by the search engine's callers.</summary>
    public enum SearchDataSet
    {
        Live,
        PseudoLive,
    }

    public interface ITlaMainframe
    {
        int MainframeNumber { get; }
    }

    #endregion
}

namespace Zalrotor.LogicAnalyzer.TpiNet
{
    #region LA setup: channel cells and group cards

    public interface IChannelCell
    {
        string Name { get; set; }
        string HwName { get; }
        DataSignalIndicatorType DataSignalIndicator { get; }
        bool SetupHoldUsesGlobalValues { get; }
        SamplerType SampleClock { get; }
        bool IsPipelineDelaySupported { get; }
        bool PipelineDelayUsesGlobalValue { get; }
        long PipelineDelay { get; }
        GroupParticipationType GroupParticipation { get; }
        System.Collections.Generic.List<IGridCell> InputChannelCells { get; }
        event EventHandler NameChanged;
        event EventHandler DataSignalIndicatorChanged;
        event EventHandler PolarityChanged;
        event EventHandler ThresholdChanged;
        event EventHandler SetupHoldChanged;
        event EventHandler PipelineDelayChanged;
    }

    public interface IGroupCardItem
    {
        IChannelCell ChannelCell { get; }
        bool Selected { get; }
    }

    #endregion
}

namespace Zalrotor.LogicAnalyzer.TpiNet
{
    #region Observable collections and channel tree nodes

    /// <summary>
    /// A list that tells its observers of each change. Changes made between BeginReset and the
    /// matching EndReset are told as one Reset when the outermost bracket closes.
    /// </summary>
    public class ObservableCollection<T> : System.Collections.ObjectModel.Collection<T>
    {
        private int m_resetDepth;

        /// <summary>Each change is told with arguments typed by the element type.</summary>
        public event NotifyCollectionChangedEventHandler<T> CollectionChanged;

        public void BeginReset()
        {
            m_resetDepth++;
        }

        public void EndReset()
        {
            if (--m_resetDepth == 0)
                OnCollectionChanged(new NotifyCollectionChangedEventArgs<T>(System.Collections.Specialized.NotifyCollectionChangedAction.Reset));
        }

        protected override void InsertItem(int index, T item)
        {
            base.InsertItem(index, item);
            OnCollectionChanged(new NotifyCollectionChangedEventArgs<T>(System.Collections.Specialized.NotifyCollectionChangedAction.Add, item, index));
        }

        protected override void RemoveItem(int index)
        {
            T item = this[index];
            base.RemoveItem(index);
            OnCollectionChanged(new NotifyCollectionChangedEventArgs<T>(System.Collections.Specialized.NotifyCollectionChangedAction.Remove, item, index));
        }

        protected override void SetItem(int index, T item)
        {
            T old = this[index];
            base.SetItem(index, item);
            OnCollectionChanged(new NotifyCollectionChangedEventArgs<T>(System.Collections.Specialized.NotifyCollectionChangedAction.Replace, item, old, index));
        }

        protected override void ClearItems()
        {
            base.ClearItems();
            OnCollectionChanged(new NotifyCollectionChangedEventArgs<T>(System.Collections.Specialized.NotifyCollectionChangedAction.Reset));
        }

        /// <summary>Inside a reset bracket single changes are not told.</summary>
        protected virtual void OnCollectionChanged(NotifyCollectionChangedEventArgs<T> e)
        {
            if (m_resetDepth > 0)
                return;
            CollectionChanged?.Invoke(this, e);
        }
    }

    public interface IChannelTreeNode
    {
        string Text { get; }
        bool IsSelected { get; }
        bool HasFocus { get; }
        bool IsChecked { get; }
        bool IsChannelCell { get; }
        object NodeObject { get; }
        ObservableCollection<IChannelTreeNode> SubNodes { get; }
        event EventHandler SelectedChanged;
        event EventHandler FocusChanged;
        event EventHandler CheckedChanged;
        bool HasChildren { get; }
        event EventHandler TextChanged;
    }

    #endregion
}
