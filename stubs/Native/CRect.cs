// Stands in for the native host application: MFC's CRect.
using System.Runtime.InteropServices;

[StructLayout(LayoutKind.Sequential)]
public unsafe struct CRect
{
    public int left;
    public int top;
    public int right;
    public int bottom;

    public int Width() => right - left;
    public int Height() => bottom - top;
}
