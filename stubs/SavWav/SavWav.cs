// Stand-in for the SavWav script: an AudioClip written out as a 16-bit PCM WAV file.
using System;
using System.IO;
using UnityEngine;

public static class SavWav
{
    /// <summary>
    /// Writes the clip under Application.persistentDataPath, creating folders; false if it could
    /// not be written.
    /// </summary>
    public static bool Save(string relativePath, AudioClip clip)
    {
        // The path is used as given; the SavWav script appends .wav when it is missing and lets
        // write errors throw instead of returning false.
        string path = Path.Combine(Application.persistentDataPath, relativePath);
        try
        {
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllBytes(path, ConvertToBytes(clip));
            return true;
        }
        catch (Exception e) when (e is IOException || e is UnauthorizedAccessException)
        {
            Debug.LogError("Couldn't write " + path + ": " + e.Message);
            return false;
        }
    }

    public static byte[] ConvertToBytes(AudioClip clip)
    {
        float[] samples = new float[clip.samples * clip.channels];
        clip.GetData(samples, 0);
        MemoryStream stream = new MemoryStream(44 + samples.Length * 2);
        BinaryWriter writer = new BinaryWriter(stream);
        writer.Write("RIFF".ToCharArray());
        writer.Write(36 + samples.Length * 2);
        writer.Write("WAVEfmt ".ToCharArray());
        writer.Write(16);
        writer.Write((short)1);
        writer.Write((short)clip.channels);
        writer.Write(clip.frequency);
        writer.Write(clip.frequency * clip.channels * 2);
        writer.Write((short)(clip.channels * 2));
        writer.Write((short)16);
        writer.Write("data".ToCharArray());
        writer.Write(samples.Length * 2);
        foreach (float sample in samples)
            writer.Write((short)Math.Round(Math.Clamp(sample, -1f, 1f) * short.MaxValue));
        writer.Flush();
        return stream.ToArray();
    }
}
