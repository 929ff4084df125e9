/*
 * Puts the camera inside the cockpit and checks the host's reports: the lens follows the cockpit
 * camera, focus lands on the wall ahead and any camera move is dropped. It also checks that
 * leaving gives the flight camera its lens and angle back.
 */
using Xunit;

// J21: in the cockpit.
public class CockpitTests
{
    [Fact]
    public void InsideTheLensIsTheCockpitsAndTheFocusIsOnTheCabinWall()
    {
        string said = Run.Host("set on true", "set cut 0", "frames 2", "inside on", "set move 2", "frames 120", "camera", "key K alt",
            "wheel 100", "frames 1", "screen", "wheel -100", "frames 1", "screen", "inside off", "frames 5", "camera");
        var lenses = Run.Lines(said, "lens:");
        // The cockpit camera's 70° top to bottom is 17 mm on full frame; its wall mesh stands 0.8 m ahead.
        Assert.Contains("lens: on \"InternalCamera\": focal 17.14 mm", lenses[0]);
        Assert.Contains("focus 0.80 m", lenses[0]);
        // Move 2 was set while inside, yet the page shows no move.
        Assert.Contains("\"Camera move: none\"", said);
        Assert.Contains("In the cockpit: the cockpit's own zoom is the lens", said);
        Assert.Contains("lens: on \"Camera 00\": focal 50.00 mm", lenses[1]);
    }

    [Fact]
    public void OffInsideTheGameGivesTheFlightCameraItsAngleBackOnLeaving()
    {
        string said = Run.Host("set on true", "frames 2", "inside on", "frames 2", "set on false", "frames 2", "inside off", "frames 2", "camera");
        // Switching the camera off while inside and then leaving still puts the 60° angle back.
        Assert.Contains("angle of view 60.00° (least 5.00°)", said);
    }
}
