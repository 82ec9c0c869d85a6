using UnityEngine;

/// <summary>
/// While enabled, records the default microphone into a looping clip and hands each frame's new
/// samples to the DaTunerTalker on this object.
/// </summary>
public class MicCapture : BehaviourBase
{
    const int clipLengthSec = 1;
    const int sampleRate = 44100;

    DaTunerTalker daTuner;
    AudioClip micClip;
    int lastPos;

    protected override void OnEnable()
    {
        base.OnEnable();
        daTuner = GetComponent<DaTunerTalker>();
        micClip = Microphone.Start(null, true, clipLengthSec, sampleRate);
        lastPos = 0;
        daTuner.InitDatuner(micClip.frequency);
    }

    protected override void OnDisable()
    {
        base.OnDisable();
        Microphone.End(null);
    }

    protected override void Update()
    {
        base.Update();
        int pos = Microphone.GetPosition(null);
        int count = pos - lastPos;
        // The clip loops, so a position behind the last one has wrapped past the end.
        if (count < 0) count += micClip.samples;
        if (count == 0) return;

        float[] samples = new float[count];
        int toEnd = micClip.samples - lastPos;
        if (count <= toEnd)
        {
            micClip.GetData(samples, lastPos);
        }
        else
        {
            float[] tail = new float[toEnd];
            float[] head = new float[count - toEnd];
            micClip.GetData(tail, lastPos);
            micClip.GetData(head, 0);
            tail.CopyTo(samples, 0);
            head.CopyTo(samples, toEnd);
        }
        lastPos = pos;
        daTuner.SendAudio(samples, count);
    }

    /// <summary>
    /// 0 is the least sensitive, 1 the most.
    /// </summary>
    public void SetSensitivity(float sensitivity)
    {
        daTuner.SetSensitivity(sensitivity);
    }
}
