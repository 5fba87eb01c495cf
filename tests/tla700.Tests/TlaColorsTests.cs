using System.Drawing;
using Xunit;
using Zalrotor.LogicAnalyzer.TpiNet;

[Collection("NetRoot")]
public class TlaColorsTests
{
    [Fact]
    public void PlugInsGetEachThemeColourAsTheHostHadItAtStart()
    {
        for (int i = 0; i < (int)CapAppColor.Count; i++)
            Module1.CapAppColors_Set((CapAppColor)i, 0x00336600u + (uint)i);
        using (new InProcessHost())
        {
            ITlaColors colors = NetRoot.TlaPlugInSupportObject.ApplicationColors;
            Module1.CapAppColors_Set(CapAppColor.Background, 0x00FFFFFFu);

            Assert.Equal(Color.FromArgb(255, 0x00, 0x66, 0x33), colors.BackgroundColor);
            Color[] all =
            {
                colors.BackgroundColor, colors.AppToolbarColor, colors.AppDockingAreaColor, colors.ChildToolbarColor,
                colors.ChildDockingAreaColor, colors.UnselectedHeaderColor, colors.SelectedHeaderColor,
                colors.ExpandedHeaderColor, colors.UnselectedTabColor, colors.SelectedTabColor,
                colors.HeaderBackgroundColor, colors.HeaderShadowColor, colors.HeaderBorderColor,
                colors.SelectedTextColor, colors.UnselectedTextColor,
            };
            for (int i = 0; i < all.Length; i++)
                Assert.Equal(i, all[i].R);
        }
    }
}
