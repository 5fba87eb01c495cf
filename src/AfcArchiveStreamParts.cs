using System;
using System.IO;

internal partial class AfcArchiveStream
{
    #region Constructors

    /// <summary>
    /// A write stream: the bytes written go into the archive being stored, at its current
    /// position. Length counts the bytes written so far.
    /// </summary>
    public unsafe AfcArchiveStream(CafcArchive* archive)
    {
        m_archive = archive;
        m_isReadStream = false;
        m_isWriteStream = true;
        m_startPos = Module1.CafcArchive_GetPosition(archive);
        m_length = 0;
        m_fileStream = null;
    }

    /// <summary>
    /// A read stream over the length bytes of saved data that start at the archive's current
    /// position. The archive itself moves on past the data, so it can go on loading what follows.
    /// </summary>
    public unsafe AfcArchiveStream(CafcArchive* archive, long length)
    {
        m_archive = archive;
        m_isReadStream = true;
        m_isWriteStream = false;
        m_startPos = Module1.CafcArchive_GetPosition(archive);
        m_length = length;
        m_fileStream = new FileStream(Module1.CafcArchive_GetFilePath(archive), FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
        m_fileStream.Position = m_startPos;
        Module1.CafcArchive_Seek(archive, m_startPos + length);
    }

    #endregion

    #region Stream members

    public override long Length
    {
        get
        {
            return m_length;
        }
    }

    /// <summary>
    /// Relative to the start of the saved data: a read stream's place in its file less the start,
    /// a write stream's count of bytes written.
    /// </summary>
    public override long Position
    {
        get
        {
            if (m_fileStream != null)
            {
                return m_fileStream.Position - m_startPos;
            }

            return m_length;
        }
        set
        {
            Seek(value, SeekOrigin.Begin);
        }
    }

    public override long Seek(long offset, SeekOrigin origin)
    {
        if (m_fileStream == null)
        {
            throw new NotSupportedException();
        }

        long position;
        switch (origin)
        {
            case SeekOrigin.Begin:
                position = m_startPos + offset;
                break;
            case SeekOrigin.Current:
                position = m_fileStream.Position + offset;
                break;
            default:
                position = m_startPos + m_length + offset;
                break;
        }
        m_fileStream.Position = position;

        return Position;
    }

    /// <summary>
    /// Reads no further than the end of the saved data, even when the file goes on; a write
    /// stream reads nothing.
    /// </summary>
    public override int Read(byte[] buffer, int offset, int count)
    {
        if (m_isWriteStream == true)
        {
            return 0;
        }

        long left = Length - Position;
        if (left <= 0)
        {
            return 0;
        }
        if (count > left)
        {
            count = (int)left;
        }

        return m_fileStream.Read(buffer, offset, count);
    }

    public override unsafe void Write(byte[] buffer, int offset, int count)
    {
        if (count > 0)
        {
            fixed (byte* bytes = &buffer[offset])
            {
                Module1.CafcArchive_Write(m_archive, bytes, (uint)count);
            }
            m_length += count;
        }
    }

    public override unsafe void Flush()
    {
        if (m_isWriteStream == true)
        {
            Module1.CafcArchive_Flush(m_archive);
        }
    }

    #endregion
}
