using System;
using UnityEngine;

// Starts the game as the engine would and plays the player's part from typed commands, one a line.
public static class Program
{
    public static void Main(string[] args)
    {
        Host.Boot(args.Length > 1 && args[0] == "--prefs" ? args[1] : "playerprefs");
        Console.WriteLine("ready; type help for the commands");
        string line;
        while ((line = Console.ReadLine()) != null && line.Trim() != "quit")
        {
            try { Host.Execute(line); }
            catch (Exception e) { Console.WriteLine("error: " + (e.InnerException ?? e).Message); }
        }
    }
}
