// Stands in for the native host application: the window handle type; opaque, handed around by pointer.
public unsafe struct HWND__
{
}
