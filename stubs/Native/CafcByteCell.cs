// Stands in for the native host application: the AFC byte cell (enumerations and small values) and byte arrays.

internal unsafe partial class Module1
{
    /// <summary>CafcByteCell::GetValue of the cell whose address a native object keeps as an int.</summary>
    internal static int fbg(int pByteCell)
    {
        return (byte)CafcCell_GetValue((CafcCell*)pByteCell);
    }

    /// <summary>CafcByteCell::SetValue: a read-only cell refuses, an equal value changes nothing, otherwise the watchers are told.</summary>
    internal static AfcSetValue fbg(CafcByteCell* self, byte value)
    {
        CafcCell* cell = (CafcCell*)self;
        if (cell->IsReadOnly())
            return AfcSetValue.AFC_VALUE_READ_ONLY;
        if ((byte)cell->m_value == value)
            return AfcSetValue.AFC_VALUE_UNCHANGED;
        CafcCell_SetValue(cell, value);
        return AfcSetValue.AFC_VALUE_CHANGED;
    }

    /// <summary>CafcIntCell::GetValue of the cell whose address a native object keeps as an int.</summary>
    internal static int fbu(int pIntCell)
    {
        return (int)CafcCell_GetValue((CafcCell*)pIntCell);
    }

    /// <summary>The byte array cell's RemoveAll.</summary>
    internal static void CafcByteArray_RemoveAll(CafcByteCell* self)
    {
        CafcArrayCell_RemoveAll((CafcArrayCell*)self);
    }

    /// <summary>RemoveAll of an array cell reached through its byte-array base.</summary>
    internal static void ffo(CafcByteCell* self)
    {
        CafcArrayCell_RemoveAll((CafcArrayCell*)self);
    }
    /// <summary>CafcByteCell::Value.</summary>
    internal static byte CafcByteCell_Value(CafcByteCell* self)
    {
        return (byte)CafcCell_GetValue((CafcCell*)self);
    }
}
