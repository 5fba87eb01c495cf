using System;
using System.IO;

using Zalrotor.LogicAnalyzer.TpiNet;

unsafe internal partial class SymbolFile
{
    /// <summary>
    /// Takes the symbol table the host loaded from the file and watches it for reloads. A file
    /// the host has no table for cannot be wrapped.
    /// </summary>
    public SymbolFile(string fileName, bool preventUnload)
    {
        m_filePath = fileName;
        m_preventUnload = preventUnload;
        bool gotThrough = false;
        try
        {
            m_symbolTable = Module1.CcmSymbolTable_Load(m_filePath);
            if (m_symbolTable == null)
            {
                throw new FileNotFoundException("No symbol table is loaded from this file.", m_filePath);
            }
            // While this object lives, the host keeps the table loaded.
            if (m_preventUnload)
            {
                Module1.CcmSymbolTable_PreventUnload(m_symbolTable, true);
            }
            m_ReloadBridgeCell = AddBridgeCell(Module1.CcmSymbolTable_GetReloadCell(m_symbolTable));
            gotThrough = true;
        }
        finally
        {
            if (!gotThrough)
            {
                if (m_preventUnload && m_symbolTable != null)
                {
                    Module1.CcmSymbolTable_PreventUnload(m_symbolTable, false);
                }
                base.Dispose(true);
            }
        }
    }

    public override void Update(CnetmAfcBridgeCell* bridgeCell)
    {
        // Only the reload cell raises an event; any other bridge cell is ignored.
        if (bridgeCell == m_ReloadBridgeCell)
        {
            EventHandler handler = Reloaded;
            if (handler != null)
            {
                handler(this, EventArgs.Empty);
            }
        }
    }

    /// <summary>
    /// Stops watching the table and lets the host unload it again. The pointers are nulled, so a
    /// second CleanUp does nothing.
    /// </summary>
    protected override void CleanUp()
    {
        CnetmAfcBridgeCell* pBridgeCell = m_ReloadBridgeCell;
        if (pBridgeCell != null)
        {
            RemoveBridgeCell(pBridgeCell);
            m_ReloadBridgeCell = null;
        }
        if (m_symbolTable != null)
        {
            if (m_preventUnload)
            {
                Module1.CcmSymbolTable_PreventUnload(m_symbolTable, false);
            }
            m_symbolTable = null;
        }
        base.CleanUp();
    }
}
