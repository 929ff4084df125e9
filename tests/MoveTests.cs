/*
 * Runs each camera move through the host and reads the camera reports it prints: the camera's
 * place relative to the ship, where it looks, its heading and lens, and whether the game's own
 * camera update is on. Cameras starts every run with the camera on and cut 0, so no cut is drawn,
 * and keeps only the camera lines. Place and Aim cut those lines so two reports can be compared.
 * The moves covered are staying, keeping the ship's size, circling, drifting in orbit, flying a
 * path, tracking from afar, the chase, framing with another object, riding on a part, and the hand
 * and roar shake.
 */
using System.Collections.Generic;
using System.Linq;
using Xunit;

// J9 to J16, J19 and J20: the camera's moves.
public class MoveTests
{
    static string[] Cameras(params string[] commands) => Run.Lines(Run.Host(new[] { "set on true", "set cut 0", "frames 2" }.Concat(commands).ToArray()), "camera at");
    /// <summary>
    /// Place keeps what a report says between at and from; Aim keeps what it says between looking
    /// and ; angle.
    /// </summary>
    static string Place(string camera) => Run.Part(camera, "at", "from");
    static string Aim(string camera) => Run.Part(camera, "looking", "; angle");

    [Fact]
    public void StayingLeavesTheCameraOverTheGroundTurningToFollowAndGivesItBack()
    {
        // The ship climbs at 100 m/s while the camera stays; the second T gives the camera back.
        var c = Cameras("ship velocity 0 100 0", "key T alt", "frames 30", "camera", "frames 30", "camera", "key T alt", "frames 1", "camera");
        // Only the first bracketed group of the place is compared. It does not move while the ship
        // climbs, yet the aim turns to follow.
        Assert.Equal(Place(c[0]).Split("), (")[0], Place(c[1]).Split("), (")[0]);
        Assert.NotEqual(Aim(c[0]), Aim(c[1]));
        // Given back, the camera sits 30.0 m off the ship as at the start, and the game's own
        // update runs again.
        Assert.Contains("-29.85) from the ship, 30.0 m off", c[2]);
        Assert.EndsWith("the game's own update on", c[2]);
    }

    [Fact]
    public void KeepingTheShipsSizeDrawsTheLensOutTo2400mmAndEndsPast250km()
    {
        // The ship speeds up to 200 m/s while the camera stays, then to 5000 m/s. The lens is read
        // 600 and then 3100 frames after that.
        string said = Run.Host("set on true", "set cut 0", "frames 2", "key T alt", "ship velocity 0 200 0", "frames 60", "key K alt", "wheel 100",
            "frames 1", "screen", "camera", "ship velocity 0 5000 0", "frames 600", "camera", "frames 2500", "camera", "wheel -100", "frames 1", "screen");
        Assert.Contains("The camera is staying where it was left, 206 m from the ship, its lens drawn out to follow.", said);
        var c = Run.Lines(said, "lens:");
        // At 5000 m/s the lens reaches its 2400 mm limit. Past 250 km the move ends, the lens is
        // back at 50 mm and the page shows no move.
        Assert.Contains("focal 2400.00 mm", c[1]);
        Assert.Contains("focal 50.00 mm", c[2]);
        Assert.Contains("\"Camera move: none\"", said.Split("camera at").Last());
    }

    [Fact]
    public void CirclingTurnsTheGamesHeadingAtSoManyDegreesASecond()
    {
        // In the first 60 frames the heading turns 6.0°. With round -30 the next 60 frames take it
        // from 6.0° to -24.0°, a turn of -30°, so 60 frames are one second here.
        var c = Cameras("set move 2", "frames 60", "camera", "set round -30", "frames 60", "camera");
        Assert.Contains("heading 6.0°", c[0]);
        Assert.Contains("heading -24.0°", c[1]);
    }

    [Fact]
    public void DriftingInOrbitGoesOnAtTheShipsSpeedAndABurnLeavesItBehind()
    {
        // The ship is put in orbit before the move starts and then stopped dead, so the camera
        // keeps the speed the ship had.
        string said = Run.Host("set on true", "set cut 0", "frames 2", "ship orbit", "frames 2", "key T alt", "frames 60", "camera",
            "ship velocity 0 0 0", "frames 60", "camera", "key K alt", "wheel 100", "frames 1", "screen");
        var c = Run.Lines(said, "camera at");
        Assert.Contains("from the ship, 30.0 m off", c[0]);
        // While drifting in orbit, the camera is out of the game's hands.
        Assert.Contains("the game's own update off", c[0]);
        // A second after the stop, the 30 m gap has become 2246.3 m, which the page reads as 2.3
        // km.
        Assert.Contains("from the ship, 2246.3 m off", c[1]);
        Assert.Contains("The camera is drifting where it was left, at the speed the ship had then, 2.3 km from the ship", said);
    }

    [Fact]
    public void FlyingThePathGoesThroughItsPointsAndItsLensesAndLeavesTheLastLensSet()
    {
        // The first G with alt, with no points yet, gives the refusal. Then a point is put at 50
        // mm, the camera circles, and a point is put at 100 mm. Focal 35 and span 2 are set before
        // Fly it.
        string said = Run.Host("set on true", "set cut 0", "frames 2", "key G alt", "frames 1", "key K alt", "wheel 100", "frames 1", "screen",
            "click Put a point here", "frames 1", "set focal 100", "set move 2", "frames 60", "set move 0", "frames 1",
            "click Put a point here", "frames 1", "set focal 35", "set span 2", "click Fly it", "frames 2", "camera", "frames 59",
            "camera", "frames 80", "camera", "click Stop", "frames 2", "wheel -100", "frames 1", "screen");
        Assert.Contains("There is no path to fly yet: put a point or two first.", said);
        var lenses = Run.Lines(said, "lens:");
        Assert.Contains("focal 50.0", lenses[0]);
        // Halfway the lens is 70.71 mm, which is √(50 × 100): the geometric mean of the two
        // points' lenses, not the straight average of 75 mm.
        Assert.Contains("focal 70.71 mm", lenses[1]);
        Assert.Contains("focal 100.00 mm", lenses[2]);
        // After Stop the page shows the last point's 100 mm, not the 35 set before flying.
        Assert.Contains("\"Focal length: 100 mm\"", said.Split("click").Last());
    }

    [Fact]
    public void TrackingFromAfarStandsOnTheGroundToTheSunsSideWithTheShipAThirdOfThePicture()
    {
        string said = Run.Host("set on true", "set cut 0", "set trackfar 0.5", "frames 2", "set move 5", "frames 180", "camera", "key K alt",
            "wheel 100", "frames 1", "screen");
        // The sun is to the north (+z) of the pad; a 7.6 m ship at 500 m fills a third of 2.6° through 526 mm.
        Assert.Contains("(0.00, 13.40, 499.87) from the ship, 500.0 m off", said);
        Assert.Contains("focal 526.26 mm", said);
        Assert.Contains("The camera is tracking from afar, on the ground 500 m from the ship, its lens at 526 mm.", said);
    }

    [Fact]
    public void TheChaseComesBackToItsStationAfterASpeedingUpAndIsPutOnItPast400m()
    {
        // The ship gains 2 m/s each frame for 30 frames, reaching 60 m/s, between the first and
        // second reports; the third report comes 600 frames later.
        var commands = new List<string> { "set move 6", "frames 60", "camera" };
        for (int i = 1; i <= 30; i++) commands.AddRange(new[] { "ship velocity 0 " + 2 * i + " 0", "frames 1" });
        commands.AddRange(new[] { "camera", "frames 600", "camera" });
        // A second run switches from tracking to the chase and sends the ship sideways at 20 m/s;
        // its one report is appended as c[3].
        var c = Cameras(commands.ToArray()).Concat(Cameras("set move 5", "frames 30", "set move 6", "frames 2", "ship velocity 20 0 0",
            "frames 2", "camera")).ToArray();
        // Before, during and after the speeding up: the camera starts 2.99 above the ship, drops
        // to -2.82 while the ship pulls ahead, and is back at 2.99.
        Assert.Contains("(0.00, 2.99, -29.85) from the ship", c[0]);
        Assert.Contains("(0.00, -2.82, -29.85) from the ship", c[1]);
        Assert.Contains("(0.00, 2.99, -29.85) from the ship", c[2]);
        // The station 4 km off swung round with the ship's way: the camera put straight onto it.
        Assert.Contains("(0.28, 3999.86, -0.00) from the ship", c[3]);
    }

    [Fact]
    public void TheShipIsFramedWithItsTargetElseTheNearestCraftElseThePadElseNothing()
    {
        // The screens, in order: with target Home; with no target; after the ship leaves at 3000
        // m/s; in orbit with move 7 started again; and the page with no move.
        string said = Run.Host("set on true", "set cut 0", "frames 2", "key K alt", "wheel 100", "target Home", "set move 7", "frames 2", "screen",
            "target none", "frames 2", "screen", "ship velocity 0 3000 0", "frames 60", "screen", "set move 0", "ship orbit", "frames 2",
            "set move 7", "frames 2", "screen", "wheel -100", "frames 1", "screen");
        var screens = said.Split("the game's interface:");
        Assert.Contains("The camera has the ship and Home in the picture", screens[1]);
        Assert.Contains("The camera has the ship and Second Craft in the picture", screens[2]);
        Assert.Contains("The camera has the ship and the launch pad in the picture", screens[3]);
        Assert.Contains("There is nothing to frame with the ship", screens[4]);
        Assert.Contains("\"Camera move: none\"", screens[5]);
    }

    [Fact]
    public void OnTheShipTheCameraGoesWithItsPartUntilThePartIsGone()
    {
        // Move 8 rides on the ship with the viewfinder up, and then the lamp part is lost. Last,
        // the ship flies off at 100 m/s from a staying camera, which is then switched to move 8.
        string said = Run.Host("set on true", "set cut 0", "frames 2", "key V alt", "set move 8", "frames 2", "ship velocity 0 10 0",
            "frames 60", "camera", "screen", "lose lamp", "frames 1", "screen", "ship velocity 0 0 0", "set move 0", "frames 5",
            "key T alt", "ship velocity 0 100 0", "frames 60", "set move 8", "frames 1", "screen");
        // Fixed to the part, out of the game's hands: the game's own camera would keep the same place.
        string camera = Run.Lines(said, "camera at")[0];
        Assert.Contains("(0.00, 2.99, -29.85) from the ship", camera);
        // Though the camera moves with the part, the game's own update is off.
        Assert.EndsWith("the game's own update off", camera);
        Assert.Contains("text \"ON THE SHIP\"", said);
        var screens = said.Split("the game's interface:");
        Assert.Contains("text \"ITS PART IS GONE\"", screens[2]);
        // Switching to move 8 far from the ship shows TOO FAR.
        Assert.Contains("text \"TOO FAR\"", screens[3]);
    }

    [Fact]
    public void TheHandsSwayAMoveAndTheRoarShakesItOnceItsSoundHasCome()
    {
        // With no sway and no roar, two reports 5 frames apart look the same way.
        var still = Cameras("key T alt", "frames 10", "camera", "frames 5", "camera");
        Assert.Equal(Aim(still[0]), Aim(still[1]));
        // With shaky 1 the aim differs 30 frames later.
        var held = Cameras("set shaky 1", "key T alt", "frames 10", "camera", "frames 30", "camera");
        Assert.NotEqual(Aim(held[0]), Aim(held[1]));
        // 500 m off, the roar takes 1.5 s to come.
        var roar = Cameras("set trackfar 0.5", "set move 5", "frames 180", "engine 100000", "frames 60", "camera", "frames 1", "camera",
            "frames 60", "camera", "frames 1", "camera");
        // A second after the engine starts, before the roar arrives at 1.5 s, two frames in a row
        // share their aim; a second later they differ.
        Assert.Equal(Aim(roar[0]), Aim(roar[1]));
        Assert.NotEqual(Aim(roar[2]), Aim(roar[3]));
    }
}
