/*
 * Shows a note as a letter sprite plus an optional accidental sprite, both looked up from
 * NoteConfig, and fades the two together.
 */
using UnityEngine;
using UnityEngine.UI;

public class UINoteLetter : BehaviourBase {

	public Image noteSprite;
	public Image accidentalSprite;
	public NoteConfig noteConfig;

	protected override void Awake() {
		base.Awake();
	}

	// Use this for initialization
	protected override void Start () {
		base.Start();
	}
	
	// Update is called once per frame
	protected override void Update () {
		base.Update();
	}

	/// <summary>
	/// Only alpha changes; each image keeps its own colour.
	/// </summary>
	public void SetAlpha( float newAlpha ) {
		Color curColour = noteSprite.color;
		curColour.a = newAlpha;
		noteSprite.color = curColour;

		curColour = accidentalSprite.color;
		curColour.a = newAlpha;
		accidentalSprite.color = curColour;
	}

	public void ShowNote( NoteValue note ) {
		var config = noteConfig.GetNoteValueDisplayInfo( note );

		var sprites = config.letterSprites;

		noteSprite.gameObject.SetActive( true );
		noteSprite.sprite = sprites[0];

		// The first sprite is the letter and a second one, if present, is the accidental;
		// otherwise the accidental image is hidden.
		if( sprites.Length > 1 ) {
			accidentalSprite.sprite = sprites[1];
			accidentalSprite.gameObject.SetActive( true );
		} else {
			accidentalSprite.gameObject.SetActive( false );
		}
	}
}
