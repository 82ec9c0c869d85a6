// Stand-in for the Android Java tuner plug-in com.galviRix.DaTunerPlugin that DaTunerTalker drives: it keeps the
// audio it is sent, analyses a frame every hop (fftSize * decimation / oversampling samples) for its level in dBFS
// and its pitch (NWaves YIN, refined to a fraction of a sample), and queues one result per frame for PollResults; a
// pitch counts only when the frame before agrees with it within selectivityInCents, so a change of note isn't misheard.
using System;
using System.Collections.Generic;
using NWaves.Features;

public class DaTunerPlugin
{
    // Slots as DaTunerTalker reads them; the backlog count sits at index 14.
    const int EVT = 0, SIGNAL = 1, THRESHOLD = 2, FLOOR = 3, ACTIVE = 4, UPDATED = 5, NOTE = 6, OCTAVE = 8, CENTS = 9, HZ = 10, BACKLOG = 14;
    const float LOW_HZ = 32f, HIGH_HZ = 4200f;

    readonly Queue<double[]> results = new Queue<double[]>();
    int sampleRate, step, hop, sinceFrame, filled, maxQueued;
    float[] frame, decimated;
    float thresholdDb = -48.5f;
    double noiseFloorDb, lastHz;
    int selectivityCents;

    public void Init(string objectName, int sampleRate, int fftSize, int decimation, int oversampling, int averagingMs, int hpFiltFreq, int averagingMinPercent, int selectivityInCents, int useFftTrigger, int maxLatencyMs)
    {
        this.sampleRate = sampleRate;
        selectivityCents = selectivityInCents;
        step = Math.Max(1, sampleRate / 16000);
        hop = fftSize * decimation / oversampling;
        // Two periods of the lowest pitch, as YIN needs.
        frame = new float[Math.Max(hop, 2 * (int)(sampleRate / 30f))];
        decimated = new float[frame.Length / step];
        sinceFrame = filled = 0;
        noiseFloorDb = double.MaxValue;
        results.Clear();
        SetMaxLatencyMs(maxLatencyMs);
    }

    public void SetManualDB(float db)
    {
        thresholdDb = db;
    }

    /// <summary>Results older than this are dropped, oldest first.</summary>
    public void SetMaxLatencyMs(int maxLatencyMs)
    {
        maxQueued = Math.Max(1, (int)((long)maxLatencyMs * sampleRate / 1000 / hop));
        while (results.Count > maxQueued) results.Dequeue();
    }

    public void SendAudioDataFloat(float[] samples, int count)
    {
        for (int i = 0; i < count; )
        {
            int n = Math.Min(count - i, hop - sinceFrame);
            Array.Copy(frame, n, frame, 0, frame.Length - n);
            Array.Copy(samples, i, frame, frame.Length - n, n);
            i += n;
            filled = Math.Min(frame.Length, filled + n);
            sinceFrame += n;
            if (sinceFrame == hop)
            {
                sinceFrame = 0;
                if (filled == frame.Length) Analyse();
            }
        }
    }

    public double[] PollResults()
    {
        double[] r = results.Count > 0 ? results.Dequeue() : new double[BACKLOG + 1];
        r[BACKLOG] = results.Count;
        return r;
    }

    void Analyse()
    {
        double sum = 0;
        foreach (float s in frame) sum += s * s;
        double db = Math.Max(-98, 10 * Math.Log10(sum / frame.Length));
        noiseFloorDb = db < noiseFloorDb ? db : noiseFloorDb + (db - noiseFloorDb) * 0.01;

        double[] r = new double[BACKLOG + 1];
        r[EVT] = r[UPDATED] = 1;
        r[SIGNAL] = db;
        r[THRESHOLD] = thresholdDb;
        r[FLOOR] = noiseFloorDb;
        r[ACTIVE] = db > thresholdDb ? 1 : 0;
        double hz = FindPitch(), prevHz = lastHz;
        lastHz = hz;
        if (hz > 0 && prevHz > 0 && Math.Abs(1200 * Math.Log2(hz / prevHz)) <= selectivityCents)
        {
            double semis = 12 * Math.Log2(hz / 440.0);
            int near = (int)Math.Round(semis);
            r[NOTE] = ((near % 12) + 12) % 12;
            r[OCTAVE] = 4 + (int)Math.Floor(near / 12.0);
            r[CENTS] = (semis - near) * 100;
            r[HZ] = hz;
        }
        results.Enqueue(r);
        while (results.Count > maxQueued) results.Dequeue();
    }

    // YIN on the frame taken down to about 16 kHz gives a rough period (rate / lag in whole Hz, the lag at most half
    // a sample over or one and a half under); the least squared difference near it at the full rate, fitted with a
    // parabola, gives it to a fraction of a sample.
    double FindPitch()
    {
        for (int i = 0; i < decimated.Length; i++)
        {
            float s = 0;
            for (int j = 0; j < step; j++) s += frame[i * step + j];
            decimated[i] = s / step;
        }
        int rate = sampleRate / step, coarse = (int)Pitch.FromYin(decimated, rate, 0, -1, LOW_HZ, HIGH_HZ, 0.2f);
        if (coarse <= 0) return 0;
        int best = 0, last = Math.Min(frame.Length / 2 - 1, (int)(step * (rate / (double)coarse + 1.5)) + 1);
        double bestD = double.MaxValue;
        for (int tau = Math.Max(2, (int)(step * (rate / (coarse + 1.0) - 0.5)) - 1); tau <= last; tau++)
        {
            double d = Difference(tau);
            if (d < bestD) { bestD = d; best = tau; }
        }
        double dl = Difference(best - 1), dr = Difference(best + 1), curve = dl - 2 * bestD + dr;
        return sampleRate / (best + (curve > 0 ? (dl - dr) / (2 * curve) : 0));
    }

    double Difference(int tau)
    {
        double d = 0;
        for (int j = 0, w = frame.Length / 2; j < w; j++)
        {
            double x = frame[j] - frame[j + tau];
            d += x * x;
        }
        return d;
    }
}
