// Stands in for the native host application: the AFC composite cell, a cell made of numbered field cells.
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

/// <summary>The CafcCell header; the field cells are kept by the stand-in, by composite and field number.</summary>
[StructLayout(LayoutKind.Explicit, Size = 24)]
public unsafe struct CafcCompositeCell
{
    [FieldOffset(0)] internal CafcCell m_cell;
}

internal unsafe partial class Module1
{
    static readonly Dictionary<(IntPtr, int), IntPtr> s_compositeFields = new Dictionary<(IntPtr, int), IntPtr>();

    /// <summary>The field's cell, made on first use.</summary>
    internal static CafcCell* CafcCompositeCell_GetField(CafcCompositeCell* self, int nField)
    {
        lock (s_compositeFields)
        {
            if (!s_compositeFields.TryGetValue(((IntPtr)self, nField), out IntPtr p))
                s_compositeFields[((IntPtr)self, nField)] = p = (IntPtr)NewCell(0);
            return (CafcCell*)p;
        }
    }

    /// <summary>CafcCompositeCell::GetFieldValue.</summary>
    internal static int fdp(CafcCompositeCell* self, int nField)
    {
        return (int)CafcCell_GetValue(CafcCompositeCell_GetField(self, nField));
    }

    /// <summary>CafcCompositeCell::SetFieldValue: the field's watchers are told of a change.</summary>
    internal static void flp(CafcCompositeCell* self, int nField, int value)
    {
        CafcCell_SetValue(CafcCompositeCell_GetField(self, nField), value);
    }

    /// <summary>The composite's field cells made so far, by field number.</summary>
    static List<KeyValuePair<int, IntPtr>> CafcCompositeCell_Fields(CafcCompositeCell* self)
    {
        List<KeyValuePair<int, IntPtr>> fields = new List<KeyValuePair<int, IntPtr>>();
        lock (s_compositeFields)
        {
            foreach (KeyValuePair<(IntPtr, int), IntPtr> entry in s_compositeFields)
            {
                if (entry.Key.Item1 == (IntPtr)self)
                    fields.Add(new KeyValuePair<int, IntPtr>(entry.Key.Item2, entry.Value));
            }
        }
        return fields;
    }

    /// <summary>CafcCompositeCell::RemoveAll: every field goes back to its initial value.</summary>
    internal static void ffs(CafcCompositeCell* self)
    {
        foreach (KeyValuePair<int, IntPtr> field in CafcCompositeCell_Fields(self))
        {
            CafcCell_SetValue((CafcCell*)field.Value, 0);
        }
    }
    /// <summary>
    /// Copies a composite's field cells onto another composite (value and string of each field);
    /// the destination fields' watchers are told of each change.
    /// </summary>
    internal static void CafcCompositeCell_CopyFields(CafcCompositeCell* source, CafcCompositeCell* destination)
    {
        foreach (KeyValuePair<int, IntPtr> field in CafcCompositeCell_Fields(source))
        {
            CafcCell* from = (CafcCell*)field.Value;
            CafcCell* to = CafcCompositeCell_GetField(destination, field.Key);
            CafcCell_SetValue(to, CafcCell_GetValue(from));
            string text = CafcCell_GetString(from);
            if (text != null)
                CafcCell_SetString(to, text);
        }
    }

    #region The system model's field numbers (CsmInstrument, CsmModule, CsmRunControl, CsmInterprobe)
    internal const int SM_SYSTEM_PATHNAME = 1;
    internal const int SM_SYSTEM_FILENAME = 2;
    internal const int SM_SYSTEM_DEFAULT = 3;
    internal const int SM_SYSTEM_START_DEFAULT = 4;
    internal const int SM_INSTRUMENT_ENABLED = 5;
    internal const int SM_INSTRUMENT_TYPE = 6;
    internal const int SM_RUN_STATE = 7;
    internal const int SM_REPETITIVE_ITERATION = 8;
    internal const int SM_MODULE_SLOT_NO = 9;
    internal const int SM_MODULE_FRAME_NO = 10;
    internal const int SM_MODULE_SLOT_WIDTH = 11;
    internal const int SM_MODULE_NOMENCLATURE = 12;
    internal const int SM_MODULE_SERIAL_NO = 13;
    internal const int SM_MODULE_SW_VERSION = 14;
    internal const int SM_MODULE_CHAN_WIDTH = 15;
    internal const int SM_MODULE_MAIN_DEPTH = 16;
    internal const int SM_MODULE_MAX_ASYNC_RATE = 17;
    internal const int SM_MODULE_MAX_SYNC_RATE = 18;
    internal const int SM_MODULE_CONNECTED_LEFT = 19;
    internal const int SM_MODULE_CONNECTED_RIGHT = 20;
    internal const int SM_INTERPROBE_MODEL = 21;
    #endregion

    /// <summary>CafcCompositeCell::GetFieldString: the field's string, as a CString slot kept for the field (its cell's name).</summary>
    internal static ATL.i* fdo(CafcCompositeCell* self, int nField)
    {
        return fdn(CafcCompositeCell_GetField(self, nField));
    }

    /// <summary>Sets a string field; its watchers are told of the change.</summary>
    internal static void CafcCompositeCell_SetFieldString(CafcCompositeCell* self, int nField, string value)
    {
        CafcCell_SetString(CafcCompositeCell_GetField(self, nField), value);
    }

    /// <summary>CafcCompositeCell::GetFieldByte: the field's value as a byte.</summary>
    internal static int fdv(CafcCompositeCell* self, int nField)
    {
        return (byte)CafcCell_GetValue(CafcCompositeCell_GetField(self, nField));
    }

    /// <summary>CafcCompositeCell::Data: the field's value.</summary>
    internal static int CafcCompositeCell_Data(CafcCompositeCell* self, int nField)
    {
        return fdp(self, nField);
    }

    /// <summary>CafcCompositeCell::Flags: the field's value read as its flag word.</summary>
    internal static int CafcCompositeCell_Flags(CafcCompositeCell* self, int nField)
    {
        return fdp(self, nField);
    }
}

internal unsafe partial class Module1
{
    /// <summary>CafcCompositeCell::GetFieldShort: the field's value as a 16-bit number.</summary>
    internal static int fdy(CafcCompositeCell* self, int nField)
    {
        return (short)CafcCell_GetValue(CafcCompositeCell_GetField(self, nField));
    }
}
