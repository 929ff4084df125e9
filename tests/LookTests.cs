/*
 * Checks the grade pass that gives the picture its look. The pass is added after the camera's
 * image effects with its scene copy, sheet, mode and LUT, and removed when nothing is set. A LUT
 * file with too few rows is refused and logged, the tool, zebra and peaking reach the grade, and
 * the page lists twelve LUT choices.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Xunit;

// J31: the LUTs and the picture's look; J1's LUT names.
public class LookTests
{
    /// <summary>
    /// The line for the grade pass, which must be the last buffer in the AfterImageEffects list.
    /// </summary>
    const string Pass = "\"Camera 00\" AfterImageEffects: \"Cinema Camera: the picture's look\"";

    [Fact]
    public void TheGradePassGoesLastAfterTheImageEffectsWithTheLutAndComesOffWithNothingSet()
    {
        var drawn = Run.Host("set on true", "frames 2", "key V alt", "set recorded 1", "set lut ARRI LogC3 to Rec.709", "set lutStrength 0.5",
            "frames 2", "drawn", "set recorded 0", "set lut 0", "frames 1", "drawn").Split("drawn:");
        // The pass must be the last of these lines, and more than one line means other effects
        // come before it.
        var buffers = Run.Lines(drawn[1], "\"Camera 00\" AfterImageEffects");
        Assert.Equal(Pass, buffers.Last());
        Assert.True(buffers.Length > 1);
        // The pass copies the picture to _GradeScene, draws the grade sheet with pass 0 and binds
        // the 5x5x5 table. In _GradeMode the 0.5 matches the strength set and the 5 the table's
        // side, just as the refused LUT below pairs 2 with its 2x2x2 no-LUT table.
        foreach (var line in new[] { "GetTemporaryRT _GradeScene camera's size", "Blit the camera's picture to temporary _GradeScene",
            "DrawMesh \"Cinema Camera: grade sheet\" with \"Cinema Camera: grade\" pass 0", "_GradeMode (1, 1, 0.5, 5)",
            "_GradeLut \"Cinema Camera: LUT ARRI LogC3 to Rec.709\" 5x5x5" })
            Assert.Contains(line, drawn[1]);
        // With recorded 0 and lut 0 nothing is set, so the pass is taken off.
        Assert.DoesNotContain(Pass, drawn[2]);
    }

    [Fact]
    public void ALutWithRowsMissingIsNotBoundAndTheLogSaysWhy()
    {
        string root = Run.Folder();
        string folder = Path.Combine(root, "GameData", "CineCamera", "PluginData");
        // Directory.Delete without recursion succeeds only on an empty folder, so this depends on
        // the run's folder holding an empty GameData. GameData is then rebuilt with only the
        // plugin data.
        Directory.Delete(Path.Combine(root, "GameData"));
        Directory.CreateDirectory(Path.Combine(folder, "LUTs"));
        File.WriteAllText(Path.Combine(folder, "grade.bundle"), "");
        // The header asks for a side of 5, which is 5³ = 125 rows, but only 3 follow.
        File.WriteAllText(Path.Combine(folder, "LUTs", "Short.cube"), "LUT_3D_SIZE 5\n0 0 0\n0.5 0.5 0.5\n1 1 1\n");
        string said = Run.In(root, "set on true", "set lut Short", "frames 2", "drawn");
        Assert.Contains("[Cinema Camera] the LUT Short is not a 3D table it can read (3 of 125 rows)", said);
        // The refused LUT is not bound: _GradeMode reads (0, 0, 1, 2) and the bound table is the
        // 2x2x2 no-LUT one.
        Assert.Contains("_GradeMode (0, 0, 1, 2)", said);
        Assert.Contains("_GradeLut \"Cinema Camera: no LUT\" 2x2x2", said);
    }

    [Fact]
    public void TheToolZebraLevelAndPeakAreSetOnTheGrade()
    {
        var drawn = Run.Host("set on true", "set tool 2", "set zebra 80", "set peaking true", "frames 2", "drawn", "set tool 1", "frames 1", "drawn")
            .Split("drawn:");
        // A zebra level of 80 reaches the grade as 0.8; the tool number is checked as it is drawn.
        Assert.Contains("_GradeTool (4, 0.8, ", drawn[1]);
        Assert.Contains("_GradePeak (1, 0.12, 0.1, 1)", drawn[1]);
        // Changing only the tool leaves the zebra level at 0.8.
        Assert.Contains("_GradeTool (1, 0.8, ", drawn[2]);
    }

    [Fact]
    public void TheElevenLutsAreListedAfterNoneInNameOrder()
    {
        var commands = new List<string> { "key K alt", "wheel 100" };
        // Indices 0 to 11 are tried, twelve in all, each followed by a screen.
        for (int i = 0; i <= 11; i++) commands.AddRange(new[] { "set lut " + i, "frames 1", "screen" });
        // Every screen gives one LUT line; the name between LUT: and the closing quote is kept, in
        // command order.
        var shown = Run.Lines(Run.Host(commands.ToArray()), "text \"LUT: ").Select(l => Run.Part(l, "LUT:", "\" at")).ToArray();
        // Index 0 is None and the eleven tables follow in name order.
        Assert.Equal(new[] { "None", "ARRI LogC3 to Rec.709", "ARRI LogC4 to Rec.709", "Blackmagic Film Gen 5 to Rec.709",
            "Canon Log 2 to Rec.709", "Canon Log 3 to Rec.709", "Fujifilm F-Log to Rec.709", "Fujifilm F-Log2 to Rec.709",
            "Nikon N-Log to Rec.709", "Panasonic V-Log to Rec.709", "RED Log3G10 to Rec.709", "Sony S-Log3 to Rec.709" }, shown);
    }
}
