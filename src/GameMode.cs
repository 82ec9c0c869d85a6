/// <summary>
/// Game modes; Curriculum and Endless change which fields RhythmScene.Status reports.
/// </summary>
public enum GameMode
{
    Curriculum,
    Endless,
    Practice
}
