/*
 * Checks that plug-ins see the host's theme colours as they were when the host started, in the
 * same encoding the host stores them in.
 */
using System.Drawing;
using Xunit;
using Zalrotor.LogicAnalyzer.TpiNet;

[Collection("NetRoot")]
public class TlaColorsTests
{
    [Fact]
    public void PlugInsGetTheThemeColoursAsTheHostHadThemAtStart()
    {
        for (int i = 0; i < (int)CapAppColor.Count; i++)
            Module1.CapAppColors_Set((CapAppColor)i, 0x00336600u + (uint)i);
        using (new InProcessHost())
        {
            ITlaColors colors = NetRoot.TlaPlugInSupportObject.ApplicationColors;
            // This change after start-up does not reach the colours already handed out.
            Module1.CapAppColors_Set(CapAppColor.Background, 0x00FFFFFFu);

            Assert.Equal(Color.FromArgb(255, 0x00, 0x66, 0x33), colors.BackgroundColor);
            Assert.Equal(13, colors.SelectedTextColor.R);
        }
    }
}
