// Stand-in for the tune-data server: plain HTTP on this machine (HttpListener) over the tune folder that
// ships (Application.dataPath/tunes). A POST to <prefix>v1.1/<trackDirectory> answers a JSON object of
// file name -> URL for the files in that folder; a GET serves a file, or a folder as an HTML listing.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.Json;
using System.Threading.Tasks;
using UnityEngine;

public static class TuneServer
{
    static readonly Dictionary<string, HttpListener> running = new Dictionary<string, HttpListener>();

    /// <summary>Serves the tune folder at the prefix (e.g. http://127.0.0.1:8765/) until the process ends; once per prefix.</summary>
    public static void Start(string prefix)
    {
        prefix = prefix.TrimEnd('/') + "/";
        lock (running)
        {
            if (running.ContainsKey(prefix)) return;
            var listener = new HttpListener();
            listener.Prefixes.Add(prefix);
            try { listener.Start(); }
            catch (HttpListenerException e) { Debug.LogWarning("Tune-data server can't listen on " + prefix + ": " + e.Message); return; }
            running[prefix] = listener;
            Task.Run(() => Serve(listener, Path.Combine(Application.dataPath, "tunes")));
        }
    }

    static async Task Serve(HttpListener listener, string root)
    {
        while (listener.IsListening)
        {
            var context = await listener.GetContextAsync();
            try { Answer(context, root); }
            catch (Exception e) { context.Response.StatusCode = 500; Debug.LogWarning("Tune-data server: " + e.Message); }
            context.Response.Close();
        }
    }

    static void Answer(HttpListenerContext context, string root)
    {
        var request = context.Request;
        var relative = Uri.UnescapeDataString(request.Url.AbsolutePath).Trim('/');
        string body = null, type = "text/html";
        byte[] bytes = null;
        if (request.HttpMethod == "POST")
        {
            var dir = relative.StartsWith("v1.1/") ? Path.Combine(root, relative.Substring(5)) : null;
            if (dir != null && Directory.Exists(dir))
            {
                var site = request.Url.GetLeftPart(UriPartial.Authority) + "/" + relative.Substring(5) + "/";
                body = JsonSerializer.Serialize(Directory.GetFiles(dir).Select(Path.GetFileName).OrderBy(n => n)
                    .ToDictionary(n => n, n => site + Uri.EscapeDataString(n)));
                type = "application/json";
            }
        }
        else if (Directory.Exists(Path.Combine(root, relative)))
        {
            var listing = new StringBuilder("<html><body><h1>Index of /" + relative + "</h1>\n<a href=\"../\"> Parent Directory</a>\n");
            foreach (var f in Directory.GetFiles(Path.Combine(root, relative)).Select(Path.GetFileName).OrderBy(n => n))
                listing.Append("<a href=\"").Append(Uri.EscapeDataString(f)).Append("\"> ").Append(WebUtility.HtmlEncode(f)).Append("</a>\n");
            body = listing.Append("</body></html>").ToString();
        }
        else if (File.Exists(Path.Combine(root, relative)))
        {
            bytes = File.ReadAllBytes(Path.Combine(root, relative));
            var ext = Path.GetExtension(relative).ToLowerInvariant();
            type = ext == ".png" ? "image/png" : ext == ".mp3" ? "audio/mpeg" : ext == ".ogg" ? "audio/ogg" : "application/octet-stream";
        }
        if (body != null) bytes = Encoding.UTF8.GetBytes(body);
        if (bytes == null) { context.Response.StatusCode = 404; bytes = Encoding.UTF8.GetBytes("Not found: /" + relative); type = "text/plain"; }
        context.Response.ContentType = type;
        context.Response.ContentLength64 = bytes.Length;
        context.Response.OutputStream.Write(bytes, 0, bytes.Length);
    }
}
