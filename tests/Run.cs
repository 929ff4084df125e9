// Runs the host as the player does: a game folder of its own (the repository's GameData in it), the commands on
// its standard input, and what it prints. The game folders are removed when done with.
using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.IO;
using System.Linq;

static class Run
{
    static readonly string Repository = Find();
    static readonly ConcurrentBag<string> Made = new ConcurrentBag<string>();

    // Those a test kept for runs of its own, when the tests end.
    static Run() => AppDomain.CurrentDomain.ProcessExit += (sender, e) => { foreach (var root in Made) Remove(root); };

    static void Remove(string root)
    {
        if (Directory.Exists(root)) Directory.Delete(root, true);
    }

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
        Made.Add(root);
        return root;
    }

    // The host started in a new game folder, the commands given, and all it printed; the folder removed after.
    public static string Host(params string[] commands)
    {
        string root = Folder();
        try { return In(root, commands); }
        finally { Remove(root); }
    }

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

    // The lines of what the host printed that start so.
    public static string[] Lines(string said, string start) => said.Split('\n').Where(l => l.StartsWith(start)).ToArray();

    // The text of a camera line between two words: "at" to "from" is its place, "looking" to "angle" its aim.
    public static string Part(string line, string from, string to)
    {
        int a = line.IndexOf(from + " ") + from.Length + 1;
        return line.Substring(a, line.IndexOf(to, a) - a);
    }
}
