/*
 * Shows the player's avatar head and instrument, switching each between a playing sprite and an
 * idle sprite when SetPlay is called.
 */
using UnityEngine;

public class BobbleAvatar : BehaviourBase
{
	public SpriteRenderer headSprite;
	public SpriteRenderer instrumentSprite;

	public Sprite instrumentNoPlay;
	public Sprite instrumentPlay;
	public Sprite headNoPlay;
	public Sprite headPlay;
	
	protected override void Awake()
	{
		base.Awake();
	}
	
	protected override void Start()
	{
		base.Start();

		if (PlayerControl.playerLoaded)
		{
			//Get sprites
			Sprite[] pitchSprites = AvatarControl.GetPitchSprites(PlayerControl.playerAvi, PlayerControl.playerBap);

			headPlay = pitchSprites[0];
			headSprite.sprite = headNoPlay = pitchSprites[1];
			instrumentPlay = pitchSprites[2];
			instrumentSprite.sprite = instrumentNoPlay = pitchSprites[3];
		}
	}
	
	protected override void Update()
	{
		base.Update();
	}

	#region helper fucntions

	public void SetPlay(bool isPlaying)
	{
		headSprite.sprite = isPlaying ? headPlay : headNoPlay;
		instrumentSprite.sprite = isPlaying ? instrumentPlay : instrumentNoPlay;
	}

	#endregion
}
