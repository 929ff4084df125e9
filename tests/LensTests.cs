using Xunit;

// J2: the camera on and off, and the lens; J4: the lens effect handed the look.
public class LensTests
{
    [Fact]
    public void TheLensSetsTheAngleOfViewAndOffPutsTheGamesBack()
    {
        string said = Run.Host("camera", "set on true", "frames 5", "camera", "set focal 100", "frames 2", "camera",
            "set on false", "frames 2", "camera");
        var cameras = said.Split("camera at ");
        Assert.Contains("angle of view 60.00° (least 5.00°)", cameras[1]);
        Assert.Contains("angle of view 26.99° (least 1.00°)", cameras[2]);
        Assert.Contains("focal 50.00 mm", cameras[2]);
        Assert.Contains("angle of view 13.69°", cameras[3]);
        Assert.Contains("angle of view 60.00° (least 5.00°)", cameras[4]);
    }

    [Fact]
    public void TheGamesZoomTurnsTheFocalRing()
    {
        string said = Run.Host("set on true", "frames 5", "zoom 13.69", "frames 2", "camera", "key K alt", "frames 1", "screen");
        Assert.Contains("angle of view 13.69°", said);
        Assert.Contains("focal 99.97 mm", said);
        Assert.Contains("\"Focal length: 100 mm\"", said);
    }

    [Fact]
    public void TheLookHandedOverCarriesShutterGrainCornersAndBend()
    {
        var cameras = Run.Host("set on true", "frames 5", "camera", "set iso 3200", "set focal 24", "frames 2", "camera",
            "set focal 35", "set stop 4", "frames 2", "camera", "set on false", "frames 1", "camera").Split("camera at ");
        // 1/120 at 60 frames a second: open half of each frame; f/2.8 darkens the corners more than f/4.
        Assert.Contains("open 0.500, grain 0.018, darker 0.106, corners 0.206, fringe 0.300, bend 0.000", cameras[1]);
        // ISO 3200 against the base 800: twice the grain; a 24 mm lens bends.
        Assert.Contains("grain 0.100, darker 0.600", cameras[2]);
        Assert.Contains("bend 0.143", cameras[2]);
        Assert.Contains("corners 0.144, fringe 0.300, bend 0.000", cameras[3]);
        Assert.Contains("lens: nothing given", cameras[4]);
    }
}
