using System;
using System.Runtime;
using System.IO;

/// <summary>
/// AfcArchiveStream gives C# code access to item that are stored in Cymbet
/// archives.  
/// </summary>
internal partial class AfcArchiveStream : Stream
{
    #region Data Members

    protected unsafe CafcArchive* m_archive;

    protected bool m_isReadStream;  // Read or Write, not both.
    protected bool m_isWriteStream;
    protected long m_startPos;
    protected long m_length;

    protected FileStream m_fileStream;

    #endregion

    #region IStream overrides
    public override bool CanRead
    {
        get
        {
            return m_isReadStream;
        }
    }

    public override bool CanSeek
    {
        get
        {
            // Seeking depends only on the backing file stream; a stream with none is not seekable.
            if (m_fileStream != null)
            {
                return m_fileStream.CanSeek;
            }

            return false;
        }
    }

    public override bool CanWrite
    {
        get
        {
            return m_isWriteStream;
        }
    }

    public override IAsyncResult BeginRead(byte[] buffer, int offset, int count, AsyncCallback callback, object state)
    {
        // Asynchronous reads and writes are not supported. BeginRead and BeginWrite return null
        // and the End calls do nothing.
        return null;
    }

    public override int EndRead(IAsyncResult asyncResult)
    {
        return 0;
    }

    public override IAsyncResult BeginWrite(byte[] buffer, int offset, int count, AsyncCallback callback, object state)
    {
        return null;
    }

    public override void EndWrite(IAsyncResult asyncResult)
    {
    }


    public override void Close()
    {
        if (m_isReadStream)
        {
            // Only read streams own a file stream to close. Write streams leave the archive alone.
            if (m_fileStream != null)
            {
                m_fileStream.Close();
            }
        }
        // Otherwise don't do anything, because the archive that is being written to is
        // not part of a stream per say.
    }

    public override object InitializeLifetimeService()
    {
        // Returning null gives a remoted instance an unlimited lease.
        return null;
    }

    public override int ReadByte()
    {
        // Write streams return end-of-stream instead of throwing.
        if (m_isWriteStream == true)
        {
            return -1;
        }

        // Bounds reads by the logical Length instead of the length of the underlying file.
        if (Position >= Length)
        {
            return -1;
        }

        return base.ReadByte();
    }

    /// <summary>
    /// SetLength - no-op.
    /// </summary>
    /// <param name="value">no-op.</param>
    public override void SetLength(long value)
    {
        // No-op.
    }

    /// <summary>
    /// WriteByte - writes a byte to the stream
    /// </summary>
    /// <param name="value">byte, no check for end of stream.</param>
    public override void WriteByte(byte value)
    {
        // No end-of-stream check is made when writing.
        base.WriteByte(value);
    }
    #endregion IStream overrides

    #region IDisposable Members

    protected override void Dispose(
        bool disposing)
    {
        if (disposing == true)
        {
            try
            {
            }
            finally
            {
                base.Dispose(true);  // allow for potential sub-classing.
            }
        }
        else
        {
            base.Dispose(false);
        }
    }

    #endregion
}
