// Stands in for the native host application: the link cell that ties a tracked native collection to its managed mirror (opaque here).

public unsafe struct CnetmLinkCell
{
}
