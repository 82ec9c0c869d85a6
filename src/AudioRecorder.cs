using System.Collections;
using UnityEngine;

/// <summary>
/// Wraps the default microphone, which an empty device name selects.
/// </summary>
public class AudioRecorder : BehaviourBase
{
	public bool	isReadyToRecord
	{
		get;
		private set;
	}

	public bool	isRecording
	{
		get { return Microphone.IsRecording(string.Empty); }
	}

	public AudioClip recording
	{
		get;
		private set;
	}

	// 95 seems to be the magic number no matter which sample rate you are using - when measuring from the start to the end of the waveform.  
	public static float latencyMs = 95; 

	public Coroutine Initialise()
	{
		return StartCoroutine( _Initialise() );
	}

	private IEnumerator _Initialise()
	{
		if ( isReadyToRecord )
		{
			DebugExtras.LogWarning( "Already initialised" );
			yield break;
		}

		int minFreq, maxFreq;
		Microphone.GetDeviceCaps(string.Empty, out minFreq, out maxFreq);
		// GetDeviceCaps reports 0 when the device accepts any rate. In that case 44100 Hz is used.
		sampleRate = (maxFreq == 0) ? 44100 : maxFreq;	// 44,100Hz due to CD music
		
		Microphone.Start( string.Empty, false, 1, sampleRate );
		iPhoneSpeaker.ForceToSpeaker();

		Microphone.End(string.Empty);

		isReadyToRecord = true;
	}

	float recordStart = 0;
	int sampleRate = 0;

	// maxRecordingLength is in seconds
	public void StartRecording( int maxRecordingLength )
	{
		if ( isReadyToRecord == false )
		{
			DebugExtras.LogWarning( "Not initialised yet" );
			return;
		}

		// This destroys the clip from the previous recording, which is the same object
		// StopRecording returned for it.
		if (recording)
		{
			Debug.Log("JDOE: Memory leak fix: StartRecording()");
			Destroy(recording);
		}
		
		recording = Microphone.Start( string.Empty, false, maxRecordingLength, sampleRate );
		iPhoneSpeaker.ForceToSpeaker();
		// StopRecording uses this wall-clock start to cut off the unused tail of the fixed-length
		// buffer.
		recordStart = Time.realtimeSinceStartup;
	}

	public AudioClip StopRecording()
	{
		Microphone.End(string.Empty);

		float length = Time.realtimeSinceStartup - recordStart;
		recording = TrimRecording( recording, length );

		return recording;
	}

	/// <summary>
	/// Returns a new one-channel clip of the samples from the latency offset up to the elapsed
	/// time, and destroys the input clip. At 44100 Hz after 2 s: 88200 samples, 4189 latency
	/// samples skipped, 84011 kept.
	/// </summary>
	private static AudioClip TrimRecording( AudioClip clip, float maxLengthS )
	{
		float length = Mathf.Min( maxLengthS, clip.length ); // this is macro level length
		int micLength = (int) (length * clip.frequency);   // this is micro level length (length is in float)
		int latencySamples = (int) (latencyMs * 0.001f * clip.frequency);  // this the same but not in float

		// Skip the latency cut when it would remove half or more of the clip, which happens for
		// recordings under 190 ms.
		latencySamples = (latencySamples >= micLength / 2) ? 0 : latencySamples; // sanity 
		float[] samples = new float[ micLength - latencySamples ];

		Debug.Log( "Clipping the audio clip from sample " + latencySamples + " to sample " + micLength );

		clip.GetData( samples, latencySamples );

		AudioClip newClip = AudioClip.Create( clip.name + "_clipped", samples.Length, 1, clip.frequency, false, false );
		newClip.SetData( samples, 0 );

		Destroy(clip);

		return newClip;
	}
}
