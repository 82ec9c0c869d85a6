/*
 * Turns pitch and volume messages into note events. A string message of the form
 * note[,octave[,cents]] is respelled with sharps or flats to match the current pitch unit, then
 * parsed into an OctavedNote and passed to the typed OnNoteDetected. That overload applies
 * transposition and raises NoteDetected whenever the note changes. Update raises NoteUndetected
 * once no detection has arrived for detectionTimeOut seconds. Volume messages are scaled to 0..1
 * and raised as NoiseDetected.
 */
using UnityEngine;
using System;
using System.Globalization;

public class NoteDetector : BehaviourBase {

	public event Action<OctavedNote,float> NoteDetected;
	public event Action<OctavedNote> NoteUndetected;
	public event Action<float> NoiseDetected;

	/// <summary>
	/// Seconds without a detection before the held note is released.
	/// </summary>
	public float detectionTimeOut = 0.5f;

	/// <summary>
	/// Semitone shift applied to every detected note before comparison and events.
	/// </summary>
	public int curTransposition = 0;

	/// <summary>
	/// The note currently held; NONE when nothing is sounding.
	/// </summary>
	OctavedNote curNote;
	float lastDetection;
	float lastSensitivityAdjust;

	MicCapture micCapture;

	protected override void Awake() {
		base.Awake();

		curNote = new OctavedNote( NoteValue.NONE );
	}
	// Use this for initialization
	protected override void Start () {
		base.Start();

		micCapture = GetComponent<MicCapture>();
		micCapture.enabled = true;
	}
	
	// Update is called once per frame
	protected override void Update () {
		base.Update();

		if( curNote.value != NoteValue.NONE && Time.time - lastDetection > detectionTimeOut ) {
			DebugExtras.Log( "Note timeout" );
			OnNoteUndetected();
		}

		// Holding the up arrow injects a Gs detection every frame.
		if ( Input.GetKey("up") )
		{
			Debug.Log("esto era raro");
			OnNoteDetected ("Gs");
		}
	}

	public void SetSensitivity( float newSensitivity ) {
		newSensitivity = Mathf.Clamp01( newSensitivity );
		// Changes are limited to one per half second; calls in between are dropped, not queued.
		if( Time.time - lastSensitivityAdjust > 0.5f ) {
			lastSensitivityAdjust = Time.time;
			micCapture.SetSensitivity( newSensitivity );
		}
	}

	public void OnNoteDetected( string noteString ) {

		Debug.Log ("Sharps trend?" + CheckPitchLevelsForSharpsOrFlats());

		// Only the note name is respelled; an octave or cents after it stay as they are.
		string[] messageComponents = noteString.Split(',');
		noteString = messageComponents[0];
		// When the unit has no flats, flats are respelled as sharps, e.g. Db becomes Cs; otherwise
		// sharps become flats, e.g. Fs becomes Gb. Other names pass through unchanged.
		if (CheckPitchLevelsForSharpsOrFlats ()) 
		{
			switch (noteString) {
			case "Db":
				noteString = "Cs";
				break;
			case "Eb":
				noteString = "Ds";
				break;
			case "Gb":
				noteString = "Fs";
				break;
			case "Ab":
				noteString = "Gs";
				break;
			case "Bb":
				noteString = "As";
				break;
			}
		} 
		else 
		{
			switch (noteString) {
			case "Cs":
				noteString = "Db";
				break;
			case "Ds":
				noteString = "Eb";
				break;
			case "Fs":
				noteString = "Gb";
				break;
			case "Gs":
				noteString = "Ab";
				break;
			case "As":
				noteString = "Bb";
				break;
			}
		}
		messageComponents[0] = noteString;
		
		OctavedNote note;
		
		// Without an octave field, the note is built from its name alone; the octave and cents
		// fields use int.Parse and invariant-culture float.Parse, which throw on malformed text.
		if( messageComponents.Length == 1 ) {
			note = new OctavedNote( NoteUtil.StringToNoteValue( messageComponents[0] ) );
		} else {
			note = new OctavedNote( int.Parse( messageComponents[1] ), NoteUtil.StringToNoteValue( messageComponents[0] ) );
		}
		
		float centsError = 0f;
		if( messageComponents.Length > 2 ) {
			centsError = float.Parse( messageComponents[2], CultureInfo.InvariantCulture );
		}
		
		OnNoteDetected( note, centsError );
	
	}

	/// <summary>
	/// Returns false as soon as any level's notes or newNotes hold a flat, and true otherwise,
	/// including when the unit has no levels. It reads BobbleMaster.curUnit, so a unit must be
	/// loaded.
	/// </summary>
	public bool CheckPitchLevelsForSharpsOrFlats()
	{
		for (int unitLoop = 0; unitLoop < BobbleMaster.curUnit.pitchLevels.Length; unitLoop++)
		{
			PitchLevel unitLevel = BobbleMaster.curUnit.pitchLevels[unitLoop];

			for (int a = 0; a < unitLevel.notes.Length; a++) 
			{
				if (isAFlatNote(unitLevel.notes[a].value)) return false;
			}

			for (int b = 0; b < unitLevel.newNotes.Length; b++) 
			{
				if (isAFlatNote (unitLevel.newNotes[b].value)) return false;
			}
		}
		return true;
	}

	public bool isAFlatNote(NoteValue note)
	{
		if (note == NoteValue.AFlat || note == NoteValue.BFlat || note == NoteValue.DFlat || note == NoteValue.EFlat || note == NoteValue.GFlat) return true;
		return false;
	}



	public void OnNoteDetected( OctavedNote note, float centsError ) {

		if( curTransposition != 0 ) {
			note = OctavedNote.TransposeBySemitones( note, curTransposition );
			DebugExtras.Log( "Transposed to " + note );
		}

		lastDetection = Time.time;

		// Repeats of the held note only refresh lastDetection. A different real note first
		// releases the held one, so listeners see an undetect before the new detect; a NONE note
		// replaces it and is itself raised through NoteDetected.
		if( note != curNote ) {
			if( note.value != NoteValue.NONE ) {
				OnNoteUndetected();
			}

			curNote = note;

			DebugExtras.Log( "New note received " + note );
			if( NoteDetected != null ) {
				NoteDetected( note, centsError );
			}
		}
	}

	void OnNoteUndetected() {
		DebugExtras.Log( "Note up" );
		// Does nothing when no note is held, so the timeout and repeated calls raise at most one
		// NoteUndetected per note.
		if( curNote.value != NoteValue.NONE ) {
			if( NoteUndetected != null ) {
				NoteUndetected( curNote );
			}
			curNote = new OctavedNote( NoteValue.NONE );
		}
	}

	/// <summary>
	/// Expects "level,floor" with invariant-culture numbers; fewer than two fields throws.
	/// </summary>
	public void OnVolumeEvent( string signalFloorString ) {
		string[] messageComponents = signalFloorString.Split( ',' );

		OnVolumeEvent( float.Parse( messageComponents[0], CultureInfo.InvariantCulture ), float.Parse( messageComponents[1], CultureInfo.InvariantCulture ) );
	}


	/// <summary>
	/// Maps a level of -98 dB to 0 and 0 dB to 1; for example -49 gives 0.5.
	/// </summary>
	public void OnVolumeEvent( float signalLevel, float signalFloor ) {

		// Abs turns levels below -98 dB into positive values; e.g. -147 gives 0.5.
		signalLevel = Mathf.Abs(  ( 98f + signalLevel ) / 98f );
		signalFloor = Mathf.Abs(  ( 98f + signalFloor ) / 98f );

		if( NoiseDetected != null ) {
			NoiseDetected( signalLevel );
		}
	}
}
