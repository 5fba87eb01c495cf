// Stands in for the native host application: an LA instrument of its object model (opaque here).

public unsafe struct CjmInstrument
{
}
