/*
 * Starts the game host and prints its first view, then passes each console line to
 * GameHost.Execute until input ends or a trimmed line reads "quit", then quits the engine.
 */
using System;

static class Program
{
    static void Main()
    {
        GameHost.Start();
        Console.WriteLine("Game started. Type 'help' for the commands.");
        Console.WriteLine(GameHost.Show());
        string line;
        while ((line = Console.ReadLine()) != null)
        {
            if (line.Trim() == "quit") break;
            Console.WriteLine(GameHost.Execute(line));
        }
        UnityEngine.Engine.Quit();
        Console.WriteLine("Quit.");
    }
}
