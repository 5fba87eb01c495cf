// Stands in for the native host application: a trigger group card, laid out as a CjmGroupCard.
using System;
using System.Runtime.InteropServices;

/// <summary>A CjmGroupCard seen as a trigger group card: +24 the card's ID, +44 its items.</summary>
[StructLayout(LayoutKind.Explicit, Size = 60)]
public unsafe struct CjmTriggerGroupCard
{
    [FieldOffset(24)] public _GUID m_id;
    [FieldOffset(44)] internal int m_pItems;

    /// <summary>The group the card defines: its items, in bit order from the MSB.</summary>
    public CjmTriggerGroup* m_pGroup => (CjmTriggerGroup*)m_pItems;
}
