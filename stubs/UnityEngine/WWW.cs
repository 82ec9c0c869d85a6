// Stand-in for UnityEngine.WWW: file:// and http(s):// downloads (HttpClient), POST data, textures from PNG and
// audio clips decoded from WAV, MP3 and Ogg. Requests to the tune-data host go to the address in the
// TUNE_DATA_URL setting (default: the local tune-data server stand-in). Time here is simulated, so a poll of
// isDone waits for the download to end: it ends within the frame, and runs repeat.
using System;
using System.IO;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;

namespace UnityEngine
{
    public sealed class WWW
    {
        const string TuneHost = "https://api.host.example/";
        static readonly HttpClient http = new HttpClient { Timeout = TimeSpan.FromSeconds(30) };
        readonly Task<byte[]> task;
        string failure;
        AudioClip clip;
        AudioType clipType;

        public static string TuneDataUrl
        {
            get { var u = Environment.GetEnvironmentVariable("TUNE_DATA_URL"); return string.IsNullOrEmpty(u) ? "http://127.0.0.1:8765/" : u; }
        }

        public WWW(string url) : this(url, null) { }
        public WWW(string url, byte[] postData)
        {
            this.url = url;
            if (url.StartsWith(TuneHost)) url = TuneDataUrl.TrimEnd('/') + "/" + url.Substring(TuneHost.Length);
            task = Fetch(url, postData);
        }

        async Task<byte[]> Fetch(string url, byte[] postData)
        {
            try
            {
                if (url.StartsWith("file://")) return File.ReadAllBytes(Uri.UnescapeDataString(url.Substring(7)));
                HttpResponseMessage response;
                if (postData != null)
                {
                    var content = new ByteArrayContent(postData);
                    content.Headers.ContentType = new System.Net.Http.Headers.MediaTypeHeaderValue("application/x-www-form-urlencoded");
                    response = await http.PostAsync(url, content).ConfigureAwait(false);
                }
                else response = await http.GetAsync(url).ConfigureAwait(false);
                var body = await response.Content.ReadAsByteArrayAsync().ConfigureAwait(false);
                if (!response.IsSuccessStatusCode) failure = (int)response.StatusCode + " " + response.ReasonPhrase;
                return body;
            }
            catch (Exception e) { failure = e.Message; return new byte[0]; }
        }

        public string url { get; private set; }
        public bool isDone { get { task.Wait(TimeSpan.FromSeconds(30)); return task.IsCompleted; } }
        public string error { get { return isDone ? failure : null; } }
        byte[] bytes { get { return isDone ? task.Result : new byte[0]; } }
        public int bytesDownloaded { get { return bytes.Length; } }
        public string text { get { return Encoding.UTF8.GetString(bytes); } }
        public Texture2D texture { get { var t = new Texture2D(2, 2) { name = Path.GetFileNameWithoutExtension(url) }; t.LoadImage(bytes); return t; } }
        public Texture2D textureNonReadable { get { return texture; } }
        public AudioClip audioClip { get { return GetAudioClip(true); } }

        public AudioClip GetAudioClip(bool threeD) { return GetAudioClip(threeD, false); }
        public AudioClip GetAudioClip(bool threeD, bool stream) { return GetAudioClip(threeD, stream, AudioDecoder.TypeOf(url.Split('?')[0])); }
        /// <summary>The clip at once: filled if the download has ended, else it fills in (isReadyToPlay) when asked after that.</summary>
        public AudioClip GetAudioClip(bool threeD, bool stream, AudioType audioType)
        {
            if (clip == null || clipType != audioType) clip = new AudioClip { name = Path.GetFileNameWithoutExtension(url.Split('?')[0]), loader = FillClip };
            clipType = audioType;
            if (task.IsCompleted && clip.loader != null) FillClip(clip);
            return clip;
        }

        void FillClip(AudioClip target)
        {
            if (!isDone || failure != null) return;
            target.loader = null;
            try
            {
                var decoded = AudioDecoder.Decode(task.Result, target.name, clipType);
                target.Fill(decoded.data, decoded.channels, decoded.frequency);
                target.isReadyToPlay = true;
            }
            catch (Exception e) { failure = "Cannot decode audio: " + e.Message; }
        }
    }
}
