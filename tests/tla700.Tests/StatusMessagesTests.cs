/*
 * Checks the status-message manager that the configuration holds for an LA instrument made under
 * an in-process host. Shown messages stack by type first, so an error tops an info, and then by
 * age, newest first. Removing or showing an unknown or unshown ID changes nothing. Native status
 * exports and their callback reach that same manager. Each test opens the host before making the
 * instrument and counts the shown-list change event to see how many times the stack changed.
 */
using System;
using Xunit;
using Zalrotor.LogicAnalyzer.TpiNet;

[Collection("NetRoot")]
public unsafe class StatusMessagesTests
{
    // The status messages of the configuration the host made with a new LA instrument.
    static IStatusMessages Messages() => ((ILAConfig)LAConfig.FromInstrument(LASetupWindowTests.NewInstrument("LA S", false))).StatusMessages;

    [Fact]
    public void ShownMessagesStackByTypeThenNewestFirst()
    {
        using (new InProcessHost())
        {
            IStatusMessages manager = Messages();
            int changes = 0;
            // Each of the three shows and the one removal raises the event once, so it fires four
            // times in all.
            manager.ShownMessagesChanged += (s, e) => changes++;
            Guid oldInfo = manager.CreateMessage(MessageTypeValue.Info, "old");
            Guid error = manager.CreateMessage(MessageTypeValue.Error, "error");
            Guid newInfo = manager.CreateMessage(MessageTypeValue.Info, "new");

            manager.ShowMessage(oldInfo);
            manager.ShowMessage(error);
            manager.ShowMessage(newInfo);
            // The error message is on top even though the newer info was shown after it, because
            // type ranks before age.
            Assert.Equal("error", manager.TopShownMessage.Message);

            manager.RemoveMessage(error);
            // With the error gone, the stack falls back to the info messages, and the newer one
            // wins over "old".
            Assert.Equal("new", manager.TopShownMessage.Message);
            Assert.Equal(4, changes);
        }
    }

    [Fact]
    public void UnshownOrUnknownMessagesChangeNothingShownAndShownOnesTakeNoButtons()
    {
        using (new InProcessHost())
        {
            IStatusMessages manager = Messages();
            int changes = 0;
            manager.ShownMessagesChanged += (s, e) => changes++;
            Guid created = manager.CreateMessage(MessageTypeValue.Error, "never shown");

            // The message was never shown, so removing it raises no event; the later show then
            // finds no message under that ID.
            manager.RemoveMessage(created);
            manager.ShowMessage(created);

            Assert.Equal(0, changes);
            Assert.Null(manager.TopShownMessage);
            // After removal the ID reads back as Info with empty text.
            Assert.Equal(MessageTypeValue.Info, manager.MessageType(created));
            Assert.Equal(String.Empty, manager.MessageText(created));

            Guid posted = manager.PostInformationMessage("done");
            // A posted message is shown at once, so this button is ignored and the message keeps
            // only its acknowledge action.
            manager.AddButton(posted, "Late", null);
            StatusMessageAction ack = Assert.Single(manager.TopShownMessage.Actions);
            Assert.Equal(Borg_Config.MessagesRo.Labels.SetupStatusAckBtn_LBL, ack.Text);
        }
    }

    // The host makes the LA instrument with its configuration; its status-message exports reach
    // the configuration's messages, and the native callback answers the button and progress bar.
    [Fact]
    public void HostExportsReachTheInstrumentsMessagesUntilTheInstrumentIsDeleted()
    {
        using (new InProcessHost())
        {
            CjmInstrument* inst = Module1.NewCjmInstrument("LA 1", Module1.NewCjmClock(0, false, null, new string[0]), Module1.NewProbeSet(1500, -2000, 5000, 10));
            CnetmStatusCallback* pCallback = Module1.NativeNew<CnetmStatusCallback>();
            // The progress set here is what the managed progress-bar callback returns further
            // down.
            Module1.CnetmStatusCallback_SetProgress(pCallback, 40);
            _GUID id = Module1.CnetmStatusMessages_CreateMessage(inst, CnetmStatusMessages.StatusMessageType.StatusMessageWarning, Module1.NativeString("working"));
            Module1.CnetmStatusMessages_AddButton(inst, &id, Module1.NativeString("Stop"), pCallback);
            Module1.CnetmStatusMessages_AddProgressBar(inst, &id, pCallback);
            Module1.CnetmStatusMessages_ShowMessage(inst, &id);

            Assert.Equal(1, Module1.CnetmStatusMessages_IsMessageShown(inst, &id));
            StatusMessage shown = ((ILAConfig)LAConfig.FromInstrument(inst)).StatusMessages.TopShownMessage;
            Assert.Equal("working", shown.Message);
            // Running the managed action calls into the native callback, which counts the press.
            shown.Actions[0].ActionCallback();
            Assert.Equal(1, Module1.CnetmStatusCallback_GetButtonPresses(pCallback));
            Assert.Equal(40, shown.ProgressBarCallback());

            Module1.CjmInstrumentDelete(inst);
            // Once the instrument is deleted, no configuration is found for it, and the export
            // reports the message as no longer shown.
            Assert.Null(LAConfig.FromInstrument(inst));
            Assert.Equal(0, Module1.CnetmStatusMessages_IsMessageShown(inst, &id));
        }
    }
}
