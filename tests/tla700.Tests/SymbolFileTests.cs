using System;
using Xunit;
using Zalrotor.LogicAnalyzer.TpiNet;

public unsafe class SymbolFileTests
{
    [Fact]
    public void ReloadOfTheTableReachesReloadedWithTheNewContents()
    {
        CcmSymbolTable* table = Module1.CcmSymbolTable_Add(@"C:\Symbols\reload.tsf", 1, 0);
        using (RangeSymbolFile file = new RangeSymbolFile(@"c:\symbols\RELOAD.tsf", false))
        {
            int reloads = 0;
            file.Reloaded += (s, e) => reloads++;
            Assert.False(file.IsPatternFile);
            Assert.Equal(GroupRadix.Hex, file.SymbolRadix);

            Module1.CcmSymbolTable_Reload(table, 2, 4);

            Assert.Equal(1, reloads);
            Assert.True(file.IsPatternFile);
            Assert.Equal(GroupRadix.Decimal, file.SymbolRadix);
        }
    }

    [Fact]
    public void UnknownRadixReadsAsBinary()
    {
        Module1.CcmSymbolTable_Add(@"C:\Symbols\radix.tsf", 2, 9);
        using (PatternSymbolFile file = new PatternSymbolFile(@"C:\Symbols\radix.tsf", false))
        {
            Assert.Equal(GroupRadix.Binary, file.SymbolRadix);
        }
    }

    [Fact]
    public void PreventedUnloadLastsUntilDispose()
    {
        CcmSymbolTable* table = Module1.CcmSymbolTable_Add(@"C:\Symbols\locked.tsf", 2, 0);
        PatternSymbolFile file = new PatternSymbolFile(@"C:\Symbols\locked.tsf", true);
        Assert.False(Module1.CcmSymbolTable_CanUnload(table));

        int reloads = 0;
        file.Reloaded += (s, e) => reloads++;
        file.Dispose();
        Module1.CcmSymbolTable_Reload(table, 2, 0);

        Assert.True(Module1.CcmSymbolTable_CanUnload(table));
        Assert.Equal(0, reloads);
        Assert.True(file.IsGarbage);
    }
}
