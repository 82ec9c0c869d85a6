/*
 * Bridges Unity audio to a Java pitch-detection plugin on Android and turns its results into note
 * and volume events. InitDatuner sizes an event buffer from the sample rate and creates the plugin
 * once per rate. SendAudio slices incoming samples into full event buffers, forwards each one and
 * raises the plugin's latency limit as larger inputs arrive. Update polls on a timer slightly
 * faster than buffers fill and decodes each result array into calls on the NoteDetector on the
 * same object.
 */
using System;
using UnityEngine;

public class DaTunerTalker : BehaviourBase
{
	private const double MIN_FREQ_HZ = (36.6);
	private const float INFO_PERIOD_S = 10f;

	/// <summary>
	/// These are field positions in the double array returned by PollResults, numbered 0 to 12.
	/// POLLRESULTS_SIZE is 13, and the remaining-samples count is read past it at index 14.
	/// </summary>
	private const int POLLRESULTS_THRESHOLDS_EVT_IDX = 0;
	private const int POLLRESULTS_SIGNAL_IDX = POLLRESULTS_THRESHOLDS_EVT_IDX + 1;
	private const int POLLRESULTS_THRESHOLD_IDX = POLLRESULTS_SIGNAL_IDX + 1;
	private const int POLLRESULTS_NOISEFLOOR_IDX = POLLRESULTS_THRESHOLD_IDX + 1;
	private const int POLLRESULTS_ISACTIVE_IDX = POLLRESULTS_NOISEFLOOR_IDX + 1;
	private const int POLLRESULTS_NOTESUPDATED_IDX = POLLRESULTS_ISACTIVE_IDX + 1;
	private const int POLLRESULTS_NOTE_IDX = POLLRESULTS_NOTESUPDATED_IDX + 1;
	private const int POLLRESULTS_WEIGHTING_IDX = POLLRESULTS_NOTE_IDX + 1;
	private const int POLLRESULTS_OCTAVE_IDX = POLLRESULTS_WEIGHTING_IDX + 1;
	private const int POLLRESULTS_CENTS_IDX = POLLRESULTS_OCTAVE_IDX + 1;
	private const int POLLRESULTS_FREQHZ_IDX = POLLRESULTS_CENTS_IDX + 1;
	private const int POLLRESULTS_MYKEY_IDX = POLLRESULTS_FREQHZ_IDX + 1;
	private const int POLLRESULTS_PERFECTFREQ_IDX = POLLRESULTS_MYKEY_IDX + 1;
	private const int POLLRESULTS_SIZE = POLLRESULTS_PERFECTFREQ_IDX + 1;

	private const int MAX_LATENCY_BUFFERS = (3);// num buffers of input data latency

	private NoteDetector noteDetector;

	private static int	mInitializedSampleRate = 0;	// 0 if datuner has never been initialized, otherwise the sample rate it was initialized with
	/// <summary>
	/// Holds the remaining-samples count from the previous poll this frame; an unchanged count ends
	/// the polling loop.
	/// </summary>
	int lastSamplesRemaining;
	float[] mAudioBuffer;
	int		mAudioBufferIdx;
	/// <summary>
	/// Samples per plugin event. mAudioBuffer fills to this size, and mAudioBufferIdx, its fill
	/// position, carries across SendAudio calls.
	/// </summary>
	int		mAudioEventSize;

	float	mUpdatePeriodS;
	float	mUpdateCountdownS;

	float	mInfoCountdownS;
	int		mInfoSamplesPassedIn;
	int		mInfoSampleWrites;

	int		mCurrentMaxLatencyMs;
	int		mCurrentMaxLatencyFrames;

	private static AndroidJavaObject galviRixHelper;


	void ASSERT(bool condition, string debugStr)
	{
		if (!condition) DebugExtras.LogWarning("Assertion failed:" + debugStr);
	}


	protected override void Awake()
	{
		base.Awake();

		noteDetector = GetComponent<NoteDetector>();
	}

	#region MonoBehaviour

	protected override void Update()
	{
		base.Update();

		// Reset each frame so a count left over from the previous frame cannot match this frame's
		// first poll.
		lastSamplesRemaining = -2;

		// loop until done polling results
		mUpdateCountdownS -= Time.deltaTime;
		bool loopAgain = (mUpdateCountdownS <= 0f);
		while (loopAgain)
		{
			bool doneResults = PollForResult();
			mUpdateCountdownS += mUpdatePeriodS;
			// Each poll consumes one update period. Example: with a 0.1 s period and a -0.3 s
			// countdown, it polls up to four times (-0.2, -0.1, 0.0, then 0.1 stops), or fewer if
			// the plugin reports nothing left.
			loopAgain &= (mUpdateCountdownS <= 0f);
			loopAgain &= !doneResults;
		}

		// info
		mInfoCountdownS -= Time.deltaTime;
		if (mInfoCountdownS <= 0f)
		{
			mInfoCountdownS = INFO_PERIOD_S;
			float samps = mInfoSamplesPassedIn;
			float send = mInfoSampleWrites;
			mInfoSamplesPassedIn = mInfoSampleWrites = 0;
			float sampsPerSec = samps / INFO_PERIOD_S;
			float sendPerSec = send / INFO_PERIOD_S;
			float buffSize = samps / send;
			Debug.Log("Approx FS = " + sampsPerSec + "Hz" + " Update frequency = " + sendPerSec + "Hz" + " Approx buffer size = " + buffSize + ".");
		}
	}

	#endregion

	public void InitDatuner( int sampleRate )
	{
		int fftSize = 1024;
		int oversampling = 4;
		// Example at 44100 Hz: decimation is 5 and the event size is 1024*5/4 = 1280 samples. That
		// gives about 34.45 events per second, a 29 ms frame period and a 26 ms update period.
		int decimation = sampleRate/8000;
		// Rates below 8000 Hz would give zero, so decimation is clamped to 1.
		decimation = (decimation<1) ? 1 : decimation;

		mAudioEventSize = fftSize * decimation / oversampling;
		mAudioBuffer = new float[mAudioEventSize];
		float framesPerSec = ((float)sampleRate)/mAudioEventSize;

		float framePeriodS = 1f/framesPerSec;
		mUpdatePeriodS = 0.9f*framePeriodS;
		mUpdateCountdownS = mUpdatePeriodS;

		// debug info
		mInfoCountdownS = INFO_PERIOD_S;
		
		int useFftTrigger = 1;
		Debug.Log("DaTuner initializing with decimation of " + decimation + " for resultant FS of " + sampleRate/decimation + ".");
		Debug.Log("Optimum refresh rate will be " + framesPerSec + "Hz");
		
		mCurrentMaxLatencyMs = 0;
		mCurrentMaxLatencyFrames = 0;

		// The plugin is created only when the rate differs from the static one, so another
		// instance at the same rate reuses it. The buffer and timers above are reset on every
		// call.
		if (mInitializedSampleRate != sampleRate)
		{
			Debug.Log("DaTuner initializing for a sample rate of " + sampleRate);
			_Init(sampleRate, fftSize, decimation, oversampling, 550/*averagingMs*/, 39/*hpFiltFreq*/, 50/*averagingMinPercent*/, 50/*selectivityInCents*/, useFftTrigger, 1000/*maxLatencyMs*/);
			mInitializedSampleRate = sampleRate;
		}
		else
		{
			DebugExtras.LogWarning("datuner already initialized");
		}
	}

	private void _Init(int sampleRate, int fftSize, int decimation, int oversampling, int averagingMs, int hpFiltFreq, int averagingMinPercent, int selectivityInCents, int useFftTrigger, int maxLatencyMs)
	{
		galviRixHelper = new AndroidJavaObject("com.galviRix.DaTunerPlugin", new object[] {});

		galviRixHelper.Call("Init", new object[] { this.name, sampleRate, fftSize, decimation, oversampling, averagingMs, hpFiltFreq, averagingMinPercent, selectivityInCents, useFftTrigger, maxLatencyMs});
	}

	public void SetSensitivity(float sensitivityValue)
	{
		Debug.Log("DaTuner sensitivity setting...");
		// The mapping is linear: 0 gives -1 dB and 1 gives -96 dB, so a larger value sets a lower
		// level.
		float sensitivityDB = -sensitivityValue * 95.0f - 1.0f;
		_SetSensitivity(sensitivityDB);
		Debug.Log("set...");
	}

	private void _SetSensitivity(float db)
	{
		galviRixHelper.Call("SetManualDB", new object[] { db});
	}

	public void SetSampleRate(int sampleRate)
	{
		Debug.Log("DaTuner samplerate setting...");
		_SetSampleRate(sampleRate);
		Debug.Log("Set!");
	}

	private void _SetSampleRate(int sampleRate)
	{
		DebugExtras.LogError("NOT IMPLEMENTED SAMPLE RATE SET");
	}

	public void SetMaxLatencyMs(int maxLatencyMs)
	{
		Debug.Log("DaTuner maxLatency setting = " + maxLatencyMs + "ms.");
		_SetMaxLatencyMs(maxLatencyMs);
	}

	private void _SetMaxLatencyMs(int maxLatencyMs)
	{
		galviRixHelper.Call("SetMaxLatencyMs", new object[] { maxLatencyMs});
	}

	public void SendAudio(float[] sampsBuf, int length)
	{
		int srcIdx = 0;
		int samplesToCopy = length;

		// Null or empty input is logged and ignored, as is a call made before InitDatuner
		// allocates the buffer; the counters are left unchanged.
		if ((sampsBuf == null) || (length == 0))
		{
			DebugExtras.LogWarning("sampsBuf is NULL or length size of " + length + " is 0!");
			return;
		}

		if (mAudioEventSize <= 0 || mAudioBuffer == null)
		{
			DebugExtras.LogWarning("mAudioBuffer is NULL or mAudioEvent size of " + mAudioEventSize + " is 0!");
			return;
		}

		mInfoSamplesPassedIn += length;
		mInfoSampleWrites++;

		// chop up audio input into datuner event buffers and send to DaTuner-Java bridge to JNI
		// samsBuf may contains multiple buffers worth of samples
		while (samplesToCopy > 0)
		{
			// Copy at most samples to end of mAudioBuffer (mAudioEventSize - idx)
			int idxSamplesRemaining = mAudioEventSize - mAudioBufferIdx;
			// Example with event size 1280, fill index 1000 and 1024 new samples: 280 are copied
			// and the full buffer is sent. The remaining 744 then start the next buffer and wait
			// there for later calls.
			int copyCount = Math.Min(samplesToCopy, idxSamplesRemaining);
			Array.Copy(sampsBuf, srcIdx, mAudioBuffer, mAudioBufferIdx, copyCount);
			mAudioBufferIdx += copyCount;
			srcIdx += copyCount;
			samplesToCopy -= copyCount;

			// Send off to daTuner when buffer is full
			if (mAudioBufferIdx >= mAudioEventSize)
			{
				ASSERT(mAudioBufferIdx == mAudioEventSize, "mAudioBufferIdx error!");
				_SendAudio(mAudioBuffer, mAudioEventSize);
				mAudioBufferIdx = 0;
			}
		}

		// Have audio latency exceeded our estimated max given updates and buffer sizes?
		if (length * MAX_LATENCY_BUFFERS > mCurrentMaxLatencyFrames)
		{
			// Latency is estimated as three input blocks. Example at 44100 Hz with 1024-sample
			// blocks: 69 ms against an update-based 78 ms, so the 500 ms floor wins. The frame
			// limit becomes 22050, and later 1024-sample blocks skip this branch.
			int latency = length * MAX_LATENCY_BUFFERS; // samples
			int latencyMs = (int)((latency * 1000.0) / mInitializedSampleRate);

			int newMaxLatencyMs = (int)(mUpdatePeriodS * 1000f * MAX_LATENCY_BUFFERS);
			newMaxLatencyMs = Math.Max(latencyMs, newMaxLatencyMs);
			newMaxLatencyMs = Math.Max(500, newMaxLatencyMs); //min

			// update max latency if greater than current
			if (newMaxLatencyMs > mCurrentMaxLatencyMs)
			{
				mCurrentMaxLatencyMs = newMaxLatencyMs;
				mCurrentMaxLatencyFrames = (int)((mCurrentMaxLatencyMs * mInitializedSampleRate) / 1000.0);
				Debug.Log("Setting new DaTuner max latency to " + mCurrentMaxLatencyMs + "ms.");
				SetMaxLatencyMs(mCurrentMaxLatencyMs);
			}
		}
	}

	private void _SendAudio(float[] samples, int sampleCount)
	{
		galviRixHelper.Call("SendAudioDataFloat", new object[] { samples, sampleCount });
	}

	public bool PollForResult()
	{
		return _PollForResult();
	}

	private bool _PollForResult()
	{
		int samplesRemaining = -1;
		AndroidJavaObject javaResults = null;

		try
		{
			javaResults = galviRixHelper.Call<AndroidJavaObject>("PollResults");

			IntPtr rawObject = javaResults.GetRawObject();
			if (rawObject.ToInt32() != 0)
			{
				double[] results = AndroidJNIHelper.ConvertFromJNIArray<double[]>(javaResults.GetRawObject());
				samplesRemaining = (int)results[POLLRESULTS_SIZE + 1];

				// parse results. note: we test for event flag first
				if	(
					(results[POLLRESULTS_NOTESUPDATED_IDX] > 0.0) ||
					(results[POLLRESULTS_THRESHOLDS_EVT_IDX] > 0.0)
					)
				{
					AnalysePollResults(results);
				}
			}

			// break out if no more results
			if (samplesRemaining <= 0 || samplesRemaining == lastSamplesRemaining)
			{
				// Returning true ends the caller's loop, either because nothing is left or because
				// the count has not moved since the last poll.
				return true;
			}
		} 
		finally
		{
			// Runs on every exit, including exceptions, so the Java reference is released and the
			// count is kept for the next comparison.
			if (javaResults != null) javaResults.Dispose();
			lastSamplesRemaining = samplesRemaining;
		}

		return false;
	}

	private void AnalysePollResults(double[] results)
	{
		if	(
			(results[POLLRESULTS_NOTESUPDATED_IDX] > 0.0) && 
			(results[POLLRESULTS_ISACTIVE_IDX] > 0.0) && 
			(results[POLLRESULTS_FREQHZ_IDX] > MIN_FREQ_HZ)
			)
		{
			// semi tone index (0=>A, 1=>Asharp).... need to convert from this index to our internal index
			int semiToneIdx = (int)results[POLLRESULTS_NOTE_IDX];

			// octave
			int octave = (int)results[POLLRESULTS_OCTAVE_IDX];
			// Example: index 3 (C) in plugin octave 4 becomes octave 5 and note index 0. Index 0
			// (A) keeps its octave and becomes note index 9.
			if (semiToneIdx >= 3) octave++; // instruments start on C, octave start on A

			// calibrate semi tone idx to our (old) internal note values
			int noteIndex = semiToneIdx - 3;
			if (noteIndex < 0) noteIndex += 12; // cover negative idx.

			NoteValue note = NoteUtil.GetNoteValueFromSemiTones(noteIndex);
			float cents = (float) results[POLLRESULTS_CENTS_IDX];

			noteDetector.OnNoteDetected(new OctavedNote(octave, note), cents);
		}

		if (results[POLLRESULTS_THRESHOLDS_EVT_IDX] > 0.0)
		{
			// Raised separately from note events, whenever the thresholds flag is set, with the
			// signal level and noise floor.
			noteDetector.OnVolumeEvent((float)results[POLLRESULTS_SIGNAL_IDX], (float)results[POLLRESULTS_NOISEFLOOR_IDX]);
		}
	}
}
