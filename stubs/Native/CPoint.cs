// Stands in for the native host application: MFC's CPoint, passed by value.
using System.Runtime.InteropServices;

[StructLayout(LayoutKind.Sequential)]
public struct CPoint
{
    public int x;
    public int y;
}
