// Stands in for the native host application: a physical module of the system model (slot, model, depth, diagnostics).
using System;
using System.Runtime.InteropServices;

public enum SmDiagResult
{
    sdrCal,
    sdrEmpty,
    sdrErr,
    sdrFail,
    sdrPass,
}

/// <summary>
/// A composite cell whose numbered fields (Module1.SM_MODULE_*) hold the module's values; the
/// stand-in keeps +24 the result of its power-on diagnostics.
/// </summary>
[StructLayout(LayoutKind.Explicit, Size = 32)]
public unsafe struct CsmModule
{
    [FieldOffset(0)] internal CafcCell m_cell;
    [FieldOffset(24)] internal SmDiagResult m_diagResult;

    public const int SM_MODULE_NOMENCLATURE = Module1.SM_MODULE_NOMENCLATURE;
    public const int SM_MODULE_SERIAL_NO = Module1.SM_MODULE_SERIAL_NO;
    public const int SM_MODULE_SW_VERSION = Module1.SM_MODULE_SW_VERSION;
    public const int SM_MODULE_CHAN_WIDTH = Module1.SM_MODULE_CHAN_WIDTH;
    public const int SM_MODULE_MAIN_DEPTH = Module1.SM_MODULE_MAIN_DEPTH;

    public int intItemValue(int nField)
    {
        fixed (CsmModule* self = &this)
            return Module1.fdp((CafcCompositeCell*)self, nField);
    }

    public string stringItemValue(int nField)
    {
        fixed (CsmModule* self = &this)
            return Module1.CafcCell_GetString(Module1.CafcCompositeCell_GetField((CafcCompositeCell*)self, nField));
    }

    /// <summary>A field holding a floating-point value (kept as its bit pattern).</summary>
    public double Getfloat(int nField)
    {
        fixed (CsmModule* self = &this)
            return BitConverter.Int64BitsToDouble(Module1.CafcCell_GetValue(Module1.CafcCompositeCell_GetField((CafcCompositeCell*)self, nField)));
    }

    public SmDiagResult diagResult()
    {
        return m_diagResult;
    }
}

internal unsafe partial class Module1
{
    internal static CsmModule* NewCsmModule()
    {
        CsmModule* self = NativeNew<CsmModule>();
        self->m_diagResult = SmDiagResult.sdrEmpty;
        return self;
    }
}
