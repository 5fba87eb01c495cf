using System;
using Xunit;
using Zalrotor.LogicAnalyzer.TpiNet;

public unsafe class StatusMessagesTests
{
    [Fact]
    public void ShownMessagesStackByTypeThenNewestFirst()
    {
        LAStatusMessageManager manager = new LAStatusMessageManager(null);
        int changes = 0;
        manager.ShownMessagesChanged += (s, e) => changes++;
        Guid oldInfo = manager.CreateMessage(MessageTypeValue.Info, "old");
        Guid error = manager.CreateMessage(MessageTypeValue.Error, "error");
        Guid newInfo = manager.CreateMessage(MessageTypeValue.Info, "new");

        manager.ShowMessage(oldInfo);
        manager.ShowMessage(error);
        manager.ShowMessage(newInfo);
        Assert.Equal("error", manager.TopShownMessage.Message);

        manager.RemoveMessage(error);
        Assert.Equal("new", manager.TopShownMessage.Message);
        Assert.Equal(4, changes);
    }

    [Fact]
    public void ButtonsAreAddedOnlyBeforeTheMessageIsShown()
    {
        LAStatusMessageManager manager = new LAStatusMessageManager(null);
        Guid posted = manager.PostInformationMessage("done");

        manager.AddButton(posted, "Late", null);

        Assert.True(manager.IsMessageShown(posted));
        StatusMessageAction ack = Assert.Single(manager.TopShownMessage.Actions);
        Assert.Equal(Borg_Config.MessagesRo.Labels.SetupStatusAckBtn_LBL, ack.Text);
    }

    [Fact]
    public void UnshownOrUnknownMessagesChangeNothingShown()
    {
        LAStatusMessageManager manager = new LAStatusMessageManager(null);
        int changes = 0;
        manager.ShownMessagesChanged += (s, e) => changes++;
        Guid created = manager.CreateMessage(MessageTypeValue.Error, "never shown");

        manager.RemoveMessage(created);
        manager.ShowMessage(created);

        Assert.Equal(0, changes);
        Assert.Null(manager.TopShownMessage);
        Assert.Equal(MessageTypeValue.Info, manager.MessageType(created));
        Assert.Equal(String.Empty, manager.MessageText(created));
    }

    [Fact]
    public void NativeCallbackAnswersButtonAndProgressBar()
    {
        CnetmStatusCallback* pCallback = Module1.NativeNew<CnetmStatusCallback>();
        Module1.CnetmStatusCallback_SetProgress(pCallback, 40);
        LAStatusMessageManager manager = new LAStatusMessageManager(null);
        Guid id = manager.CreateMessage(MessageTypeValue.Warning, "working");
        manager.AddButton(id, "Stop", new LAStatusCallback(pCallback).InvokeButton);
        manager.AddProgressBar(id, new LAStatusCallback(pCallback).InvokeProgress);
        manager.ShowMessage(id);

        StatusMessage shown = manager.TopShownMessage;
        shown.Actions[0].ActionCallback();

        Assert.Equal(1, Module1.CnetmStatusCallback_GetButtonPresses(pCallback));
        Assert.True(shown.ShowProgressBar);
        Assert.Equal(40, shown.ProgressBarCallback());
    }
}
