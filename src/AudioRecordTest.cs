/*
 * Drives a test screen for microphone takes. The init button runs the recorder's setup coroutine.
 * The record button toggles a take that also stops itself after 30 seconds, and each finished take
 * is copied into the clip list with its own play and delete row. With two or more clips, mixing
 * combines the list and plays the result through the audio source. Saving exports whatever clip
 * that source holds to a WAV file.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.UI;
using System.Collections.Generic;
using System.IO;

public class AudioRecordTest : BehaviourBase
{
	public Button init;
	public Button record;
	public Button mix;
	public Button save;
	public Text curState;
	public AudioRecorder recorder;
	public AudioExporter exporter;
	public Transform clipUIRoot;
	public Transform clipUIPrefab;
	private List<AudioClip> clips = new List<AudioClip>();
	#region MonoBehaviour

	protected override void Awake()
	{
		base.Awake();

		init.onClick.AddListener(() => StartCoroutine(Initialise()));
		record.onClick.AddListener(OnRecordButton);
		mix.onClick.AddListener(OnMixButton);
		save.onClick.AddListener(OnSaveButton);
	}

	#endregion

	/// <summary>
	/// The init button is disabled while setup runs and re-enabled on failure, so the user can
	/// retry.
	/// </summary>
	private IEnumerator Initialise()
	{
		init.GetComponentInChildren<Text>().text = "initialising...";
		init.enabled = false;
		
	    yield return recorder.Initialise();

		if ( recorder.isReadyToRecord )
		{
			init.GetComponentInChildren<Text>().text = "ready!";
			record.enabled = true;
			curState.text = "initialised";
		}
		else
		{
			init.GetComponentInChildren<Text>().text = "initialise";
			init.enabled = true;
			curState.text = "record initialise failed";
		}
	}

	public void OnRecordButton()
	{
		if ( ! recorder.isRecording )
		{
			audio.Stop();
			recorder.StartRecording( 30 );
			// The timer matches the 30-second maximum passed to StartRecording. Stopping by hand
			// cancels it, so a take is not finished twice.
			Invoke( "RecordingFinished", 30.0f );
			record.GetComponentInChildren<Text>().text = "stop";
			curState.text = "recording";
		}
		else
		{
			CancelInvoke( "RecordingFinished" );
			RecordingFinished();
		}
	}

	private void RecordingFinished()
	{
		record.GetComponentInChildren<Text>().text = "record";
		// A copy: the recorder destroys its take when the next recording starts.
		AudioClip clip = Instantiate(recorder.StopRecording());
		curState.text = "recorded clip of length: " + clip.length + "s";
		AddClip( clip );
	}

	private void AddClip( AudioClip clip )
	{
		clips.Add( clip );
		// Mixing needs at least two clips, and the delete handler disables it again below that
		// count.
		if ( clips.Count >= 2 )
			mix.enabled = true;
		
		// some debug for visualizing the clips
		Transform newClipButton = (Transform)Instantiate( clipUIPrefab, transform.position, transform.rotation );
		newClipButton.SetParent( clipUIRoot );
		newClipButton.Find("Length").GetComponent<Text>().text = clip.length + "s";
		// Each lambda captures this call's clip and row, so play and delete act only on their own
		// take.
		newClipButton.Find("Play").GetComponent<Button>().onClick.AddListener(
			() => { 
			audio.Stop();
			audio.clip = clip;
			audio.Play();
		});
		newClipButton.Find("Delete").GetComponent<Button>().onClick.AddListener(
			() => {
			Destroy(newClipButton.gameObject);
			clips.Remove(clip);
			if ( clips.Count < 2 ) 
				mix.enabled = false;
		});
	}

	private void OnMixButton()
	{
		curState.text = "MIXING!!!";
		AudioMixer.Mix( clips, (AudioClip mixedClip) => {
			curState.text = "MIXXXXED...playing";
			audio.Stop();
			audio.clip = mixedClip;
			save.enabled = true;

			audio.Play();
		});
	}

	private void OnSaveButton()
	{
		curState.text = "EXPORTING";

		exporter.ExportToWav( audio.clip, (byte[] wavBytes) => {

			curState.text = "WAV MADE...WRITING";

			// FileMode.Create overwrites any earlier mixed.wav.
			using ( FileStream fs = new FileStream( Application.persistentDataPath + "/mixed.wav", FileMode.Create ) )
			{
				fs.Write( wavBytes, 0, wavBytes.Length );
			}

			curState.text = ".wav saved at " + Application.persistentDataPath + "/mixed.wav";
		});
	}
}
