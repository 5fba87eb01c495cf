// Stands in for the native host application: the system options the user sets (Options dialog).
using System;

internal unsafe partial class Module1
{
    static CafcCell* s_defaultNumberOfCursorsCell;

    /// <summary>
    /// The option cell of the default number of cursors of new data windows (2 until the user
    /// changes it); setting it tells its watchers.
    /// </summary>
    internal static CafcCell* GblDefaultNumberOfCursorsCell()
    {
        if (s_defaultNumberOfCursorsCell == null)
            s_defaultNumberOfCursorsCell = NewCell(2);
        return s_defaultNumberOfCursorsCell;
    }
}
