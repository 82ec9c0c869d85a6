/*
 * Keeps audio clips and score sprites for a tune's parts. Awake seeds them from inspector arrays,
 * and downloads add to them. _DownloadRecordingData posts a query and expects a JSON object that
 * maps file names to URLs. From each name it picks a part, then starts LoadScore for the player
 * part's png and LoadTrack for every other part's mp3. curDownloading counts running child
 * coroutines, and the parent waits until it drops to zero. Any failure sets errorRetrieving, which
 * callers check after the returned Coroutine finishes.
 */
using FullSerializer;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using TB;
using UnityEngine;
using SimpleJSON;
using TB.ComposerMetaData;

public class TuneRecordData : BehaviourBase {
    private const string fileAddressPrefix = "https://api.host.example/v1.1/";

    private const string queryUser = "<QUERY_USER>";
    private const string queryPwd = "<QUERY_PASSWORD>";
    private const string audioFileExt = "mp3";
    private const AudioType audioFileType = AudioType.MPEG;

    public AudioClip clickTrack;
    
    [Serializable]
    public struct RecordingPartTrack {
        public RecordingPart part;
        public AudioClip partClip;
    }
    public RecordingPartTrack[] _parts;

	[Serializable]
	public struct DrumTrack {
		public DrumStyle drumStyle;
		public AudioClip partClip;
	}

	public DrumTrack[] _drumParts;

    private int curDownloading = 0;

    /// <summary>
    /// Keyed by file name, so GetScores returns sprites in name order. SortedList.Add throws on a
    /// duplicate name.
    /// </summary>
    private SortedList<string, Sprite> scores = new SortedList<string, Sprite>();
	private SortedList<string,DrumStyle> drumParts = new SortedList<string, DrumStyle>();
	private Dictionary<DrumStyle, AudioClip> drumPartAudio = new Dictionary<DrumStyle, AudioClip>();
    /// <summary>
    /// parts is keyed by a sort string (clip or file name), which orders GetParts. partAudio maps
    /// each part to its clip. Dictionary.Add throws if a part is added twice, which is why
    /// LoadTrack checks ContainsKey first.
    /// </summary>
    private SortedList<string,RecordingPart> parts = new SortedList<string, RecordingPart>();
    private Dictionary<RecordingPart, AudioClip> partAudio = new Dictionary<RecordingPart, AudioClip>();

    public float getURLTimeout = 10f;
    public float getTracksTimeout = 60f;

    public IList<Sprite> GetScores () {
        return scores.Values;
    }

	/// <summary>
	/// Writes both drum collections together so they stay in step; duplicate names or styles throw.
	/// </summary>
	private void AddDrumPart(DrumStyle drumStyle, AudioClip part, string sortString) {
		drumParts.Add (sortString, drumStyle);
		drumPartAudio.Add (drumStyle, part);
	}

    private void AddPart(RecordingPart part, AudioClip audio, string sortString){
        parts.Add(sortString, part);
        partAudio.Add(part, audio);
    }
    public IList<DrumStyle> GetDrumParts(){
        return drumParts.Values;
    }
	public IList<RecordingPart> GetParts(){
		return parts.Values;
	}
	/// <summary>
	/// Returns null when the style has no clip yet.
	/// </summary>
	public AudioClip GetDrumPartAudio(DrumStyle drumStyle){
		AudioClip retVal = null;
		if(drumPartAudio.TryGetValue(drumStyle, out retVal)){
			return retVal;
		}
		return null;
	}
    public AudioClip GetPartAudio(RecordingPart part){
        AudioClip retVal = null;
        if(partAudio.TryGetValue(part, out retVal)){
            return retVal;
        }
        return null;
    }

    /// <summary>
    /// Reset at the start of each download run. A single failed score or track sets it even though
    /// the other files keep loading.
    /// </summary>
    public bool errorRetrieving { get; private set; }

    private void OnFetchError(string debugString) {
        Debug.LogError(debugString);
        errorRetrieving = true;
    }

    protected override void Awake () {
		base.Awake ();
		// Inspector entries use the clip's name as the sort key, so every entry needs a non-null
		// clip.
		foreach (RecordingPartTrack track in _parts){
			AddPart(track.part, track.partClip, track.partClip.name);
		}
		foreach (DrumTrack track in _drumParts){
			AddDrumPart (track.drumStyle, track.partClip, track.partClip.name);
        }
    }

    /// <summary>
    /// Callers can yield on the returned Coroutine to wait until every started fetch has ended.
    /// </summary>
    public Coroutine DownloadRecordingData(TuneUnit forTune, RecordingPart playerPart) {
        return StartCoroutine(_DownloadRecordingData(forTune, playerPart));
    }

    private IEnumerator _DownloadRecordingData(TuneUnit forTune, RecordingPart playerPart) {
        // Only one download run may be active at a time.
        DebugExtras.Assert(curDownloading == 0);

        errorRetrieving = false;

        // The URL is the prefix plus the tune's track directory, escaped. The credentials are sent
        // as a form-style POST body.
        string queryUrl = Uri.EscapeUriString(fileAddressPrefix + forTune.trackDirectory);
        byte[] queryData = Encoding.ASCII.GetBytes("username=" + queryUser + "&password=" + queryPwd);

        WWW fileNameRequest = new WWW(queryUrl, queryData);
        float getFileNameTime = 0;
        // The timeout adds up frame deltaTime, so at 60 fps a 10 second limit is about 600 frames.
        while (!fileNameRequest.isDone) {
            yield return null;
            getFileNameTime += Time.deltaTime;
            if (getFileNameTime > getURLTimeout) {
                OnFetchError("Error contacting: " + queryUrl + " :: timeout ");
                yield break;
            }
        }
        if (!string.IsNullOrEmpty(fileNameRequest.error)) {
            OnFetchError("Error contacting: " + queryUrl + " :: " + fileNameRequest.error);
            yield break;
        }

        fsData fileQueryData;
        fsResult parseResult = fsJsonParser.Parse(fileNameRequest.text, out fileQueryData);
        if (parseResult.Failed) {
            DebugExtras.LogWarning(parseResult.FormattedMessages);
            OnFetchError("Error parsing query result from " + queryUrl + " :: " + fileNameRequest.text);
            yield break;
        }

        if (!fileQueryData.IsDictionary) {
            OnFetchError("Returned query is not JSON object/dictionary");
            yield break;
        }

        // A non-string value stops the loop, so later files never start. Fetches already started
        // still run to completion.
        foreach (var fileNameURL in fileQueryData.AsDictionary) {
            if (!fileNameURL.Value.IsString) {
                OnFetchError("File URL for filename " + fileNameURL.Key + " not readable: " + fileNameURL.ToString());
                yield break;
            }

            RecordingPart part = GetPartName(fileNameURL.Key);
            // Names that match no part are skipped.
            if (part == RecordingPart.NONE) continue;

            // The extension is the text after the last dot, lowercased, so "Bass.MP3" gives "mp3".
            // A name with no dot gives index -1, and the whole name is used.
            string ext = fileNameURL.Key.Substring(fileNameURL.Key.LastIndexOf('.') + 1).ToLower();
            if (ext == "png") {
                // Fetch this parts score
                if (part != playerPart) continue;
                StartCoroutine(LoadScore(fileNameURL.Key, fileNameURL.Value.AsString));
            } else if (ext == audioFileExt) {
                // Fetch this parts audio
                // Don't need the player part, we have it saved already
                if (part == playerPart) continue;

                StartCoroutine(LoadTrack(part, fileNameURL.Key, fileNameURL.Value.AsString));
            }
        }

        while (curDownloading > 0) yield return null;
    }

    private IEnumerator LoadScore(string scoreName, string url) {
        curDownloading++;

        DebugExtras.Log("Fetching score from " + url);
        WWW scoreRequest = new WWW(url);
        float getScoreTime = 0;
        while (!scoreRequest.isDone) {
            yield return null;
            getScoreTime += Time.deltaTime;
            if (getScoreTime > getTracksTimeout) {
                OnFetchError("Error fetching score from " + url + " :: Timeout");
                // Every exit path must decrement the counter, or the parent coroutine waits
                // forever.
                curDownloading--;
                yield break;
            }
        }
        if (string.IsNullOrEmpty(scoreRequest.error)) {
            // The sprite uses the non-readable texture. Its pivot is Vector2.zero, the bottom-left
            // corner.
            Texture2D tex2d = scoreRequest.texture;
            scores.Add(scoreName, Sprite.Create(scoreRequest.textureNonReadable, new Rect(0, 0, tex2d.width, tex2d.height), Vector2.zero));
            // The readable copy was only needed for its size.
            Destroy(tex2d);
            DebugExtras.Log("Score fetched");
        } else {
            OnFetchError("Error fetching score from " + url + " :: " + scoreRequest.error);
        }

        curDownloading--;
    }

    private IEnumerator LoadTrack(RecordingPart part, string trackName, string url) {
        curDownloading++;

        DebugExtras.Log("Fetching " + part + " from " + url);
        WWW trackRequest = new WWW(url);
        float getTrackTime = 0;
        while (!trackRequest.isDone) {
            yield return null;
            getTrackTime += Time.deltaTime;
            if (getTrackTime > getTracksTimeout) {
                OnFetchError("Error fetching track from " + url + " :: Timeout");
                curDownloading--;
                yield break;
            }
        }
        if (string.IsNullOrEmpty(trackRequest.error)) {
            // The clip is decoded as MPEG, not 3D and not streamed. The loop waits until it can
            // play before it is stored.
            AudioClip track = trackRequest.GetAudioClip(false, false, audioFileType);
            while (!track.isReadyToPlay) yield return null;

            // A downloaded click track replaces the inspector one and sets length.
            if (part == RecordingPart.Click) {
                clickTrack = track;
                DebugExtras.Log("Click track fetched");
            } else if (part == RecordingPart.Drums) {
                DrumStyle drumStyle = GetDrumStyle(trackName);
                // The first file for each drum style is kept; later files for that style are
                // dropped without a warning.
                if (drumStyle != DrumStyle.NONE && !drumPartAudio.ContainsKey(drumStyle)) {
                    AddDrumPart(drumStyle, track, trackName);
                    DebugExtras.Log("Drum track " + drumStyle + " fetched");
                }
            } else {
                if (partAudio.ContainsKey(part)) {
                    DebugExtras.LogWarning("Duplicate track for part " + part + ". Ignoring");
                } else {
                    AddPart(part, track, trackName);
                    DebugExtras.Log("Track for part " + part + " fetched");
                }
            }
        } else {
            OnFetchError("Error fetching audio track from " + url + " :: " + trackRequest.error);
        }

        curDownloading--;
    }

    /// <summary>
    /// Each part name is tried as a case-insensitive regex, in the order of the enum's underlying
    /// values, and the first match wins. A file name that contains two part names gets the earlier
    /// one.
    /// </summary>
    private RecordingPart GetPartName(string fileName) {
        foreach (RecordingPart part in Enum.GetValues(typeof(RecordingPart))) {
            if (part == RecordingPart.NONE) continue;
            var regex = new System.Text.RegularExpressions.Regex(part.ToString(), System.Text.RegularExpressions.RegexOptions.IgnoreCase);
            if (regex.IsMatch(fileName)) return part;
        }
        Debug.LogWarning("No match found for part for url " + fileName);
        return RecordingPart.NONE;
    }

    /// <summary>
    /// Matches drum styles the same way, with the first match in value order winning.
    /// </summary>
    private DrumStyle GetDrumStyle(string drumFileName) {
        foreach (DrumStyle drumStyle in Enum.GetValues(typeof(DrumStyle))) {
            if (drumStyle == DrumStyle.NONE) continue;
            var regex = new System.Text.RegularExpressions.Regex(drumStyle.ToString(), System.Text.RegularExpressions.RegexOptions.IgnoreCase);
            if (regex.IsMatch(drumFileName)) return drumStyle;
        }
        DebugExtras.LogWarning("No match found for drum part " + drumFileName);
        return DrumStyle.NONE;
    }

    /// <summary>
    /// Length in seconds of the click track, or 0 while none is assigned.
    /// </summary>
    public float length {
        get {
            return clickTrack ? clickTrack.length : 0f;
        }
    }
}
