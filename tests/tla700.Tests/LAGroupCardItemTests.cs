using System;
using Xunit;
using Zalrotor.LogicAnalyzer;

public unsafe class LAGroupCardItemTests
{
    [Fact]
    public void SelectedFollowsTheNativeItemUntilDisposed()
    {
        Guid channel = Guid.NewGuid();
        CjmGroupCardItem* pItem = Module1.NativeNew<CjmGroupCardItem>();
        *(Guid*)&pItem->m_guidChannels = channel;
        LAGroupCardItem item = new LAGroupCardItem(pItem, null);
        Assert.Equal(channel, item.GetID());
        Assert.False(item.Selected);

        Module1.CafcCell_SetValue((CafcCell*)pItem, 1);
        Assert.True(item.Selected);

        item.Dispose();
        Assert.False(item.Selected);
        Assert.True(item.IsGarbage);
    }
}
