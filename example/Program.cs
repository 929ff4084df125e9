// The host: it does the game's part and no more. It names a game folder (--root DIR, else the repository's), starts
// the game with the mod and Keystone loaded, and reads commands from FILE, else standard input, one a line.
using System;
using System.IO;

namespace Host
{
    static class Program
    {
        static int Main(string[] args)
        {
            string root = null, file = null;
            for (int i = 0; i < args.Length; i++)
            {
                if (args[i] == "--root" && i + 1 < args.Length) root = args[++i];
                else file = args[i];
            }
            root = Path.GetFullPath(root ?? Repository() ?? ".");
            var game = new Game(root, Console.Out);
            using (TextReader input = file != null ? File.OpenText(file) : Console.In)
            {
                string line;
                while ((line = input.ReadLine()) != null)
                    if (!game.Do(line)) break;
            }
            return 0;
        }

        // The repository the host was built in, which holds GameData.
        static string Repository()
        {
            foreach (var start in new[] { Directory.GetCurrentDirectory(), AppContext.BaseDirectory })
                for (var dir = new DirectoryInfo(start); dir != null; dir = dir.Parent)
                    if (File.Exists(Path.Combine(dir.FullName, "CineCamera.sln"))) return dir.FullName;
            return null;
        }
    }
}
