/*
 * Wraps a native symbol table for managed callers and exposes its path, unload flag, table kind
 * and default radix through ISymbolFile. The table-backed properties dereference m_symbolTable
 * directly, so it must point to a valid table before they are read. On explicit disposal CleanUp
 * runs before the base class disposes.
 */
using System;
using System.Text;

using Zalrotor.LogicAnalyzer.TpiNet;

unsafe internal partial class SymbolFile : TpiProxyCell, ISymbolFile
{
    // non-disposable data
    protected string        m_filePath;
    protected bool          m_preventUnload;

    // native data
    protected CcmSymbolTable* m_symbolTable;
    protected CnetmAfcBridgeCell* m_ReloadBridgeCell;

    public CcmSymbolTable* GetAfcSymbolTable()
    {
        return m_symbolTable;
    }

    #region ISymbolFile Members

    public virtual string FilePath
    {
        get { return m_filePath; }
    }

    public virtual bool IsPreventingUnload
    {
        get { return m_preventUnload; }
    }

    public virtual bool IsPatternFile
    {
        // A bit_table_type of 2 marks a pattern table; any other value reads as not a pattern.
        get { return (m_symbolTable->bit_table_type == 2) ? true : false; }
    }

    public virtual GroupRadix SymbolRadix
    {
        get
        {
            // Default radix values outside 0 to 5 fall back to Binary.
            GroupRadix radix = GroupRadix.Binary;
            switch (m_symbolTable->default_radix)
            {
                case 0: radix = GroupRadix.Hex; break;
                case 1: radix = GroupRadix.Octal; break;
                case 2: radix = GroupRadix.Binary; break;
                case 3: radix = GroupRadix.Ascii; break;
                case 4: radix = GroupRadix.Decimal; break;
                case 5: radix = GroupRadix.SRecord; break;
            }
            return radix;
        }
    }

    public virtual event EventHandler Reloaded;

    #endregion

    protected override void Dispose(bool disposing)
    {
        if (disposing)
        {
            // The finally block makes sure base disposal still runs if CleanUp throws.
            try { CleanUp(); }
            finally { base.Dispose(true); }
        }
        else
        {
            base.Dispose(false);
        }
    }
}
