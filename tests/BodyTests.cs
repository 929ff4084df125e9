/*
 * Drives the host through scripted commands with the camera on and the viewfinder up, then reads
 * the text it reports for each screen. The tests check that choosing a camera body brings its own
 * log curve, LUT, exposure index, ND, frame-rate and shutter limits, on-screen words and clickable
 * value lists, and that it remembers a sensor format for each body. They also check the white
 * balance gains and the media and battery readouts. Each test splits the host's output on the
 * interface marker, so piece 0 is what came before the first screen and piece n is the nth screen
 * asked for.
 */
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using Xunit;

// J25 to J30: the real camera bodies.
public class BodyTests
{
    /// <summary>
    /// Every run starts with the camera switched on, two frames to settle and V with alt. The
    /// commands passed in go after these three, so s[1] is the first screen they ask for.
    /// </summary>
    static string[] Screens(params string[] commands)
        => Run.Host(new[] { "set on true", "frames 2", "key V alt" }.Concat(commands).ToArray()).Split("the game's interface:");

    [Fact]
    public void PickingACameraSetsItsCurveLutEiNdRateAndShutterSteps()
    {
        // The page turned to its middle: the shutter down to the frame rate.
        var s = Screens("key K alt", "wheel 14", "set filter 5", "set fps 11", "set shutter 180", "set lutStrength 0.3", "set body 1", "frames 1",
            "screen", "set body 2", "frames 1", "screen", "set body 9", "frames 1", "screen");
        // On body 1 the LUT strength of 0.3 set just before reads 1.00 and the film speed reads
        // 800, so picking a body replaces those values; the frame rate of 120 and the shutter of
        // 180 come through.
        foreach (var line in new[] { "Recorded as: ARRI LogC4", "LUT: ARRI LogC4 to Rec.709", "LUT strength: 1.00", "Film speed  ISO: 800",
            "Grey filter: 4.0 stops", "Frame rate: 120", "Shutter  1 /: 180 s" })
            Assert.Contains("\"" + line + "\"", s[1]);
        // The ALEXA Mini LF goes no faster than 60; a Sony FX9 is set in 1/x steps, nearest by ratio.
        Assert.Contains("\"Frame rate: 60\"", s[2]);
        Assert.Contains("\"Shutter  1 /: 250 s\"", s[3]);
    }

    [Fact]
    public void EachMakersBodyDrawsItsOwnScreenInItsOwnWords()
    {
        // Pairs of body number and the words that body must draw. The bodies are checked in this
        // order, so the ith pair's screen is s[i + 1].
        var words = new[]
        {
            (1, new[] { "EI", "SHTR", "LOOK  ARRI LogC4 to Rec.709" }), (6, new[] { "Shutter", "X-OCN ST", "s709" }),
            (9, new[] { "Base 800", "W:P 5600K", "S-Log3" }), (13, new[] { "ISO", "IRIS", "IPP2 709" }),
            (18, new[] { "FALSE COLOR", "f2.8", "12K 3:2 Open Gate  ·  BRAW 5:1" }), (24, new[] { "A001C001", "C.Log2", "ISO 800" }),
            (30, new[] { "A001C003", "V-709", "ND:CLEAR" }), (33, new[] { "V-LOG  LUT", "MOV", "420/10-L" }),
            (40, new[] { "VIEW ASSIST", "F-Log2", "GF 4K" }), (44, new[] { "WB K5600", "N-Log", "N-RAW" }),
        };
        // Each body gets two frames to draw before its screen is read.
        var s = Screens(words.SelectMany(w => new[] { "set body " + w.Item1, "frames 2", "screen" }).ToArray());
        for (int i = 0; i < words.Length; i++)
            foreach (var word in words[i].Item2)
                Assert.Contains("text \"" + word + "\" at", s[i + 1]);
        // s[2] is body 6's screen: body 1's label SHTR must not carry over to it.
        Assert.DoesNotContain("text \"SHTR\"", s[2]);
    }

    [Fact]
    public void AClickOnAValueListsTheCamerasStepsAndAClickOnOneSetsIt()
    {
        // Clicking the value 800 opens the list of steps and a click on EI 1600 picks one. The
        // list is then reopened from 1600 and closed by a click at 640,200 away from it, and
        // Peaking is clicked. Last, body 5 with filter 2 is clicked on its EXT reading.
        var s = Screens("set body 1", "frames 2", "click 800", "frames 1", "screen", "click EI 1600", "frames 1", "key K alt", "frames 1",
            "screen", "click 1600", "frames 1", "click 640 200", "frames 1", "click PEAKING", "frames 2", "screen", "drawn",
            "set body 5", "set filter 2", "frames 2", "click EXT 0.6", "frames 2", "screen");
        // The opened list for body 1 reaches from EI 160 up to EI 6400.
        Assert.Contains("text \"EI 160\"", s[1]);
        Assert.Contains("text \"EI 6400\"", s[1]);
        Assert.Contains("\"Film speed  ISO: 1600\"", s[2]);
        // Picking a step closes the list.
        Assert.DoesNotContain("text \"EI 160\"", s[2]);
        // A click off the list closes it; Peaking toggles.
        Assert.DoesNotContain("text \"EI 160\"", s[3]);
        // Once Peaking is clicked, the first field of _GradePeak is 1.
        Assert.Contains("_GradePeak (1, ", s[3]);
        // The ALEXA 65 has no ND of its own: the filter reads EXT and opens nothing.
        Assert.Contains("text \"EXT 0.6\"", s[4]);
        Assert.DoesNotContain("text \"Clear\"", s[4]);
    }

    [Fact]
    public void AFormatPickedOnTheScreenSetsTheSensorAndIsKeptForThatCamera()
    {
        // Body 1 starts on the open gate and is switched to 4K 16:9, then body 2 is read and body
        // 1 again, so c[0] to c[3] are the four camera reports in that order.
        string said = Run.Host("set on true", "frames 2", "key V alt", "set body 1", "frames 2", "camera", "click 4.6K 3:2 Open Gate",
            "frames 1", "click 4K 16:9", "frames 2", "camera", "set body 2", "frames 2", "camera", "set body 1", "frames 2", "camera", "screen");
        var c = Run.Lines(said, "camera at");
        // 50 mm on the ALEXA 35's 27.99 mm wide open gate, on a 16:9 screen; then on its 24.88 mm 4K.
        Assert.Contains("angle of view 17.89°", c[0]);
        // The heights are 9/16 of the widths: 27.99 mm gives 15.74 mm and 2·atan(7.87/50) =
        // 17.89°, while 24.88 mm gives 14.00 mm and 2·atan(7.00/50) = 15.93°.
        Assert.Contains("angle of view 15.93°", c[1]);
        // Body 2 has its own format, so the 4K angle must not show there; coming back to body 1
        // restores the 4K picked for it.
        Assert.DoesNotContain("angle of view 15.93°", c[2]);
        Assert.Contains("angle of view 15.93°", c[3]);
        Assert.Contains("text \"4K 16:9\"", said.Split("the game's interface:").Last());
    }

    /// <summary>
    /// Parses the four numbers of the first _GradeBalance line with the invariant culture, so a
    /// comma-decimal locale cannot misread them. TrimEnd drops the closing bracket and any carriage
    /// return.
    /// </summary>
    static float[] Balance(string drawn)
    {
        string line = Run.Lines(drawn, "    _GradeBalance").First();
        string v = line.Substring(line.IndexOf('(') + 1).TrimEnd(')', '\r');
        return v.Split(", ").Select(x => float.Parse(x, CultureInfo.InvariantCulture)).ToArray();
    }

    [Fact]
    public void WhiteBalanceAndTintBecomeGainsThatKeepGreysBrightness()
    {
        // Four drawn lists, split on the drawn marker so drawn[1] is the first: 3200 K, then 5600
        // K with tint 4, tint -4 and tint 0.
        var drawn = Run.Host("set on true", "set peaking true", "set wb 3200", "frames 2", "drawn", "set wb 5600", "set tint 4", "frames 1",
            "drawn", "set tint -4", "frames 1", "drawn", "set tint 0", "frames 1", "drawn").Split("drawn:");
        var warm = Balance(drawn[1]);
        Assert.True(warm[2] > warm[0]);
        // The gains are weighted by Rec.709's luminance coefficients. Their weighted sum stays 1
        // to two places, so a grey keeps its brightness while its colour shifts.
        Assert.Equal(1f, 0.2126f * warm[0] + 0.7152f * warm[1] + 0.0722f * warm[2], 2);
        Assert.Equal(1f, warm[3]);
        // Magenta lowers green, green raises it.
        Assert.True(Balance(drawn[2])[1] < 1f);
        Assert.True(Balance(drawn[3])[1] > 1f);
        // At 5600 K and no tint all three gains are 1 and the fourth field is 0, whereas at 3200 K
        // that field was 1.
        Assert.Equal(new[] { 1f, 1f, 1f, 0f }, Balance(drawn[4]));
    }

    [Fact]
    public void TheScreenShowsTheMinutesTheDriveHoldsAndTheShipsCharge()
    {
        string root = Run.Folder();
        var s = Run.In(root, "set on true", "frames 2", "key V alt", "set body 1", "charge 0.5", "frames 60", "screen").Split("the game's interface:");
        // The free space is read after the run, on the drive that holds the run's folder.
        double free = new DriveInfo(Path.GetPathRoot(root)).AvailableFreeSpace;
        // ARRIRAW at 290 MB/s and 24 frames a second.
        double minutes = free / (290 * 1048576.0) / 60;
        string media = Run.Part(Run.Lines(s[1], "text \"MEDIA ").First(), "MEDIA", "min");
        // 1048576 turns MB into bytes and the division by 60 turns seconds into minutes. A minute
        // either side is allowed, as the free space can change between the host's reading and this
        // one.
        Assert.InRange(int.Parse(media), Math.Floor(minutes) - 1, Math.Floor(minutes) + 1);
        // The charge of 0.5 set before the 60 frames shows on this body's screen as 25.2V.
        Assert.Contains("text \"25.2V\"", s[1]);
    }
}
