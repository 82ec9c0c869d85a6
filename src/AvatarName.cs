/// <summary>
/// Four avatars, each paired with its sprites and clips through AvatarSpriteInfo.
/// </summary>
public enum AvatarName
{
    Ruby,
    Max,
    Zara,
    Leo
}
