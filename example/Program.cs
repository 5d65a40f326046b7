// Starts the game: the host builds the scene, then runs the frames on typed commands, one a line,
// from standard input or from the file named on the command line.
using System;
using System.IO;
using UnityEngine;

public static class Program
{
    public static void Main(string[] args)
    {
        TextReader input = args.Length > 0 ? new StreamReader(args[0]) : Console.In;
        bool echo = args.Length > 0 || Console.IsInputRedirected;
        var host = new GameHost();

        string line;
        while ((line = input.ReadLine()) != null)
        {
            if (echo)
                Console.WriteLine("> " + line);
            if (!host.Run(line))
                break;
        }

        if (Engine.QuitRequested)
            Console.WriteLine("The game quit.");
    }
}
