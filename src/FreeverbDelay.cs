using UnityEngine;

/// <summary>
/// Freeverb (C version) ported to C# for Unity.
/// 
/// Original Freeverb Public domain code here:
/// 
/// https://ccrma.stanford.edu/~jos/pasp/Freeverb.html
///
/// Also Freeverb3 versions here:
/// 
/// https://ccrma.stanford.edu/~jos/pasp/Freeverb3_32_bit.html
///
/// </summary>
public class FreeverbDelay : BehaviourBase
{
	/// <summary>
	/// The C arrays are eight convolution (comb) delay lines and the A arrays are four all-pass
	/// lines. Their state persists between calls, so AddReverb and live filtering on one component
	/// share the same tail.
	/// </summary>
	private float[][] buffersC;
	private int[] bufferIndicesC;
	private float[] filterXC;
	private float[] filterYC;

	private float[][] buffersA;
	private int[] bufferIndicesA;
	private float[] filterXA;
	private float[] filterYA;
	private float[] readSampA;

	// note: Unity sliders are doing insane things with their range warnings, thus overriding just to stop the garbage UI
	[Range(0f,1f)]
	public float mix = 0.33f;
	[Range(0f,1f)]
	public float damp = 0.5f;
	[Range(0f,1f)]
	public float roomSize = 0.5f;

	// Original Freeverb tunings (convolution and all pass buffer lengths)
	private int[] tunings =			{ 1116, 1188, 1277, 1356, 1422, 1491, 1557, 1617 };
	private int[] allPassTunings =	{ 556, 441, 341, 225 };


	protected override void Awake()
	{
		base.Awake();

		// With offset 0, buffer lengths equal the tunings. The all-pass loop adds offset to
		// allPassTunings on each of its four passes, while comb lengths get it once.
		int offset = 0;

		// set up arrays for convolution buffers
		buffersC = new float[8][];
		bufferIndicesC = new int[8];
		filterXC = new float[8];
		filterYC = new float[8];

		// allocating buffers of different lengths for each
		for (int tuningIdx = 0; tuningIdx < buffersC.Length; ++tuningIdx)
		{
			buffersC[tuningIdx] = new float[tunings[tuningIdx] + offset];
			bufferIndicesC[tuningIdx] = 0;
			filterXC[tuningIdx] = 0f;
			filterYC[tuningIdx] = 0f;

			for (int idx = 0; idx < tunings[tuningIdx] + offset; ++idx)
			{
				buffersC[tuningIdx][idx] = 0f;
			}
		}

		// set up arrays for all pass buffers
		buffersA = new float[4][];
		bufferIndicesA = new int[4];
		filterXA = new float[4];
		filterYA = new float[4];
		readSampA = new float[4];

		for (int tuningIdx = 0; tuningIdx < buffersA.Length; ++tuningIdx)
		{
			bufferIndicesA[tuningIdx] = 0;
			filterXA[tuningIdx] = 0f;
			filterYA[tuningIdx] = 0f;
			readSampA[tuningIdx] = 0f;

			for (int j = 0; j < allPassTunings.Length; j++)
			{
				allPassTunings[j] = allPassTunings[j] + offset;
			}

			buffersA[tuningIdx] = new float[allPassTunings[tuningIdx]];

			for (int idx = 0; idx < allPassTunings[tuningIdx]; ++idx)
			{
				buffersA[tuningIdx][idx] = 0f;
			}
		}
	}

	/// <summary>
	/// Applies freeverb to an input clip.
	/// </summary>
	/// <param name="toClip">To clip.</param>
	public void AddReverb(AudioClip toClip)
	{
		// GetData fills interleaved frames, so the array is samples times channels.
		float[] data = new float[toClip.samples * toClip.channels]; 
		toClip.GetData(data, 0);

		AddSamples(data, toClip.channels);

		toClip.SetData(data, 0);
	}

	/// <summary>
	/// OnAudioFilter is called when Unity needs to process the next bundle of samples for live audio.
	/// </summary>
	/// <param name="source">Source.</param>
	/// <param name="channels">Channels.</param>
	void OnAudioFilterRead (float[] source, int channels)
	{
		AddSamples(source, channels);
	}
	
	private void AddSamples(float[] source, int channels)
	{
		// exit if mix is zero, avoids unnecessary calc
		if (mix < 0.01) return;

		float dryMix = 1f - mix;
		
		// scaled 0-1 to a much smaller range for actual convolution buffer gain
		float convBufGain = roomSize * 0.28f + 0.7f;
		float damp = this.damp * 0.4f;
		float dampMul = 1.0f - damp;
		
		// Only the first channel of each frame feeds the reverb. The same wet value is added to
		// every channel.
		for (int i = 0; i < source.Length; i += channels)
		{
			float dry = source[i];
			float input = 0.015f * dry; // attenuate input so it doesn't clip (free reverb did this)
			
			#region process all pass buffers

			for (int allPassBufferIdx = 0; allPassBufferIdx < buffersA.Length; ++allPassBufferIdx)
			{
				if (++bufferIndicesA[allPassBufferIdx] == allPassTunings[allPassBufferIdx])
				{
					bufferIndicesA[allPassBufferIdx] = 0;
				}
				
				readSampA[allPassBufferIdx] = buffersA[allPassBufferIdx][bufferIndicesA[allPassBufferIdx]];
			}

			#endregion

			#region process all convolution buffers
			
			for (int cnvBufferIdx = 0; cnvBufferIdx < buffersC.Length; ++cnvBufferIdx)
			{
				if (++bufferIndicesC[cnvBufferIdx] == tunings[cnvBufferIdx])
					bufferIndicesC[cnvBufferIdx] = 0;

				int bufferIdx = bufferIndicesC[cnvBufferIdx];
				float readSample = buffersC[cnvBufferIdx][bufferIdx];
				// One-pole lowpass in the feedback path: damp weights the previous filter state,
				// and dampMul weights the sample read on the previous pass.
				filterXC[cnvBufferIdx] = dampMul * filterYC[cnvBufferIdx] + damp * filterXC[cnvBufferIdx];
				buffersC[cnvBufferIdx][bufferIdx] = input + convBufGain * filterXC[cnvBufferIdx];
				filterYC[cnvBufferIdx] = readSample;
			}
			
			#endregion
			
			float convFilterY67 = filterYC[6] + filterYC[7];
			
			#region calculate output for specific convolution filters
			
			// All eight comb outputs are summed into the last all-pass line. The all-pass stages
			// then run in series 3, 2, 1, 0, each taking the previous filterYA.
			buffersA[3][bufferIndicesA[3]] = 0.5f * filterXA[3] + filterYC[0] + (filterYC[1] + filterYC[2]) + (filterYC[3] + filterYC[4] + (filterYC[5] + convFilterY67));
			filterXA[3] = readSampA[3];
			filterYA[3] = filterXA[3] - (filterYC[0] + filterYC[1] + (filterYC[2] + filterYC[3]) + (filterYC[4] + filterYC[5] + convFilterY67)); 
			
			buffersA[2][bufferIndicesA[2]] = 0.5f * filterXA[2] + filterYA[3];
			filterXA[2] = readSampA[2];
			filterYA[2] = filterXA[2] - filterYA[3];
			
			buffersA[1][bufferIndicesA[1]] = 0.5f * filterXA[1] + filterYA[2];
			filterXA[1] = readSampA[1];
			filterYA[1] = filterXA[1] - filterYA[2];
			
			buffersA[0][bufferIndicesA[0]] = 0.5f * filterXA[0] + filterYA[1];
			filterXA[0] = readSampA[0];
			filterYA[0] = filterXA[0] - filterYA[1];
			
			#endregion
			
			// mixing
			float reverbWet = mix * filterYA[0];
			
			// process output
			for(int c = 0; c < channels; ++c)
			{
				// Dry is scaled by 1 - mix, so the default 0.33 keeps 67% of the input under the
				// wet signal.
				source[i+c] = source[i+c] * dryMix + reverbWet;
			}
		}
	}
}
