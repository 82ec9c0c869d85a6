using UnityEngine;

/// <summary>
/// A quick utility for boosting the output volume up. Useful for making quieter stuff louder!
/// Also prevents the volume from exceeding 1.0f which we don't want in case of potential clipping.
/// </summary>
public class BoostFilter : BehaviourBase
{
	[Range(1.0f,2.0f)]
	public float boost = 1.0f;

	/// <summary>
	/// Every sample is scaled and then clamped to [-1, 1], so a boost above 1 hard-limits loud
	/// peaks.
	/// </summary>
	void OnAudioFilterRead (float[] samples, int channels)
	{
	    for ( int i = 0; i < samples.Length; i++ )
	    {
	        samples[i] = Mathf.Clamp( samples[i] * boost, -1.0f, 1.0f );
	    }
	}
}
