/// <summary>
/// TuneRecordData matches file names against these names in declaration order, so single
/// instruments come before the groups and the short DB comes last.
/// </summary>
public enum RecordingPart
{
    NONE,
    Click,
    Drums,
    Percussion,
    Flute,
    Clarinet,
    AltoSax,
    TenorSax,
    Trumpet,
    Trombone,
    Violin,
    Viola,
    Cello,
    Strings,
    DB
}
