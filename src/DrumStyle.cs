/// <summary>
/// Names are matched against drum track file names, so they keep the files' underscores.
/// </summary>
public enum DrumStyle
{
    NONE,
    Blues_Shuffle,
    Bossa_Nova,
    Country,
    Funk,
    Hip_Hop,
    House,
    Jazz_Swing,
    Rock
}
