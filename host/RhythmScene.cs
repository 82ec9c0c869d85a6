// The host's builder for the "rhythm" scene: the objects and inspector values a scene file would hold.
using UnityEngine;
using static Ui;

public static class RhythmScene
{
    public const string Name = "rhythm";

    public static void Build()
    {
    }

    public static string Status() { return ""; }
}
