using System.Linq;
using System.Text.RegularExpressions;
using Xunit;

// J1: the settings page.
public class PageTests
{
    static int Count(string said, string text) => Regex.Matches(said, Regex.Escape(text)).Count;

    [Fact]
    public void OnePageHoldsEverySetupsSettingsWithTheirDefaultsAndASecondFlightAddsNoneTwice()
    {
        string said = Run.Host("key K alt", "frames 1", "screen", "flight", "frames 1", "screen");
        var screens = said.Split("the game's interface:");
        Assert.Equal(3, screens.Length);
        foreach (var page in screens.Skip(1))
        {
            Assert.Equal(1, Count(page, "<b>Cinema Camera</b>  0.8.0"));
            // Cine.Setup's, with an advanced one marked, and its keys; Luts.Setup's; Bodies.Setup's.
            foreach (var line in new[] { "Cinema camera: off", "Focal length: 50 mm", "Aperture  f /: 2.8", "Camera move: none",
                "Grain at each film speed: 1.00x  (advanced)", "Meter: centre-weighted", "Alt+C: the camera on and off",
                "Recorded as: As seen (Rec.709)", "LUT: None", "LUT strength: 1.00",
                "Camera: Cinema Camera's own", "Frame rate: 24", "White balance: 5600 K", "Focus peaking: off" })
                Assert.Equal(1, Count(page, "\"" + line + "\""));
        }
    }
}
