/*
 * Checks the path of points put from the page for the flown craft: putting points, taking the last
 * away and clearing. It also checks that the put button greys at twelve points and that the path
 * comes back for the same craft after a new flight and a new start in the same folder.
 */
using System.Linq;
using System.Text.RegularExpressions;
using Xunit;

// J17: the path, put from the page.
public class PathTests
{
    /// <summary>
    /// Keeps only the last line of the output that holds the text.
    /// </summary>
    static string Last(string said, string text) => said.Split('\n').Last(l => l.Contains(text));

    [Fact]
    public void PointsArePutTakenAwayAndClearedAndTheButtonGreysAtTwelve()
    {
        // The first point is put at once at 30 m and 50 mm, and a second after the camera has
        // circled for 30 frames. Then one is taken away, and the path is cleared.
        var commands = new[] { "set on true", "frames 2", "key K alt", "wheel 100", "frames 1", "click Put a point here", "frames 1", "screen",
            "set move 2", "frames 30", "set move 0", "frames 1", "click Put a point here", "frames 1", "screen",
            "click Take the last away", "frames 1", "screen", "click Clear", "frames 1", "wheel 100", "frames 1", "screen" }.ToList();
        // Twelve puts after Clear fill the path.
        for (int i = 0; i < 12; i++) commands.AddRange(new[] { "click Put a point here", "frames 1" });
        commands.Add("screen");
        var screens = Run.Host(commands.ToArray()).Split("the game's interface:");
        Assert.Contains("Point 1 put, 30.0 m from the ship, through 50 mm.", screens[1]);
        Assert.Contains("For \"Test Ship\": 2 points", screens[2]);
        Assert.Contains("The last point is taken away: 1 left.", screens[3]);
        Assert.Contains("For \"Test Ship\": 1 point,", screens[3]);
        Assert.Contains("The path is cleared.", screens[4]);
        Assert.Contains("No path for \"Test Ship\" yet.", screens[4]);
        Assert.Contains("For \"Test Ship\": 12 points", screens[5]);
        // At twelve points the put button is greyed while Clear stays usable.
        Assert.EndsWith("(greyed)", Last(screens[5], "button \"Put a point here\""));
        Assert.DoesNotContain("(greyed)", Last(screens[5], "button \"Clear\""));
    }

    [Fact]
    public void ThePathIsReadBackForTheSameCraftInANewFlightAndANewStart()
    {
        string root = Run.Folder();
        // Two points are put, then a new flight is started and read within the same run.
        string first = Run.In(root, "set on true", "frames 2", "key K alt", "wheel 100", "frames 1", "click Put a point here", "frames 1",
            "click Put a point here", "frames 1", "flight", "frames 2", "screen");
        Assert.Contains("For \"Test Ship\": 2 points", first.Split("the game's interface:")[1]);
        // A new start in the same folder, with no point put, shows the same two points.
        string again = Run.In(root, "frames 2", "key K alt", "wheel 100", "frames 1", "screen");
        Assert.Contains("For \"Test Ship\": 2 points", again);
    }
}
