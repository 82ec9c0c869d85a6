/*
 * Maps each avatar and each instrument to its sprites and animation clips, and survives scene
 * reloads so those settings persist. The static methods read these tables through the shared
 * instance, so that instance must exist before any of them is called. GetPitchSprites returns
 * still sprites, while SetRunnerHead and SetRunnerBap find the matching entry and pass its clips
 * to OverrideAnimation, which swaps them into an animator.
 */
using UnityEngine;
using System;
/* AvatarControl: keeps avatar settings after main scene reload
 */

public class AvatarControl : StaticBehaviour<AvatarControl>
{
    //VARIABLES
    public AvatarSpriteInfo[] characters;
    public BlastAPhoneSpriteInfo[] instruments;


    //IMPLEMENTED BEHAVIOUR OVERRIDES
    protected override void Awake()
    {
        base.Awake();
        // Without this the object and its tables would be destroyed when the main scene reloads.
        DontDestroyOnLoad(gameObject);
    }

    // Use this for initialization
    protected override void Start()
    {
        base.Start();
    }

    // Update is called once per frame
    protected override void Update()
    {
        base.Update();
    }



    //PUBLIC METHODS
    //Returns sprites of character and instrument
    public static Sprite[] GetPitchSprites(AvatarName aviName, BlastAPhone bap)
    {
        // Slots 0 and 1 hold the character's play and no-play sprites, and slots 2 and 3 hold the
        // instrument's; a slot stays null if no entry matches.
        Sprite[] sprites = new Sprite[4];

        // The first entry with a matching avatar wins, and later duplicates are ignored.
        foreach (var aviSpriteInfo in instance.characters)
        {
            if (aviSpriteInfo.avatar == aviName)
            {
                sprites[0] = aviSpriteInfo.spriteInfo.standPlaySprite;
                sprites[1] = aviSpriteInfo.spriteInfo.standNoPlaySprite;
                break;
            }
        }

        foreach (var bapSpriteInfo in instance.instruments)
        {
            if (bapSpriteInfo.blastAPhone == bap)
            {
                sprites[2] = bapSpriteInfo.spriteInfo.standPlaySprite;
                sprites[3] = bapSpriteInfo.spriteInfo.standNoPlaySprite;
                break;
            }
        }
        return sprites;
    }

    public static void SetRunnerHead(Animator headAnimator, AvatarName aviName)
    {
        foreach (var avi in instance.characters)
        {
            if (avi.avatar == aviName)
            {
                OverrideAnimation(headAnimator, avi.spriteInfo);
                return;
            }
        }

        // This is reached only when no entry matches, and the animator then keeps its current
        // controller.
        DebugExtras.LogWarning("No avi info for " + aviName, null);
    }

    public static void SetRunnerBap(Animator bapAnimator, BlastAPhone bapType)
    {
        foreach (var bap in instance.instruments)
        {
            if (bap.blastAPhone == bapType)
            {
                OverrideAnimation(bapAnimator, bap.spriteInfo);
                return;
            }
        }

        DebugExtras.LogWarning("No animation info for " + bapType, null);
    }

    static void OverrideAnimation(Animator animator, AvatarPartInfo partInfo)
    {
        var runtimeController = animator.runtimeAnimatorController;
        // The new override controller wraps the animator's current controller, so its states and
        // transitions stay and only the clips are replaced.
        AnimatorOverrideController runtimeOverrideController = new AnimatorOverrideController();
        runtimeOverrideController.runtimeAnimatorController = runtimeController;

        var overrides = runtimeOverrideController.clips;

        foreach (var clip in overrides)
        {
            var name = clip.originalClip.name;
            // The checks run in this order, so a clip named, say, "runjump" gets the run clip; a
            // name containing none of the three words keeps its original clip.
            if (name.Contains("run"))
            {
                runtimeOverrideController[name] = partInfo.runAnim;
            }
            else if (name.Contains("jump"))
            {
                runtimeOverrideController[name] = partInfo.jumpAnim;
            }
            else if (name.Contains("land"))
            {
                runtimeOverrideController[name] = partInfo.landAnim;
            }
            else
            {
                DebugExtras.LogWarning("Unknown clip " + name, null);
            }
        }

        // The overrides only take effect once the wrapper is assigned back to the animator.
        animator.runtimeAnimatorController = runtimeOverrideController;

    }
}
