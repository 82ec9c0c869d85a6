/// <summary>
/// NoteUtil.EquivNoteValues treats adjacent values as the same note, so each enharmonic pair is
/// numbered one apart and every other value is at least two from its neighbours. NONE is 0, the
/// default.
/// </summary>
public enum NoteValue
{
    NONE = 0,
    C = 2,
    CSharp = 4,
    DFlat = 5,
    D = 7,
    DSharp = 9,
    EFlat = 10,
    E = 12,
    F = 14,
    FSharp = 16,
    GFlat = 17,
    G = 19,
    GSharp = 21,
    AFlat = 22,
    A = 24,
    ASharp = 26,
    BFlat = 27,
    B = 29
}
