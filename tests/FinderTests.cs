/*
 * Checks what is drawn over the picture. The black bars appear only with the interface hidden. The
 * viewfinder hides the interface and draws its marks, light, timecode, settings and battery until
 * the page is opened. The light meter is read off the camera's own picture, and the game's keys
 * are locked while the modifier is held.
 */
using System.Linq;
using Xunit;

// J6: the bars; J7: the viewfinder; J8: the light meter; J24: the game's keys held.
public class FinderTests
{
    /// <summary>
    /// Piece 0 is the output before the first screen, so screens[1] is the first one asked for.
    /// Each piece starts by saying whether the interface was hidden or shown.
    /// </summary>
    static string[] Screens(params string[] commands) => Run.Host(commands).Split("the game's interface:");

    [Fact]
    public void BarsAreDrawnOnlyWithTheInterfaceHidden()
    {
        var screens = Screens("set on true", "set bars 2", "ui hide", "frames 2", "screen", "ui show", "frames 1", "screen",
            "ui hide", "set bars 0", "frames 1", "screen");
        // 1280 / 2.39 leaves 536 of 720 rows: 92 above and below.
        Assert.Contains("boxes (0, 0, 0, 1): 2: [0,0 1280x92] [0,628 1280x92]", screens[1]);
        // With the interface shown, or with bars set to 0, no black boxes are drawn.
        Assert.DoesNotContain("boxes (0, 0, 0, 1)", screens[2]);
        Assert.DoesNotContain("boxes (0, 0, 0, 1)", screens[3]);
    }

    [Fact]
    public void TheViewfinderPutsTheInterfaceAwayAndF2BringsItBack()
    {
        // Pausing and a charge of 0.5 give the second screen; after that the interface is shown
        // and the page opened for the third.
        var screens = Screens("set on true", "frames 2", "key V alt", "frames 120", "screen", "pause on", "charge 0.5", "frames 31", "screen",
            "ui show", "frames 1", "key K alt", "wheel 30", "frames 1", "screen");
        // V with alt alone has hidden the interface.
        Assert.StartsWith(" hidden", screens[1]);
        // The frame's corner marks, the light, the mission's timecode, the row of settings and the battery.
        Assert.Contains("[20,20 36x2] [20,20 2x36]", screens[1]);
        Assert.Contains("text \"REC\"", screens[1]);
        Assert.Contains("text \"00:00:02:01\"", screens[1]);
        foreach (var setting in new[] { "50 mm", "f/2.8", "1/120", "ISO 100", "AF ship  29.0 m", "100%" })
            Assert.Contains("text \"" + setting + "\"", screens[1]);
        // While paused, the light reads STBY instead of REC, and the 0.5 charge shows as 50%.
        Assert.Contains("text \"STBY\"", screens[2]);
        Assert.Contains("text \"50%\"", screens[2]);
        // Opening the page brings the interface back and turns the viewfinder off, so its REC is
        // gone.
        Assert.StartsWith(" shown", screens[3]);
        Assert.Contains("\"Viewfinder: off\"", screens[3]);
        Assert.DoesNotContain("\"REC\"", screens[3]);
    }

    [Fact]
    public void TheMeterReadsTheCamerasOwnPicture()
    {
        // Readings in turn: a flat grey, the ramp picture, meter 2 (spot) and meter 0.
        var screens = Screens("set on true", "frames 2", "key V alt", "key K alt", "wheel 100", "frames 30", "screen", "picture ramp", "frames 30",
            "screen", "set meter 2", "frames 30", "screen", "set meter 0", "frames 30", "screen");
        // A flat grey of 0.5 is 0.22 of full light: 0.3 of a stop over 0.18's.
        Assert.Contains("The meter reads +0.3: the picture comes out 0.3 stops lighter than a middle grey.", screens[1]);
        Assert.Contains("text \"+0.3\"", screens[1]);
        // On the ramp the default meter reads +0.6, while the spot meter reads +0.3 on the same
        // picture.
        Assert.Contains("The meter reads +0.6:", screens[2]);
        Assert.Contains("The meter (spot) reads +0.3:", screens[3]);
        Assert.Contains("text \"SPOT\"", screens[3]);
        // With meter 0, neither the sentence nor the METER label is drawn.
        Assert.DoesNotContain("The meter", screens[4]);
        Assert.DoesNotContain("text \"METER\"", screens[4]);
    }

    [Fact]
    public void TheGamesKeysAreLockedWhileTheModifierIsHeldWithTheCameraOn()
    {
        // Only lines starting with locks: are kept. There is one for a hold before the camera is
        // on, one for a hold with it on, and one a frame later.
        var locks = Run.Host("hold LeftAlt 2", "camera", "set on true", "frames 2", "hold LeftAlt 2", "camera", "frames 1", "camera")
            .Split('\n').Where(l => l.StartsWith("locks:")).ToArray();
        Assert.Equal("locks: none", locks[0]);
        // With the camera on, holding LeftAlt sets the CinemaCameraKeys lock on SAS, gear groups
        // and camera modes; by the next report the lock is gone.
        Assert.Equal("locks: CinemaCameraKeys (SAS, GROUP_GEARS, CAMERAMODES)", locks[1]);
        Assert.Equal("locks: none", locks[2]);
    }
}
