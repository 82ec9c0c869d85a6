/*
 * Fills a meter while a colour is held down and raises NoteFilled each time the meter completes.
 * ColourDown and ColourUp track a single held colour. Update grows curFill while the held colour
 * matches the filling colour and drains it otherwise. Only once the meter is empty does the
 * filling colour switch to the held one. The fill level drives either a cutoff on a renderer
 * material or the fill of a UI image.
 */
using UnityEngine;
using System;
using UnityEngine.UI;

public class NoteFiller : BehaviourBase {

	public event Action<Bobble.Colour> NoteFilled;

	public float fillTime = 1f;

	public Renderer previewFiller;
	public Image uiPreviewFiller;

	public Bobble.Colour curFillingColour { get; private set; }
	public Bobble.Colour curDownColour { get; private set; }

	public bool filling { get { return enabled && colourDown; } }

	bool colourDown;
	float curFill;

	protected override void Awake() {
		base.Awake();

		curFillingColour = Bobble.Colour.NONE;

		if( previewFiller ) {
			previewFiller.sortingLayerName = "Gameplay";
		}
	}

	protected override void Start () {
		base.Start();
	}
	
	protected override void Update () {
		base.Update();

		// Holding for fillTime raises NoteFilled and restarts from zero, so a continued hold fires
		// again and again, e.g. every second with fillTime 1.
		if( colourDown && curFillingColour == curDownColour ) {
			curFill += Time.deltaTime;

			if( curFill >= fillTime ) {
				curFill = 0f;
				if( NoteFilled != null ) {
					NoteFilled( curFillingColour );
				}
			}

		} else if( curFill > 0f ) {
			curFill -= Time.deltaTime;
			if( curFill <= 0f ) {
				curFill = 0f;
			}
		} else if( colourDown ) {
			curFillingColour = curDownColour;
			if( previewFiller ) {
				previewFiller.material.color = ColourControl.GetColourInfo( curFillingColour ).colourValue;
			} else {
				uiPreviewFiller.color = ColourControl.GetColourInfo( curFillingColour ).colourValue;
			}
		}

		if( previewFiller ) {
			previewFiller.material.SetFloat( "_Cutoff", 1f - ( curFill / fillTime ) );
		} else {
			uiPreviewFiller.fillAmount = ( curFill / fillTime );
		}
	}

	public void SetFill( float newFill ) {
		curFill = newFill;
	}

	public void ColourDown( Bobble.Colour colour ) {
		// While one colour is down, other colours are ignored until it is released.
		if( !colourDown ) {
			colourDown = true;

			curDownColour = colour;
		}
	}

	public void ColourUp( Bobble.Colour colour ) {
		// Releasing a colour that isn't the held one has no effect.
		if( curDownColour == colour ) {
			colourDown = false;
		}
	}
}
