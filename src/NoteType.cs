/// <summary>
/// Note lengths ordered from longest to shortest, whole down to eighth.
/// </summary>
public enum NoteType
{
    Whole,
    DottedHalf,
    Half,
    DottedQuarter,
    Quarter,
    Eighth
}
