// Stands in for the SDK assembly: types of Zalrotor.LogicAnalyzer.Common that the native glue in Module1 converts or throws.
using System;

namespace Zalrotor.LogicAnalyzer.Common
{
    public enum StatusBitType
    {
    }

    /// <summary>The range symbols a lookup takes (a bit set).</summary>
    [Flags]
    public enum RangeSymbolType
    {
    }

    /// <summary>Why a trigger resource could not be added.</summary>
    public enum TriggerConflict
    {
    }

    /// <summary>Thrown when a trigger resource conflicts with the current trigger definition.</summary>
    public class TlaTriggerResourceException : Exception
    {
        readonly TriggerResource m_resource;
        readonly TriggerConflict m_conflict;

        public TlaTriggerResourceException(string message, TriggerResource resource, TriggerConflict conflict)
            : base(message)
        {
            m_resource = resource;
            m_conflict = conflict;
        }

        public TriggerResource Resource
        {
            get { return m_resource; }
        }

        public TriggerConflict Conflict
        {
            get { return m_conflict; }
        }
    }
}
