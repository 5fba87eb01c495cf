// Stands in for the native host application: MFC's CArchive, over a stand-in archive file.
using System;
using System.IO;
using System.Runtime.InteropServices;

/// <summary>+28 the archive whose file is read or written.</summary>
[StructLayout(LayoutKind.Explicit, Size = 32)]
public unsafe struct CArchive
{
    [FieldOffset(28)] internal int m_pFile;
}

internal unsafe partial class Module1
{
    static FileStream CArchive_File(CArchive* ar)
    {
        return CafcArchive_File((CafcArchive*)ar->m_pFile);
    }

    internal static void CArchive_WriteHuge(CArchive* ar, void* lpBuf, uint nMax)
    {
        CafcArchive_Write((CafcArchive*)ar->m_pFile, (byte*)lpBuf, nMax);
    }

    /// <summary>Reads up to nMax bytes and returns how many the file still held.</summary>
    internal static uint CArchive_ReadHuge(CArchive* ar, void* lpBuf, uint nMax)
    {
        byte[] bytes = new byte[nMax];
        FileStream file = CArchive_File(ar);
        int total = 0;
        while (total < bytes.Length)
        {
            int n = file.Read(bytes, total, bytes.Length - total);
            if (n == 0)
                break;
            total += n;
        }
        Marshal.Copy(bytes, 0, (IntPtr)lpBuf, total);
        return (uint)total;
    }

    /// <summary>CArchive::WriteCount: a WORD, or 0xFFFF and a DWORD for counts that do not fit.</summary>
    internal static void CArchive_WriteCount(CArchive* ar, uint dwCount)
    {
        if (dwCount < 0xFFFF)
        {
            ushort w = (ushort)dwCount;
            CArchive_WriteHuge(ar, &w, 2);
        }
        else
        {
            ushort escape = 0xFFFF;
            CArchive_WriteHuge(ar, &escape, 2);
            CArchive_WriteHuge(ar, &dwCount, 4);
        }
    }

    internal static uint CArchive_ReadCount(CArchive* ar)
    {
        ushort w;
        if (CArchive_ReadHuge(ar, &w, 2) != 2)
            AfxThrowArchiveException(3, 0);
        if (w != 0xFFFF)
            return w;
        uint dw;
        if (CArchive_ReadHuge(ar, &dw, 4) != 4)
            AfxThrowArchiveException(3, 0);
        return dw;
    }

    /// <summary>CafcArchive's operator&lt;&lt; for a 64-bit value.</summary>
    internal static void fgf(CafcArchive* archive, long value)
    {
        CafcArchive_Write(archive, (byte*)&value, 8);
    }
    /// <summary>CArchive::WriteCount.</summary>
    internal static void fcj(CArchive* ar, uint dwCount)
    {
        CArchive_WriteCount(ar, dwCount);
    }

    /// <summary>CArchive::ReadCount.</summary>
    internal static uint fci(CArchive* ar)
    {
        return CArchive_ReadCount(ar);
    }

    /// <summary>CArchive::Write.</summary>
    internal static void fcl(CArchive* ar, void* lpBuf, uint nMax)
    {
        CArchive_WriteHuge(ar, lpBuf, nMax);
    }

    /// <summary>CArchive::Read: the number of bytes read, short at the end of the file.</summary>
    internal static uint fck(CArchive* ar, void* lpBuf, uint nMax)
    {
        return CArchive_ReadHuge(ar, lpBuf, nMax);
    }

    internal static void CArchive_Write(CArchive* ar, void* lpBuf, uint nMax)
    {
        CArchive_WriteHuge(ar, lpBuf, nMax);
    }

    internal static uint CArchive_Read(CArchive* ar, void* lpBuf, uint nMax)
    {
        return CArchive_ReadHuge(ar, lpBuf, nMax);
    }
}
