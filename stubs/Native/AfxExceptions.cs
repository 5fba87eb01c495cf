// Stands in for the native host application: MFC's exception throwers.
using System;

/// <summary>MFC's CArchiveException, with the cause code the thrower was given.</summary>
internal sealed class CArchiveException : Exception
{
    internal CArchiveException(int cause, int fileName)
        : base("archive exception, cause " + cause)
    {
    }
}

internal unsafe partial class Module1
{
    internal static void AfxThrowInvalidArgException()
    {
        throw new ArgumentException("invalid argument");
    }

    internal static void AfxThrowArchiveException(int cause, int lpszArchiveName)
    {
        throw new CArchiveException(cause, lpszArchiveName);
    }
    internal static void AfxThrowMemoryException()
    {
        throw new OutOfMemoryException();
    }
}
