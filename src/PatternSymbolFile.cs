/*
 * Symbol file type that differs from SymbolFile only by implementing IPatternSymbolFile; its
 * construction and cleanup are entirely the base class's.
 */
using Zalrotor.LogicAnalyzer.TpiNet;

unsafe internal class PatternSymbolFile : SymbolFile, IPatternSymbolFile
{
    public PatternSymbolFile(string fileName, bool preventUnload)
    : base(fileName, preventUnload)
    {
    }

    protected override void Dispose(bool disposing)
    {
        if (disposing)
        {
            try { }
            finally { base.Dispose(true); }
        }
        else
        {
            base.Dispose(false);
        }
    }
}
