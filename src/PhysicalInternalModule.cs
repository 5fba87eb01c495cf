/*
 * Reads slot, mainframe number and left/right merge flags of an internal module from cells of its
 * native module; without a native module the numbers are -1 and the flags false.
 */
using System.Runtime.InteropServices;

using Zalrotor.LogicAnalyzer;
using Zalrotor.LogicAnalyzer.Common;

internal class PhysicalInternalModule : PhysicalModule, IPhysicalInternalModule
{
    public PhysicalInternalModule(TlaSystem system)
        : base(system)
    {
    }

    public virtual unsafe int Slot
    {
        get
        {
            CsmModule* afcPhysicalModule = m_afcPhysicalModule;
            return (afcPhysicalModule != null) ? Module1.fdv((CafcCompositeCell*)afcPhysicalModule, Module1.SM_MODULE_SLOT_NO) : (-1);
        }
    }

    public virtual unsafe int MainframeNumber
    {
        get
        {
            CsmModule* afcPhysicalModule = m_afcPhysicalModule;
            // The cast keeps only the low 8 bits, sign-extended: a raw 3 stays 3, a raw 255
            // becomes -1.
            return (afcPhysicalModule != null) ? ((sbyte)Module1.fdv((CafcCompositeCell*)afcPhysicalModule, Module1.SM_MODULE_FRAME_NO)) : (-1);
        }
    }

    public virtual unsafe bool CanMergeLeft
    {
        [return: MarshalAs(UnmanagedType.U1)]
        get
        {
            CsmModule* afcPhysicalModule = m_afcPhysicalModule;
            // Any nonzero cell value counts as connected.
            return afcPhysicalModule != null && Module1.fdp((CafcCompositeCell*)afcPhysicalModule, Module1.SM_MODULE_CONNECTED_LEFT) != 0;
        }
    }

    public virtual unsafe bool CanMergeRight
    {
        [return: MarshalAs(UnmanagedType.U1)]
        get
        {
            CsmModule* afcPhysicalModule = m_afcPhysicalModule;
            return afcPhysicalModule != null && Module1.fdp((CafcCompositeCell*)afcPhysicalModule, Module1.SM_MODULE_CONNECTED_RIGHT) != 0;
        }
    }

    /// <summary>
    /// Both branches pass the same flag to the base; this class holds nothing of its own to
    /// release.
    /// </summary>
    protected override void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
    {
        if (disposing)
        {
            try
            {
            }
            finally
            {
                base.Dispose(true);
            }
        }
        else
        {
            base.Dispose(false);
        }
    }
}
