/*
 * Checks the two cuts at the start of a move. In the dissolve, a still copy of the last frame
 * fades out over the new picture; in the cut through black, a full-screen black box darkens and
 * then lifts. With cut 0 neither is drawn.
 */
using Xunit;

// J18: cuts between moves.
public class CutTests
{
    /// <summary>
    /// The copy's drawn line up to its colour; the tests append the colour, with its alpha last.
    /// </summary>
    const string Copy = "image \"Cinema Camera: the last of a move\" 1280x720 at 0,0 1280x720 colour ";

    [Fact]
    public void ADissolveFadesTheLastFrameOutAndThroughBlackDarkensThenLifts()
    {
        var screens = Run.Host("set on true", "frames 2", "key T alt", "frames 1", "screen", "frames 20", "screen", "frames 30", "screen",
            "set cut 2", "key T alt", "frames 1", "screen", "frames 20", "screen", "frames 10", "screen", "frames 30",
            "set cut 0", "key T alt", "frames 2", "screen").Split("the game's interface:");
        Assert.Contains(Copy + "(1, 1, 1, 1)", screens[1]);
        // Twenty frames on, the copy's alpha has fallen from 1 to 0.59, and after thirty more the
        // copy is gone.
        Assert.Contains(Copy + "(1, 1, 1, 0.59)", screens[2]);
        Assert.DoesNotContain(Copy, screens[3]);
        // Through black: the copy darkened, then the black lifted off the new picture.
        Assert.Contains("boxes (0, 0, 0, 0.01): 1: [0,0 1280x720]", screens[4]);
        // The black's alpha climbs from 0.01 to 0.96 while the copy still shows, then falls to
        // 0.79 once the copy is gone.
        Assert.Contains("boxes (0, 0, 0, 0.96): 1: [0,0 1280x720]", screens[5]);
        Assert.Contains(Copy, screens[5]);
        Assert.Contains("boxes (0, 0, 0, 0.79): 1: [0,0 1280x720]", screens[6]);
        Assert.DoesNotContain(Copy, screens[6]);
        // With cut 0 no image and no box is drawn at all.
        Assert.DoesNotContain("image", screens[7]);
        Assert.DoesNotContain("boxes", screens[7]);
    }
}
