/*
 * Builds the end-of-run summary each time the screen is enabled, with a layout chosen by
 * RhythmMaster.gameMode. Practice shows per-phrase lives and may offer the next exercise, endless
 * hides the phrase list and may show a difficulty bonus, and curriculum shows per-phrase score
 * bonuses. Outside practice, two CurProgress panels compare the stored best score with this run's
 * score, and a new best is celebrated. Each branch sends timing and high-score design events
 * through Utils.createDesignEvent, and then the rhythm timer is stopped and reset. Button
 * listeners wired in Awake quit, reload or load the next practice unit.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.UI;

public class CurriculumRhythmGameOverScreen : BehaviourBase
{
	public Text scoreLabel;
	public CurProgress curProgress;
	public CurProgress newProgress;

	public GameObject phraseRoot;
	public RectTransform phraseMenuRoot;
	public PhraseScore phrasePrefab;

	public Text endlessBonusText;

	public Button continueButton;
	public Button retryButton;
	public Button nextButton;

	public GameObject confetti;

	public RunnerScorer scorer;

	/// <summary>
	/// Set only in practice mode when the current unit has a successor; OnNextButton relies on it.
	/// </summary>
	private RhythmUnit nextLevel;


	protected override void Awake()
	{
		base.Awake ();

		// Each button gets its action plus the click sound; CONTINUE and QUIT both end in
		// RhythmMaster.Quit.
		continueButton.onClick.AddListener(OnContinue);
		continueButton.onClick.AddListener(MenuMaster.PlayClick);
		retryButton.onClick.AddListener(OnRetry);
		retryButton.onClick.AddListener(MenuMaster.PlayClick);
		nextButton.onClick.AddListener(OnNextButton);
		nextButton.onClick.AddListener(MenuMaster.PlayClick);
	}


	protected override void Start()
	{
		base.Start();
	}
	
	protected override void Update()
	{
		base.Update();
	}


	protected override void OnEnable()
	{
		base.OnEnable();

		//Track info about the level
		float timeElapsed = TimerManager.rhythmTimer.getTime ();

		// Only curriculum mode labels the button CONTINUE; the listener is the same in every mode.
		continueButton.GetComponentInChildren<Text>().text = RhythmMaster.gameMode == GameMode.Curriculum ? "CONTINUE" : "QUIT";

		if (RhythmMaster.gameMode == GameMode.Practice)
		{
			// Practice shows no score comparison, so the whole parent of curProgress is hidden.
			curProgress.transform.parent.gameObject.SetActive(false);

			int[] livesPerPhrase = scorer.GetLivesPerPhrase();
			for (int i = 0; i < livesPerPhrase.Length; ++i)
			{
				PhraseScore instance = Instantiate(phrasePrefab, phraseMenuRoot.position, phraseMenuRoot.rotation) as PhraseScore;
				// No bonus is passed, so PhraseScore hides the score text and shows only the
				// lives.
				instance.ShowPhraseScore(i + 1, livesPerPhrase[i]);
				instance.transform.SetParent(phraseMenuRoot, false);
			}

			// Find the next practice exercise
			IList<RhythmUnit> all = CurriculumControl.GetUnitsOfType<RhythmUnit>();
			// Standard loop pattern
			int exerciseIndex = 0;
			// Leaves exerciseIndex as the one-based position of the current unit, so the third
			// unit in the list gives 3; if the unit is not found, it ends at all.Count.
			for (; exerciseIndex < all.Count; ++exerciseIndex)
			{
				if (all[exerciseIndex] == RhythmMaster.curUnit)
				{
					// current practice exercise
					exerciseIndex++;
					break;
				}
			}

			float score = scorer.GetFinalScore();

			string completionStatus = "Completed";
			// A zero final score marks the run as Failed in all three event names below.
			if (score == 0f)
			{
				completionStatus = "Failed";
			}

			// play time per exercise
			string flow_type = Utils.getPlatformString()
				+ ":Games:RhythmPractice:Exercise" + exerciseIndex
				+ ":" + completionStatus
				+ ":Time";
			// Events go from narrow to broad: this exercise, all rhythm practice, then all games.
			Utils.createDesignEvent(flow_type, timeElapsed);

			// play time per practice
			flow_type = Utils.getPlatformString()
				+ ":Games:RhythmPractice"
				+ ":" + completionStatus
				+ ":Time";
			Utils.createDesignEvent(flow_type, timeElapsed);

			// play time of all practices
			flow_type = Utils.getPlatformString()
				+ ":Games"
				+ ":" + completionStatus
				+ ":Time";
			Utils.createDesignEvent(flow_type, timeElapsed);

			// The next-unit button is offered only to a loaded player.
			if (PlayerControl.playerLoaded)
			{
				// Find the next practice exercise
				all = CurriculumControl.GetUnitsOfType<RhythmUnit>();
				// Standard loop pattern
				for (int i = 0; i < all.Count-1; ++i) // -1, because we don't want to find element at end (after) current)
				{
					// The loop stops one short of the end, so the last unit never assigns
					// nextLevel here.
					if (all[i] == RhythmMaster.curUnit)
					{
						nextLevel = all[i+1];
						break;
					}
				}
				
				// If we've completed it, show next button
				if (nextLevel)
				{
					nextButton.gameObject.SetActive(true);
				}
			}
		}
		else
		{
			if (RhythmMaster.gameMode == GameMode.Endless)
			{
				phraseRoot.SetActive(false);

				endlessBonusText.gameObject.SetActive(true);
				
				// Only difficulties 1 and 2 set text; any other value leaves endlessBonusText with
				// whatever text it already has.
				if (RhythmMaster.curDifficulty == 1)
				{
					endlessBonusText.text = "DIFFICULTY BONUs!\n1.5x";
				}
				else if (RhythmMaster.curDifficulty == 2)
				{
					endlessBonusText.text = "DIFFICULTY BONUs!\n2.75x";
				}
			}
			else
			{
				int[] livesPerPhrase = scorer.GetLivesPerPhrase();
				for (int i = 0; i < livesPerPhrase.Length; ++i)
				{
					// Example: 3 lives left with bonusPerLife 100 gives +300; a negative lives
					// count makes PhraseScore show INCOMPLETE.
					int scoreBonus = livesPerPhrase[i] * scorer.bonusPerLife;
					PhraseScore instance = Instantiate(phrasePrefab, phraseMenuRoot.position, phraseMenuRoot.rotation) as PhraseScore;
					instance.ShowPhraseScore(i + 1, livesPerPhrase[i], scoreBonus);
					instance.transform.SetParent(phraseMenuRoot, false);

				}
			}

			// Endless runs keep this blank lesson and the empty exerciseNumber; both are read only
			// by the curriculum events.
			Curriculum.Lesson curMission = new Curriculum.Lesson ();
			curMission.name = string.Empty;
			string exerciseNumber = string.Empty;
			if (RhythmMaster.gameMode != GameMode.Endless)
			{
				
				curMission = RhythmMaster.getCurrentMission ();
				// Adds one to the index from GetIndexOfUnitType for use in the event names.
				exerciseNumber = (CurriculumControl.GetIndexOfUnitType (RhythmMaster.curUnit) + 1).ToString ();
			}


			int curScore;
			int score = scorer.GetFinalScore();
			bool showStars = false;
			int earnedStars = 0;
			int newStars = 0;
			// Without a loaded player, curScore stays 0 and no stars are shown, so any positive
			// score counts as a new best.
			if (PlayerControl.playerLoaded)
			{
				if (RhythmMaster.gameMode == GameMode.Endless)
				{
					curScore = PlayerControl.GetEndlessScore(GameType.Rhythm);
				}
				else
				{
					
					curScore = PlayerControl.GetUnitProgress(RhythmMaster.curUnit);
					showStars = true;
					// earnedStars comes from the stored best score and newStars from this run's
					// score.
					earnedStars = RhythmMaster.curUnit.GetStarsEarned(curScore);
					newStars = RhythmMaster.curUnit.GetStarsEarned(score);
				}
			}
			else
			{
				curScore = 0;
			}

			curProgress.ShowProgress(curScore, 
			                         showStars, earnedStars,
			                         false, null);

			// Only the new-score panel shows star targets, taken from starScoreThresholds; endless
			// passes null and the targets stay hidden.
			newProgress.ShowProgress(score, 
			                         showStars, newStars,
			                         showStars, (showStars ? RhythmMaster.curUnit.starScoreThresholds : null));

			// The comparison is strictly greater: equalling the stored score shows YOU sCORED
			// without confetti.
			if (score > curScore)
			{
				confetti.SetActive(true);
				scoreLabel.text = "NEW HI sCORE!";


				//do GA events
				if (RhythmMaster.gameMode == GameMode.Curriculum)
				{
					// track high score per exercise
					string hi_score = Utils.getPlatformString()
						+ ":Missions:" + curMission.name
						+ ":Rhythm" + exerciseNumber
						+ ":Completed"
						+ ":HighScore";
					// High-score events mirror the time events: exercise, then mission, then all
					// missions.
					Utils.createDesignEvent(hi_score, score);
					// track high score per mission
					hi_score = Utils.getPlatformString()
						+ ":Missions:" + curMission.name
						+ ":Completed"
						+ ":HighScore";
					Utils.createDesignEvent(hi_score, score);
					// track high score
					hi_score = Utils.getPlatformString()
						+ ":Missions"
						+ ":Completed"
						+ ":HighScore";
					Utils.createDesignEvent(hi_score, score);
				}
				else if (RhythmMaster.gameMode == GameMode.Endless)
				{
					// track high score
					string hi_score = Utils.getPlatformString()
						+ ":Games:RhythmHighScore"
						+ ":Completed"
						+ ":HighScore";
					// Endless high scores are logged under RhythmHighScore and under all games.
					Utils.createDesignEvent(hi_score, score);
					// plattform:all:highscore
					hi_score = Utils.getPlatformString()
						+ ":Games"
						+ ":Completed"
						+ ":HighScore";
					Utils.createDesignEvent(hi_score, score);
				}
			}
			else
			{
				scoreLabel.text = "YOU sCORED";
			}


			// GA events
			if (RhythmMaster.gameMode == GameMode.Curriculum)
			{
				// Same zero-score rule as practice; per-exercise, per-mission and overall mission
				// time events follow.
				string completionStatus = "Completed";
				if (score == 0)
				{
					completionStatus = "Failed";
				}
				
				// play time per exercise
				string flow_type = Utils.getPlatformString()
					+ ":Missions:" + curMission.name
						+ ":Rhythm" + exerciseNumber
						+ ":" + completionStatus
						+ ":Time";
				Utils.createDesignEvent(flow_type, timeElapsed);

				// play time per pattern
				flow_type = Utils.getPlatformString()
						+ ":Missions:" + curMission.name
						+ ":" + completionStatus
						+ ":Time";
				Utils.createDesignEvent(flow_type, timeElapsed);

				// play time of all patterns
				flow_type = Utils.getPlatformString()
						+ ":Missions"
						+ ":" + completionStatus
						+ ":Time";
				Utils.createDesignEvent(flow_type, timeElapsed);
			}
			else if (RhythmMaster.gameMode == GameMode.Endless)
			{
				// Endless time events; practice already sent its own in the first branch.
				string completionStatus = "Completed";
				if (score == 0)
				{
					completionStatus = "Failed";
				}

				// play time per highscore
				string highscore_play_time = Utils.getPlatformString()
						+ ":Games:RhythmHighScore"
						+ ":" + completionStatus
						+ ":Time";
				Utils.createDesignEvent(highscore_play_time, timeElapsed);
				// play time of all highscore
				highscore_play_time = Utils.getPlatformString()
						+ ":Games"
						+ ":" + completionStatus
						+ ":Time";
				Utils.createDesignEvent(highscore_play_time, timeElapsed);
			}
		}

		// Runs after every event has used timeElapsed, which was read at the top, and clears the
		// timer for the next run.
		TimerManager.rhythmTimer.stop();
		TimerManager.rhythmTimer.reset();
	}

	private void OnRetry()
	{
		RhythmMaster.Reload();
	}


	private void OnContinue()
	{
		RhythmMaster.Quit();
	}


	private void OnNextButton()
	{
		// The assert restates what enabling nextButton required; the next unit keeps the current
		// difficulty.
		DebugExtras.Assert(RhythmMaster.gameMode == GameMode.Practice && nextLevel, null);
		RhythmMaster.LoadPractice(nextLevel, RhythmMaster.curDifficulty);
	}
}
