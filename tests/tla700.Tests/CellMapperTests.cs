using Xunit;

// J1: the cell map through which the host's exports reach the managed object of a native cell.
[Collection("NetRoot")]
public unsafe class CellMapperTests
{
    [Fact]
    public void HostReachesThePlugInRunControlThroughItsCellUntilTheMapIsCleanedUp()
    {
        using (new InProcessHost())
        {
            CnetmPlugInRunControl* run = Module1.dxi(Module1.dvt());
            // With no plug-in to wait for, the run control reports the plug-ins ready.
            Assert.True(Module1.dyu(run));

            Module1.dvq();
            Assert.False(Module1.dyu(run));
        }
    }
}
