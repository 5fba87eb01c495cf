// Stands in for the native host application: MFC's CArray family (CPtrArray, CObArray and the typed arrays).
using System;
using System.Runtime.InteropServices;

/// <summary>MFC's CArray layout: +4 the element buffer, +8 the size, +12 the allocated size.</summary>
[StructLayout(LayoutKind.Explicit, Size = 20)]
public unsafe struct CPtrArray
{
    [FieldOffset(4)] internal int m_pData;
    [FieldOffset(8)] internal int m_nSize;
    [FieldOffset(12)] internal int m_nMaxSize;
}

internal unsafe partial class Module1
{
    /// <summary>CArray::SetSize for elements of elemSize bytes; new elements are zeroed, nGrowBy -1 keeps the growth rule.</summary>
    internal static void CArray_SetSize(void* array, int nNewSize, int elemSize)
    {
        CPtrArray* a = (CPtrArray*)array;
        if (nNewSize < 0)
            AfxThrowInvalidArgException();
        if (nNewSize > a->m_nMaxSize)
        {
            // Grows by at least an eighth, as MFC does, so repeated appends stay cheap.
            int grow = Math.Max(4, Math.Min(1024, a->m_nSize / 8));
            int newMax = Math.Max(nNewSize, a->m_nMaxSize + grow);
            byte* data = (byte*)@new((uint)(newMax * elemSize));
            if (a->m_pData != 0)
                Buffer.MemoryCopy((void*)a->m_pData, data, (long)newMax * elemSize, (long)a->m_nSize * elemSize);
            a->m_pData = (int)data;
            a->m_nMaxSize = newMax;
        }
        else if (nNewSize > a->m_nSize)
        {
            byte* data = (byte*)a->m_pData;
            for (long i = (long)a->m_nSize * elemSize; i < (long)nNewSize * elemSize; i++)
                data[i] = 0;
        }
        a->m_nSize = nNewSize;
    }

    /// <summary>CArray::SetAtGrow: stores the element, growing the array to hold the index.</summary>
    internal static void CArray_SetAtGrow(void* array, int nIndex, void* element, int elemSize)
    {
        CPtrArray* a = (CPtrArray*)array;
        if (nIndex < 0)
            AfxThrowInvalidArgException();
        if (nIndex >= a->m_nSize)
            CArray_SetSize(array, nIndex + 1, elemSize);
        Buffer.MemoryCopy(element, (byte*)a->m_pData + (long)nIndex * elemSize, elemSize, elemSize);
    }

    internal static void CArray_RemoveAll(void* array)
    {
        CPtrArray* a = (CPtrArray*)array;
        a->m_pData = 0;
        a->m_nSize = 0;
        a->m_nMaxSize = 0;
    }

    internal static void CPtrArray_SetSize(CPtrArray* self, int nNewSize, int nGrowBy)
    {
        CArray_SetSize(self, nNewSize, 4);
    }

    internal static void CPtrArray_SetAtGrow(CPtrArray* self, int nIndex, void* newElement)
    {
        int value = (int)newElement;
        CArray_SetAtGrow(self, nIndex, &value, 4);
    }

    /// <summary>CPtrArray::GetAt.</summary>
    internal static void* CPtrArray_GetAt(CPtrArray* self, int nIndex)
    {
        if (nIndex < 0 || nIndex >= self->m_nSize)
            AfxThrowInvalidArgException();
        return (void*)((int*)self->m_pData)[nIndex];
    }

    internal static void CPtrArray_RemoveAll(CPtrArray* self)
    {
        CArray_RemoveAll(self);
    }

    /// <summary>CPtrArray::RemoveAll through the typed array's own name.</summary>
    internal static void fed(CPtrArray* self)
    {
        CArray_RemoveAll(self);
    }

    internal static void CObArray_RemoveAll(CObArray* self)
    {
        CArray_RemoveAll(self);
    }

    /// <summary>The hardware array's SetAtGrow (a CObArray of hardware objects).</summary>
    internal static void CcmHardwareArray_SetAtGrow(mg* self, int nIndex, CjmSignalSamplerTreeNode* newElement)
    {
        int value = (int)newElement;
        CArray_SetAtGrow(self, nIndex, &value, 4);
    }

    /// <summary>The threshold array's SetSize: 4-byte elements.</summary>
    internal static void CcmOid32ArrayThreshArray_SetSize(lz* self, int nNewSize, int nGrowBy)
    {
        CArray_SetSize(self, nNewSize, 4);
    }

    /// <summary>The time-range array's SetAtGrow: 16-byte elements.</summary>
    internal static void eid(ja* self, int nIndex, JmTimeRange newElement)
    {
        CArray_SetAtGrow(self, nIndex, &newElement, sizeof(JmTimeRange));
    }

    /// <summary>The 64-bit array's SetAtGrow: 8-byte elements.</summary>
    internal static void ekn(ji* self, int nIndex, long newElement)
    {
        CArray_SetAtGrow(self, nIndex, &newElement, 8);
    }
    /// <summary>CObArray::SetAtGrow.</summary>
    internal static void feh(CObArray* self, int nIndex, CObject* newElement)
    {
        int value = (int)newElement;
        CArray_SetAtGrow(self, nIndex, &value, 4);
    }

    internal static void CfaCObArray_SetAtGrow(CObArray* self, int nIndex, CObject* newElement)
    {
        feh(self, nIndex, newElement);
    }

    /// <summary>CPtrArray::SetAtGrow.</summary>
    internal static void fef(CPtrArray* self, int nIndex, void* newElement)
    {
        CPtrArray_SetAtGrow(self, nIndex, newElement);
    }

    /// <summary>CObArray's destructor: the array lets go of its buffer (the objects are not its own).</summary>
    internal static void fdh(CObArray* self)
    {
        CArray_RemoveAll(self);
    }

    internal static void CObArrayDelete(CObArray* self)
    {
        CArray_RemoveAll(self);
    }

    internal static void CPtrArrayDelete(CPtrArray* self)
    {
        CArray_RemoveAll(self);
    }

    /// <summary>The element array's SetSize (CArray of CcmElement*).</summary>
    internal static void dbs(dz* self, int nNewSize, int nGrowBy)
    {
        CArray_SetSize(self, nNewSize, 4);
    }

    /// <summary>The element array's SetAtGrow.</summary>
    internal static void dbt(dz* self, int nIndex, CcmElement* newElement)
    {
        int value = (int)newElement;
        CArray_SetAtGrow(self, nIndex, &value, 4);
    }

    /// <summary>The module-name array's SetAtGrow (a CArray of int).</summary>
    internal static void ModuleNameArray_SetAtGrow(IntArray* self, int nIndex, int* newElement)
    {
        CArray_SetAtGrow(self, nIndex, newElement, 4);
    }

    internal static void ModuleNameArray_SetSize(IntArray* self, int nNewSize, int nGrowBy)
    {
        CArray_SetSize(self, nNewSize, 4);
    }

    /// <summary>The register-block array's SetSize: 8-byte blocks.</summary>
    internal static void RegisterBlockArray_SetSize(RegisterBlockArray* self, int nNewSize, int nGrowBy)
    {
        CArray_SetSize(self, nNewSize, sizeof(CcymModuleDriver.RegisterBlock));
    }

    /// <summary>CStringArray::SetAtGrow: the slot gets its own copy of the string.</summary>
    internal static void fbd(CStringArray* self, int nIndex, ATL.i* newElement)
    {
        int value = (int)CString_Copy((sbyte*)*(int*)newElement);
        CArray_SetAtGrow(self, nIndex, &value, 4);
    }

    /// <summary>CStringArray::SetSize: new slots hold empty strings.</summary>
    internal static void fbe(CStringArray* self, int nNewSize, int nGrowBy)
    {
        int oldSize = ((CPtrArray*)self)->m_nSize;
        CArray_SetSize(self, nNewSize, 4);
        int* data = (int*)((CPtrArray*)self)->m_pData;
        for (int i = oldSize; i < nNewSize; i++)
            data[i] = (int)CString_Copy(null);
    }
}
