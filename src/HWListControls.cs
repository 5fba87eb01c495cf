using System;
using System.Runtime.InteropServices;

/// <summary>
/// The managed side of a native hardware list. The native list keeps, 96 bytes in, the GCHandle of
/// this object; 88 bytes in, the count of list-update locks; and 92 bytes in, a flag set when a
/// change arrived while the list was locked (Module1.ListCleanupProc*/LockListUpdate).
/// </summary>
internal abstract class HWListControlBase
{
    protected unsafe byte* m_pNativeList;

    protected unsafe HWListControlBase(void* pNativeList)
    {
        m_pNativeList = (byte*)pNativeList;
        *(int*)(m_pNativeList + 96) = (int)GCHandle.ToIntPtr(GCHandle.Alloc(this));
    }

    /// <summary>Brings the managed list up to date; a pending change is taken as done.</summary>
    public unsafe void UpdateManaged()
    {
        m_pNativeList[92] = 0;
    }
}

internal class HWListControl : HWListControlBase
{
    public unsafe HWListControl(jx* pNativeList) : base(pNativeList) { }
}

internal class HWListControlMask : HWListControlBase
{
    public unsafe HWListControlMask(kn* pNativeList) : base(pNativeList) { }
}

internal class HWListControlMask2 : HWListControlBase
{
    public unsafe HWListControlMask2(jv* pNativeList) : base(pNativeList) { }
}

internal class HWListControlMaskPair : HWListControlBase
{
    public unsafe HWListControlMaskPair(lk* pNativeList) : base(pNativeList) { }
}

internal class HWListControlMaskSingle : HWListControlBase
{
    public unsafe HWListControlMaskSingle(ky* pNativeList) : base(pNativeList) { }
}

internal class HWListControlMaskMinSize : HWListControlBase
{
    public unsafe HWListControlMaskMinSize(me* pNativeList) : base(pNativeList) { }
}

internal class HWListSortable : HWListControlBase
{
    public unsafe HWListSortable(kr* pNativeList) : base(pNativeList) { }
}

internal class OidListControl : HWListControlBase
{
    public unsafe OidListControl(la* pNativeList) : base(pNativeList) { }
}

internal class OidListControlOnlyOne : HWListControlBase
{
    public unsafe OidListControlOnlyOne(lu* pNativeList) : base(pNativeList) { }
}
