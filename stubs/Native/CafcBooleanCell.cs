// Stands in for the native host application: the AFC boolean cell and the status-info cell that says whether a feature is offered.
using System.Runtime.InteropServices;

/// <summary>A boolean cell: the CafcCell header, its value non-zero for true.</summary>
[StructLayout(LayoutKind.Explicit, Size = 24)]
public unsafe struct CafcBooleanCell
{
    [FieldOffset(0)] internal CafcCell m_cell;

    public int AfxGetBooleanCellValue()
    {
        return m_cell.m_value != 0 ? 1 : 0;
    }
}

/// <summary>A status-info cell: the CafcCell header, read through its Boolean view (non-zero when the feature is offered).</summary>
[StructLayout(LayoutKind.Explicit, Size = 24)]
public unsafe struct CafcStatusInfoCell
{
    [FieldOffset(0)] internal CafcCell m_cell;
    [FieldOffset(0)] public CafcBooleanCell Boolean;
}

public static class CafcBooleanCellExtensions
{
    /// <summary>The cached value of the boolean view.</summary>
    public static int AfxCCached(this CafcBooleanCell cell)
    {
        return cell.AfxGetBooleanCellValue();
    }
}
