/*
 * Serves as both the start screen before a run and the pause screen during it. It lists each note
 * type used in the level on a preview card. Its start button first starts the note spawner, then
 * becomes a resume button that unpauses it. Both buttons play the click sound, and quitting may
 * send aborted-time design events for the current game mode before RhythmMaster.Quit.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.UI;

public class StartPauseScreen : BehaviourBase
{
	public Text levelTitle;	// for UI
	public Button startButton;	// for UI
	public Button quitButton;	// for UI	
	public ObstacleSpawner noteSpawner;
	public RectTransform noteTypePreviewMenu;
	public NoteTypePreview noteTypePreviewPrefab;
	public CurProgress progress;

	/// <summary>
	/// False until the first start press; after that the start button means resume.
	/// </summary>
	private bool isPauseScreen = false;


	protected override void Awake()
	{
		base.Awake ();
	}


	protected override void Start()
	{
		base.Start();

		startButton.onClick.AddListener(OnStartResumeButton);
		startButton.onClick.AddListener(MenuMaster.PlayClick);
		quitButton.onClick.AddListener(OnQuitButton);
		quitButton.onClick.AddListener(MenuMaster.PlayClick);
	}

	protected override void Update()
	{
		base.Update();
	}


	protected override void OnEnable()
	{
		base.OnEnable();
	}


	public void SetLevelName(string levelName)
	{
		levelTitle.text = GeomancyUtil.GetDisplayString(levelName);
	}


	public void ShowNotes(IEnumerable<NoteInfo> notes, IList<NoteInfo> newNotes)
	{
		List<NoteInfo> toDisplay = new List<NoteInfo>();
		foreach (NoteInfo info in notes)
		{
			// A preview is created only when AddUnique accepts the note into toDisplay, so repeats
			// it rejects get no card; each card is marked new when newNotes contains the note.
			if (toDisplay.AddUnique(info))
			{
				NoteTypePreview preview = Instantiate(noteTypePreviewPrefab, noteTypePreviewMenu.transform.position, Quaternion.identity) as NoteTypePreview;
				preview.ShowNoteType(info, newNotes.Contains(info));
				preview.transform.SetParent(noteTypePreviewMenu, false);
			}
		}
	}


	private void StartGame()
	{
		noteSpawner.StartRunning();
	}


	private void OnStartResumeButton()
	{
		if (isPauseScreen)
		{
			// pausing, so resume game
			noteSpawner.UnPause();
		}
		else
		{
			// this is now a pause screen so mark it as such
			isPauseScreen = true;

			// change button text from START to RESUME
			startButton.GetComponentInChildren<Text>().text = GeomancyUtil.GetDisplayString("resume");
			levelTitle.text = GeomancyUtil.GetDisplayString("paused"); // for UI

			noteSpawner.StartRunning();
		}

		// Either way, the menu and both screens are hidden through the parent RhythmUIControl.
		GetComponentInParent<RhythmUIControl>().Hide();
	}


	private void OnQuitButton()
	{
		float timeElapsed = TimerManager.rhythmTimer.getTime ();

		// A zero timer sends no events, but the game still quits below.
		if (timeElapsed != 0f)
		{
			switch (RhythmMaster.gameMode)
			{
			case GameMode.Curriculum:
				Curriculum.Lesson curMission = RhythmMaster.getCurrentMission();
				// Adds one to the index from GetIndexOfUnitType, as the game-over screen does.
				string exerciseNumber = (CurriculumControl.GetIndexOfUnitType(RhythmMaster.curUnit) + 1).ToString();

				// play time per exercise
				string flow_type = Utils.getPlatformString()
					+ ":Missions:" + curMission.name
					+ ":Rhythm" + exerciseNumber
					+ ":Aborted"
					+ ":Time";
				Utils.createDesignEvent(flow_type, timeElapsed);
				
				// play time per pattern
				flow_type = Utils.getPlatformString()
					+ ":Missions:" + curMission.name
					+ ":Aborted"
					+ ":Time";
				Utils.createDesignEvent(flow_type, timeElapsed);
				
				// play time of all patterns
				flow_type = Utils.getPlatformString()
					+ ":Missions"
					+ ":Aborted"
					+ ":Time";
				Utils.createDesignEvent(flow_type, timeElapsed);
				break;
			case GameMode.Endless:
				// play time of all highscore
				string highscore_play_time = Utils.getPlatformString()
					+ ":Games:RhythmHighScore"
					+ ":Aborted"
					+ ":Time";
				Utils.createDesignEvent(highscore_play_time, timeElapsed);
				// play time of all highscores
				highscore_play_time = Utils.getPlatformString()
					+ ":Games"
					+ ":Aborted"
					+ ":Time";
				Utils.createDesignEvent(highscore_play_time, timeElapsed);
				break;
			case GameMode.Practice:
				// play time of current "QUIT"  practice
				// Find the next practice exercise
				IList<RhythmUnit> all = CurriculumControl.GetUnitsOfType<RhythmUnit>();
				int i = 0;
				// Same lookup as the game-over screen: i ends as the current unit's one-based
				// position, so the second unit gives 2, or all.Count if the unit is absent.
				for (; i < all.Count; ++i)
				{
					if (all[i] == RhythmMaster.curUnit)
					{
						// current practice exercise
						i++;
						break;
					}
				}
				// play time per exercise
				string practice_play_time = Utils.getPlatformString()
					+ ":Games:RhythmPractice:Exercise" + i
					+ ":Aborted"
					+ ":Time";
				// Practice events use Aborted in place of Completed or Failed and go from narrow
				// to broad: exercise, practice, then all games.
				Utils.createDesignEvent(practice_play_time, timeElapsed);
				
				// play time per practice
				practice_play_time = Utils.getPlatformString()
					+ ":Games:RhythmPractice"
					+ ":Aborted"
					+ ":Time";
				Utils.createDesignEvent(practice_play_time, timeElapsed);
				
				// play time of all practices
				practice_play_time = Utils.getPlatformString()
					+ ":Games"
					+ ":Aborted"
					+ ":Time";
				Utils.createDesignEvent(practice_play_time, timeElapsed);
				
				break;
			// Other modes send nothing.
			default:
				break;
			}
		}

		// Quit runs in every case, after any events.
		RhythmMaster.Quit();
	}
}
