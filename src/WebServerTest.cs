/*
 * Fetches a directory listing page over HTTP and pulls file names from its anchor tags. It turns
 * them into full URLs under base_url, then downloads and plays the first one as an audio clip.
 * Start picks base_url from USE_TEST_SERVER and calls LoadFileNames. That method uses the
 * synchronous WebRequest.GetResponse before starting the LoadTrack coroutine.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Net;
using System.IO;
using System.Text.RegularExpressions;

public class WebServerTest : MonoBehaviour
{
    private string base_url;
    private bool USE_TEST_SERVER = true;
    private List<string> fileNames = new List<string>();
    
    void Start()
    {
        // With USE_TEST_SERVER true, a fixed local song folder is used; otherwise the format and
        // song name are appended as subfolders.
        base_url = USE_TEST_SERVER ? "http://localhost:8888/Resources/Hot_Cross_Buns_140BPM/" : "http://audio-data.example/audio/";
        if (!USE_TEST_SERVER)
        {
            string FormatToUse = "mp3-vbr";
            string SongName = "Au_Claire_140BPM";
            base_url = base_url + FormatToUse + "/" + SongName + "/";
        }
        Debug.Log(base_url);
        LoadFileNames();
    }

    //parse the html file to get the file array
    private void LoadFileNames()
    {
        WebRequest request = WebRequest.Create(base_url);
        WebResponse response = request.GetResponse();

        // The named group "name" captures each link's visible text.
        Regex regex = new Regex("<a href=\".*\">(?<name>.*)</a>");

        using (StreamReader reader = new StreamReader(response.GetResponseStream()))
        {
            string source = reader.ReadToEnd();

            MatchCollection matches = regex.Matches(source);
            if (matches.Count == 0)
            {
                Debug.Log("parse failed.");
                return;
            }
            foreach (Match match in matches)
            {
                if (!match.Success)
                    continue;

                // The parent-directory entry is skipped by matching its text exactly, leading
                // space included.
                if (match.Groups["name"].ToString() != " Parent Directory")
                {
                    fileNames.Add(match.Groups["name"].ToString());
                }
            }
            for (int j = 0; j < fileNames.Count; ++j)
                // we need to change the relative path to the full path
                fileNames[j] = base_url + fileNames[j].Substring(1, fileNames[j].Length - 1);
            // Only the first file in the list is loaded.
            StartCoroutine("LoadTrack", fileNames[0]);
        }
    }

    IEnumerator LoadTrack(string trackName)
    {
        WWW TrackData = new WWW(trackName);
        Debug.Log("Started loading track: "+ TrackData.url);
        yield return TrackData;
        // The download must exceed 400 bytes and report no error before it is used as audio.
        if (TrackData.bytesDownloaded > 400 && string.IsNullOrEmpty(TrackData.error))
        {
            // Copies the downloaded samples into a new non-streamed clip with the same length,
            // channels and frequency. The float buffer holds samples × channels interleaved
            // values.
            AudioClip track = AudioClip.Create("Alto_Sax", TrackData.audioClip.samples, TrackData.audioClip.channels, TrackData.audioClip.frequency, false, false);
            float[] sampleData = new float[TrackData.audioClip.samples * TrackData.audioClip.channels];
            TrackData.audioClip.GetData(sampleData, 0);
            track.SetData(sampleData, 0);     
            PlayTrack(track);
        }
        else
        {
            Debug.Log(TrackData.error);
        }
    }

    void PlayTrack(AudioClip _track)
    {
        // Plays through this component's AudioSource shortcut property.
        audio.clip = _track;
        audio.Play();
    }

}
