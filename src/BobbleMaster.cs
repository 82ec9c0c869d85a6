/*
 * Runs pitch game sessions from one object kept across scene loads, holding the session state in
 * static fields so it outlives each reload of the game scene. LoadEndless, LoadUnit and
 * LoadPractice set the mode, unit and level index and then call LoadLevel. LoadLevel starts a
 * coroutine on the instance that loads the "bobble" scene, checks mic sensitivity, may swap in a
 * tutorial level and then sets up the scene's controls, start screen and score. StartPlay fills
 * the grid. LevelComplete moves on to the next level or tutorial, or ends the session and saves
 * results; Quit logs an abort and returns to the menu.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class BobbleMaster : StaticBehaviour<BobbleMaster> 
{
	public bool debugRunEndless = false;	public PitchUnit debugUnit;	
	public PitchLevel[] tutLevels;
	public BobbleGrid.CustomLevel[] tutLevelSetup;
	/// <summary>
	/// GetEndlessPitchLevel divides levelIndex by this, so with 3, levels 0-2 use 2 notes, 3-5 use
	/// 3, and so on up to a cap of 5.
	/// </summary>
	public int endlessLevelsPerNewNote = 3;
	public EndlessPitchInfo noInstrumentEndlessLevel;
	public bool showTutorials = false;
	public bool showTutorialsNoPlayer = false;
	/// <summary>
	/// StartPlay starts the timed shift down only when this is above zero, so the default of -1
	/// turns it off.
	/// </summary>
	public float timePerDrop = -1;
	public bool playMusic = false;

	public InstrumentConfig instrumentConfig;
	
	static public PitchUnit curUnit { get; private set; }
	static public GameMode gameMode { get; private set; }
	static public int curDifficulty { get; private set; }
	static public PitchLevel curLevel { get; private set; }
	static private BackgroundAudio bgAudio;

	/// <summary>
	/// Index into tutLevels and tutLevelSetup; int.MaxValue is at or past the end of any array, so
	/// it turns tutorials off.
	/// </summary>
	static private int tutLevel;
	static private int levelIndex;
	/// <summary>
	/// Score handed from one level to the next; InitialiseLevel applies it once and then sets it
	/// back to 0.
	/// </summary>
	static private int carryoverScore;
	static private IList<OctavedNote> curEndlessNotes;

	protected override void Awake()
	{
		base.Awake();

		// Both arrays are indexed by the same tutLevel, so they must match in length.
		DebugExtras.Assert(tutLevels.Length == tutLevelSetup.Length);

		// Only the singleton instance is kept alive across scene loads and owns the background
		// audio.
		if (instance == this)
		{
			DontDestroyOnLoad(gameObject);
			bgAudio = GetComponentInChildren<BackgroundAudio>();
		}
	}

	protected override void Start()
	{
		base.Start();

		// With no player, the debug settings choose between an endless run and debugUnit.
		if (!PlayerControl.playerLoaded)
		{
			DebugExtras.LogWarning("No player found");
			LoadLocal();
		}
	}

	static public void LoadEndless(EndlessPitchInfo endlessInfo)
	{
		levelIndex = 0;
		gameMode = GameMode.Endless;
		curUnit = null;
		curDifficulty = 0;
		// When endlessInfo is missing, the no-instrument endless notes are used instead.
		if (endlessInfo)
		{
			curEndlessNotes = endlessInfo.notes;
		}
		else
		{
			curEndlessNotes = instance.noInstrumentEndlessLevel.notes;
		}

		LoadLevel(GetEndlessPitchLevel(curEndlessNotes, levelIndex));
	}

	static public void LoadUnit(PitchUnit unit)
	{
		levelIndex = 0;
		gameMode = GameMode.Curriculum;
		curUnit = unit;
		LoadLevel(unit.pitchLevels[0]);
	}

	static public void LoadPractice(PitchUnit unit, int difficulty)
	{
		levelIndex = 0;
		gameMode = GameMode.Practice;
		curUnit = unit;
		curDifficulty = difficulty;
		
		var p = unit.pitchLevels[0].Copy();

		// The practice difficulty settings go on a copy, so the shared unit asset keeps its own
		// for the curriculum.
		p.showStaves = p.careAboutOctaves = difficulty > 0;
		// An empty newNotes array means the start screen is given no new notes to show.
		p.newNotes = new OctavedNote[0];
		LoadLevel(p);
	}

	static public void LoadLocal()
	{
		if (instance.debugRunEndless)
		{
			LoadEndless(null);
		}
		else
		{
			LoadUnit(instance.debugUnit);
		}
	}

	/// <summary>
	/// In endless mode this draws a new random note set for the current levelIndex; the other modes
	/// reload the same curLevel object.
	/// </summary>
	static public void ReloadLevel()
	{
		if (gameMode == GameMode.Endless)
		{
			curLevel = GetEndlessPitchLevel(curEndlessNotes, levelIndex);
		}
		LoadLevel(curLevel);
	}

	static private void LoadLevel(PitchLevel level)
	{
		// Set before the coroutine runs so that other calls see the level at once; _LoadLevel may
		// still replace it with a tutorial level.
		curLevel = level;
		DebugExtras.Log(level.notes.Length);

		// A static method can't start a coroutine itself, so it runs on the instance, which
		// survives the scene load below.
		instance.StartCoroutine(instance._LoadLevel(level));
	}

	private IEnumerator _LoadLevel(PitchLevel level)
	{
		// With tutorials on and a player, the saved count of completed tutorials picks the
		// tutorial. With no player, showTutorialsNoPlayer keeps the static tutLevel as it was (0
		// at first). In every other case tutorials are skipped.
		if (showTutorials)
		{
			if (PlayerControl.playerLoaded)
			{
				tutLevel = PlayerControl.GetTutorialsCompleted(GameType.Pitch);
			}
			else if (!showTutorialsNoPlayer)
			{
				tutLevel = int.MaxValue;
			}
		}
		else
		{
			tutLevel = int.MaxValue;
		}
		DebugExtras.Log("At tut level "+tutLevel);

		yield return Application.LoadLevelAsync("bobble");
		// Waits one more frame after the load so the new scene's objects have had a frame to set
		// up before they are looked up.
		yield return 0;
		
		CheckSensitivity();

		// The tutorial level asset takes the place of the level, and its notes are overwritten in
		// place with the first notes of the player's endless list. That list must therefore hold
		// at least as many notes as the tutorial level.
		if (tutLevel < tutLevels.Length)
		{
			curLevel = tutLevels[tutLevel];
			var tutorialNotes = PlayerControl.playerLoaded ? CurriculumControl.GetEndlessPitchInfo().notes : noInstrumentEndlessLevel.notes;
			for (int i = 0; i < curLevel.notes.Length; ++i)
			{
				curLevel.notes[i] = tutorialNotes[i];
			}
			FindObjectOfType<BobbleGrid>().SetTutLevel(tutLevelSetup[tutLevel]);
		}

		// Uses curLevel, not the level parameter, so any tutorial swap takes effect.
		InitialiseLevel(curLevel);
		
		if (PlayerControl.playerLoaded)
		{
			MenuMaster.HideLoader();
		}
	}

	static private void InitialiseLevel(PitchLevel level)
	{
		// Setup Colour Controls
		var colourControl = FindObjectOfType<ColourControl>();
		colourControl.SetLevelNotes(level.notes);
		colourControl.enabled = true;
		
		// Setup Start Pause Screen
		var startPauseScreen = FindObjectOfType<BobbleUIControl>().startPauseScreen;

		if (gameMode != GameMode.Practice && !string.IsNullOrEmpty(level.intro))
		{
			startPauseScreen.SetLevelName(level.intro);
		}

		// The powerup preview shows only when the level has powerup bobbles and names a new
		// powerup.
		if (level.powerupBobbles.Length > 0 && level.newPowerup != Bobble.Colour.NONE)
		{
			startPauseScreen.ShowPowerupPreview(level.newPowerup);
		}
		
		startPauseScreen.ShowNotes(level.notes, level.newNotes, level.showStaves);
		
		if (instance.playMusic)
		{
			bgAudio.PlayMusic();
		}

		if (PlayerControl.playerLoaded)
		{
			// The detector takes the negative of the instrument's transposition; for example,
			// transposeSemitones 2 gives -2.
			FindObjectOfType<NoteDetector>().curTransposition = -instance.instrumentConfig.GetInfo(PlayerControl.playerInstrument).transposeSemitones;
		}

		var score = FindObjectOfType<BobbleScore>();
		// Practice hides the score, so no carryover or progress is shown.
		if (gameMode == GameMode.Practice)
		{
			score.gameObject.SetActive(false);
		}
		else
		{
			if (carryoverScore > 0)
			{
				score.CarryoverScore(carryoverScore);
				startPauseScreen.soFarProgress.gameObject.SetActive(true);
				startPauseScreen.soFarProgress.ShowProgress(carryoverScore, false, 0, false, null);
				carryoverScore = 0;
			}

			int progress = 0;
			bool drawStars = false;
			int starsEarned = 0;
			int[] thresholds = null;
			// With no player, progress stays 0 and no stars or thresholds are drawn.
			if (PlayerControl.playerLoaded)
			{
				if (gameMode == GameMode.Endless)
				{
					progress = PlayerControl.GetEndlessScore(GameType.Pitch);
				}
				else
				{
					progress = PlayerControl.GetUnitProgress(curUnit);
					drawStars = true;
					starsEarned = curUnit.GetStarsEarned(progress);
					thresholds = curUnit.starScoreThresholds;
				}
			}
			startPauseScreen.curProgress.gameObject.SetActive(true);
			startPauseScreen.curProgress.ShowProgress(progress, drawStars, starsEarned, drawStars, thresholds);
		}
	}

	/// <summary>
	/// Grid filling happens here and not during level loading, so the grid stays empty until this
	/// is called.
	/// </summary>
	static public void StartPlay()
	{
		var grid = FindObjectOfType<BobbleGrid>();
		grid.LoadLevel();

		if (instance.timePerDrop > 0)
		{
			grid.ShiftDownTimed(instance.timePerDrop);
		}
	}

	static private void CheckSensitivity()
	{
		float sensitivity;
		// A saved sensitivity is applied; if there is none, the calibration screen is shown
		// instead.
		if (Saver.currentSaver.Load("general", "pitchSensitivity", out sensitivity))
		{
			FindObjectOfType<NoteDetector>().SetSensitivity(sensitivity);
		}
		else
		{
			FindObjectOfType<BobbleUIControl>().ShowCalibration();
		}
	}

	static public void LevelComplete(bool didDie)
	{
        // The timer is paused here, and the time read is used by every analytics event below.
        TimerManager.bobbleTimer.pause(); 
        float time = TimerManager.bobbleTimer.getTime();

        // The tutorial was played in place of the level at levelIndex, so levelIndex stays the
        // same and that level loads again. For example, with two tutorials, finishing tutorial 0
        // gives tutLevel 1 and the next load shows tutorial 1; after that, tutLevel 2 is past the
        // end and the real level loads.
        if (tutLevel < instance.tutLevels.Length)
		{
			tutLevel++;
			if (PlayerControl.playerLoaded)
			{
				PlayerControl.CompleteTutorial(GameType.Pitch, tutLevel);
			}
			if (gameMode == GameMode.Practice) LoadPractice(curUnit, curDifficulty);
			else LoadLevel(gameMode == GameMode.Endless ? GetEndlessPitchLevel(curEndlessNotes, levelIndex) : curUnit.pitchLevels[levelIndex]);
		}
		else
		{
			levelIndex++;
			// Endless goes on until the player dies; curriculum and practice go on until the
			// unit's levels run out, whether or not the player died.
			if ((gameMode == GameMode.Endless && !didDie) || (gameMode != GameMode.Endless && levelIndex < curUnit.pitchLevels.Length))
			{
				var score = FindObjectOfType<BobbleScore>();
				// Falls back to 0 when no score object is found.
				carryoverScore = score  ?  score.score  :  0;

                // A curriculum death still moves on to the next level, but the failure is logged
                // with the elapsed time.
                if (gameMode == GameMode.Curriculum && didDie)
                {
                    var mission = getCurrentMission();
                    string unitNumber = (CurriculumControl.GetIndexOfUnitType(curUnit) + 1).ToString();

                    string s = Utils.getPlatformString() + ":Missions:" + mission.name + ":Pitch" + unitNumber + ":Failed:Time";
                    Utils.createDesignEvent(s, time);
                    s = Utils.getPlatformString() + ":Missions:" + mission.name + ":Failed:Time";
                    Utils.createDesignEvent(s, time);
                    s = Utils.getPlatformString() + ":Missions:Failed:Time";
                    Utils.createDesignEvent(s, time);
                }

				if (gameMode == GameMode.Endless)
				{
					ReloadLevel();
				}
				else
				{
					var nextLevel = curUnit.pitchLevels[levelIndex];
					if (gameMode == GameMode.Practice)
					{
						// Every practice level is a copy with the difficulty flags, so the unit
						// asset keeps its own.
						nextLevel = nextLevel.Copy();
						nextLevel.careAboutOctaves = nextLevel.showStaves = curDifficulty > 0;
					}
					LoadLevel(nextLevel);
				}
			}
			else
			{
				bgAudio.FadeOut();

				FindObjectOfType<BobbleUIControl>().ShowGameOverScreen();

				if (PlayerControl.playerLoaded && gameMode != GameMode.Practice)
				{
					var score = FindObjectOfType<BobbleScore>();
					// The saved score is scaled and truncated; for example, 1234 × 1.5 becomes
					// 1851.
					int curScore = (int)(score.score * score.diffMultiplier);

                    if (gameMode == GameMode.Endless)
					{
						PlayerControl.SetEndlessScore(GameType.Pitch, curScore);

						// LoadEndless sets curDifficulty to 0, so endless runs started there
						// submit the easy stat.
						if (curDifficulty == 0)
						{
							StatTracker.SubmitStat("EasyPitchScore", curScore);
						}
						else if (curDifficulty == 1)
						{
							StatTracker.SubmitStat("HardPitchScore", curScore);
						}

						if (didDie)
						{
							string s = Utils.getPlatformString() + ":Games:PitchHighScore:Failed:Time";
                            Utils.createDesignEvent(s, time);
                            s = Utils.getPlatformString() + ":Games:Failed:Time";
                            Utils.createDesignEvent(s, time);

                            TimerManager.bobbleTimer.stop();
                            TimerManager.bobbleTimer.reset();
						}
					}
					else if (gameMode == GameMode.Curriculum)
					{
						string s = "Completed";
						if (didDie)
						{
							s = "Failed";
						}
						var mission = getCurrentMission();
						string unitNumber = (CurriculumControl.GetIndexOfUnitType(curUnit) + 1).ToString();

						string eventName = Utils.getPlatformString() + ":Missions:" + mission.name + ":Pitch" + unitNumber + ":" + s + ":Time";
                        Utils.createDesignEvent(eventName, time);
						eventName = Utils.getPlatformString() + ":Missions:" + mission.name + ":" + s + ":Time";
                        Utils.createDesignEvent(eventName, time);
						eventName = Utils.getPlatformString() + ":Missions:" + s + ":Time";
                        Utils.createDesignEvent(eventName, time);

						PlayerControl.UnitComplete(curUnit, curScore);

                        TimerManager.bobbleTimer.stop();
                        TimerManager.bobbleTimer.reset();
					}
				}
				else
				{
					string s = "Completed";
					if (didDie)
					{
						s = "Failed";
					}
					var units = CurriculumControl.GetUnitsOfType<PitchUnit>().ToList();
					// This finds the exercise number as the one-based position of curUnit.
					int level = 0;
					// If curUnit isn't in the list, the loop ends with level equal to units.Count.
					for (;level < units.Count; ++level)
					{
						if (units[level] == curUnit)
						{
							level += 1;
							break;
						}
					}

					string eventName = Utils.getPlatformString() + ":Games:PitchPractice:Exercise" + level.ToString() + ":" + s + ":Time";
                    Utils.createDesignEvent(eventName, time);
					eventName = Utils.getPlatformString() + ":Games:PitchPractice:" + s + ":Time";
                    Utils.createDesignEvent(eventName, time);
					eventName = Utils.getPlatformString() + ":Games:" + s + ":Time";
                    Utils.createDesignEvent(eventName, time);

                    TimerManager.bobbleTimer.stop();
                    TimerManager.bobbleTimer.reset();
				}
			}
		}
	}

	static public void Quit()
	{
        float time = TimerManager.bobbleTimer.getTime();

        // A zeroed timer means nothing is in progress, so no abort is logged.
        if (time != 0.0)
        {
            switch (gameMode)
            {

                case GameMode.Curriculum:
                    var mission = getCurrentMission();
                    string unitNumber = (CurriculumControl.GetIndexOfUnitType(curUnit) + 1).ToString();
                    string s = Utils.getPlatformString() + ":Missions:" + mission.name + ":Pitch" + unitNumber + ":Aborted:Time";
                    Utils.createDesignEvent(s, time);
                    s = Utils.getPlatformString() + ":Missions:" + mission.name + ":Aborted:Time";
                    Utils.createDesignEvent(s, time);
                    s = Utils.getPlatformString() + ":Missions:Aborted:Time";
                    Utils.createDesignEvent(s, time);
                    break;

                case GameMode.Endless:
                    s = Utils.getPlatformString() + ":Games:PitchHighScore:Aborted:Time";
                    Utils.createDesignEvent(s, time);
                    s = Utils.getPlatformString() + ":Games:Aborted:Time";
                    Utils.createDesignEvent(s, time);
                    break;

                case GameMode.Practice:
                    var units = CurriculumControl.GetUnitsOfType<PitchUnit>().ToList();

                    int level = 0;
                    for (; level < units.Count; ++level)
                    {
                        if (units[level] == curUnit)
                        {
                            level += 1;
                            break;
                        }
                    }

                    s = Utils.getPlatformString() + ":Games:PitchPractice:Exercise" + level.ToString() + ":Aborted:Time";
                    Utils.createDesignEvent(s, time);
                    s = Utils.getPlatformString() + ":Games:PitchPractice:Aborted:Time";
                    Utils.createDesignEvent(s, time);
                    s = Utils.getPlatformString() + ":Games:Aborted:Time";
                    Utils.createDesignEvent(s, time);
                    break;

                default:
                    break;
            }
        }
		// Destroys the persistent instance before going back to the menu; the static fields keep
		// their values.
		Destroy(instance.gameObject);
		MenuMaster.LoadMenuScene();

        TimerManager.bobbleTimer.stop();
        TimerManager.bobbleTimer.reset();
	}

	static private PitchLevel GetEndlessPitchLevel(IList<OctavedNote> notes, int levelIndex)
	{
		// numNotes grows by one every endlessLevelsPerNewNote levels, starting at 2 and capped at
		// 5.
		int numNotes = Mathf.Min(5, levelIndex / instance.endlessLevelsPerNewNote + 2);
		// Limits picks to the front of the note list, growing by a quarter of the list for each
		// note after the first. For example, with 20 notes and 3 picks, indices 0-9 are used; the
		// Max keeps at least numNotes candidates.
		int maxIndex = Mathf.Max((int)(notes.Count / 4.0f) * (numNotes - 1), numNotes);
		DebugExtras.Log("Picking "+numNotes+" notes, up to index "+maxIndex);

		var list = new List<OctavedNote>();
		for (int i = 0; i < numNotes; ++i)
		{
			// Each note gets up to 100 random tries to find one not already in the list; if they
			// all fail, an error is logged and the level has fewer notes.
			int guard = 0;
			do
			{
				if (list.AddUnique(notes[UnityEngine.Random.Range(0, maxIndex)]))
				{
					break;
				}
			}
			while (++guard < 100);
			if (guard >= 100)
			{
				DebugExtras.LogError("Couldn't find unique note in endless level info");
			}
		}

		// Endless levels always use octaves and staves, and offer the same three powerups with
		// none shown as new.
		return new PitchLevel
		{
			intro = string.Empty,
			notes = list.ToArray(),
			newNotes = new OctavedNote[0],
			careAboutOctaves = true,
			showStaves = true,
			powerupBobbles = new Bobble.Colour[] { Bobble.Colour.Rainbow, Bobble.Colour.Explodey, Bobble.Colour.Cannonball },
			newPowerup = Bobble.Colour.NONE
		};
    }


    /// <summary>
    /// Returns the mission whose units include curUnit by id, renamed "Mission" plus its one-based
    /// position; for example, the third mission becomes "Mission3".
    /// </summary>
    static public Curriculum.Lesson getCurrentMission()
    {
        // Returned unchanged when no mission contains curUnit.
        Curriculum.Lesson mission = new Curriculum.Lesson();

        var missions = CurriculumControl.GetMissions();

        bool gotMiss = false;
        int i = 0;
        foreach (var m in missions)
        {
            i++;
            foreach (var unit in m.units)
            {
                if (unit.id == curUnit.id)
                {
                    mission = m;
                    mission.name = "Mission" + i.ToString();
                    gotMiss = true;
                    break;
                }
               
            }
            if (gotMiss) break;
        }
        

        return mission;
        
    }
}
