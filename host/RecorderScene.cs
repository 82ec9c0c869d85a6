// The host's builder for the "recorder" scene: the objects and inspector values a scene file would hold.
using UnityEngine;
using static Ui;

public static class RecorderScene
{
    public const string Name = "recorder";

    public static void Build()
    {
    }

}
