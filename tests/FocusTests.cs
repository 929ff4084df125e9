using Xunit;

// J3: the focus.
public class FocusTests
{
    [Fact]
    public void TheFocusFollowsTheShipTheMiddleOrTheHand()
    {
        var cameras = Run.Host("block on", "set on true", "frames 120", "camera", "set focus 1", "frames 90", "camera",
            "set focus 0", "hold PageUp 30 alt", "key K alt", "frames 1", "screen").Split("camera at ");
        // A wall halfway to the ship: the ship is still followed at its centre of mass, 30 m off; the middle is the wall.
        Assert.Contains("focus 30.00 m", cameras[1]);
        Assert.Contains("focus 11.98 m", cameras[2]);
        // Turned by hand: from the distance the focus was at, further.
        Assert.Contains("\"Focus on: by hand\"", cameras[2]);
        Assert.Contains("\"Distance: 20.8 m\"", cameras[2]);
    }

    [Fact]
    public void TheDepthOfFieldAt50mmF28FocusedAt10m()
    {
        string said = Run.Host("set focus 2", "set hand 10", "set rack 0", "set pull 20", "set on true", "frames 200",
            "key K alt", "wheel 100", "frames 1", "screen");
        Assert.Contains("In focus at 10.0 m; sharp from 7.5 m to 15.0 m.", said);
    }

    [Fact]
    public void AChangeOfWhatTheFocusIsOnIsPulledInDioptresOverTheRack()
    {
        var cameras = Run.Host("set on true", "set hand 10", "frames 120", "set focus 2", "frames 36", "camera", "frames 40", "camera")
            .Split("camera at ");
        // Halfway through 1.2 s, halfway from 1/29 to 1/10 of a metre.
        Assert.Contains("focus 14.87 m", cameras[1]);
        Assert.Contains("focus 10.00 m", cameras[2]);
    }
}
