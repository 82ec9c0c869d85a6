// The host's builder for the "bobble" scene: the objects and inspector values a scene file would hold.
using UnityEngine;
using static Ui;

public static class BobbleScene
{
    public const string Name = "bobble";

    public static void Build()
    {
    }

    public static string Status() { return ""; }
}
