/*
 * Wraps a plug-in instance as a trigger plug-in and gives it a native trigger proxy. The
 * constructor builds the native trigger cell only when the instance implements ITriggerPlugIn, and
 * first unmaps any proxy already in place. It marks the object valid only once a native trigger
 * plug-in exists. CreateTriggerProgram forwards to the instance, and disposal always ends in the
 * base class.
 */
using System.Runtime.InteropServices;
using System.Runtime.Remoting.Contexts;

using Zalrotor.LogicAnalyzer.Common;
using Zalrotor.LogicAnalyzer.TpiNet;

[Synchronization]
internal partial class TriggerPlugIn : PlugIn, ITriggerPlugIn
{
    public unsafe TriggerPlugIn(object pPlugInInstance)
        : base(pPlugInInstance)
    {
        // This stays false until construction finishes, so any throw below lets the finally hand
        // the object to base.Dispose(true).
        bool constructed = false;
        try
        {
            if (GetITriggerPlugin() != null)
            {
                CnetmPlugIn* afcPlugIn = GetAfcPlugIn();
                if (afcPlugIn != null)
                {
                    // Any existing native proxy is unmapped before a trigger-specific one is
                    // mapped in its place.
                    UnmapPlugInProxyCell((CnetmPlugInProxyCell*)afcPlugIn);
                }
                // Native storage of 292 bytes for the trigger cell; a null allocation leads to a
                // null cell instead of a call to dit.
                CnetmTriggerPlugIn* memory = (CnetmTriggerPlugIn*)Module1.@new(292u);
                CnetmTriggerPlugIn* triggerCell;
                // Both branches set this flag, so it stays false only when dit throws, which is
                // the one case where the finally must unwind the allocation.
                bool cellConstructed = false;
                try
                {
                    if (memory != null)
                    {
                        triggerCell = Module1.dit(memory);
                        cellConstructed = true;
                    }
                    else
                    {
                        triggerCell = null;
                        cellConstructed = true;
                    }
                }
                finally
                {
                    if (!cellConstructed)
                    {
                        // If construction throws, the partly constructed native object is
                        // destroyed and freed.
                        Module1.___CxxCallUnwindDelDtor((delegate*<void*, void>)(&Module1.dbf), memory);
                    }
                }
                // The new cell, null if the allocation failed, is mapped as the proxy in place of
                // the one unmapped above.
                MapPlugInProxyCell((CnetmPlugInProxyCell*)triggerCell);
            }
            // Without a native trigger plug-in, the object is built but stays invalid, because
            // SetIsValid is skipped.
            if (GetAfcTriggerPlugIn() == null)
            {
                constructed = true;
                return;
            }
            SetIsValid(isValid: true);
            constructed = true;
        }
        finally
        {
            if (!constructed)
            {
                base.Dispose(true);
            }
        }
    }

    [return: MarshalAs(UnmanagedType.U1)]
    public virtual bool CreateTriggerProgram(IDragDropTriggerProgram pDragDropTriggerProgram)
    {
        bool result = false;
        ITriggerPlugIn iTriggerPlugin = GetITriggerPlugin();
        // With an instance that is not an ITriggerPlugIn, nothing is called and the result stays
        // false.
        if (iTriggerPlugin != null)
        {
            // Returns false when the instance is not an ITriggerPlugIn.
            result = iTriggerPlugin.CreateTriggerProgram(pDragDropTriggerProgram);
        }
        return result;
    }

    public void CleanUp()
    {
    }

    public override string ToString()
    {
        return base.ToString();
    }

    protected ITriggerPlugIn GetITriggerPlugin()
    {
        return GetPlugInInstance() as ITriggerPlugIn;
    }

    protected override void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
    {
        // Both branches pass the disposing flag on to the base class; this class releases nothing
        // of its own.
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
