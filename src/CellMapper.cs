/*
 * Keeps a process-wide map from native cell addresses to the managed objects that stand for them,
 * so code holding only a cell pointer can find its managed counterpart. Every operation locks the
 * one shared table.
 */
using System;
using System.Collections;

/// <summary>
/// Maintains references between CafcCell objects and their managed counterparts
/// </summary>
public class CellMapper
{
    private static Hashtable s_table = new Hashtable();

    public unsafe static void AddAssociation(CafcCell* key, object managedObject)
    {
        if (null == key)
            throw new ArgumentNullException("key");
        if (null == managedObject)
            throw new ArgumentNullException("managedObject");

        lock (s_table)
        {
            // Removing first lets a new association replace an old one for the same cell, since
            // Hashtable.Add throws on a duplicate key.
            if (s_table.ContainsKey((IntPtr)key))
                s_table.Remove((IntPtr)key);
            s_table.Add((IntPtr)key, managedObject);
        }
    }

    public unsafe static object GetAssociatedObject(CafcCell* key)
    {
        if (null == key)
            throw new ArgumentNullException("key");

        lock (s_table)
        {
            // An unmapped cell yields null rather than an exception; only a null pointer throws.
            if (!s_table.ContainsKey((IntPtr)key))
                return null;
            return s_table[(IntPtr)key];
        }
    }

    public unsafe static void RemoveAssociation(CafcCell* key)
    {
        if (null == key)
            throw new ArgumentNullException("key");

        lock (s_table)
        {
            if (s_table.ContainsKey((IntPtr)key))
                s_table.Remove((IntPtr)key);
        }
    }

    public static void RemoveAllAssociations()
    {
        lock (s_table)
        {
            s_table.Clear();
        }
    }
}
