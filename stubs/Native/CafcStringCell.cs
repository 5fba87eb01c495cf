// Stands in for the native host application: the AFC string cell.

internal unsafe partial class Module1
{
    /// <summary>The string cell's deleting destructor: no watcher is told of it any more, and its string is let go.</summary>
    internal static void CafcStringCellDelete(CafcStringCell* self)
    {
        CafcCell_DropWatchers((CafcCell*)self);
        ((CafcCell*)self)->m_stringSlot = 0;
    }
}
