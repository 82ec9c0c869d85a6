using System;
using UnityEngine;

/// <summary>
/// Stand sprites for the pitch game and run, jump and land clips for the rhythm game.
/// </summary>
[Serializable]
public struct AvatarPartInfo
{
    public Sprite standPlaySprite;
    public Sprite standNoPlaySprite;
    public AnimationClip runAnim;
    public AnimationClip jumpAnim;
    public AnimationClip landAnim;
}

[Serializable]
public struct AvatarSpriteInfo
{
    public AvatarName avatar;
    public AvatarPartInfo spriteInfo;
}

[Serializable]
public struct BlastAPhoneSpriteInfo
{
    public BlastAPhone blastAPhone;
    public AvatarPartInfo spriteInfo;
}
