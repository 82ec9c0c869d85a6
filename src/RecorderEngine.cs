/*
 * Wraps an AudioRecorder for recording and playback. Awake starts a coroutine that waits for the
 * recorder to initialise and logs the result, Record starts a take of trackLength, FinishRecord
 * returns the stopped take, and ShowPlayback loads a clip into the component's audio source.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;

public class RecorderEngine : BehaviourBase
{
    public Text curState;
	public int trackLength;
	public AudioRecorder recorder;


    protected override void Awake()
    {
		base.Awake ();
		StartCoroutine (Initialise());
    }


	protected override void Start ()
	{
		base.Start ();
	}


	protected override void Update ()
	{
		base.Update ();
	}


	IEnumerator Initialise()
	{
		Debug.Log ("initialising recorder...");

		yield return recorder.Initialise();

		if (recorder.isReadyToRecord)
		{
			Debug.Log ("recorder initialised");
		}
		else
		{
			Debug.Log ("recorder initialise failed");
		}
	}

	public AudioClip FinishRecord()
	{
		return recorder.StopRecording ();
	}


	public void ShowPlayback(AudioClip playbackClip)
	{
		if (audio.clip)
		{
			Debug.Log ("XQ: Memory leak fix: ShowPlayback()");
			Object.Destroy (audio.clip);
		}
		audio.clip = playbackClip;
	}

	private void Stop()
	{
		audio.Stop ();
	}


	private void Play()
	{
		if (audio.clip)
		{
			audio.Play ();
		}
	}


public void Record()
{
		if (trackLength > 0)
		{
			// A take already in progress is left running; otherwise playback is stopped and the
			// clip cleared first.
			if (!recorder.isRecording)
			{
				Stop ();
				audio.clip = null;
				recorder.StartRecording(trackLength);
				curState.text = "recording";
			}
		}
		else
		{
			Debug.Log ("trackLength not set in RecorderEngine:75");
		}
	}
}
