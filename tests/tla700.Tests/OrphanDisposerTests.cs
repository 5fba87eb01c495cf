using System;
using Xunit;
using Zalrotor.LogicAnalyzer.Common;

public class OrphanDisposerTests
{
    class Orphan : IDisposable, IValidity
    {
        public int Disposed;
        public Action OnDispose;
        public bool IsValid => !IsGarbage;
        public bool IsGarbage { get; set; }
        public event EventHandler ValidityChanged;
        public void BecomeGarbage() { IsGarbage = true; ValidityChanged?.Invoke(this, EventArgs.Empty); }
        public void Dispose() { Disposed++; OnDispose?.Invoke(); }
    }

    [Fact]
    public void DisposingDisposesTheOrphansStillAliveAndThoseAddedMeanwhile()
    {
        var disposer = new OrphanDisposer();
        Orphan alive = new Orphan(), dead = new Orphan(), late = new Orphan();
        alive.OnDispose = () => disposer.Add(late);
        disposer.Add(alive);
        disposer.Add(dead);

        dead.BecomeGarbage();
        Assert.Equal(new object[] { alive }, disposer.Orhpans);

        disposer.Dispose();
        Assert.Equal(1, alive.Disposed);
        Assert.Equal(1, late.Disposed);
        Assert.Equal(0, dead.Disposed);
        Assert.Throws<ObjectDisposedException>(() => disposer.Orhpans);
    }

    [Fact]
    public void OnlyLiveDisposableValidityObjectsAreTrackedOnce()
    {
        var disposer = new OrphanDisposer();
        Orphan orphan = new Orphan(), garbage = new Orphan { IsGarbage = true };

        disposer.Add(orphan);
        disposer.Add(orphan);
        disposer.Add(garbage);
        disposer.Add(new System.IO.MemoryStream());

        Assert.Equal(new object[] { orphan }, disposer.Orhpans);
    }
}
