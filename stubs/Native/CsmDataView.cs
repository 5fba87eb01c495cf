// Stands in for the native host application: a data window's view (its name, marks and cursors, center, elements, data sources, searches, exports).
using System;
using System.Drawing;
using System.Runtime.InteropServices;

/// <summary>
/// A position on a data axis. A cell: +0 the CafcCell header, whose value is the position in
/// femtoseconds.
/// </summary>
[StructLayout(LayoutKind.Explicit, Size = 24)]
public unsafe struct CcmDataAxisPosition
{
    [FieldOffset(0)] internal CafcCell m_cell;
}

/// <summary>
/// A mark or a cursor of a window. A cell: +0 the CafcCell header, whose value is the position in
/// femtoseconds and whose string is the name; +24 the kind (0 mark, 1 cursor); +28 the description
/// (char*); +32 the colour (ARGB); +40 the pointer to the may-be-deleted flag; +48 that flag; +56 a
/// cell whose value is non-zero while the cursor is the selected one.
/// </summary>
[StructLayout(LayoutKind.Explicit, Size = 80)]
public unsafe struct CcmDataMark
{
    [FieldOffset(0)] internal CafcCell m_cell;
    [FieldOffset(24)] internal int m_kind;
    [FieldOffset(28)] internal int m_pszDescription;
    [FieldOffset(32)] internal int m_color;
    [FieldOffset(40)] public int* allowDelete;
    [FieldOffset(48)] internal int m_allowDelete;
    [FieldOffset(56)] internal CafcCell m_selected;

    internal const int KindMark = 0;
    internal const int KindCursor = 1;
}

/// <summary>
/// The marks and cursors of a window. A cell: +0 the CafcCell header (told when marks are added,
/// removed or changed), +24 the marks (CcmDataMark**), +28 the count, +32 the capacity, +36 the
/// cell told when cursors are added or removed.
/// </summary>
[StructLayout(LayoutKind.Explicit, Size = 64)]
public unsafe struct CcmDataMarkSet
{
    [FieldOffset(0)] internal CafcCell m_cell;
    [FieldOffset(24)] internal int m_pMarks;
    [FieldOffset(28)] internal int m_nCount;
    [FieldOffset(32)] internal int m_nCapacity;
    [FieldOffset(40)] internal CafcCell m_cursorsCell;
}

/// <summary>
/// The system's view of a data window. A cell: +0 the CafcCell header, whose string is the
/// window's user name; +24 the view model (CcmViewModel*); +28 the mark set; +32 the center
/// position; +36 the element set; +40 the cell told when the data sources change; +44 the data
/// sources (CcmDataSource**); +48 their count; +56 the last search asked for
/// (char*), +60 its direction (non-zero forward); +68 the last export file (char*); +76 the kind of
/// window (listing or waveform).
/// </summary>
[StructLayout(LayoutKind.Explicit, Size = 80)]
public unsafe struct CsmDataView
{
    [FieldOffset(0)] internal CafcCell m_name;
    [FieldOffset(24)] internal int m_pViewModel;
    [FieldOffset(28)] internal int m_pMarkSet;
    [FieldOffset(32)] internal int m_pCenter;
    [FieldOffset(36)] internal int m_pElementSet;
    [FieldOffset(40)] internal int m_pDataSourceSetCell;
    [FieldOffset(44)] internal int m_pDataSources;
    [FieldOffset(48)] internal int m_nDataSources;
    [FieldOffset(56)] internal int m_pszLastSearch;
    [FieldOffset(60)] internal int m_lastSearchForward;
    [FieldOffset(68)] internal int m_pszLastExport;
    /// <summary>The kind of window (stand-in): 0 a listing window, 1 a waveform window.</summary>
    [FieldOffset(76)] internal int m_viewKind;

    internal const int ListingView = 0;
    internal const int WaveformView = 1;
}

/// <summary>The mark set's cursor helpers the bridge calls.</summary>
internal static unsafe class CcmDataMarkSetFunctions
{
    /// <summary>The number of cursors (marks of the cursor kind).</summary>
    internal static uint SimpleCursorCount(CcmDataMarkSet* markSet)
    {
        uint count = 0;
        for (int i = 0; i < markSet->m_nCount; i++)
        {
            if (Module1.CcmDataMarkSet_GetAt(markSet, i)->m_kind == CcmDataMark.KindCursor)
                count++;
        }
        return count;
    }

    /// <summary>The cursor at the index among the cursors, or null.</summary>
    internal static CcmDataMark* GetSimpleCursor(CcmDataMarkSet* markSet, int cursorIndex)
    {
        int seen = 0;
        for (int i = 0; i < markSet->m_nCount; i++)
        {
            CcmDataMark* mark = Module1.CcmDataMarkSet_GetAt(markSet, i);
            if (mark->m_kind == CcmDataMark.KindCursor)
            {
                if (seen == cursorIndex)
                    return mark;
                seen++;
            }
        }
        return null;
    }

    /// <summary>Makes the cursor the selected one (the others are deselected); returns it.</summary>
    internal static CcmDataMark* SelectSimpleCursor(CcmDataMarkSet* markSet, int cursorIndex)
    {
        CcmDataMark* selected = GetSimpleCursor(markSet, cursorIndex);
        if (selected == null)
            return null;
        for (int i = 0; i < markSet->m_nCount; i++)
        {
            CcmDataMark* mark = Module1.CcmDataMarkSet_GetAt(markSet, i);
            if (mark->m_kind == CcmDataMark.KindCursor)
                Module1.CafcCell_SetValue(&mark->m_selected, mark == selected ? 1 : 0);
        }
        return selected;
    }

    /// <summary>Applies the cursor again: its watchers are told its position as it is.</summary>
    internal static void ChangeSimpleCursor(CcmDataMarkSet* markSet, CcmDataMark* cursor)
    {
        Module1.CafcCell_NotifyWatchers(&cursor->m_cell, AfcChangeReason.AFC_AFTER_FIELD_EDIT);
        Module1.CafcCell_NotifyWatchers(&markSet->m_cell, AfcChangeReason.AFC_AFTER_FIELD_EDIT);
    }
}

internal unsafe partial class Module1
{
    const decimal FemtosecondsPerSecond = 1000000000000000m;

    internal static decimal Femtoseconds_ToSeconds(long femtoseconds)
    {
        return femtoseconds / FemtosecondsPerSecond;
    }

    internal static long Seconds_ToFemtoseconds(decimal seconds)
    {
        return (long)decimal.Round(seconds * FemtosecondsPerSecond);
    }

    #region View
    internal static CsmDataView* NewDataView(string userName)
    {
        CsmDataView* view = NativeNew<CsmDataView>();
        CafcCell_SetString(&view->m_name, userName);
        view->m_pViewModel = (int)@new(4);
        view->m_pMarkSet = (int)NativeNew<CcmDataMarkSet>();
        view->m_pCenter = (int)NativeNew<CcmDataAxisPosition>();
        view->m_pElementSet = (int)NewElementSet();
        view->m_pDataSourceSetCell = (int)NewCell(0);
        return view;
    }

    /// <summary>Whether the view is a waveform window's (else a listing window's).</summary>
    internal static bool CsmDataView_IsWaveform(CsmDataView* view) { return view->m_viewKind == CsmDataView.WaveformView; }
    internal static CcmViewModel* CsmDataView_GetViewModel(CsmDataView* view) { return (CcmViewModel*)view->m_pViewModel; }
    internal static CcmDataMarkSet* CsmDataView_GetMarkSet(CsmDataView* view) { return (CcmDataMarkSet*)view->m_pMarkSet; }
    internal static CcmDataAxisPosition* CsmDataView_GetCenter(CsmDataView* view) { return (CcmDataAxisPosition*)view->m_pCenter; }
    internal static CcmElementSet* CsmDataView_GetElementSet(CsmDataView* view) { return (CcmElementSet*)view->m_pElementSet; }
    internal static CafcCell* CsmDataView_GetDataSourceSetCell(CsmDataView* view) { return (CafcCell*)view->m_pDataSourceSetCell; }

    internal static string CsmDataView_GetUserName(CsmDataView* view)
    {
        return CafcCell_GetString(&view->m_name);
    }

    /// <summary>Renames the window and tells the name's watchers.</summary>
    internal static void CsmDataView_SetUserName(CsmDataView* view, string name)
    {
        CafcCell_SetString(&view->m_name, name);
    }

    internal static int CsmDataView_GetDataSourceCount(CsmDataView* view)
    {
        return view->m_nDataSources;
    }

    internal static CcmDataSource* CsmDataView_GetDataSource(CsmDataView* view, int index)
    {
        if (index < 0 || index >= view->m_nDataSources)
            throw new ArgumentOutOfRangeException("index");
        return (CcmDataSource*)((int*)view->m_pDataSources)[index];
    }

    /// <summary>Records the search asked of the window (the view searches its own data).</summary>
    internal static void CsmDataView_StartSearch(CsmDataView* view, string name, bool isForward)
    {
        view->m_pszLastSearch = (int)NativeString(name);
        view->m_lastSearchForward = isForward ? 1 : 0;
    }

    internal static string CsmDataView_GetLastSearch(CsmDataView* view, out bool isForward)
    {
        isForward = view->m_lastSearchForward != 0;
        return view->m_pszLastSearch != 0 ? new string((sbyte*)view->m_pszLastSearch) : null;
    }

    /// <summary>Records the export asked of the window.</summary>
    internal static void CsmDataView_Export(CsmDataView* view, string fileName)
    {
        view->m_pszLastExport = (int)NativeString(fileName);
    }

    internal static string CsmDataView_GetLastExport(CsmDataView* view)
    {
        return view->m_pszLastExport != 0 ? new string((sbyte*)view->m_pszLastExport) : null;
    }
    /// <summary>
    /// The view's default state: the marks that may be deleted are removed and the center goes
    /// back to the time reference (position zero).
    /// </summary>
    internal static void CsmDataView_Default(CsmDataView* view)
    {
        CcmDataMarkSet* markSet = CsmDataView_GetMarkSet(view);
        for (int i = markSet->m_nCount - 1; i >= 0; i--)
        {
            CcmDataMark* mark = CcmDataMarkSet_GetAt(markSet, i);
            if (mark->m_kind == CcmDataMark.KindMark && *mark->allowDelete != 0)
                CcmDataMarkSet_Remove(markSet, mark);
        }
        CcmDataAxisPosition_Set(CsmDataView_GetCenter(view), 0m);
    }
    #endregion View

    #region Center
    internal static decimal CcmDataAxisPosition_Get(CcmDataAxisPosition* position)
    {
        return Femtoseconds_ToSeconds(CafcCell_GetValue(&position->m_cell));
    }

    internal static void CcmDataAxisPosition_Set(CcmDataAxisPosition* position, decimal seconds)
    {
        CafcCell_SetValue(&position->m_cell, Seconds_ToFemtoseconds(seconds));
    }
    #endregion Center

    #region Marks
    internal static CcmDataMark* CcmDataMarkSet_GetAt(CcmDataMarkSet* markSet, int index)
    {
        if (index < 0 || index >= markSet->m_nCount)
            throw new ArgumentOutOfRangeException("index");
        return (CcmDataMark*)((int*)markSet->m_pMarks)[index];
    }

    /// <summary>The mark (not cursor) of the name, or null.</summary>
    internal static CcmDataMark* CcmDataMarkSet_Find(CcmDataMarkSet* markSet, string name)
    {
        for (int i = 0; i < markSet->m_nCount; i++)
        {
            CcmDataMark* mark = CcmDataMarkSet_GetAt(markSet, i);
            if (mark->m_kind == CcmDataMark.KindMark && CafcCell_GetString(&mark->m_cell) == name)
                return mark;
        }
        return null;
    }

    internal static int CcmDataMarkSet_MarkCount(CcmDataMarkSet* markSet)
    {
        return markSet->m_nCount - (int)CcmDataMarkSetFunctions.SimpleCursorCount(markSet);
    }

    /// <summary>Adds a mark (or a cursor) at the position; the set's watchers are told.</summary>
    internal static CcmDataMark* CcmDataMarkSet_Add(CcmDataMarkSet* markSet, string name, int kind, decimal position, bool allowDelete)
    {
        CcmDataMark* mark = NativeNew<CcmDataMark>();
        CafcCell_SetString(&mark->m_cell, name);
        mark->m_cell.m_value = Seconds_ToFemtoseconds(position);
        mark->m_kind = kind;
        mark->m_allowDelete = allowDelete ? 1 : 0;
        mark->allowDelete = &mark->m_allowDelete;
        GrowPointerArray(&markSet->m_pMarks, markSet->m_nCount, &markSet->m_nCapacity);
        ((int*)markSet->m_pMarks)[markSet->m_nCount++] = (int)mark;
        if (kind == CcmDataMark.KindCursor)
            CafcCell_NotifyWatchers(&markSet->m_cursorsCell, AfcChangeReason.AFC_AFTER_LIST_ADD_ITEM);
        CafcCell_NotifyWatchers(&markSet->m_cell, AfcChangeReason.AFC_AFTER_LIST_ADD_ITEM);
        return mark;
    }

    /// <summary>Removes the mark; the set's watchers are told.</summary>
    internal static void CcmDataMarkSet_Remove(CcmDataMarkSet* markSet, CcmDataMark* mark)
    {
        if (!RemoveFromPointerArray(markSet->m_pMarks, ref markSet->m_nCount, (int)mark))
            return;
        if (mark->m_kind == CcmDataMark.KindCursor)
            CafcCell_NotifyWatchers(&markSet->m_cursorsCell, AfcChangeReason.AFC_AFTER_LIST_DELETE_ITEM);
        CafcCell_NotifyWatchers(&markSet->m_cell, AfcChangeReason.AFC_AFTER_LIST_DELETE_ITEM);
    }

    internal static decimal CcmDataMark_GetPosition(CcmDataMark* mark)
    {
        return Femtoseconds_ToSeconds(CafcCell_GetValue(&mark->m_cell));
    }

    /// <summary>Moves the mark; its watchers and the set's are told.</summary>
    internal static void CcmDataMark_SetPosition(CcmDataMarkSet* markSet, CcmDataMark* mark, decimal seconds)
    {
        CafcCell_SetValue(&mark->m_cell, Seconds_ToFemtoseconds(seconds));
        CafcCell_NotifyWatchers(&markSet->m_cell, AfcChangeReason.AFC_AFTER_FIELD_EDIT);
    }

    internal static void CcmDataMark_SetDescription(CcmDataMarkSet* markSet, CcmDataMark* mark, string description)
    {
        mark->m_pszDescription = (int)NativeString(description);
        CafcCell_NotifyWatchers(&markSet->m_cell, AfcChangeReason.AFC_AFTER_FIELD_EDIT);
    }

    internal static void CcmDataMark_SetColor(CcmDataMarkSet* markSet, CcmDataMark* mark, Color color)
    {
        mark->m_color = color.ToArgb();
        CafcCell_NotifyWatchers(&markSet->m_cell, AfcChangeReason.AFC_AFTER_FIELD_EDIT);
    }

    internal static CafcCell* CcmDataMark_GetSelectedCell(CcmDataMark* mark)
    {
        return &mark->m_selected;
    }

    internal static CafcCell* CcmDataMarkSet_GetCursorsCell(CcmDataMarkSet* markSet)
    {
        return &markSet->m_cursorsCell;
    }
    #endregion Marks

    #region Pointer arrays
    /// <summary>Makes room for one more pointer in an arena array of ints.</summary>
    static void GrowPointerArray(int* pArray, int count, int* pCapacity)
    {
        if (count < *pCapacity)
            return;
        int capacity = *pCapacity == 0 ? 8 : *pCapacity * 2;
        int* grown = (int*)@new((uint)(capacity * sizeof(int)));
        for (int i = 0; i < count; i++)
            grown[i] = ((int*)*pArray)[i];
        *pArray = (int)grown;
        *pCapacity = capacity;
    }

    static bool RemoveFromPointerArray(int array, ref int count, int item)
    {
        int* items = (int*)array;
        for (int i = 0; i < count; i++)
        {
            if (items[i] == item)
            {
                for (int j = i + 1; j < count; j++)
                    items[j - 1] = items[j];
                count--;
                return true;
            }
        }
        return false;
    }
    #endregion Pointer arrays
}
