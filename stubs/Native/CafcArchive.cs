// Stands in for the native host application: the archive (an MFC CArchive over the system file) that saves and restores cells.
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;

/// <summary>
/// +0 the direction (1 storing, 0 loading), +4 the slot of the open file in the stand-in's table.
/// </summary>
[StructLayout(LayoutKind.Explicit, Size = 8)]
public unsafe struct CafcArchive
{
    [FieldOffset(0)] internal int m_isStoring;
    [FieldOffset(4)] internal int m_fileSlot;
}

internal unsafe partial class Module1
{
    // The files the archives are open on; slot 0 is no file.
    static readonly List<FileStream> s_archiveFiles = new List<FileStream> { null };

    /// <summary>Opens the archive on the file: storing creates or truncates it, loading opens it.</summary>
    internal static CafcArchive* ConstructCafcArchive(CafcArchive* _this, string filePath, bool isStoring)
    {
        FileStream file = isStoring
            ? new FileStream(filePath, FileMode.Create, FileAccess.ReadWrite, FileShare.ReadWrite)
            : new FileStream(filePath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
        lock (s_archiveFiles)
        {
            s_archiveFiles.Add(file);
            _this->m_fileSlot = s_archiveFiles.Count - 1;
        }
        _this->m_isStoring = isStoring ? 1 : 0;
        return _this;
    }

    /// <summary>Flushes what was stored and closes the file.</summary>
    internal static void DestructCafcArchive(CafcArchive* _this)
    {
        FileStream file = CafcArchive_File(_this);
        lock (s_archiveFiles)
            s_archiveFiles[_this->m_fileSlot] = null;
        _this->m_fileSlot = 0;
        if (file != null)
            file.Close();
    }

    static FileStream CafcArchive_File(CafcArchive* archive)
    {
        lock (s_archiveFiles)
            return s_archiveFiles[archive->m_fileSlot];
    }

    /// <summary>CArchive::GetFile()->GetFilePath().</summary>
    internal static string CafcArchive_GetFilePath(CafcArchive* archive)
    {
        return CafcArchive_File(archive).Name;
    }

    /// <summary>The position in the file of the next byte stored or loaded.</summary>
    internal static long CafcArchive_GetPosition(CafcArchive* archive)
    {
        return CafcArchive_File(archive).Position;
    }

    internal static void CafcArchive_Seek(CafcArchive* archive, long position)
    {
        CafcArchive_File(archive).Position = position;
    }

    /// <summary>CArchive::Write: stores count bytes.</summary>
    internal static void CafcArchive_Write(CafcArchive* archive, byte* buffer, uint count)
    {
        byte[] bytes = new byte[count];
        Marshal.Copy((IntPtr)buffer, bytes, 0, (int)count);
        CafcArchive_File(archive).Write(bytes, 0, (int)count);
    }

    /// <summary>CArchive &gt;&gt; LONGLONG: the 8-byte length the host stores before a block of saved data.</summary>
    internal static long CafcArchive_ReadLength(CafcArchive* archive)
    {
        byte[] bytes = new byte[8];
        int read = CafcArchive_File(archive).Read(bytes, 0, 8);
        if (read < 8)
            throw new EndOfStreamException();
        return BitConverter.ToInt64(bytes, 0);
    }

    /// <summary>CArchive &lt;&lt; LONGLONG.</summary>
    internal static void CafcArchive_WriteLength(CafcArchive* archive, long length)
    {
        byte[] bytes = BitConverter.GetBytes(length);
        CafcArchive_File(archive).Write(bytes, 0, 8);
    }

    /// <summary>CArchive::Flush: writes the buffered bytes to the file.</summary>
    internal static void CafcArchive_Flush(CafcArchive* archive)
    {
        CafcArchive_File(archive).Flush();
    }

    /// <summary>CArchive::IsStoring.</summary>
    internal static bool CafcArchive_IsStoring(CafcArchive* archive)
    {
        return archive->m_isStoring != 0;
    }
}
