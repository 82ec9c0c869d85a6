/// <summary>
/// Three clefs, numbered from zero in declared order: Treble, Bass, Alto.
/// </summary>
public enum Clef
{
    Treble,
    Bass,
    Alto
}
