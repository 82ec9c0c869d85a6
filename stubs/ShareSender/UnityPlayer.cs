// Stand-in for Unity's Android player class com.unity3d.player.UnityPlayer: only its current activity,
// which the share plug-in is handed (reached through the engine's AndroidJavaClass).
public class UnityPlayer
{
    public static readonly UnityPlayer currentActivity = new UnityPlayer();
}
