using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace PC.Host
{
    /// <summary>
    /// dotnet run --project host -- [script]: commands from the script file or standard input
    /// (the "set" lines it starts with change data before the new game starts); with none, a few
    /// frames and a dump of the scene.
    /// </summary>
    public static class Program
    {
        public static int Main(string[] args)
        {
            var commands = args.Length > 0 ? File.ReadAllLines(args[0]).ToList()
                : Console.IsInputRedirected ? ReadAll(Console.In) : new List<string>();
            var host = GameHost.Build(Console.Out);
            int settings = commands.TakeWhile(command => command.TrimStart().StartsWith("set ")).Count();
            foreach (var command in commands.Take(settings))
            {
                host.Execute(command);
            }
            host.GameManager.StartNewGame();
            commands.RemoveRange(0, settings);
            if (commands.Count == 0)
            {
                commands.Add("frames 10");
                commands.Add("dump UIRoot");
            }
            foreach (var command in commands)
            {
                if (!host.Execute(command))
                {
                    break;
                }
            }
            UnityEngine.EngineLoop.Quit();
            return 0;
        }

        private static List<string> ReadAll(TextReader reader)
        {
            var lines = new List<string>();
            for (var line = reader.ReadLine(); line != null; line = reader.ReadLine())
            {
                lines.Add(line);
            }
            return lines;
        }
    }
}
