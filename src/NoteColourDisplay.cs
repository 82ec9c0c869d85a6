/*
 * A UI cell that shows a note colour. It records the colour, shows the note on a stave or as a
 * letter depending on the current pitch level, and sets the bobble sprite from the matching
 * colourSprites entry.
 */
using UnityEngine;
using UnityEngine.UI;

public class NoteColourDisplay : BehaviourBase {

	public Bobble.Colour colour { get; private set; }

	[System.Serializable]
	public struct ColourSprite {
		public Bobble.Colour colour;
		public Sprite bobbleSprite;
		public Sprite fullPipSprite;
	}

	public Image bobbleRenderer;
	public Image playedImage;

	public ColourSprite[] colourSprites;

	public UINoteLetter noteLetter;

	public StaveUI stave;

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

	public void ShowColour( ColourControl.NoteColour colourInfo ) {
		colour = colourInfo.colour;

		if( BobbleMaster.curLevel.showStaves ) {
			stave.gameObject.SetActive( true );
			stave.ShowNote( colourInfo.note );
		} else {
			noteLetter.gameObject.SetActive( true );
			noteLetter.ShowNote( colourInfo.note.value );
		}

		// The first entry with a matching colour wins; with no match, the sprite is left as it was
		// and the assertion fails.
		bool found = false;
		foreach( var cp in colourSprites ) {
			if( cp.colour == colourInfo.colour ) {
				bobbleRenderer.sprite = cp.bobbleSprite;
				found = true;
				break;
			}
		}

		DebugExtras.Assert( found );
	}
}
