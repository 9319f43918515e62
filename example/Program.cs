// The start: builds the scene with the NAME=VALUE settings given, runs the frame loop and reads one
// command a line from standard input, printing what the screen shows after each.
using System;
using UnityEngine;

public static class Program
{
    public static void Main(string[] args)
    {
        var scene = Scene.Build(args);
        FrameLoop.RunUntilQuiet(60);
        Console.Write(scene.Screen());
        string line;
        while ((line = Console.ReadLine()) != null && line.Trim() != "quit")
        {
            Console.WriteLine("> " + line);
            Console.Write(scene.Run(line));
        }
    }
}
