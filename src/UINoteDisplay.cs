using UnityEngine;

/// <summary>
/// Shows the last detected note letter and fades it out once the detector reports the note has
/// stopped.
/// </summary>
public class UINoteDisplay : BehaviourBase {

	public NoteDetector mic;

	UINoteLetter noteLetter;
	float targetAlpha;
	float curAlpha = 1f;
	// k secs to go from 1 alpha to 0
	public float fadeTime = 0.5f;

	protected override void Awake() {
		base.Awake();

		noteLetter = GetComponent<UINoteLetter>();
	}

	protected override void Start () {
		base.Start();

		mic.NoteDetected += OnNoteDetected;
		mic.NoteUndetected += OnNoteUndetected;
	}

	protected override void Update () {
		base.Update();

		if( Mathf.Abs( curAlpha - targetAlpha ) > 0.01f ) {
			// Moves one full alpha unit per fadeTime seconds, so with fadeTime 0.5 a fade from 1
			// to 0 takes about half a second. The target is 0 or 1, so the clamp lands on it.
			curAlpha = Mathf.Clamp01( curAlpha + Mathf.Sign( targetAlpha - curAlpha ) / fadeTime * Time.deltaTime );
			noteLetter.SetAlpha( curAlpha );
		}
	}

	void OnNoteDetected( OctavedNote note, float centsError ) {
		noteLetter.ShowNote( note.value );
		noteLetter.SetAlpha( 1f );
		// Resetting curAlpha as well cancels any fade in progress so the new note appears at full
		// opacity.
		targetAlpha = curAlpha = 1f;
	}

	void OnNoteUndetected( OctavedNote note ) {
		targetAlpha = 0f;
	}
}
