/*
 * Displays the name, description and sprite of one powerup colour in a panel, looked up in an
 * inspector-filled table keyed by Bobble.Colour; Hide closes the panel.
 */
using UnityEngine;
using UnityEngine.UI;
using System;

/// <summary>
/// Show the player a preview of the new powerup they have unlocked in a panel that they can exit by pressing the OK button.
/// </summary>
public class PowerupPreview : BehaviourBase
{
    [Serializable]
    public struct PowerupDisplayInfo
    {
        public string name;
        [Multiline]
        public string description;
        public Bobble.Colour colour;
        public Sprite guiSprite;
    }

    public Image bobbleSprite;
    public Text powerupName;
    public Text powerupDesc;
    public PowerupDisplayInfo[] powerupDisplayInfo;

    protected override void Awake()
    {
        base.Awake();
    }

    protected override void Start()
    {
        base.Start();
    }

    protected override void Update()
    {
        base.Update();
    }

    public void ShowPowerup(Bobble.Colour powerupType)
    {
        gameObject.SetActive(true);
        bool foundInfo = false;
        // Linear search, so the first entry with a matching colour wins and a later duplicate
        // colour is never shown. With no match the panel still opens with its previous content and
        // the assert fails.
        foreach (PowerupDisplayInfo curInfo in powerupDisplayInfo)
        {
            if (curInfo.colour == powerupType)
            {
                bobbleSprite.sprite = curInfo.guiSprite;
                powerupName.text = GeomancyUtil.GetDisplayString(curInfo.name);
                foundInfo = true;
                // The description text is optional; the panel works without one assigned.
                if (powerupDesc)
                {
                    powerupDesc.text = GeomancyUtil.GetDisplayString(curInfo.description);
                }
                break;
            }
        }
        DebugExtras.Assert(foundInfo);
    }

    public void Hide()
    {
        gameObject.SetActive(false);
    }
}
