/*
 * Mixes several clips into one new clip. It finds the lowest source rate, resamples faster clips
 * down to it, adds each clip's samples scaled by its weight, scales the sum back into range only
 * if it peaks above 1, and hands the result to the callback. All of this runs synchronously on the
 * calling thread before the callback is invoked.
 */
using System.Collections.Generic;
using UnityEngine;

public static class AudioMixer
{
    public static bool isMixing { get; private set; }
    
    public static void Mix(IEnumerable<AudioClip> clips, System.Action<AudioClip> mixCompleteCallback)
    {
        // Each clip gets weight 1; listing the same clip twice makes Dictionary.Add throw
        // ArgumentException.
        Dictionary<AudioClip, float> clipsDict = new Dictionary<AudioClip, float>();
        foreach (AudioClip clip in clips)
            clipsDict.Add(clip, 1f);

        Mix(clipsDict, mixCompleteCallback);
    }

    public static void Mix(IDictionary<AudioClip, float> clips, System.Action<AudioClip> mixCompleteCallback)
    {
        float time = Time.realtimeSinceStartup;

        // Starting at 1, this minimum can never rise above 1, so the mix is mono and reads only
        // the first channel of each source.
        int minChannels = 1;
        // The lowest source rate: every faster clip is resampled down to it.
        int minFrequency = int.MaxValue;

        foreach (AudioClip clip in clips.Keys)
        {
            minChannels = Mathf.Min(clip.channels, minChannels);
            minFrequency = Mathf.Min(clip.frequency, minFrequency);
        }

        List<float> destSamples = new List<float>();
        foreach (KeyValuePair<AudioClip, float> kvp in clips)
        {
            AudioClip src = kvp.Key;
            // Negative weights are clamped to 0, which silences that clip in the mix.
            float volume = Mathf.Max(kvp.Value, 0f);

            int samples;
            float[] srcSamples;

            if (src.frequency > minFrequency)
            {
                DebugExtras.Log("Resampling from " + src.frequency + " to " + minFrequency);
                WdlResampler resampler = new WdlResampler();

                resampler.SetMode(true, 2, false, 64, 32);
                resampler.SetFilterParms(0.6930f, 0.707f);
                resampler.SetFeedMode(false);

                resampler.SetRates(src.frequency, minFrequency);

                // Output length scales with the rate ratio, e.g. 88200 samples at 44100 Hz
                // resampled to 22050 Hz gives 44100.
                samples = (int)((float)src.samples * minFrequency / src.frequency);

                float[] preBuffer;
                int preBufferOffset;
                // The resampler reports how many input samples it needs and where in its own
                // buffer they go; the clip is read from its start and copied into that spot.
                int numSamples = resampler.ResamplePrepare(samples, src.channels, out preBuffer, out preBufferOffset);

                DebugExtras.Log("Getting " + numSamples + " samples from audioclip starting at " + preBufferOffset);
                float[] clipSamples = new float[numSamples * src.channels];
                src.GetData(clipSamples, 0);
                System.Array.Copy(clipSamples, 0, preBuffer, preBufferOffset, clipSamples.Length);

                srcSamples = new float[samples * src.channels];
                // Writes exactly samples frames of resampled audio into srcSamples, which the
                // mixing loop below then reads like unresampled data.
                resampler.ResampleOut(srcSamples, 0, numSamples, samples, src.channels);

            }
            else
            {
                srcSamples = new float[src.samples * src.channels];
                samples = src.samples;

                src.GetData(srcSamples, 0);
            }

            for (int i = 0; i < samples; i++)
            {
                for (int j = 0; j < minChannels; j++)
                {
                    int index = i * minChannels + j;
                    // The output grows to fit the longest clip, so shorter clips simply stop
                    // contributing past their end.
                    while (destSamples.Count <= index)
                    {
                        destSamples.Add(0f);
                    }

                    destSamples[index] +=
                        volume
                        * srcSamples[i * src.channels + j]
                        ;
                }
            }
        }

        float maxMag = 0f;
        foreach (float f in destSamples)
        {
            maxMag = Mathf.Max(Mathf.Abs(f), maxMag);
        }

        // Only a mix that would clip is scaled, and as a whole: two full-scale clips summing to a
        // peak of 2.0 are both halved, keeping their balance.
        if (maxMag > 1f)
        {
            for (int i = 0; i < destSamples.Count; i++)
            {
                destSamples[i] /= maxMag;
            }
        }

        AudioClip destClip = AudioClip.Create(
                "mixed",
                destSamples.Count/minChannels,
                minChannels,
                minFrequency,
                false,
                false);
        destClip.SetData(destSamples.ToArray(), 0);

        DebugExtras.Log("Mixed clip of length " + destClip.length + " in " + (Time.realtimeSinceStartup - time) + "s");

        if (mixCompleteCallback != null)
            mixCompleteCallback(destClip);
    }
}
