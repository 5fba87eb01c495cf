// Stands in for the native host application: the display elements of a data window (channels, groups) and the set that holds them.
using System;
using System.Runtime.InteropServices;

/// <summary>
/// A cell: +0 the CafcCell header, whose string is the element's name (watched for name changes,
/// aux bit kName); +24 visible, +28 child (a channel shown under its group), +32 expanded (a group
/// shown with its channels), +36 the data source (CcmDataSource*), +40 the channel (CjmChannel*)
/// of a channel element, +44 the group (CjmChannelGroup*) of a group element, +48 the radix cell of
/// a group element (CafcCell*).
/// </summary>
[StructLayout(LayoutKind.Explicit, Size = 52)]
public unsafe struct CcmElement
{
    [FieldOffset(0)] internal CafcCell m_cell;
    [FieldOffset(24)] internal int m_visible;
    [FieldOffset(28)] internal int m_child;
    [FieldOffset(32)] internal int m_expanded;
    [FieldOffset(36)] internal int m_pDataSource;
    [FieldOffset(40)] internal int m_pChannel;
    [FieldOffset(44)] internal int m_pGroup;
    [FieldOffset(48)] internal int m_pRadixCell;

    public int isVisible()
    {
        return m_visible;
    }

    public int isChild()
    {
        return m_child;
    }

    public int isExpanded()
    {
        return m_expanded;
    }
}

/// <summary>
/// A cell: +0 the CafcCell header (watched for element changes, aux bits kElement*), +24 the
/// element array (CcmElement**), +28 the count, +32 the capacity.
/// </summary>
[StructLayout(LayoutKind.Explicit, Size = 36)]
public unsafe struct CcmElementSet
{
    [FieldOffset(0)] internal CafcCell m_cell;
    [FieldOffset(24)] internal int m_pElements;
    [FieldOffset(28)] internal int m_nCount;
    [FieldOffset(32)] internal int m_nCapacity;
}

internal unsafe partial class Module1
{
    internal static CcmElement* NewChannelElement(CcmDataSource* source, CjmChannel* channel, string name)
    {
        CcmElement* element = NativeNew<CcmElement>();
        element->m_visible = 1;
        element->m_pDataSource = (int)source;
        element->m_pChannel = (int)channel;
        CafcCell_SetString(&element->m_cell, name);
        return element;
    }

    internal static CcmElement* NewGroupElement(CcmDataSource* source, CjmChannelGroup* group, string name)
    {
        CcmElement* element = NewChannelElement(source, null, name);
        element->m_pGroup = (int)group;
        return element;
    }

    internal static string CcmElement_GetName(CcmElement* element)
    {
        return CafcCell_GetString(&element->m_cell);
    }

    /// <summary>Renames the element; its watchers are told with the name bit.</summary>
    internal static void CcmElement_SetName(CcmElement* element, string name)
    {
        CafcCell_SetString(&element->m_cell, name, camValueBits.kName);
    }

    internal static CcmDataSource* CcmElement_GetDataSource(CcmElement* element)
    {
        return (CcmDataSource*)element->m_pDataSource;
    }

    internal static CjmChannel* CcmElement_GetChannel(CcmElement* element)
    {
        return (CjmChannel*)element->m_pChannel;
    }

    internal static CjmChannelGroup* CcmElement_GetGroup(CcmElement* element)
    {
        return (CjmChannelGroup*)element->m_pGroup;
    }

    internal static CafcCell* CcmElement_GetRadixCell(CcmElement* element)
    {
        return (CafcCell*)element->m_pRadixCell;
    }

    internal static CcmElementSet* NewElementSet()
    {
        return NativeNew<CcmElementSet>();
    }

    internal static int CcmElementSet_GetCount(CcmElementSet* set)
    {
        return set->m_nCount;
    }

    internal static CcmElement* CcmElementSet_GetAt(CcmElementSet* set, int index)
    {
        if (index < 0 || index >= set->m_nCount)
            throw new ArgumentOutOfRangeException("index");
        return (CcmElement*)((int*)set->m_pElements)[index];
    }

    /// <summary>Appends an element to the set; the set's watchers are told with the added bit.</summary>
    internal static void CcmElementSet_Add(CcmElementSet* set, CcmElement* element)
    {
        GrowPointerArray(&set->m_pElements, set->m_nCount, &set->m_nCapacity);
        ((int*)set->m_pElements)[set->m_nCount++] = (int)element;
        CafcCell_NotifyWatchers(&set->m_cell, AfcChangeReason.AFC_AFTER_LIST_ADD_ITEM, camValueBits.kElementAdded);
    }

    /// <summary>Removes an element from the set; the set's watchers are told with the removed bit.</summary>
    internal static void CcmElementSet_Remove(CcmElementSet* set, CcmElement* element)
    {
        if (RemoveFromPointerArray(set->m_pElements, ref set->m_nCount, (int)element))
            CafcCell_NotifyWatchers(&set->m_cell, AfcChangeReason.AFC_AFTER_LIST_DELETE_ITEM, camValueBits.kElementRemoved);
    }
    /// <summary>CcmElement::GetDataSource.</summary>
    internal static CcmDataSource* fcn(CcmElement* element)
    {
        return (CcmDataSource*)element->m_pDataSource;
    }
}
