using System;
using System.IO;

namespace Host
{
    /// <summary>
    /// The start: does the engine's part for the game. It loads scene 0, runs frames on the host
    /// clock and reads the player's commands, one a line, from standard input or from the file named
    /// on the command line (see README.md).
    /// </summary>
    public static class Program
    {
        public static int Main(string[] args)
        {
            TextReader input = args.Length > 0 ? new StreamReader(args[0]) : Console.In;
            bool echo = args.Length > 0 || Console.IsInputRedirected;
            var session = new Session(Console.Out);
            session.Execute("wait 1.2");
            session.Execute("show");
            string line;
            while (!session.Quit && (line = input.ReadLine()) != null)
            {
                if (echo && line.Trim().Length > 0) Console.WriteLine("> " + line.Trim());
                session.Execute(line);
            }
            return 0;
        }
    }
}
