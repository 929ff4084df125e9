/*
 * Checks the settings page. Each setup's settings appear exactly once with their defaults, even
 * after a second flight. A changed setting survives a new start in the same folder. The panel at
 * the page's foot describes the camera when it is on and asks for it to be switched on when it is
 * off.
 */
using System.Linq;
using System.Text.RegularExpressions;
using Xunit;

// J1: the settings page.
public class PageTests
{
    /// <summary>
    /// The text is escaped because settings hold regex signs such as +, ( and ); the count is of
    /// literal matches.
    /// </summary>
    static int Count(string said, string text) => Regex.Matches(said, Regex.Escape(text)).Count;

    [Fact]
    public void OnePageHoldsEverySetupsSettingsWithTheirDefaultsAndASecondFlightAddsNoneTwice()
    {
        // Each page read from its head, then turned to its foot.
        string said = Run.Host("key K alt", "frames 1", "screen", "wheel 100", "frames 1", "screen", "flight", "wheel -100", "frames 1",
            "screen", "wheel 100", "frames 1", "screen");
        var screens = said.Split("the game's interface:");
        // One piece before the first screen plus four screens: head and foot in the first flight,
        // then head and foot in the second.
        Assert.Equal(5, screens.Length);
        // Head and foot are joined so that each flight's whole page is counted as one.
        foreach (var page in new[] { screens[1] + screens[2], screens[3] + screens[4] })
        {
            // Exactly one title and one of each default per page, so the second flight must not
            // add any setup again.
            Assert.Equal(1, Count(page, "<b>Cinema Camera</b>  0.8.0"));
            // Cine.Setup's, with an advanced one marked, and its keys; Luts.Setup's; Bodies.Setup's.
            foreach (var line in new[] { "Cinema camera: off", "Focal length: 50 mm", "Aperture  f /: 2.8", "Camera move: none",
                "Grain at each film speed: 1.00x  (advanced)", "Meter: centre-weighted", "Alt+C: the camera on and off",
                "Recorded as: As seen (Rec.709)", "LUT: None", "LUT strength: 1.00",
                "Camera: Cinema Camera's own", "Frame rate: 24", "White balance: 5600 K", "Focus peaking: off" })
                Assert.Equal(1, Count(page, "\"" + line + "\""));
        }
    }

    [Fact]
    public void ASettingChangedOnOneStartIsThereOnTheNext()
    {
        string root = Run.Folder();
        // The first start only sets focal 85 and sensor 1; the second start, in the same folder,
        // only opens the page.
        Run.In(root, "set focal 85", "set sensor 1");
        string said = Run.In(root, "key K alt", "frames 1", "screen");
        Assert.Contains("\"Focal length: 85 mm\"", said);
        Assert.Contains("\"Sensor: super 35\"", said);
    }

    // J23: the page's panel.
    [Fact]
    public void ThePanelReadsOutWhatTheCameraDoesAndSaysToSwitchItOnWhenOff()
    {
        var screens = Run.Host("key K alt", "wheel 100", "frames 1", "screen", "set on true", "set move 2", "wheel 100", "frames 2", "screen")
            .Split("the game's interface:");
        // With the camera off, the panel asks for it to be switched on in flight.
        Assert.Contains("Switch the camera on, in flight, to set a path for the craft being flown.", screens[1]);
        // 50 mm over full frame's 24 mm height gives 2·atan(12/50) = 27.0°.
        Assert.Contains("The camera is going round the ship. 50 mm on full frame: 27.0° from top to bottom. In focus at 30.0 m; sharp from", screens[2]);
        Assert.Contains("No path for \"Test Ship\" yet.", screens[2]);
        Assert.Contains("button \"Put a point here\"", screens[2]);
        Assert.DoesNotContain("Switch the camera on", screens[2]);
    }
}
