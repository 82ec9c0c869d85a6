/*
 * Shows the player's chosen head and instrument as UI images, or a placeholder when no player is
 * loaded. OnEnable chooses between the two states each time the object is enabled, and ClearAvatar
 * and SetAvatar switch between them on demand. SetAvatar looks up sprites and pivots in the
 * inspector-filled tables by avatar name and instrument.
 */
using UnityEngine;
using System;
using UnityEngine.UI;

public class AvatarUI : BehaviourBase
{
    public Image headImage;
    public Image instrumentImage;

    public HeadSpriteInfo[] heads;
    public InstrumentSpriteInfo[] instruments;

    public GameObject noAvi;
    public GameObject aviParts;

    #region IMPLEMENTED BEHAVIOUR OVERRIDES
    protected override void Awake()
    {
        base.Awake();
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

    protected override void OnEnable()
    {
        base.OnEnable();
        // noAvi may be left unassigned because it is null-checked, but aviParts is used directly
        // and must be set.
        if (PlayerControl.playerLoaded)
        {
            if (noAvi)
            {
                noAvi.SetActive(false);
            }
            aviParts.SetActive(true);
            SetAvatar(PlayerControl.playerAvi, PlayerControl.playerBap);
        }
        else
        {
            if (noAvi)
            {
                noAvi.SetActive(true);
            }
            aviParts.SetActive(false);
        }
    }
    #endregion

    public void ClearAvatar()
    {
        if (noAvi)
        {
            noAvi.SetActive(true);
        }
        aviParts.SetActive(false);

    }
    public void SetAvatar(AvatarName name, BlastAPhone instrument)
    {
        if (noAvi)
        {
            noAvi.SetActive(false);
        }
        aviParts.SetActive(true);

        // The first matching head wins; if none matches, the image keeps whatever sprite it had
        // before.
        foreach (var head in heads)
        {
            if (head.name == name)
            {
                headImage.sprite = head.spriteInfo.sprite;
                // The image is resized to the sprite's own pixel size, and the stored pivot then
                // sets the point it is positioned and scaled around.
                headImage.SetNativeSize();
                headImage.rectTransform.pivot = head.spriteInfo.pivot;
                break;
            }
        }

        // This loop has no break, so if several entries share an instrument, the last one's sprite
        // is shown.
        foreach (var instrumentInfo in instruments)
        {
            if (instrumentInfo.instrument == instrument)
            {
                instrumentImage.sprite = instrumentInfo.spriteInfo.sprite;
                instrumentImage.SetNativeSize();
                instrumentImage.rectTransform.pivot = instrumentInfo.spriteInfo.pivot;
            }
        }

    }
    [Serializable]
    public struct HeadSpriteInfo
    {
        public AvatarName name;
        public SpriteInfo spriteInfo;
    }
    [Serializable]
    public struct InstrumentSpriteInfo
    {
        public BlastAPhone instrument;
        public SpriteInfo spriteInfo;
    }
    [Serializable]
    public struct SpriteInfo
    {
        public Sprite sprite;
        public Vector2 pivot;
    }

}
