using System.Linq;
using Xunit;

// J22: the lamps' flare.
public class FlareTests
{
    static string[] Flares(params string[] commands)
        => Run.Host(new[] { "set on true", "frames 2" }.Concat(commands).ToArray()).Split("drawn:")
            .Select(d => Run.Lines(d, "mesh \"Cinema Camera flares\"").FirstOrDefault() ?? "none").ToArray();

    [Fact]
    public void ALitLampInSightFlaresWithGlareRaysAndGhostsFadingIn()
    {
        var f = Flares("frames 3", "drawn", "frames 30", "drawn", "set stop 8", "frames 5", "drawn", "set character 0", "frames 5", "drawn");
        // Faint at first, a glare alone; a moment later brighter, with three ghosts, wide open.
        Assert.StartsWith("mesh \"Cinema Camera flares\": 4 vertices, colours (0.19, 0.19, 0.19, 1)", f[1]);
        Assert.StartsWith("mesh \"Cinema Camera flares\": 16 vertices, colours (0.44, 0.44, 0.44, 1)", f[2]);
        // Stopped down to f/8: rays as well; without the lens's character, no ghosts.
        Assert.StartsWith("mesh \"Cinema Camera flares\": 20 vertices", f[3]);
        Assert.StartsWith("mesh \"Cinema Camera flares\": 8 vertices", f[4]);
    }

    [Fact]
    public void NoFlareWithFlaresAtNoughtTheLampOffOrAWallBetween()
    {
        Assert.Equal("none", Flares("set flares 0", "frames 30", "drawn")[1]);
        Assert.Equal("none", Flares("lamp off", "frames 30", "drawn")[1]);
        var f = Flares("block on", "frames 30", "drawn", "block off", "frames 30", "drawn");
        Assert.Equal("none", f[1]);
        Assert.StartsWith("mesh \"Cinema Camera flares\": 16 vertices", f[2]);
    }
}
