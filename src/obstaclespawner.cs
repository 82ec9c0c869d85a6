/*
 * Runs a rhythm level. LoadLevel queues NoteInfo entries with rests between phrases. Each frame,
 * Update spawns queued entries as scrolling Note or Rest objects a fixed number of beats ahead of
 * the metronome, then advances the current object once its start time passes. musicalObjects keeps
 * spawn order, atNote indexes the current object, and phraseStart plus the phraseEnds queue bound
 * the active phrase. Rewind and fast forward scroll to those bounds, and Pause/UnPause freeze the
 * scroller, metronome and timer together. StartRunning needs the phrase's first object already
 * spawned.
 */
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.UI;

public class ObstacleSpawner : BehaviourBase {
    public Note notePrefab;
    public Rest restPrefab;
    public Transform barlinePrefab;
    public Transform barLinePos;
    public AudioClip rewindSound;

    public bool isRest;
    public RhythmMessage message;

    /// <summary>
    /// Width given to every note when constantLength is set, whatever its duration.
    /// </summary>
    public float constantNoteWorldLength = 2f;

    /// <summary>
    /// World units per beat; LoadLevel may double or quadruple it.
    /// </summary>
    public float beatWorldLength = 2f;
    public int beatsPerBar = 4;
    /// <summary>
    /// Objects are kept spawned up to this many beats past the metronome's current beat.
    /// </summary>
    public int beatsAhead = 12;

    public GameObject playerMarker;
    public ScrollStuffSpawn occluderSpawner;
    public Metronome metronome;
    public Runner player;
    public RhythmUIControl uiControl;
    public Button pauseButton;
    public float delay;

    /// <summary>
    /// startTime is in seconds (spawnedBeats * 60 / bpm); startDist is the track position before
    /// the player offset, used as the scroll target for rewinds.
    /// </summary>
    struct MusicObjectInfo {
        public MusicalObject musicObj;
        public float startTime, startDist;
        public MusicObjectInfo(MusicalObject musicObj, float startTime, float startDist) {
            this.musicObj = musicObj;
            this.startTime = startTime;
            this.startDist = startDist;
        }
    }
    List<MusicObjectInfo> musicalObjects = new List<MusicObjectInfo>();
    /// <summary>
    /// -1 until the first object is reached; StartRunning shows the level message and starts the
    /// timer only in that state.
    /// </summary>
    int atNote = -1;

    public int stagePhrases { get; private set; }

    Queue<NoteInfo> notesToSpawn = new Queue<NoteInfo>();
    /// <summary>
    /// Starts as a whole rest so the first spawned rest counts as connected at its front.
    /// </summary>
    NoteInfo lastNoteSpawned;
    List<NoteInfo[]> possibleEndlessPhrases = new List<NoteInfo[]>();

    int phraseStart;
    /// <summary>
    /// Each entry is the musicalObjects index one past a phrase's last object, which is also where
    /// the next phrase begins.
    /// </summary>
    Queue<int> phraseEnds = new Queue<int>();

    /// <summary>
    /// Running total of spawned beats, driving positions, start times and bar lines.
    /// </summary>
    float spawnedBeats;
    int spawnedNotes;
    string levelMessage;

    bool constantLength;

    public float runSpeed { get; private set; }
    public bool levelDone { get; private set; }
    public float bpm { get; private set; }

    protected override void Awake() {
        base.Awake();
        lastNoteSpawned = new NoteInfo(NoteType.Whole, true);
        pauseButton.onClick.AddListener(Pause);
    }

    protected override void Start() {
        base.Start();
    }

    protected override void Update() {
        base.Update();

        SpawnNotesToBeat(metronome.beat + beatsAhead);

        if(metronome.time > 0 && !isPaused && Input.GetKeyDown(KeyCode.Escape))
            Pause();

        if(musicalObjects.Count > 0) {
            int nextNote = atNote + 1;
            // At most one object is advanced per frame.
            if(nextNote < musicalObjects.Count && musicalObjects[nextNote].startTime < metronome.time) {

                if(musicalObjects[nextNote].musicObj.GetComponent<Rest>() != null) {
                    isRest = true;
                }
                else {
                    isRest = false;
                }
                // Outside endless mode, reaching a phrase end closes that phrase. The message is
                // chosen before AdvancePhrase dequeues, so a single remaining end means the level
                // is complete. The mode test comes first, which keeps Peek off the empty queue in
                // endless mode.
                if(RhythmMaster.gameMode != GameMode.Endless && nextNote >= phraseEnds.Peek()) {
                    message.ShowMessage((phraseEnds.Count > 1) ? "Phrase Complete" : "Level Complete");
                    AdvancePhrase();
                }

                if(nextNote < musicalObjects.Count) {
                    if(atNote >= 0)
                        musicalObjects[atNote].musicObj.Highlight(false);
                    atNote = nextNote;
                    musicalObjects[nextNote].musicObj.Highlight(true);
                    // Applies the constant-length speed correction; see GetSpeedMultiplier.
                    if(constantLength)
                        Scroller.SetScrollSpeedMultiplier(GetSpeedMultiplier(musicalObjects[nextNote].musicObj.noteType));
                }
            }
        }
    }

    void SetBPM(int newBpm) {
        bpm = newBpm;
        // For example, 2 units per beat at 120 bpm gives 4 units per second.
        runSpeed = beatWorldLength * newBpm / 60;
    }

    public void LoadLevel(RhythmMaster.RhythmLevel level) {

        // Endless levels and levels with eighths or dotted quarters get wider beats so short notes
        // have room: ×2 below 100 bpm, otherwise ×4.
        bool doubleSpeed = false;
        if(level.isEndless) {
            doubleSpeed = true;
        }
        else {
            foreach(NoteInfo[] phrase in level.phrases) {
                foreach(NoteInfo note in phrase) {
                    if(note.noteType == NoteType.Eighth || note.noteType == NoteType.DottedQuarter) {
                        doubleSpeed = true;
                        break;
                    }
                }
            }
        }
        if(doubleSpeed) {
            if(level.bpm < 100)
                beatWorldLength *= 2;
            else
                beatWorldLength *= 4;
        }

        SetBPM(level.bpm);
        metronome.beep = level.playMetronomeBeeps;
        constantLength = level.constantLengthNotes;
        playerMarker.SetActive(level.showPlayerMarker);
        // Cloud level 3 gives full opacity and 0 makes the clouds invisible.
        occluderSpawner.spriteColor = new Color(1, 1, 1, level.cloudLevel / 3f);
        levelMessage = level.levelMessage;

        if(level.isEndless) {
            // Endless runs open with two bars of rest; phrases are then drawn at random from the
            // pool by SpawnNotesToBeat.
            notesToSpawn.Enqueue(new NoteInfo(NoteType.Whole, true));
            notesToSpawn.Enqueue(new NoteInfo(NoteType.Whole, true));

            possibleEndlessPhrases.AddRange(level.phrases);
        }
        else {
            // A single phrase is played four times, and two phrases play as A A B A.
            if(level.phrases.Length == 1) {
                SpawnPhrase(level.phrases[0]);
                SpawnPhrase(level.phrases[0]);
                SpawnPhrase(level.phrases[0]);
                SpawnPhrase(level.phrases[0]);
            }
            else if(level.phrases.Length == 2) {
                SpawnPhrase(level.phrases[0]);
                SpawnPhrase(level.phrases[0]);
                SpawnPhrase(level.phrases[1]);
                SpawnPhrase(level.phrases[0]);
            }

            // The trailing rests keep the track scrolling after the last phrase; they belong to no
            // phrase.
            AddLevelEnd();
        }
    }

    public void AdvanceEndlessStage(EndlessRhythmInfo.Stage nextStage) {
        // Only the pool changes; entries already queued from the previous stage still play.
        possibleEndlessPhrases.Clear();
        possibleEndlessPhrases.AddRange(nextStage.level.phrases);
        metronome.beep = nextStage.level.playMetronomeBeeps;
        playerMarker.SetActive(nextStage.level.showPlayerMarker);
        occluderSpawner.spriteColor = new Color(1, 1, 1, nextStage.level.cloudLevel / 3f);
        stagePhrases = 0;
    }

    public void StartRunning() {
        // Scrolling starts only if this component is enabled and not paused.
        if(enabled && !isPaused)
            Scroller.baseSpeed = -runSpeed;
        // Shown once, for two bars; 4 beats per bar at 120 bpm gives 4 seconds.
        if(atNote == -1 && !string.IsNullOrEmpty(levelMessage))
            message.ShowMessage(levelMessage, beatsPerBar * 2f * 60 / bpm);
        if(atNote == -1)
            TimerManager.rhythmTimer.start();
        // Setting atNote just before the phrase makes Update's next step highlight the phrase's
        // first object, which also covers restarts after a rewind.
        atNote = phraseStart - 1;
        player.ResetInputs();
        metronome.StartMetronome((int)bpm, beatsPerBar, musicalObjects[phraseStart].startTime);
    }

    public Coroutine RewindToPhraseStart(float inTime) {
        AudioSource.PlayClipAtPoint(rewindSound, transform.position);

        // The scroll distance is the negated track position, since the world moves left.
        float phraseStartDist = -musicalObjects[phraseStart].startDist;
        DebugExtras.Log("Rewinding to: " + phraseStartDist);
        Scroller.SetScrollSpeedMultiplier(1);
        // The eased scroll is snapped to the exact target at the end, and objects from the phrase
        // onward return to their pre-pass state.
        return StartCoroutine(LerpValue(Scroller.baseScrollDist, phraseStartDist, inTime, f => Scroller.SetScrollDist(f), () => {
            Scroller.SetScrollDist(phraseStartDist);
            DebugExtras.Log("Rewinded to " + Scroller.baseScrollDist);
            ResetNotes();
        }, MathUtils.Easer.Equations.QuadEaseInOut));
    }

    public Coroutine FastForwardToPhraseEnd(float inTime) {
        message.ShowMessage("Phrase Incomplete");
        AudioSource.PlayClipAtPoint(rewindSound, transform.position);

        // Spawns past the look-ahead one beat at a time until the current phrase's end object
        // exists, or until the queue runs dry.
        int beat = Mathf.CeilToInt(spawnedBeats + beatsAhead);
        while(notesToSpawn.Count > 0 && phraseEnds.Peek() >= musicalObjects.Count) {
            SpawnNotesToBeat(++beat);
        }

        float phraseStartDist = -musicalObjects[phraseEnds.Peek()].startDist;
        DebugExtras.Log("Fast forwarding to " + phraseStartDist);
        // The multiplier is layer 0's remaining distance to the target divided by the base
        // scroll's remaining distance.
        Scroller.SetScrollSpeedMultiplier((Scroller.GetLayerScrollDist(0) - phraseStartDist) / (Scroller.baseScrollDist - phraseStartDist));
        return StartCoroutine(LerpValue(Scroller.baseScrollDist, phraseStartDist, inTime, f => Scroller.SetScrollDist(f), () => {
            Scroller.SetScrollDist(phraseStartDist);
            Scroller.SetScrollSpeedMultiplier(1);
            // Once the scroll lands, the skipped phrase is closed as if completed and the
            // remaining objects are reset.
            AdvancePhrase();
            ResetNotes();
        }, MathUtils.Easer.Equations.QuadEaseInOut));
    }

    void ResetNotes() {
        // Covers every spawned object from the phrase start on, including ones from later phrases.
        for(int i = phraseStart; i < musicalObjects.Count; i++) {
            if(musicalObjects[i].musicObj) {
                musicalObjects[i].musicObj.SetPrePass();
            } else {
                DebugExtras.LogError("Tried to reset nonexistent note");
            }
        }
    }

    public bool isPaused { get; private set; }

    public void Pause() {
        // The asserts expect Pause and UnPause to alternate.
        DebugExtras.Assert(!isPaused);
        uiControl.ShowPauseScreen();
        Scroller.baseSpeed = 0;
        metronome.Pause();
        isPaused = true;
        TimerManager.rhythmTimer.pause();
    }

    public void UnPause() {
        DebugExtras.Assert(isPaused);
        Scroller.baseSpeed = -runSpeed;
        metronome.UnPause();
        // Inputs are cleared so presses made while paused aren't scored.
        player.ResetInputs();
        isPaused = false;
        TimerManager.rhythmTimer.resume();
    }

    void SpawnPhrase(NoteInfo[] notes) {
        float phraseLength = 0;
        // Only the first phrase gets an extra leading rest, giving it two bars of rest; later
        // phrases get one.
        if(notesToSpawn.Count == 0) {
            notesToSpawn.Enqueue(new NoteInfo(NoteType.Whole, true));
            phraseLength += GetNoteLength(NoteType.Whole);
        }
        notesToSpawn.Enqueue(new NoteInfo(NoteType.Whole, true));
        phraseLength += GetNoteLength(NoteType.Whole);
        for(int i = 0; i < notes.Length; i++) {
            notesToSpawn.Enqueue(notes[i]);
            phraseLength += GetNoteLength(notes[i].noteType);
        }
        // Objects already spawned plus queued entries give the end index. For a first phrase of
        // three notes on an empty queue that is 0 + 5, so indices 0 to 4 (two rests, three notes)
        // form the phrase.
        phraseEnds.Enqueue(spawnedNotes + notesToSpawn.Count);

        // killDist only moves further negative, to at least one phrase plus one bar. A 16-unit
        // phrase with 2 units per beat and 4 beats per bar gives -24.
        Scroller.killDist = Mathf.Min(Scroller.killDist, -phraseLength - beatWorldLength * beatsPerBar);
        stagePhrases++;
    }

    void SpawnEndlessPhrase(NoteInfo[] notes) {
        // Endless phrases add no rests or phrase ends, so the stream has no phrase boundaries.
        foreach(NoteInfo note in notes)
            notesToSpawn.Enqueue(note);
        stagePhrases++;
    }

    void AddLevelEnd() {
        // Eight whole rests give 32 beats of run-out after the final phrase.
        notesToSpawn.Enqueue(new NoteInfo(NoteType.Whole, true));
        notesToSpawn.Enqueue(new NoteInfo(NoteType.Whole, true));
        notesToSpawn.Enqueue(new NoteInfo(NoteType.Whole, true));
        notesToSpawn.Enqueue(new NoteInfo(NoteType.Whole, true));
        notesToSpawn.Enqueue(new NoteInfo(NoteType.Whole, true));
        notesToSpawn.Enqueue(new NoteInfo(NoteType.Whole, true));
        notesToSpawn.Enqueue(new NoteInfo(NoteType.Whole, true));
        notesToSpawn.Enqueue(new NoteInfo(NoteType.Whole, true));
    }

    void AdvancePhrase() {
        RunnerScorer.OnPhraseEnd();
        int newPhraseStart = phraseEnds.Dequeue();
        // Every object of the finished phrase gets its after-pass handling.
        for(int i = phraseStart; i < newPhraseStart; ++i) {
            musicalObjects[i].musicObj.SetPassed();
        }
        phraseStart = newPhraseStart;
        // With no phrase ends left, this component disables itself so Update stops, and completion
        // fires two bars later.
        if(phraseEnds.Count == 0) {
            levelDone = true;
            enabled = false;
            Scroller.baseSpeed = 0;
            Invoke("OnLevelComplete", 60.0f / bpm * beatsPerBar * 2);
            TimerManager.rhythmTimer.stop();
        }
    }

    void SpawnNotesToBeat(int beat) {
        while (notesToSpawn.Count > 0 && spawnedBeats < beat) {
            // With one entry left in endless mode, a random phrase is appended before dequeuing,
            // so the Peek below always finds a successor and the stream never ends.
            if(notesToSpawn.Count == 1 && RhythmMaster.gameMode == GameMode.Endless)
                SpawnEndlessPhrase(possibleEndlessPhrases.RandomElement());

            NoteInfo note = notesToSpawn.Dequeue();
            bool connectedFront, connectedBack;
            // Rests connect to neighbouring rests and notes to neighbouring notes. At the end of
            // the queue a rest counts as connected behind it, while a note does not.
            if(note.isRest) {
                connectedFront = lastNoteSpawned.isRest;
                connectedBack = notesToSpawn.Count > 0 ? notesToSpawn.Peek().isRest : true;
            }
            else {
                connectedFront = !lastNoteSpawned.isRest;
                connectedBack = notesToSpawn.Count > 0 ? !notesToSpawn.Peek().isRest : false;
            }
            AddNote(note.noteType, note.isRest, connectedFront, connectedBack);
            lastNoteSpawned = note;
        }
    }

    private MusicalObject AddNote(NoteType noteType, bool isRest, bool connectedFront, bool connectedBack) {
        // Constant-length mode spaces objects by count; otherwise they are spaced by beats.
        float pos = constantLength ?
            spawnedNotes * constantNoteWorldLength:
            spawnedBeats * beatWorldLength;

        // Turns the track position into an offset from the spawner. It adds the player's x, the
        // delay distance and layer 0's current scroll so new objects line up with ones already
        // scrolled.
        float distFromPlayer = player.transform.position.x + pos + delay * runSpeed + Scroller.GetLayerScrollDist(0) - transform.position.x;

        // The beat within the bar; a bar line is placed 0.3 units ahead of any object starting a
        // bar.
        float barBeat = Mathf.Repeat(spawnedBeats, beatsPerBar);
        if(Mathf.Approximately(barBeat, 0)) {
            Transform barLine = Instantiate(barlinePrefab, barLinePos.position + transform.right * (distFromPlayer - 0.3f), Quaternion.identity) as Transform;
            Scroller.AddScrollObject(barLine, 0);
        }

        MusicalObject note;
        if(isRest) {
            note = Instantiate(restPrefab, transform.position + transform.right * distFromPlayer, Quaternion.identity) as Rest;
        } else {
            note = Instantiate(notePrefab, transform.position + transform.right * distFromPlayer, Quaternion.identity) as Note;
        }

        Scroller.AddScrollObject(note.transform, 0);

        // Recorded before SetNoteType because Note.SetNoteType calls GetLastMusicalObject(this),
        // which searches this list.
        musicalObjects.Add(new MusicObjectInfo(note, spawnedBeats * 60.0f / bpm, pos));
        note.SetNoteType(noteType, connectedFront, connectedBack, GetNoteLength(noteType),
            barBeat);
        DebugExtras.Log("Spawned note " + noteType + " of beats " + MusicalObject.NoteTypeToBeats(noteType));
        spawnedNotes++;
        // The counters advance only after the object is set up, so barBeat and startTime describe
        // where this object begins.
        spawnedBeats += MusicalObject.NoteTypeToBeats(noteType);

        return note;
    }

    void OnLevelComplete() {
        FindObjectOfType<Runner>().enabled = false;
        RhythmMaster.LevelComplete();
    }

    public float GetNoteLength(NoteType noteType) {
        return constantLength ? constantNoteWorldLength : beatWorldLength * MusicalObject.NoteTypeToBeats(noteType);
    }

    public float GetSpeedMultiplier(NoteType noteType) {
        // With constant width 2, 2 units per beat and a half note, the result is 2 / 4 = 0.5.
        // Scrolling at half speed over the shortened platform keeps its two-beat duration.
        return constantLength ? constantNoteWorldLength / (beatWorldLength * MusicalObject.NoteTypeToBeats(noteType)) : 1;
    }

    public MusicalObject GetClosestMusicalObject() {
        // Finds the first object whose start time hasn't come yet, then returns whichever of it
        // and the one before is nearer the player in x. If every object has started, the last one
        // is returned.
        int nextObjectAfter = -1;
        while(++nextObjectAfter < musicalObjects.Count) {
            MusicObjectInfo info = musicalObjects[nextObjectAfter];
            if(info.startTime >= metronome.time)
                break;
        }

        if(nextObjectAfter == 0 || 
            (nextObjectAfter < musicalObjects.Count && 
            musicalObjects[nextObjectAfter].musicObj.transform.position.x - player.transform.position.x <
            player.transform.position.x - musicalObjects[nextObjectAfter - 1].musicObj.transform.position.x ))
            return musicalObjects[nextObjectAfter].musicObj;
        else
            return musicalObjects[nextObjectAfter - 1].musicObj;
    }

    public float GetTimeToNote(MusicalObject musicObj) {
        // Negative once the object is behind the player.
        return (musicObj.transform.position.x - player.transform.position.x) / runSpeed;
    }

    public MusicalObject GetLastMusicalObject(MusicalObject beforeObj) {
        // Linear search; returns null with a warning for the first object or one not in the list.
        for(int i = 0; i < musicalObjects.Count; i++)
            if(musicalObjects[i].musicObj == beforeObj) {
                if(i == 0) {
                    DebugExtras.LogWarning("There is no object before " + beforeObj);
                    return null;
                }
                return musicalObjects[i - 1].musicObj;
            }
        DebugExtras.LogWarning(beforeObj + " doesn't exist in phrase");
        return null;
    }

    public Note GetLastNote() {
        // Walks back from the current object, skipping rests; null if atNote is -1 or only rests
        // precede.
        for(int i = atNote; i >= 0; i--) {
            DebugExtras.Log("Checking for last note from " + i);
            Note lastNote = musicalObjects[i].musicObj as Note;
            if(lastNote)
                return lastNote;
        }
        return null;
    }

    public MusicalObject GetNextMusicalObject(MusicalObject afterObj) {
        // The loop stops before the last object, so asking after the last one logs a warning and
        // returns null.
        for(int i = 0; i < musicalObjects.Count - 1; i++)
            if(musicalObjects[i].musicObj == afterObj)
                return musicalObjects[i + 1].musicObj;
        DebugExtras.LogWarning(afterObj + " doesn't exist in phrase");
        return null;
    }

    public Note GetNextNote(MusicalObject afterObj = null) {
        // With no afterObj, the first Note in the list is returned; otherwise the first Note after
        // that object.
        bool canReturnFirstNote = afterObj == null;
        for(int i = 0; i < musicalObjects.Count; i++) {
            if(canReturnFirstNote) {
                Note nextNote = musicalObjects[i].musicObj as Note;
                if(nextNote) {
                    return nextNote;
                }
            } else if(afterObj == musicalObjects[i].musicObj)
                canReturnFirstNote = true;
        }
        DebugExtras.LogWarning("No note found after " + afterObj);
        return null;
    }

    public void ClearNotes() {
        foreach(MusicObjectInfo musicalObjectInfo in musicalObjects) {
            // Objects already destroyed are skipped. The counters and phrase queues are left as
            // they are.
            if(musicalObjectInfo.musicObj)
                Destroy(musicalObjectInfo.musicObj.gameObject);
        }
        musicalObjects.Clear();
    }
}
