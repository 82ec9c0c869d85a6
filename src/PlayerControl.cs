/*
 * Keeps the player profiles saved on this device and the one currently loaded, and records their
 * progress. Profiles are PlayerInfo structs whose update methods return changed copies, and
 * progress updates follow the same steps: put the copy in curPlayer, store it in localPlayers
 * under its ID, serialise the whole dictionary with UpdateLocalPlayers, and, for a profile with a
 * parse ID, merge it with its online copy through SyncCurPlayer. localPlayers must be loaded, by
 * the singleton's Awake or by GetLocalPlayers, before anything reads or writes it. PlayerInfo also
 * converts profiles to and from DBObject for online storage.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;

using FullSerializer;

/// <summary>
/// Static object that maintains the current player and associated info
/// </summary>
public class PlayerControl : StaticBehaviour<PlayerControl>
{
    /// <summary>
    /// One serialiser is shared by loading and saving the profile dictionary.
    /// </summary>
    static fsSerializer serialiser = new fsSerializer();
    /// <summary>
    /// Null until LoadLocalPlayers runs; afterwards holds every local profile keyed by its ID.
    /// </summary>
    static Dictionary<string, PlayerInfo> localPlayers = null;
    /// <summary>
    /// Null when no profile is loaded; otherwise a copy of an entry in localPlayers whose
    /// collections are the same instances as that entry's.
    /// </summary>
    static PlayerInfo? curPlayer;

    // Public Methods
    
    public static bool playerLoaded
    {
        get
        {
            return curPlayer.HasValue;
        }
    }

    public static string playerName
    {
        get
        {
            // With no profile loaded these getters return default values: a null name, the enums'
            // default members, and isOnline false.
            return curPlayer.GetValueOrDefault().name;
        }
    }

    public static Instrument playerInstrument
    {
        get
        {
            return curPlayer.GetValueOrDefault().instrument;
        }
    }

    public static AvatarName playerAvi
    {
        get
        {
            return curPlayer.GetValueOrDefault().avatar;
        }
    }

    public static BlastAPhone playerBap
    {
        get
        {
            return curPlayer.GetValueOrDefault().blastAPhone;
        }
    }

    public static bool playerOnline
    {
        get
        {
            return curPlayer.GetValueOrDefault().isOnline;
        }
    }
    
    public static ICollection<PlayerInfo> GetLocalPlayers()
    {
        // Loads lazily, so profiles can be listed even before the singleton's Awake has run.
        if (localPlayers == null)
        {
            LoadLocalPlayers();
        }

        return localPlayers.Values;
    }

    // Unity Methods 

    protected override void Awake()
    {
        base.Awake();

        // Only the surviving singleton persists across scenes and loads profiles; duplicate
        // instances don't reload them.
        if (this == instance)
        {
            DontDestroyOnLoad(gameObject);
            LoadLocalPlayers();
        }
    }

    protected override void Start()
    {
        base.Start();
    }

    // Private
    
    static void LoadLocalPlayers()
    {
        string localPlayersJSON;
        // A missing save gives an empty dictionary; a save that fails to parse or deserialise is
        // removed from the saver, its raw text kept in PlayerPrefs under localPlayersError, and
        // the list starts empty.
        if (Saver.currentSaver.Load("general", "localPlayers", out localPlayersJSON))
        {
            try
            {
                fsData data;
                fsResult res = fsJsonParser.Parse(localPlayersJSON, out data);
                if (res.Failed)
                    throw new Exception(res.FormattedMessages);

                Dictionary<string, PlayerInfo> parsedData = null;
                res = serialiser.TryDeserialize(data, ref parsedData);

                if (res.Failed)
                    throw new Exception(res.FormattedMessages);

                localPlayers = parsedData;

                DebugExtras.Log("Loaded " + localPlayers.Count + " local players:");
                foreach (KeyValuePair<string, PlayerInfo> kvp in localPlayers)
                {
                    DebugExtras.Log(kvp.Key + " " + kvp.Value.name);
                }
            }
            catch (Exception e)
            {
                DebugExtras.LogWarning(
                    "Failed to parse localPlayers string, saving data as localPlayersError and clearing");
                DebugExtras.LogWarning(e);
                Saver.currentSaver.Remove("general", "localPlayers");
                PlayerPrefs.SetString("localPlayersError", localPlayersJSON);
                localPlayers = new Dictionary<string, PlayerInfo>();
            }
        }
        else
        {
            localPlayers = new Dictionary<string, PlayerInfo>();
        }
    }

    public static void SetupNewPlayer(string newName, Instrument newInstrument, AvatarName avatar
        , BlastAPhone bapType)
    {
        // The constructor makes a new ID from the current UTC ticks, the device identifier and the
        // name; Dictionary.Add throws if that ID is already present.
        PlayerInfo newPlayer = new PlayerInfo(newName, newInstrument, avatar, bapType);
        localPlayers.Add(newPlayer.ID, newPlayer);
        UpdateLocalPlayers();

        // The new profile becomes the current one, which also switches the curriculum to its
        // instrument.
        LoadCurPlayer(newPlayer.ID);
    }

    public static bool IsPlayerOnline(string playerID)
    {
        Debug.Log("IsPlayerOnline");
        PlayerInfo pData;
        // Unknown IDs count as offline.
        if (localPlayers.TryGetValue(playerID, out pData))
            return pData.isOnline;

        return false;
    }

    public static void AddOnlinePlayer(Action<bool> successCallback)
    {
        // The query answers asynchronously, and every outcome reaches successCallback, if one is
        // given, as true or false from inside the response handler.
        OnlineSaver.currentSaver.QueryObject("PlayerInfo",
            delegate(bool success, DBObject data, string error)
            {
                // A stored profile that can't be read comes back without an ID: not found.
                PlayerInfo playerInfo = success && data != null ? PlayerInfo.GetPlayerInfo(data) : default(PlayerInfo);
                if (playerInfo.ID != null)
                {
                    // When a profile with this ID is already stored, that stored entry is kept and
                    // is what LoadCurPlayer loads; only a new entry triggers a save.
                    if (localPlayers.TryAdd(playerInfo.ID, playerInfo))
                        UpdateLocalPlayers();

                    LoadCurPlayer(playerInfo.ID);
                    if (successCallback != null)
                        successCallback(true);
                }
                else
                {
                    DebugExtras.LogWarning("No player data found");
                    DebugExtras.LogWarning(error);

                    if (successCallback != null)
                        successCallback(false);
                }
            }
        );
    }

    public static void DeleteLocalPlayer(string playerKey)
    {
        // Removing the loaded profile also unloads it, so curPlayer doesn't outlive its entry.
        if (localPlayers.Remove(playerKey))
        {
            if (curPlayer.HasValue)
            {
                if(curPlayer.Value.ID == playerKey)
                    UnloadCurPlayer();
            }

            UpdateLocalPlayers();
            DebugExtras.Log("Player " + playerKey + " deleted");
        }
        else
        {
            DebugExtras.LogWarning("Tried to delete player that doesn't exist: " + playerKey);
        }
    }


    public static void LoadCurPlayer(string playerKey)
    {
        // If the key is absent, the indexer below throws KeyNotFoundException.
        DebugExtras.Assert(localPlayers.ContainsKey(playerKey), "Local player with key " + playerKey + " not found");

        // Loading switches the curriculum to the profile's instrument, which the later star counts
        // and mission checks depend on.
        curPlayer = new PlayerInfo(localPlayers[playerKey]);
        CurriculumControl.SetCurriculum(curPlayer.Value.instrument);
        Debug.Log("LoadCurPlayer " + playerKey);
        // The SignInHelper found here is only checked to exist.
        SignInHelper signInHelper = GameObject.FindObjectOfType<SignInHelper>();
        DebugExtras.Assert(signInHelper != null);
    }

    private static void ShowNotConnectedWarning()
    {
    }

    public static void SetCurPlayerOnline(string parseID)
    {
        // Requires a loaded profile that is still offline; SetParseID asserts the same.
        DebugExtras.Assert(curPlayer.HasValue);
        DebugExtras.Assert(!curPlayer.Value.isOnline);
        
        // Value returns a copy, so SetParseID changes that copy and its return value must be
        // stored back.
        curPlayer = curPlayer.Value.SetParseID(parseID);
        // The merge with the online copy runs asynchronously; the lines below save the profile
        // locally at once, and the query's handler saves it again when it answers.
        SyncCurPlayer();

        localPlayers[curPlayer.Value.ID] = curPlayer.Value;
        UpdateLocalPlayers();
    }

    /// <summary>
    /// Brings the stored online copy and the local profile together, keeping the best of each, and
    /// saves the result both locally and online.
    /// </summary>
    static void SyncCurPlayer()
    {
        // Callers must have a loaded profile with a parse ID.
        DebugExtras.Assert(curPlayer.HasValue);
        DebugExtras.Assert(curPlayer.Value.isOnline);

        PlayerInfo local = curPlayer.Value;
        // local is the profile as it stood when the query began; the query uses the id of a
        // DBObject built from it.
        OnlineSaver.currentSaver.QueryObject(PlayerInfo.GetDBObject(local).id, delegate(bool success, DBObject data, string error)
        {
            PlayerInfo online = success && data != null ? PlayerInfo.GetPlayerInfo(data) : default(PlayerInfo);
            // A readable online profile is merged in (best score per unit, endless mode and
            // tutorial, union of watched videos) and written back into the fetched object;
            // otherwise a fresh object is built from the local profile.
            if (online.ID != null)
            {
                local = local.Sync(online);
                PlayerInfo.UpdateDBObject(local, data);
            }
            else data = PlayerInfo.GetDBObject(local);

            // The query can answer after another player has been loaded, so curPlayer changes only
            // if it still holds this profile; localPlayers is updated either way.
            if (curPlayer.HasValue && curPlayer.Value.ID == local.ID) curPlayer = local;
            localPlayers[local.ID] = local;
            UpdateLocalPlayers();
            // An online save failure is only logged; the local save above stands.
            OnlineSaver.currentSaver.SaveObject(data, (saved, saveError) => { if (!saved) DebugExtras.LogWarning(saveError); });
        });
    }

    public static void UnloadCurPlayer()
    {
        if(curPlayer.HasValue)
            curPlayer = null;
    }

    static void UpdateLocalPlayers()
    {
        DebugExtras.Log("Updating local players: " + localPlayers.Count);

        fsData data;
        // Rewrites the whole dictionary as compressed JSON and writes the save on every call; a
        // serialisation failure throws to the caller before anything is saved.
        fsResult res = serialiser.TrySerialize(typeof(Dictionary<string, PlayerInfo>), localPlayers, out data);
        if (res.Failed)
            throw new Exception(res.FormattedMessages);

        Saver.currentSaver.Save("general", "localPlayers", fsJsonPrinter.CompressedJson(data));
        Saver.currentSaver.WriteSave();
    }

    public static bool IsUnitComplete(Unit unit)
    {
        if (curPlayer.HasValue)
        {
            // A unit counts as complete once any score for it is stored, even 0.
            return curPlayer.Value.IsUnitComplete(unit.id);
        }
        else
        {
            DebugExtras.LogWarning("No player loaded");
            return false;
        }
    }

    public static void UnitComplete(Unit completedUnit, int score = 0)
    {        
        if (curPlayer.HasValue)
        {
            // Units outside the current curriculum are ignored entirely: nothing is stored or
            // reported.
            if (CurriculumControl.IsUnitInCurriculum(completedUnit.id))
            {
                // Taken before the update so that a star gained by this call can be detected.
                int prevTotalEarned = GetTotalStarsEarned();

                // Keeps the better of the old and new score, so a replay with a lower score leaves
                // the total unchanged and submits no stats.
                curPlayer = curPlayer.Value.CompleteUnit(completedUnit.id, score);
                localPlayers[curPlayer.Value.ID] = curPlayer.Value;
                UpdateLocalPlayers();

                if (curPlayer.Value.isOnline)
                {
                    SyncCurPlayer();
                }
                
                int totalEarned = GetTotalStarsEarned();

                if (totalEarned > prevTotalEarned)
                {
                    StatTracker.SubmitStat("StarsEarned", totalEarned);
                    StatTracker.SubmitEvent("StarEarned");

                    // check all stars
                    bool allStars = true;
                    int reqTotal = 0;
                    // Walks missions in order, summing maxStars over their units; the flag stays
                    // true only if every unit is complete and the running sum never passes
                    // totalEarned. E.g. two 3-star units with 5 earned: 3, then 6 > 5, so false.
                    // The break leaves only the inner loop, but the flag cannot turn true again.
                    foreach (Curriculum.Lesson lesson in CurriculumControl.GetMissions())
                    {
                        foreach(Unit unit in lesson.units)
                        {
                            if (curPlayer.Value.IsUnitComplete(unit.id))
                            {
                                reqTotal += unit.maxStars;
                                if (reqTotal > totalEarned)
                                {
                                    allStars = false;
                                    break;
                                }
                            }
                            else
                            {
                                allStars = false;
                                break;
                            }
                        }
                    }

                    if (allStars)
                        StatTracker.SubmitEvent("AllStarsEarned");
                }

                //Missions info
                Curriculum.Lesson currentLesson = new Curriculum.Lesson();
                currentLesson.name = "Unknown";
                bool isLessonFound = false;
                int i = 0;
                // Missions are numbered from 1 in GetMissions order; the one containing the
                // completed unit is named Mission followed by its number, e.g. Mission3.
                foreach (Curriculum.Lesson lesson in CurriculumControl.GetMissions())
                {
                    i++;
                    foreach (Unit unit in lesson.units)
                    {
                        if (completedUnit.id == unit.id)
                        {
                            currentLesson = lesson;
                            currentLesson.name = "Mission" + i;
                            isLessonFound = true;
                            break;
                        }
                    }
                    if (isLessonFound)
                    {
                        break;
                    }
                }

                bool isLessonCompleted = true;
                // When the unit is in no mission the name stays Unknown, this check is skipped and
                // isLessonCompleted stays true, so the events below are still sent, with Unknown
                // in the first event name.
                if(currentLesson.name != "Unknown")
                {
                    foreach (Unit unit in currentLesson.units)
                    {
                        if (!curPlayer.Value.IsUnitComplete(unit.id))
                        {
                            isLessonCompleted = false;
                            break;
                        }
                    }
                }
                // Sent on every call while all units of the mission are complete, not only the
                // first time, with the total star count as the value.
                if (isLessonCompleted)
                {
                    //Report info
                    string EventNameLesson = Utils.getPlatformString() + ":Missions:" + currentLesson.name + ":Completed:Stars";
                    Utils.createDesignEvent(EventNameLesson, totalEarned);
                    
                    string EventName = Utils.getPlatformString() + ":Missions:Completed:Stars";
                    Utils.createDesignEvent(EventName, totalEarned);
                }
            }
        }
        else
        {
            DebugExtras.LogWarning("No player loaded");
        }
    }

    public static int GetUnitProgress(Unit unit)
    {
        if (curPlayer.HasValue)
        {
            return curPlayer.Value.GetUnitScore(unit.id);
        }
        else
        {
            DebugExtras.LogWarning("No player loaded");
            return 0;
        }
    }


    public static int GetTotalStarsEarned()
    {
        int total = 0;
        // Sums stars for each scored unit still in the curriculum; with no profile loaded, Value
        // throws InvalidOperationException.
        foreach(System.Collections.Generic.KeyValuePair<string, int> pair in curPlayer.Value.unitScores)
        {
            if (CurriculumControl.IsUnitInCurriculum(pair.Key))
            {
                total += CurriculumControl.GetUnit(pair.Key).GetStarsEarned(pair.Value);
            }
        }
        return total;
    }

    // Video utils 
    // ================================================================================================================
    public static bool HasVideoBeenWatched(VideoUnit videoUnit)
    {
        // Needs a loaded profile: with none, Value throws InvalidOperationException.
        DebugExtras.Assert(curPlayer.HasValue);
        return curPlayer.Value.IsVideoWatched(videoUnit.id);
    }

    public static void MarkVideoAsWatched(VideoUnit videoUnit)
    {
        DebugExtras.Assert(curPlayer.HasValue);
        // Same path as the other updates: copy, store, save, then sync when online.
        curPlayer = curPlayer.Value.MarkVideoWatched(videoUnit.id);
        localPlayers[curPlayer.Value.ID] = curPlayer.Value;
        UpdateLocalPlayers();

        if (curPlayer.Value.isOnline)
            SyncCurPlayer();
    }

	// Tune Recording utils 
	// ================================================================================================================
	public static bool HasSongBeenRecorded(TuneUnit tune)
	{
        DebugExtras.Assert(curPlayer.HasValue);
        return curPlayer.Value.IsSongRecorded(tune.id);
    }

    public static Coroutine GetSongRecording(TuneUnit tune, out RecordingInfo recording)
    {
        DebugExtras.Assert(curPlayer.HasValue);
        // Without a recording, both the returned coroutine and recording are null, so callers must
        // check before yielding.
        if (!curPlayer.Value.IsSongRecorded(tune.id))
        {
            recording = null;
            DebugExtras.LogError("no recording for tune: " + tune);
            return null;
        }
        // recording is set at once, so the caller can use its clip after yielding on the returned
        // coroutine.
        recording = curPlayer.Value.GetRecordingInfo(tune.id);

        // Runs on the singleton instance, so that instance must exist.
        return instance.StartCoroutine(instance._GetSongRecording(tune, recording));
    }

    IEnumerator _GetSongRecording(TuneUnit tune, RecordingInfo recordingInfo)
    {
        // Waits for the load, then polls once per frame until the clip reports it is ready to
        // play.
        yield return recordingInfo.Load();
        while (!recordingInfo.clip.isReadyToPlay)
            yield return 0;
    }

    public static void AddSongRecording(TuneUnit tune, RecordingInfo recordingInfo)
    {
        DebugExtras.Assert(curPlayer.HasValue);
        // The tune is first recorded as a completed unit, which saves and may sync on its own;
        // this method then saves and syncs again.
        UnitComplete(tune);

        // Checked before SetRecording, so it reflects whether a recording existed before this
        // call.
        bool firstTimeRecording = !HasSongBeenRecorded(tune);

        // A later recording of the same tune replaces the stored one.
        recordingInfo.Save();
        curPlayer = curPlayer.Value.SetRecording(tune.id, recordingInfo);
        localPlayers[curPlayer.Value.ID] = curPlayer.Value;
        UpdateLocalPlayers();
        if (curPlayer.Value.isOnline)
            SyncCurPlayer();

        // The all-tunes event is checked only on a first recording, since a re-recording cannot
        // change whether every tune has one.
        if (firstTimeRecording)
        {
            bool allTunesRecorded = true;
            foreach (TuneUnit tu in CurriculumControl.GetUnitsOfType<TuneUnit>())
            {
                if (!HasSongBeenRecorded(tu))
                {
                    allTunesRecorded = false;
                    break;
                }
            }

            if (allTunesRecorded)
                StatTracker.SubmitEvent("AllTunesRecorded");
        }
    }
    
    // Endless Mode Scores
    // ================================================================================================================
    public static int GetEndlessScore(GameType gameType)
    {
        if (curPlayer.HasValue)
        {
            return curPlayer.Value.GetEndlessScore(gameType);
        }
        else
        {
            DebugExtras.LogWarning("No player loaded");
            return 0;
        }
    }

    public static void SetEndlessScore(GameType gameType, int score)
    {
        if (curPlayer.HasValue)
        {
            // Only a higher score replaces a stored one.
            curPlayer = curPlayer.Value.SetEndlessScore(gameType, score);
            localPlayers[curPlayer.Value.ID] = curPlayer.Value;
            UpdateLocalPlayers();

            if (curPlayer.Value.isOnline)
            {
                SyncCurPlayer();
            }
        }
        else
        {
            DebugExtras.LogWarning("No player loaded");
        }
    }


    // Tutorials Completed
    // ================================================================================================================
    public static int GetTutorialsCompleted(GameType forGameType)
    {
        if (curPlayer.HasValue)
        {
            return curPlayer.Value.GetTutorialsCompleted(forGameType);
        }
        else
        {
            DebugExtras.LogWarning("No player loaded");
            return 0;
        }
    }

    public static void CompleteTutorial(GameType forGameType, int tutIndexCompleted)
    {
        if (curPlayer.HasValue)
        {
            // The stored count only rises; a lower index leaves it unchanged.
            curPlayer = curPlayer.Value.CompleteTutorial(forGameType, tutIndexCompleted);
            localPlayers[curPlayer.Value.ID] = curPlayer.Value;
            UpdateLocalPlayers();

            if (curPlayer.Value.isOnline)
            {
                SyncCurPlayer();
            }
        }
        else
        {
            DebugExtras.LogWarning("No player loaded");
        }
    }
}


/// <summary>
/// Profile value: identity fields are readonly, and each update method returns a new PlayerInfo
/// from the copy constructor, but the collections it changes are shared with the receiver.
/// default(PlayerInfo) has a null ID, which callers treat as no profile.
/// </summary>
public struct PlayerInfo
{
    public readonly string name;
    public readonly string ID;
    public readonly Instrument instrument;
    public readonly AvatarName avatar;
    public readonly BlastAPhone blastAPhone;

    public Dictionary<string, int> unitScores;
    public Dictionary<GameType, int> endlessScores;
    public Dictionary<GameType, int> completedTutorials;
    public List<string> watchedVideos;
    public Dictionary<string, RecordingInfo> recordings;

    public PlayerInfo(string name, Instrument instrument, AvatarName avatar, BlastAPhone blastAPhone, string ID = "")
        : this()
    {
        this.name = name;
        // An empty ID means a new profile, which gets one built from the UTC tick count, the
        // device's unique identifier and the name; any other value, including one loaded from
        // storage, is kept.
        this.ID = (ID == string.Empty)? DateTime.UtcNow.Ticks + SystemInfo.deviceUniqueIdentifier + name : ID;
        this.instrument = instrument;
        this.avatar = avatar;
        this.blastAPhone = blastAPhone;
        // An empty parse ID marks the profile as offline.
        parseID = string.Empty;

        unitScores = new Dictionary<string, int>();
        endlessScores = new Dictionary<GameType, int>();
        completedTutorials = new Dictionary<GameType, int>();
        watchedVideos = new List<string>();
        recordings = new Dictionary<string, RecordingInfo>();
    }

    public PlayerInfo(PlayerInfo other)
        : this()
    {
        name = other.name;
        ID = other.ID;
        instrument = other.instrument;
        avatar = other.avatar;
        blastAPhone = other.blastAPhone;
        parseID = other.parseID;

        // Collections are shared by reference, not copied, so a change made through the copy shows
        // in the original too; only null ones, e.g. from default(PlayerInfo), are replaced with
        // empty ones.
        unitScores = other.unitScores ?? new Dictionary<string, int>();
        endlessScores = other.endlessScores ?? new Dictionary<GameType, int>();
        completedTutorials = other.completedTutorials ?? new Dictionary<GameType, int>();
        watchedVideos = other.watchedVideos ?? new List<string>();
        recordings = other.recordings ?? new Dictionary<string, RecordingInfo>();
    }

    public string parseID { get; private set; }
    /// <summary>
    /// Online means a non-empty parse ID; null and empty both count as offline.
    /// </summary>
    public bool isOnline { get { return !string.IsNullOrEmpty(parseID); } }

    public PlayerInfo SetParseID(string newID)
    {
        // Changes this value in place and returns it; on a copy obtained from Nullable.Value, the
        // caller must store the result.
        DebugExtras.Assert(!isOnline);
        parseID = newID;
        return this;
    }

    public bool IsUnitComplete(string unitID)
    {
        return unitScores.ContainsKey(unitID);
    }

    public PlayerInfo CompleteUnit(string unitID, int newProgress)
    {
        PlayerInfo updated = new PlayerInfo(this);

        int prevProgress;
        if (unitScores.TryGetValue(unitID, out prevProgress))
        {
            // Keeps the higher score: a stored 2 and a new 1 leaves 2.
            updated.unitScores[unitID] = Mathf.Max(newProgress, prevProgress);
        }
        else
        {
            updated.unitScores.Add(unitID, newProgress);
        }

        return updated;
    }

    public int GetUnitScore(string unitID)
    {
        int score;
        if (unitScores.TryGetValue(unitID, out score))
        {
            return score;
        }
        else
        {
            return 0;
        }
    }


    public bool IsVideoWatched(string unitID)
    {
        return watchedVideos.Contains(unitID);
    }

    public PlayerInfo MarkVideoWatched(string unitID)
    {
        PlayerInfo updated = new PlayerInfo(this); 
        updated.watchedVideos.AddUnique(unitID);
        return updated;
    }
    
    public int GetEndlessScore(GameType gameType)
    {
        int score = 0;
        DebugExtras.Log("Getting endless score for " + name);
        // On a miss TryGetValue sets score to 0, which is what a never-played game type returns.
        endlessScores.TryGetValue(gameType, out score);
        return score;
    }

    public PlayerInfo SetEndlessScore(GameType gameType, int score)
    {
        PlayerInfo updated = new PlayerInfo(this);

        int prevScore = 0;
        // The first score for a game type is stored as given; later ones are stored only if
        // higher.
        if (endlessScores.TryGetValue(gameType, out prevScore))
        {
            if (score > prevScore)
                updated.endlessScores[gameType] = score;
        }
        else
        {
            updated.endlessScores.Add(gameType, score);
        }

        return updated;
    }

    public int GetTutorialsCompleted(GameType gameType)
    {
        int num;
        if(completedTutorials.TryGetValue(gameType, out num))
        {
            return num;
        }
        else
        {
            return 0;
        }
    }

    public PlayerInfo CompleteTutorial(GameType forGameType, int tutIDCompleted)
    {
        PlayerInfo updated = new PlayerInfo(this); 
        // The first call stores tutIDCompleted. Later calls raise the stored value to
        // tutIDCompleted when it is higher.
        if (!updated.completedTutorials.TryAdd(forGameType, tutIDCompleted))
        {
            if (updated.completedTutorials[forGameType] < tutIDCompleted)
                updated.completedTutorials[forGameType] = tutIDCompleted;
        }
        return updated;
    }

    public bool IsSongRecorded(string tuneID)
    {
        return recordings.ContainsKey(tuneID);
    }

    public PlayerInfo SetRecording(string tuneID, RecordingInfo recording)
    {
        PlayerInfo updated = new PlayerInfo(this);
        // Adds the recording, or replaces the one already stored for this tune.
        if (!updated.recordings.TryAdd(tuneID, recording))
        {
            updated.recordings[tuneID] = recording;
        }
        return updated;
    }

    public RecordingInfo GetRecordingInfo(string tuneID)
    {
        RecordingInfo recording;
        if (recordings.TryGetValue(tuneID, out recording))
        {
            return recording;
        }
        else
        {
            DebugExtras.LogWarning("Tried to get info for unrecorded song");
            // Callers get null for a tune with no recording.
            return null;
        }
    }

    /// <summary>
    /// Merges other into a copy of this: unit scores, endless scores and tutorial counts take the
    /// higher value per key, and watched videos are united. Identity fields, parse ID and
    /// recordings come only from this profile. E.g. a local score of 2 and an online score of 3 for
    /// a unit give 3.
    /// </summary>
    public PlayerInfo Sync(PlayerInfo other)
    {
        DebugExtras.Assert(other.ID == ID);
        DebugExtras.Assert(other.parseID == parseID);

        PlayerInfo synced = new PlayerInfo(this);

        foreach (KeyValuePair<string, int> unitScore in other.unitScores)
        {
            synced = synced.CompleteUnit(unitScore.Key, unitScore.Value);
        }

        foreach (KeyValuePair<GameType, int> endlessScore in other.endlessScores)
        {
            synced = synced.SetEndlessScore(endlessScore.Key, endlessScore.Value);
        }

        foreach (KeyValuePair<GameType, int> tutCompleted in other.completedTutorials)
        {
            synced = synced.CompleteTutorial(tutCompleted.Key, tutCompleted.Value);
        }

        foreach (string videoID in other.watchedVideos)
        {
            synced = synced.MarkVideoWatched(videoID);
        }

        return synced;
    }
    

// Static 
// ========================================================================================================
    public static DBObject GetDBObject(PlayerInfo pi)
    {
        // Builds the online form: enums become their names and the GameType-keyed maps are rekeyed
        // by name so every key is a string; recordings are not included.
        DBObject obj = new DBObject("PlayerInfo");
        obj.Add("name", pi.name);
        obj.Add("ID", pi.ID);
        obj.Add("instrument", pi.instrument.ToString());
        obj.Add("avatar", pi.avatar.ToString());
        obj.Add("blastAPhone", pi.blastAPhone.ToString());
        obj.Add("parseID", pi.parseID);
        obj.Add("unitScores", pi.unitScores);
        var endlessScores = new Dictionary<string, int>();
        foreach (var points in pi.endlessScores)
        {
            endlessScores.Add(points.Key.ToString(), points.Value);
        }
        obj.Add("endlessScores", endlessScores);
        var tutsCompleted = new Dictionary<string, int>();
        foreach (var tuts in pi.completedTutorials)
        {
            tutsCompleted.Add(tuts.Key.ToString(), tuts.Value);
        }
        obj.Add("completedTutorials", tutsCompleted);
        obj.Add("watchedVideos", pi.watchedVideos);
        
        return obj;
    }

	public static void UpdateDBObject(PlayerInfo pi, DBObject dbObj)
	{
		// Writes the same fields as GetDBObject into an object fetched earlier, so that fetched
		// object is what SyncCurPlayer saves.
		dbObj["name"] = (pi.name);
		dbObj["ID"] = (pi.ID);
		dbObj["instrument"] = (pi.instrument.ToString());
		dbObj["avatar"] = (pi.avatar.ToString());
		dbObj["blastAPhone"] = (pi.blastAPhone.ToString());
		dbObj["parseID"] = (pi.parseID);
		dbObj["unitScores"] = (pi.unitScores);
		var endlessScores = new Dictionary<string, int>();
		foreach (var points in pi.endlessScores)
		{
			endlessScores.Add(points.Key.ToString(), points.Value);
		}
		dbObj["endlessScores"] = (endlessScores);
		var tutsCompleted = new Dictionary<string, int>();
		foreach (var tuts in pi.completedTutorials)
		{
			tutsCompleted.Add(tuts.Key.ToString(), tuts.Value);
		}
		dbObj["completedTutorials"] = (tutsCompleted);
		dbObj["watchedVideos"] = (pi.watchedVideos);
	}


    public static PlayerInfo GetPlayerInfo(DBObject dbObj)
    {
        try
        {
            // A stored empty ID makes the constructor generate a fresh one, giving the profile a
            // new identity.
            PlayerInfo pi = new PlayerInfo(
                dbObj.GetString("name"),
                dbObj.GetEnum<Instrument>("instrument"),
                dbObj.GetEnum<AvatarName>("avatar"),
                dbObj.GetEnum<BlastAPhone>("blastAPhone"),
                dbObj.GetString("ID")
                );
            
            pi.parseID = dbObj.GetString("parseID");

            pi.unitScores = new Dictionary<string, int>();
            foreach (KeyValuePair<string, object> item in dbObj.GetDictionary("unitScores"))
            {
                // Values go through ToString and int.Parse so any numeric type the store returns
                // is accepted; text that is not an integer throws and ends in the general catch.
                pi.unitScores.Add(item.Key, int.Parse(item.Value.ToString()));
            }

            pi.endlessScores = new Dictionary<GameType, int>();
            foreach (KeyValuePair<string, object> item in dbObj.GetDictionary("endlessScores"))
            {
                // GameType names are matched ignoring case; an unknown name makes Enum.Parse
                // throw, which is caught below.
                pi.endlessScores.Add((GameType)Enum.Parse(typeof(GameType), item.Key, true), int.Parse(item.Value.ToString()));
            }

            pi.completedTutorials = new Dictionary<GameType, int>();
            foreach (KeyValuePair<string, object> item in dbObj.GetDictionary("completedTutorials"))
            {
                pi.completedTutorials.Add((GameType)Enum.Parse(typeof(GameType), item.Key, true), int.Parse(item.Value.ToString()));
            }

            pi.watchedVideos = new List<string>();
            foreach (string videoID in dbObj.GetList("watchedVideos"))
            {
                pi.watchedVideos.Add(videoID);
            }
            return pi;
        }
        catch (KeyNotFoundException e)
        {
            DebugExtras.LogWarning("Parse playerInfo obj in invalid format");
            DebugExtras.LogWarning(e);
            // On failure it returns default(PlayerInfo), whose ID is null; callers check for it.
            return default(PlayerInfo);
        }
        catch (Exception e)
        {
            DebugExtras.LogWarning("Couldn't parse playerInfo obj");
            DebugExtras.LogWarning(e);
            return default(PlayerInfo);
        }
    }
}
