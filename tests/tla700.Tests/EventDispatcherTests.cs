using System;
using Xunit;

public class EventDispatcherTests
{
    [Fact]
    public void EverySubscriberRunsEvenWhenOneThrows()
    {
        int calls = 0;
        EventHandler handlers = (s, e) => throw new InvalidOperationException();
        handlers += (s, e) => calls++;

        new EventDispatcher().AsyncRaiseEvent(new object[] { handlers, new object[] { null, EventArgs.Empty } });

        Assert.Equal(1, calls);
    }
}
