/// <summary>
/// Violin, the default instrument, comes first.
/// </summary>
public enum Instrument
{
    Violin,
    Viola,
    Cello,
    DB,
    Flute,
    Clarinet,
    AltoSax,
    TenorSax,
    Trumpet,
    Trombone
}
