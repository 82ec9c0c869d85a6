/*
 * UI form of a pip row that shows a filled count on images.
 */
using UnityEngine;
using UnityEngine.UI;

public class PipsUI : BehaviourBase {

	public Sprite filledSprite, emptySprite;

	public Image[] pips;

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

	/// <summary>
	/// Images below filledPips are shown with the filled sprite; the rest get the empty sprite, or
	/// are hidden when there is none, and a negative count empties them all.
	/// </summary>
	public void SetFilledPips( int filledPips ) {
		curFilled = filledPips;
		for( int i = 0; i < pips.Length; i++ ) {
			if( i < filledPips ) {
				pips[i].enabled = true;

				if( filledSprite ) {
					pips[i].sprite = filledSprite;
				}
			} else {
				if( emptySprite ) {
					pips[i].sprite = emptySprite;
				} else {
					pips[i].enabled = false;
				}
			}
		}
	}
}
