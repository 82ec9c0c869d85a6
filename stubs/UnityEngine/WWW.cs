// Stand-in for UnityEngine.WWW and WWWForm: file:// and http(s):// downloads (HttpClient), POST form data,
// textures from PNG and audio clips decoded from WAV, MP3 and Ogg. Requests to the tune-data host go to the
// address in the TUNE_DATA_URL setting (default: the local tune-data server stand-in).
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;

namespace UnityEngine
{
    public sealed class WWWForm
    {
        readonly List<string> fields = new List<string>();
        public void AddField(string name, string value) { fields.Add(Uri.EscapeDataString(name) + "=" + Uri.EscapeDataString(value)); }
        public byte[] data { get { return Encoding.ASCII.GetBytes(string.Join("&", fields)); } }
    }

    public sealed class WWW : IDisposable
    {
        const string TuneHost = "https://api.host.example/";
        static readonly HttpClient http = new HttpClient();
        readonly Task<byte[]> task;
        string failure;
        AudioClip pendingClip;

        public static string TuneDataUrl
        {
            get { var u = Environment.GetEnvironmentVariable("TUNE_DATA_URL"); return string.IsNullOrEmpty(u) ? "http://127.0.0.1:8765/" : u; }
        }

        public WWW(string url) : this(url, (byte[])null) { }
        public WWW(string url, WWWForm form) : this(url, form.data) { }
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
                if (url.StartsWith("file:"))
                    return File.ReadAllBytes(new Uri(url).LocalPath);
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
        public bool isDone { get { if (task.IsCompleted) FillClip(); return task.IsCompleted; } }
        public float progress { get { return isDone ? 1f : 0f; } }
        public int bytesDownloaded { get { return bytes.Length; } }
        public string error { get { return isDone ? failure : null; } }
        public byte[] bytes { get { return isDone ? task.Result : new byte[0]; } }
        public string text { get { return Encoding.UTF8.GetString(bytes); } }
        public Texture2D texture { get { var t = new Texture2D(2, 2) { name = Path.GetFileNameWithoutExtension(url) }; t.LoadImage(bytes); return t; } }
        public Texture2D textureNonReadable { get { return texture; } }
        public AudioClip audioClip { get { return GetAudioClip(true); } }

        public AudioClip GetAudioClip(bool threeD) { return GetAudioClip(threeD, false); }
        public AudioClip GetAudioClip(bool threeD, bool stream) { return GetAudioClip(threeD, stream, AudioDecoder.TypeOf(new Uri(url, UriKind.RelativeOrAbsolute).IsAbsoluteUri ? new Uri(url).AbsolutePath : url)); }
        public AudioClip GetAudioClip(bool threeD, bool stream, AudioType audioType)
        {
            pendingClip = new AudioClip { name = Path.GetFileNameWithoutExtension(url) };
            clipType = audioType;
            isDone.ToString();
            return pendingClip;
        }
        AudioType clipType;

        void FillClip()
        {
            if (pendingClip == null || pendingClip.isReadyToPlay || failure != null) return;
            try
            {
                var decoded = AudioDecoder.Decode(task.Result, pendingClip.name, clipType);
                pendingClip.Fill(decoded.data, decoded.channels, decoded.frequency);
                pendingClip.isReadyToPlay = true;
            }
            catch (Exception e) { failure = "Cannot decode audio: " + e.Message; }
        }

        public void Dispose() { }
    }
}
