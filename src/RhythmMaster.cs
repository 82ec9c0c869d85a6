/*
 * Runs the rhythm game from one persistent instance that keeps the current mode, unit, level,
 * difficulty and endless stage in static state. The Load methods set that state and pass a level
 * to LoadLevel, which parses its phrase string and starts a coroutine. The coroutine loads the
 * rhythm scene and configures the spawner, scorer and pause screen it finds there. During endless
 * play Update moves through the stages as the spawner reports finished phrases. Reload repeats the
 * last load from the stored state, LevelComplete records the score for the mode, and Quit returns
 * to the menu.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class RhythmMaster : StaticBehaviour<RhythmMaster> {

    [System.Serializable]
    public struct RhythmLevel
    {
        public int bpm;
        public bool playMetronomeBeeps;
        public bool showPlayerMarker;
        public bool constantLengthNotes;

        //The set of cloud tiles to load
        public int cloudLevel;

        //The phrase strings
        public string phraseString;
        
        //The phrase objects - this will only be constructed at load time,
        //not serialised
        [HideInInspector]
        public NoteInfo[][] phrases;

        public NoteInfo[] newNotes;

        [Multiline]
        public string levelMessage;

        public bool isEndless;

        /// <summary>
        /// Fills phrases from phraseString when it has not been parsed yet, so this also works on
        /// levels that never went through LoadLevel. It then feeds every note of every phrase,
        /// phrase by phrase, to AddUnique on a new list.
        /// </summary>
        public List<NoteInfo> GetNoteTypes()
        {
            if (phrases == null)
            {
                phrases = ParseLevelString(phraseString);
            }

            List<NoteInfo> noteTypes = new List<NoteInfo>();
            foreach (NoteInfo[] phrase in phrases)
            {
                foreach (NoteInfo note in phrase)
                {
                    noteTypes.AddUnique(note);
                }
            }
            return noteTypes;
        }

        /// <summary>
        /// Reads one character at a time. W, H, Q and E add whole, half, quarter and eighth notes,
        /// and the second NoteInfo argument records whether the letter was lowercase. A following d
        /// or D marks the note dotted and is skipped; it turns H and Q into their dotted types,
        /// while W and E ignore it. A comma or bar closes the current phrase even if it is empty,
        /// whereas a trailing phrase is kept only if it has notes. For example, "qqhd|w" gives
        /// [Quarter, Quarter, DottedHalf] and [Whole]. A null string throws on Length.
        /// </summary>
        public static NoteInfo[][] ParseLevelString(string levelString)
        {
            List<NoteInfo[]> phrases = new List<NoteInfo[]>();
            List<NoteInfo> curPhrase = new List<NoteInfo>();

            for (int i = 0; i < levelString.Length; i++)
            {
                char c = levelString[i];
                bool dotted = false;

                // The lookahead runs before the switch, so a d after a comma, a bar, or a whole or
                // eighth note is also consumed. Stopping one character short of the end keeps i +
                // 1 in range.
                if (i < levelString.Length - 1)
                {
                    if (char.ToLower(levelString[i + 1]) == 'd')
                    {
                        dotted = true;
                        i++;
                    }
                }

                switch (c)
                {
                    case ',':
                    case '|':
                        phrases.Add(curPhrase.ToArray());
                        curPhrase = new List<NoteInfo>();
                        break;
                    case 'W':
                    case 'w':
                        curPhrase.Add(new NoteInfo(NoteType.Whole, char.IsLower(c)));
                        break;
                    case 'H':
                    case 'h':
                        curPhrase.Add(new NoteInfo((dotted ? NoteType.DottedHalf : NoteType.Half), char.IsLower(c)));
                        break;
                    case 'Q':
                    case 'q':
                        curPhrase.Add(new NoteInfo((dotted ? NoteType.DottedQuarter : NoteType.Quarter), char.IsLower(c)));
                        break;
                    case 'E':
                    case 'e':
                        curPhrase.Add(new NoteInfo(NoteType.Eighth, char.IsLower(c)));
                        break;
                    default:
                        if (!char.IsWhiteSpace(c))
                        {
                            DebugExtras.LogWarning("Unrecognised char in level string " + c);
                        }
                        break;
                }

            }

            // Without this, the notes after the last separator would be lost. An empty string
            // yields an empty array.
            if (curPhrase.Count > 0)
            {
                phrases.Add(curPhrase.ToArray());
            }

            return phrases.ToArray();
        }
    }

    /// <summary>
    /// This and the four fields after it are read only in Start when no player is loaded. They
    /// choose between a debug endless run with noInstrumentEndlessInfo and the debugLevel unit,
    /// either in practice mode at debugDifficulty or as a curriculum unit.
    /// </summary>
    public bool debugRunEndless;

    public EndlessRhythmInfo noInstrumentEndlessInfo;

    public RhythmUnit debugLevel;
    public bool debugPracticeMode;
    public int debugDifficulty;

    public static GameMode gameMode
    {
        get; private set;
    }

    public static RhythmUnit curUnit
    {
        get; private set;
    }

    public static RhythmLevel curLevel
    {
        get; private set;
    }

    public static int curDifficulty
    {
        get;
        private set;
    }

    /// <summary>
    /// Set while _LoadLevel runs; the assert at its start flags a second load begun before the
    /// first has finished.
    /// </summary>
    private static bool loading = false;

	// Use this for initialization
	protected override void Awake() {
        base.Awake();
        DontDestroyOnLoad(gameObject);
	}

    /// <summary>
    /// Index into curEndlessInfo.stages during endless play. Quit also increments it when no player
    /// is loaded.
    /// </summary>
    private static int levelIndex;
    private static EndlessRhythmInfo curEndlessInfo;

    /// <summary>
    /// Looked up in the rhythm scene after each load. Update tests it as a Unity object, which
    /// reads false once that scene's spawner has been destroyed.
    /// </summary>
    private static ObstacleSpawner spawner;

    protected override void Start()
    {
        base.Start();
        // Only the registered instance goes on; any other copy skips the debug start.
        if (this != instance) return;

        levelIndex = 0;
        if (!PlayerControl.playerLoaded)
        {
            if (debugRunEndless)
            {
                DebugExtras.LogWarning("No player found, starting endless");
                // Difficulty 1 makes LoadEndless start this debug run at stage 2.
                RhythmMaster.LoadEndless(noInstrumentEndlessInfo, 1);
            }
            else
            {
                DebugExtras.Log("Running debug level " + debugLevel.level.levelMessage);
                if (debugPracticeMode)
                {
                    RhythmMaster.LoadPractice(debugLevel, debugDifficulty);
                }
                else
                {
                    RhythmMaster.LoadUnit(debugLevel);
                }
            }
        }
    }

	// Update is called once per frame
    protected override void Update()
    {
        base.Update();

        //Check for stage advance

        //If our ObstacleSpawner exists, it means we haven't quit to menu yet
        if (gameMode == GameMode.Endless && spawner)
        {
            // The first test keeps levelIndex + 1 inside stages, so the last stage simply runs on.
            // The second test advances once the spawner's stagePhrases reaches the current stage's
            // barsInStage. For example, with 3 stages and levelIndex 1, reaching the bar count
            // moves play to stage 2, and no further advance happens after that.
            if (levelIndex < curEndlessInfo.stages.Count - 1 && spawner.stagePhrases >= curEndlessInfo.stages[levelIndex].barsInStage)
            {
                levelIndex++;
                DebugExtras.Log("Advanced to stage " + levelIndex);

                EndlessRhythmInfo.Stage stageInfo = curEndlessInfo.stages[levelIndex];
                spawner.AdvanceEndlessStage(stageInfo);
            }
        }
    }

    /// <summary>
    /// Repeats the last load from the static state. A curriculum run without a unit replays
    /// curLevel directly. Endless restarts at its starting stage, because LoadEndless resets
    /// levelIndex. Practice needs curUnit to be set, because LoadPractice reads unit.level.
    /// </summary>
    public static void Reload()
    {
        switch(gameMode)
        {
            case GameMode.Curriculum:
                if(curUnit)
                {
                    LoadUnit(curUnit);
                }
                else
                {
                    LoadLevel(curLevel);
                }
                break;
            case GameMode.Endless:
                LoadEndless(curEndlessInfo, curDifficulty);
                break;
            case GameMode.Practice:
                LoadPractice(curUnit, curDifficulty);
                break;
        }
    }

    public static void LoadEndless(EndlessRhythmInfo endlessInfo, int difficultyLevel)
    {
        gameMode = GameMode.Endless;
        // Difficulty 1 starts at stage 2 and any other value starts at stage 0, so stages needs at
        // least three entries for difficulty 1.
        levelIndex = (difficultyLevel == 1 ? 2/*Medium*/ : 0/*Easy, or Hard*/);
        curUnit = null;
        curDifficulty = difficultyLevel;
        curEndlessInfo = endlessInfo;
        LoadLevel(GetLevelAtDifficulty(endlessInfo.stages[levelIndex].level, curDifficulty));
    }

    public static void LoadPractice(RhythmUnit unit, int difficulty)
    {
        gameMode = GameMode.Practice;
        curUnit = unit;
        curDifficulty = difficulty;
        LoadLevel(GetLevelAtDifficulty(unit.level, curDifficulty));
    }

    /// <summary>
    /// Uses the unit's level as stored, without GetLevelAtDifficulty, and leaves curDifficulty
    /// untouched.
    /// </summary>
    public static void LoadUnit(RhythmUnit unit)
    {
        gameMode = GameMode.Curriculum;
        curUnit = unit;
        LoadLevel(curUnit.level);
    }

    /// <summary>
    /// Parsing fills the parameter copy, which is the one the coroutine receives. The coroutine
    /// runs on the instance, so a RhythmMaster must exist before any Load call.
    /// </summary>
    private static void LoadLevel(RhythmLevel level)
    {
        curLevel = level;

        //Parse the notes in the level string
        if (level.phrases == null)
        {
            level.phrases = RhythmLevel.ParseLevelString(level.phraseString);
        }
        instance.StartCoroutine(instance._LoadLevel(level));
    }

    /// <summary>
    /// Loads the rhythm scene asynchronously and waits one more frame, then configures the scene's
    /// spawner, pause screen and scorer for gameMode. Endless gathers note types from every stage
    /// and shows the saved endless score. Curriculum shows unit progress and stars. Practice hides
    /// the progress display. The loader is hidden only when a player is loaded.
    /// </summary>
    private IEnumerator _LoadLevel(RhythmLevel level)
    {
        DebugExtras.Assert(!loading);
        loading = true;

        yield return Application.LoadLevelAsync("rhythm");
        yield return 0;

        spawner = FindObjectOfType<ObstacleSpawner>();

        StartPauseScreen pauseScreen = FindObjectOfType<StartPauseScreen>();

        string levelMessage = "RHYTHM GAME";

        List<NoteInfo> noteTypes = new List<NoteInfo>();

        switch (gameMode)
        {
            case GameMode.Endless:
                foreach (EndlessRhythmInfo.Stage stage in curEndlessInfo.stages)
                {
                    foreach (NoteInfo note in stage.level.GetNoteTypes())
                    {
                        noteTypes.AddUnique(note);
                    }
                }

                int endlessScore = 0;
                if (PlayerControl.playerLoaded)
                {
                    endlessScore = PlayerControl.GetEndlessScore(GameType.Rhythm);
                }

                pauseScreen.progress.ShowProgress(endlessScore, false, 0, false, null);
                break;

            case GameMode.Curriculum:
                if (curUnit && !string.IsNullOrEmpty(curUnit.level.levelMessage))
                {
                    // On mobile, the unit named R1 gets the message in its own stored level
                    // replaced before it is read, so later loads of that unit also see the
                    // replacement.
                    if(Application.isMobilePlatform && curUnit.name == "R1")
                    {
                        curUnit.level.levelMessage = "Tap to play each note";
                    }
                    levelMessage = curUnit.level.levelMessage;
                }
                
                noteTypes = level.GetNoteTypes();

                int curUnitProgress = 0;
                if (PlayerControl.playerLoaded && curUnit)
                {
                    curUnitProgress = PlayerControl.GetUnitProgress(curUnit);
                }

                // Progress bars, stars and thresholds are shown only when a player is loaded and a
                // unit is set. A curriculum run replayed without a unit shows zero progress and
                // passes null thresholds.
                bool showProgress = (PlayerControl.playerLoaded && curUnit);

                pauseScreen.progress.ShowProgress(curUnitProgress, showProgress, curUnit ? curUnit.GetStarsEarned(curUnitProgress) : 0, showProgress, showProgress ? curUnit.starScoreThresholds : null);
                break;

            case GameMode.Practice:
                levelMessage = "RHYTHM PRACTICE";
                noteTypes = level.GetNoteTypes();
                pauseScreen.progress.gameObject.SetActive(false);
                break;
        }

        FindObjectOfType<RunnerScorer>().SetGameMode(gameMode);
        
        spawner.LoadLevel(level);
        pauseScreen.SetLevelName(levelMessage);
        pauseScreen.ShowNotes(noteTypes, level.newNotes);

        loading = false;

        if(PlayerControl.playerLoaded)
        {
            MenuMaster.HideLoader();
        }
    }

    /// <summary>
    /// Clears the spawner's notes and shows the game-over screen in every mode, but saves a score
    /// only when a player is loaded and the mode is not practice. Curriculum records the score
    /// against curUnit. Endless stores it as the rhythm endless score and submits a stat named by
    /// difficulty 0, 1 or 2; any other difficulty submits no stat.
    /// </summary>
    public static void LevelComplete()
    {
        spawner.ClearNotes();

        FindObjectOfType<RhythmUIControl>().ShowGameOverScreen();

        if (PlayerControl.playerLoaded && gameMode != GameMode.Practice)
        {
            int score = FindObjectOfType<RunnerScorer>().GetFinalScore();

            switch(gameMode)
            {
                case GameMode.Curriculum:
                    PlayerControl.UnitComplete(curUnit, score);
                    break;
                case GameMode.Endless:
                    PlayerControl.SetEndlessScore(GameType.Rhythm, score);

                    if (curDifficulty == 0)
                    {
                        StatTracker.SubmitStat("EasyRhythmScore", score);
                    }
                    else if (curDifficulty == 1)
                    {
                        StatTracker.SubmitStat("MediumRhythmScore", score);
                    }
                    else if (curDifficulty == 2)
                    {
                        StatTracker.SubmitStat("HardRhythmScore", score);
                    }
                    break;
            }
        }
    }

    /// <summary>
    /// With a player loaded, destroys the persistent object and loads the menu, which also removes
    /// the spawner that Update checks. Without a player it only advances levelIndex. The rhythm
    /// timer is reset either way.
    /// </summary>
    public static void Quit()
    {
        //hack to make level not saved in test mode
        if (!PlayerControl.playerLoaded)
        {
            levelIndex++;
        }
        else
        {
            Destroy(instance.gameObject);
            MenuMaster.LoadMenuScene();
        }
        
        TimerManager.rhythmTimer.reset();
    }

    /// <summary>
    /// Takes the level by value and returns the changed copy. Difficulty 2 gives 120 bpm and every
    /// other value gives 92 bpm, while constant-length notes are on for 2 and above, so difficulty
    /// 3 would give 92 bpm with constant-length notes.
    /// </summary>
    private static RhythmLevel GetLevelAtDifficulty(RhythmLevel level, int difficulty)
    {
        level.bpm = (difficulty == 2 ? 120 : 92);
        level.constantLengthNotes = (difficulty >= 2);

        return level;
    }
    /// <summary>
    /// Finds the first mission lesson whose units include one with curUnit's id, and names it
    /// Mission plus its 1-based position, so a match in the third lesson gives Mission3. With no
    /// match it returns a new Lesson. curUnit must be set whenever any lesson has units.
    /// </summary>
    public static Curriculum.Lesson getCurrentMission(){
    		Curriculum.Lesson mission = new Curriculum.Lesson();
    		// this is just for getting the message from the list of old lessons/missions
    		IEnumerable<Curriculum.Lesson> oldLessons = CurriculumControl.GetMissions();
    		bool lessonFound = false;
    		int count = 0;
    	
    		foreach(Curriculum.Lesson l in oldLessons){
    			count+=1;
    			foreach(Unit u in l.units){
    				if(u.id == curUnit.id){
    					mission = l;
    					mission.name = "Mission"+count;
    					
    					lessonFound = true;
    					
    					break;
    				}
				}
    			// The inner break leaves only the unit loop, so this flag stops the lesson loop
    			// and keeps count equal to the matched lesson's position.
    			if(lessonFound ==true){
    				break;
    			}
    		}
    		return mission;
    }
    
}
