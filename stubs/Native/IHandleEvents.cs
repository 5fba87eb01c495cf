// Stands in for the native host application: the native sink interface that receives hosted WinForms events; opaque.
public unsafe struct IHandleEvents
{
}
