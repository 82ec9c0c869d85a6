/// <summary>
/// The two game types, Pitch and Rhythm, numbered 0 and 1.
/// </summary>
public enum GameType
{
    Pitch,
    Rhythm
}
