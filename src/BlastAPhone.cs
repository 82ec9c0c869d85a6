/// <summary>
/// Four instruments, each paired with its sprites and clips through BlastAPhoneSpriteInfo.
/// </summary>
public enum BlastAPhone
{
    Horn,
    Drum,
    Pipes,
    Bells
}
