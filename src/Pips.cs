/*
 * Shows a filled count across a row of renderers, using materials or sprites for the filled and
 * empty states.
 */
using UnityEngine;

public class Pips : BehaviourBase {

	public Material filledMat, emptyMat;
	public Sprite filledSprite, emptySprite;

	public Renderer[] pips;

	public int curFilled { get; private set; }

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

	public void SetPipColour( Color colour ) {
		// Recolours the two material objects themselves, so every renderer using them changes
		// colour.
		filledMat.color = colour;
		emptyMat.color = colour;
	}

	/// <summary>
	/// Pip i is filled when i &lt; filledPips; e.g. 2 of 5 fills pips 0 and 1. Materials take
	/// priority over sprites, sprite mode casts each pip to SpriteRenderer, and with neither an
	/// empty material nor an empty sprite the empty pips are hidden.
	/// </summary>
	public void SetFilledPips( int filledPips ) {
		curFilled = filledPips;
		for( int i = 0; i < pips.Length; i++ ) {
			if( i < filledPips ) {
				pips[i].enabled = true;

				if( filledMat ) {
					pips[i].material = filledMat;
				} else if( filledSprite ) {
					( (SpriteRenderer)pips[i] ).sprite = filledSprite;
				}
			} else {
				if( emptyMat ) {
					pips[i].material = emptyMat;
				} else if( emptySprite ) {
					( (SpriteRenderer)pips[i] ).sprite = emptySprite;
				} else {
					pips[i].enabled = false;
				}
			}
		}
	}
}
