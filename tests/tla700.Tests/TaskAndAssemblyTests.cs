using System;
using Xunit;
using Zalrotor.LogicAnalyzer.TpiNet;

public class TaskAndAssemblyTests
{
    class Task : IBackgroundTask
    {
        public int Aborts;
        public void Abort() { Aborts++; }
    }

    [Fact]
    public void AbortReachesEachTaskOnceUntilRemoved()
    {
        Task kept = new Task(), removed = new Task();
        using (var manager = new BackgroundTaskManager())
        {
            manager.Add(kept);
            manager.Add(kept);
            manager.Add(removed);
            manager.Remove(removed);

            manager.Abort();
        }
        Assert.Equal(1, kept.Aborts);
        Assert.Equal(0, removed.Aborts);
    }

    [Fact]
    public void ResolverHandsBackALoadedAssemblyByNameOnly()
    {
        var resolver = new AssemblyResolver();

        var found = resolver.ResolveEventHandler(null, new ResolveEventArgs("XUNIT.CORE, Version=99.0.0.0, Culture=neutral"));
        var missing = resolver.ResolveEventHandler(null, new ResolveEventArgs("NoSuchAssembly, Version=1.0.0.0"));

        Assert.Same(typeof(FactAttribute).Assembly, found);
        Assert.Null(missing);
    }
}
