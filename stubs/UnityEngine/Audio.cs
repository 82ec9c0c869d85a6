// Stand-in for UnityEngine's audio: AudioClip holds real samples, AudioSource plays them as simulated time
// passes (rendered each frame through the audio filters; no sound device), Microphone is a device stand-in fed
// by the host (a tone, a WAV file, or silence). AudioDecoder (not Unity's) reads WAV, MP3 (NLayer) and Ogg
// (NVorbis) for WWW and Resources.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace UnityEngine
{
    public enum AudioType { UNKNOWN = 0, ACC = 1, AIFF = 2, MPEG = 13, OGGVORBIS = 14, WAV = 20 }

    public sealed class AudioClip : Object
    {
        internal float[] data = new float[0];
        internal Action<AudioClip> loader;
        bool ready;
        public int samples { get; private set; }
        public int channels { get; private set; }
        public int frequency { get; private set; }
        public float length { get { return frequency > 0 ? (float)samples / frequency : 0f; } }
        /// <summary>False until a clip from WWW has its download decoded (done when first asked after the download ends).</summary>
        public bool isReadyToPlay { get { if (!ready && loader != null) loader(this); return ready; } internal set { ready = value; } }

        public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream) { return Create(name, lengthSamples, channels, frequency, false, stream); }
        public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool _3D, bool stream)
        {
            var clip = new AudioClip { name = name, isReadyToPlay = true };
            clip.Fill(new float[lengthSamples * channels], channels, frequency);
            return clip;
        }

        internal void Fill(float[] interleaved, int channels, int frequency)
        {
            data = interleaved; this.channels = channels; this.frequency = frequency;
            samples = channels > 0 ? interleaved.Length / channels : 0;
        }

        /// <summary>Reads interleaved samples from a sample offset, wrapping round at the end as Unity does.</summary>
        public bool GetData(float[] buffer, int offsetSamples)
        {
            if (data.Length == 0) return false;
            int start = offsetSamples * channels;
            for (int i = 0; i < buffer.Length; i++) buffer[i] = data[(start + i) % data.Length];
            return true;
        }
        public bool SetData(float[] buffer, int offsetSamples)
        {
            if (data.Length == 0) return false;
            int start = offsetSamples * channels;
            for (int i = 0; i < buffer.Length; i++) data[(start + i) % data.Length] = buffer[i];
            return true;
        }
    }

    /// <summary>
    /// Plays its clip as simulated time passes: each frame the playing sources are rendered at the output rate,
    /// through the OnAudioFilterRead of the enabled behaviours on their own object, mixed, and the mix goes
    /// through those on the listener's object (the main camera). Play starts at the current position (0 after
    /// Stop or the end), so a Pause then Play resumes.
    /// </summary>
    public sealed class AudioSource : Behaviour
    {
        public AudioClip clip;
        public float volume = 1f, pitch = 1f;
        public bool loop, playOnAwake = true;
        public bool isPlaying { get; private set; }
        double position;
        static double owed;

        public int timeSamples
        {
            get { return clip ? (int)position : 0; }
            set { position = Math.Max(0, value); }
        }

        internal override void OnEngineAwake() { if (playOnAwake && clip) Play(); }

        public void Play()
        {
            isPlaying = clip;
            Engine.endOfFrame -= Render;
            Engine.endOfFrame += Render;
        }
        public void Stop() { isPlaying = false; position = 0; }
        public void Pause() { isPlaying = false; }

        public static void PlayClipAtPoint(AudioClip clip, Vector3 position)
        {
            var go = new GameObject("One shot audio");
            // The position only places the object, because sources here are mixed at their volume
            // with no distance or direction, unlike Unity, whose one-shot source is fully 3D.
            go.transform.position = position;
            var source = go.AddComponent<AudioSource>();
            source.clip = clip;
            source.Play();
            Destroy(go, clip != null ? clip.length : 0f);
        }

        // ---- host API (not Unity's): the output ----
        public const int outputRate = 44100;
        /// <summary>What the listener heard in the last frame: interleaved stereo at outputRate.</summary>
        public static float[] heard { get; private set; } = new float[0];

        static void Render()
        {
            // Mixing is fixed at 44100 Hz stereo, unlike Unity, which uses the device's output
            // rate and speaker mode.
            owed += Time.deltaTime * outputRate;
            int frames = (int)owed;
            owed -= frames;
            var mix = new float[frames * 2];
            foreach (var source in Engine.components.OfType<AudioSource>().ToList())
            {
                if (!source.isPlaying || source.destroyed || !source.isActiveAndEnabled) continue;
                if (!source.clip || !source.clip.isReadyToPlay) { source.isPlaying = false; continue; }
                var buffer = source.Read(frames);
                Filter(source.gameObject, buffer);
                for (int i = 0; i < mix.Length; i++) mix[i] += buffer[i];
            }
            // Unity mixes into the active AudioListener; this stub filters through the main
            // camera's object whether or not it has a listener, and skips this step when there is
            // no main camera.
            var listener = Camera.main;
            if (listener) Filter(listener.gameObject, mix);
            heard = mix;
        }

        float[] Read(int frames)
        {
            var c = clip;
            var buffer = new float[frames * 2];
            double step = (double)c.frequency / outputRate * pitch;
            for (int i = 0; i < frames && isPlaying; i++, position += step)
            {
                if (position >= c.samples)
                {
                    if (loop && c.samples > 0) position %= c.samples;
                    else { Stop(); break; }
                }
                int at = (int)position * c.channels;
                buffer[2 * i] = c.data[at] * volume;
                buffer[2 * i + 1] = c.data[at + Math.Min(1, c.channels - 1)] * volume;
            }
            if (isPlaying && position >= c.samples) { if (loop) position %= c.samples; else Stop(); }
            return buffer;
        }

        static void Filter(GameObject go, float[] samples)
        {
            foreach (var mb in go.GetComponents<MonoBehaviour>())
                if (mb.live && Engine.FindMethod(mb.GetType(), "OnAudioFilterRead") != null) Engine.Message(mb, "OnAudioFilterRead", samples, 2);
        }
    }

    public static class Microphone
    {
        static AudioClip clip;
        static bool looping;
        static double position;
        static long generated;
        static float toneHz, toneAmp;
        static float[] wav;
        static int wavRate;
        static bool hooked;


        /// <summary>
        /// The device name is ignored and any name is accepted, while Unity records from the named
        /// device (the default one for null).
        /// </summary>
        public static AudioClip Start(string deviceName, bool loop, int lengthSec, int frequency)
        {
            clip = AudioClip.Create("Microphone", lengthSec * frequency, 1, frequency, false);
            looping = loop; position = 0;
            if (!hooked) { Engine.endOfFrame += Capture; hooked = true; }
            return clip;
        }
        public static void End(string deviceName) { clip = null; }
        public static bool IsRecording(string deviceName) { return clip != null && (looping || position < clip.samples); }
        public static int GetPosition(string deviceName) { return clip != null ? (int)position % Math.Max(1, clip.samples) : 0; }
        /// <summary>
        /// These are fixed at 0 and 0, which in Unity means the device accepts any frequency.
        /// </summary>
        public static void GetDeviceCaps(string deviceName, out int minFreq, out int maxFreq) { minFreq = 0; maxFreq = 0; }

        // ---- host API (not Unity's): what the microphone hears from now on ----
        public static void SetTone(float hz, float amplitude = 0.5f) { toneHz = hz; toneAmp = amplitude; wav = null; generated = 0; }
        public static void SetWav(string path)
        {
            var c = AudioDecoder.Decode(File.ReadAllBytes(path), "wav", AudioType.WAV);
            wav = new float[c.samples];
            for (int i = 0; i < c.samples; i++)
            {
                float sum = 0;
                for (int ch = 0; ch < c.channels; ch++) sum += c.data[i * c.channels + ch];
                wav[i] = sum / c.channels;
            }
            wavRate = c.frequency; generated = 0; toneAmp = 0;
        }
        public static void SetSilence() { toneAmp = 0; wav = null; }
        internal static void Reset() { clip = null; hooked = false; SetSilence(); }

        static void Capture()
        {
            if (clip == null) return;
            int start = (int)position;
            position += Time.unscaledDeltaTime * clip.frequency;
            int end = (int)position;
            if (!looping && end > clip.samples) { end = clip.samples; position = end; }
            var buf = new float[end - start];
            for (int i = 0; i < buf.Length; i++, generated++)
            {
                double t = (double)generated / clip.frequency;
                if (wav != null) { long idx = (long)(t * wavRate); buf[i] = idx < wav.Length ? wav[idx] : 0f; }
                else buf[i] = toneAmp > 0 ? (float)(toneAmp * Math.Sin(2 * Math.PI * toneHz * t)) : 0f;
            }
            if (buf.Length > 0) clip.SetData(buf, start % clip.samples);
        }
    }

    /// <summary>Not Unity's: decodes audio files into clips.</summary>
    public static class AudioDecoder
    {
        public static AudioType TypeOf(string path)
        {
            switch (Path.GetExtension(path).ToLowerInvariant())
            {
                case ".mp3": return AudioType.MPEG;
                case ".ogg": return AudioType.OGGVORBIS;
                default: return AudioType.WAV;
            }
        }

        public static AudioClip Decode(byte[] bytes, string name, AudioType type)
        {
            var clip = new AudioClip { name = name, isReadyToPlay = true };
            if (type == AudioType.MPEG)
            {
                var mp3 = new NLayer.MpegFile(new MemoryStream(bytes));
                clip.Fill(ReadAll((b, o, n) => mp3.ReadSamples(b, o, n)), mp3.Channels, mp3.SampleRate);
            }
            else if (type == AudioType.OGGVORBIS)
            {
                using (var ogg = new NVorbis.VorbisReader(new MemoryStream(bytes), true))
                    clip.Fill(ReadAll((b, o, n) => ogg.ReadSamples(b, o, n)), ogg.Channels, ogg.SampleRate);
            }
            else ReadWav(bytes, clip);
            return clip;
        }

        static float[] ReadAll(Func<float[], int, int, int> read)
        {
            var all = new List<float>();
            var buf = new float[8192];
            int n;
            while ((n = read(buf, 0, buf.Length)) > 0) all.AddRange(buf.Take(n));
            return all.ToArray();
        }

        static void ReadWav(byte[] b, AudioClip clip)
        {
            int channels = 1, rate = 44100, bits = 16, pos = 12;
            while (pos + 8 <= b.Length)
            {
                string id = System.Text.Encoding.ASCII.GetString(b, pos, 4);
                int size = BitConverter.ToInt32(b, pos + 4);
                if (id == "fmt ") { channels = BitConverter.ToInt16(b, pos + 10); rate = BitConverter.ToInt32(b, pos + 12); bits = BitConverter.ToInt16(b, pos + 22); }
                else if (id == "data")
                {
                    int bytesPer = bits / 8, count = Math.Min(size, b.Length - pos - 8) / bytesPer;
                    var data = new float[count];
                    for (int i = 0; i < count; i++)
                    {
                        int at = pos + 8 + i * bytesPer;
                        data[i] = bits == 16 ? BitConverter.ToInt16(b, at) / 32768f
                                : bits == 32 ? BitConverter.ToSingle(b, at)
                                : bits == 24 ? (b[at] << 8 | b[at + 1] << 16 | b[at + 2] << 24) / 2147483648f
                                : (b[at] - 128) / 128f;
                    }
                    clip.Fill(data, channels, rate);
                    return;
                }
                pos += 8 + size + (size & 1);
            }
            clip.Fill(new float[0], channels, rate);
        }
    }
}
