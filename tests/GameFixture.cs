using System;
using System.IO;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>Starts the game afresh for each test, with its own save folder, as a new process would.</summary>
public abstract class GameTest : IDisposable
{
    protected readonly string dataPath = Path.Combine(Path.GetTempPath(), "game-test-" + Guid.NewGuid().ToString("N"));

    protected GameTest()
    {
        Environment.SetEnvironmentVariable("GAME_DATA_PATH", dataPath);
        Restart();
    }

    /// <summary>Quits and starts the game again on the same saves.</summary>
    protected void Restart()
    {
        Engine.Reset(typeof(PlayerControl).Assembly, typeof(GameHost).Assembly);
        GameHost.Start();
    }

    protected string Screen { get { return GameHost.Show(); } }

    /// <summary>Makes a profile through the setup screens and lands on the main menu.</summary>
    protected void NewProfile(string name, string instrument = "Flute")
    {
        Do("press ProfileSlot", "press NewPlayer", "type NameField " + name, "press " + instrument,
           "press NameOK", "press Zara", "press AvatarOK", "press Drum", "press BuddyOK", "press ConfirmOK");
    }

    protected void Do(params string[] commands)
    {
        foreach (var c in commands) Assert.DoesNotContain("nothing usable", GameHost.Execute(c));
    }

    public void Dispose()
    {
        Assert.Empty(Engine.errors);
        try { Directory.Delete(dataPath, true); } catch (IOException) { }
    }
}
