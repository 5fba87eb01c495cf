using Xunit;

public class TimeLockInfoTests
{
    [Fact]
    public void SettingAnOffsetPadsWithZerosAndUnsetOrBadIndexesReadZero()
    {
        TimeLockInfo info = new TimeLockInfo();
        Assert.Equal(0m, info.GetCenterOffset(0));

        info.SetCursorOffset(3, 2.5m);
        info.SetCursorOffset(-1, 9m);

        Assert.Equal(new object[] { 0m, 0m, 0m, 2.5m }, info.CursorOffset.ToArray());
        Assert.Equal(2.5m, info.GetCursorOffset(3));
        Assert.Equal(0m, info.GetCursorOffset(4));
        Assert.Equal(0m, info.GetCursorOffset(-1));
    }
}
