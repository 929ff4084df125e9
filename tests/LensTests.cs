using Xunit;

// J2: the camera on and off, and the lens.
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
}
