// Stands in for the native host application: the sample clock definition of an LA clock and its expression events.
using System.Runtime.InteropServices;

/// <summary>
/// A cell (the CafcCell header; its value counts the edits of the definition) followed by +24 the
/// largest number of expressions, +28 the largest number of events per expression, +32 the number
/// of expressions defined and +36 a block of 32-bit pointers to the expressions, each a
/// CafcArrayCell of CjmClockExpressionEvent.
/// </summary>
[StructLayout(LayoutKind.Explicit, Size = 40)]
public unsafe struct CjmClockDefinition
{
    [FieldOffset(0)] internal CafcCell m_cell;
    [FieldOffset(24)] internal int m_nMaxExpressions;
    [FieldOffset(28)] internal int m_nMaxEventsPerExpression;
    [FieldOffset(32)] internal int m_nExpressions;
    [FieldOffset(36)] internal int m_pExpressions;
}

/// <summary>
/// One event of a clock expression: the CafcCell header holds the channel name (string) and the
/// edge or level (value); +24 is non-zero when the event is defined.
/// </summary>
[StructLayout(LayoutKind.Explicit, Size = 28)]
public unsafe struct CjmClockExpressionEvent
{
    [FieldOffset(0)] internal CafcCell m_cell;
    [FieldOffset(24)] internal int m_bDefined;
}

internal unsafe partial class Module1
{
    internal static int CjmClockExpressionEvent_IsDefined(CjmClockExpressionEvent* ev)
    {
        return ev->m_bDefined;
    }

    internal static string CjmClockExpressionEvent_GetChannelName(CjmClockExpressionEvent* ev)
    {
        return CafcCell_GetString(&ev->m_cell);
    }

    internal static int CjmClockExpressionEvent_GetValue(CjmClockExpressionEvent* ev)
    {
        return (int)ev->m_cell.m_value;
    }
}

internal static unsafe partial class AFCAPICLR
{
    internal static int GetClockDefinitionMaxClockExpressions(CjmClockDefinition* def)
    {
        return def->m_nMaxExpressions;
    }

    internal static int GetClockDefinitionMaxEventsPerExpression(CjmClockDefinition* def)
    {
        return def->m_nMaxEventsPerExpression;
    }

    /// <summary>The expression at the index, or null past the expressions defined.</summary>
    internal static CafcArrayCell* GetClockDefinitionExpression(CjmClockDefinition* def, int index)
    {
        if (index < 0 || index >= def->m_nExpressions)
            return null;
        return (CafcArrayCell*)((int*)def->m_pExpressions)[index];
    }
}
