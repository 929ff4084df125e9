// Runs the host as the player does: a game folder of its own (the repository's GameData in it), the commands on
// its standard input, and what it prints.
using System;
using System.Diagnostics;
using System.IO;

static class Run
{
    static readonly string Repository = Find();

    static string Find()
    {
        for (var dir = new DirectoryInfo(AppContext.BaseDirectory); dir != null; dir = dir.Parent)
            if (File.Exists(Path.Combine(dir.FullName, "CineCamera.sln"))) return dir.FullName;
        throw new InvalidOperationException("no repository above " + AppContext.BaseDirectory);
    }

    // A new game folder, holding the mod's GameData.
    public static string Folder()
    {
        string root = Path.Combine(Path.GetTempPath(), "cinecamera-" + Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(root);
        var data = Path.Combine(Repository, "GameData");
        if (Directory.Exists(data)) Directory.CreateSymbolicLink(Path.Combine(root, "GameData"), data);
        return root;
    }

    // The host started in a new game folder, the commands given, and all it printed.
    public static string Host(params string[] commands) => In(Folder(), commands);

    // The same in a given game folder.
    public static string In(string root, params string[] commands)
    {
        var start = new ProcessStartInfo("dotnet", "\"" + Path.Combine(AppContext.BaseDirectory, "example.dll") + "\" --root \"" + root + "\"")
        {
            RedirectStandardInput = true,
            RedirectStandardOutput = true,
            UseShellExecute = false,
        };
        using (var host = Process.Start(start))
        {
            host.StandardInput.Write(string.Join("\n", commands) + "\nquit\n");
            host.StandardInput.Close();
            string said = host.StandardOutput.ReadToEnd();
            host.WaitForExit();
            return said;
        }
    }
}
