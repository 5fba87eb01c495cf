// Stands in for the SDK assembly: the Zalrotor.LogicAnalyzer.TpiNet types that the proxies of the setup, symbol files and status messages implement.
using System;
using System.Collections.Generic;

namespace Zalrotor.LogicAnalyzer.TpiNet
{
    #region Undo/redo

    public interface IUndoRedo
    {
        string[] UndoItems { get; }
        string[] RedoItems { get; }
        void Undo();
        void Redo();
        event EventHandler UndoItemsChanged;
        event EventHandler RedoItemsChanged;
    }

    #endregion

    #region Symbol files

    public enum GroupRadix
    {
        Binary,
        Octal,
        Hex,
        Decimal,
        Ascii,
        SRecord,
    }

    public interface ISymbolFile
    {
        string FilePath { get; }
        bool IsPreventingUnload { get; }
        bool IsPatternFile { get; }
        GroupRadix SymbolRadix { get; }
        event EventHandler Reloaded;
    }

    public interface IPatternSymbolFile : ISymbolFile
    {
    }

    public interface IRangeSymbolFile : ISymbolFile
    {
    }

    #endregion
}
