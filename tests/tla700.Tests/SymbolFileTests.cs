using System;
using Xunit;
using Zalrotor.LogicAnalyzer.Common;
using Zalrotor.LogicAnalyzer.TpiNet;

// J14: the symbol files a plug-in loads through the running bridge's system for the host's symbol
// tables, as eoe does for a group-value control in symbol radix.
[Collection("NetRoot")]
public unsafe class SymbolFileTests
{
    static ITlaSystem System => NetRoot.TlaPlugInSupportObject.System;

    [Fact]
    public void SymbolFilesLoadOnceAsTheirTablesKindFollowReloadsAndUnloadWithTheBridge()
    {
        CcmSymbolTable* table = Module1.CcmSymbolTable_Add(@"C:\Symbols\model.tsf", 1, 0);
        Module1.CcmSymbolTable_Add(@"C:\Symbols\pattern.tsf", 2, 9);
        ISymbolFile file;
        int reloads = 0;
        using (new InProcessHost())
        {
            file = System.LoadSymbolFile(@"C:\Symbols\model.tsf", true);
            Assert.Same(file, System.LoadSymbolFile(@"c:\symbols\MODEL.TSF", true));
            Assert.Same(file, System.FindSymbolFile(@"C:\SYMBOLS\model.tsf"));
            Assert.False(Module1.CcmSymbolTable_CanUnload(table));
            Assert.Null(System.LoadSymbolFile(@"C:\Symbols\absent.tsf", true));
            // The table's type decides the kind: 2 a pattern file, any other a range file. An
            // unknown radix reads as binary.
            Assert.IsAssignableFrom<IRangeSymbolFile>(file);
            Assert.Equal(GroupRadix.Hex, file.SymbolRadix);
            ISymbolFile pattern = System.LoadSymbolFile(@"C:\Symbols\pattern.tsf", false);
            Assert.IsAssignableFrom<IPatternSymbolFile>(pattern);
            Assert.Equal(GroupRadix.Binary, pattern.SymbolRadix);

            file.Reloaded += (s, e) => reloads++;
            Module1.CcmSymbolTable_Reload(table, 2, 4);
            Assert.Equal(1, reloads);
            Assert.True(file.IsPatternFile);
            Assert.Equal(GroupRadix.Decimal, file.SymbolRadix);
        }
        Module1.CcmSymbolTable_Reload(table, 2, 0);
        Assert.True(Module1.CcmSymbolTable_CanUnload(table));
        Assert.Equal(1, reloads);
        Assert.True(((IValidity)file).IsGarbage);
    }
}
