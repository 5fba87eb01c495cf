// Stands in for the native host application: the native half of the lock-windows manager (132 bytes), which the lock dialog and the menus talk to.
using System;
using System.Runtime.InteropServices;

/// <summary>
/// A cell of its own at +0, so the host's lock dialog can watch it; the stand-in keeps +24 whether
/// the object is constructed.
/// </summary>
[StructLayout(LayoutKind.Explicit, Size = 132)]
public unsafe struct CnetmLockWindowsManager
{
    [FieldOffset(0)] internal CafcCell m_cell;
    [FieldOffset(24)] internal int m_constructed;
}

internal unsafe partial class Module1
{
    /// <summary>Constructs the native manager in the memory the bridge allocated.</summary>
    internal static CnetmLockWindowsManager* ConstructLockWindowsManager(CnetmLockWindowsManager* _this)
    {
        *_this = default(CnetmLockWindowsManager);
        _this->m_constructed = 1;
        return _this;
    }

    /// <summary>Destructs it; the bridge frees the memory afterwards.</summary>
    internal static void DestructLockWindowsManager(CnetmLockWindowsManager* _this)
    {
        _this->m_constructed = 0;
    }
}
