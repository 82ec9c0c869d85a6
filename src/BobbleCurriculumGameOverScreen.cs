/*
 * Fills in the end-of-level screen each time it is enabled, from the scorer's score and the mode
 * held in BobbleMaster. Practice runs get a "WELL DONE!" message and, when the current unit has a
 * successor among the pitch units, a next button. Other modes compare the new score with the
 * stored best on two progress bars, and show stars only for curriculum units. The three buttons
 * call back into BobbleMaster to reload, quit or load the next practice unit.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;

/// <summary>
/// Game over/ end screen for the curriculum version of Bobble of Doom.
/// </summary>
public class BobbleCurriculumGameOverScreen : BehaviourBase
{
    public Text scoreLabel;
    public CurProgress curProgress;
    public CurProgress newProgress;
    public Button retryButton;
    public Button quitButton;
    public Button nextButton;
    public Text multiplierLabel;
    public BobbleScore scorer;
    public GameObject confetti;

    /// <summary>
    /// Unit after the current one in practice mode, read by OnNextButton; OnEnable sets it only
    /// when it finds the current unit before the last entry.
    /// </summary>
    PitchUnit nextLevel;

    protected override void Awake()
    {
        base.Awake();
        // Each button gets its action and the shared click sound as separate listeners, so both
        // run on every press.
        retryButton.onClick.AddListener(OnRetry);
        retryButton.onClick.AddListener(MenuMaster.PlayClick);
        quitButton.onClick.AddListener(OnQuit);
        quitButton.onClick.AddListener(MenuMaster.PlayClick);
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
        int newScore = scorer.score;
        quitButton.GetComponentInChildren<Text>().text = BobbleMaster.gameMode == GameMode.Practice ? "CONTINUE" : "QUIT";
        if(BobbleMaster.gameMode == GameMode.Practice)
        {
            curProgress.gameObject.SetActive(false);
            newProgress.gameObject.SetActive(false);
            multiplierLabel.gameObject.SetActive(true);
            multiplierLabel.text = "WELL DONE!";
            IList<PitchUnit> units = CurriculumControl.GetUnitsOfType<PitchUnit>();
            // The loop stops one short of the end so units[i + 1] stays in range: with units A, B,
            // C and C current, no next unit is chosen and the next button is not turned on.
            for(int i = 0; i < units.Count - 1; i++)
            {
                if(units[i] == BobbleMaster.curUnit)
                {
                    nextLevel = units[i + 1];
                    break;
                }
            }
            if(nextLevel)
            {
                nextButton.gameObject.SetActive(true);
            }
        }
        else
        {
            int prevScore;
            bool showStars = false;
            int oldStars = 0;
            int newStars = 0;
            if (PlayerControl.playerLoaded)
            {
                // Endless mode compares against the endless best for pitch; other non-practice
                // modes compare against the unit's saved progress and convert both scores to
                // stars.
                if(BobbleMaster.gameMode == GameMode.Endless)
                {
                    prevScore = PlayerControl.GetEndlessScore(GameType.Pitch);
                }
                else
                {
                    prevScore = PlayerControl.GetUnitProgress(BobbleMaster.curUnit);
                    showStars = true;
                    oldStars = BobbleMaster.curUnit.GetStarsEarned(prevScore);
                    newStars = BobbleMaster.curUnit.GetStarsEarned(newScore);
                }
                if (BobbleMaster.curLevel.showStaves)
                {
                    multiplierLabel.gameObject.SetActive(true);

                }
            }
            else
            {
                // With no player loaded the stored best counts as 0, so any positive score is
                // reported as a new high score.
                prevScore = 0;
            }
            DebugExtras.Log("cur high score " + prevScore);
            curProgress.ShowProgress(prevScore, showStars, oldStars);
            newProgress.ShowProgress(newScore, showStars, newStars, showStars, showStars ? BobbleMaster.curUnit.starScoreThresholds : null);
            // Strictly greater: a best of 1200 and a new score of 1200 shows YOU sCORED, while
            // 1500 shows the new high score and the confetti.
            if (newScore > prevScore)
            {
                scoreLabel.text = "NEW HI sCORE!";
                confetti.SetActive(true);
            }
            else
            {
                scoreLabel.text = "YOU sCORED";
            }
        }
    }

    private void OnRetry()
    {
        BobbleMaster.ReloadLevel();
    }

    private void OnNextButton()
    {
        DebugExtras.Assert(BobbleMaster.gameMode == GameMode.Practice && nextLevel);
        BobbleMaster.LoadPractice(nextLevel, BobbleMaster.curDifficulty);
    }

    private void OnQuit()
    {
        // A loaded player leaves through BobbleMaster.Quit; without one the local level is loaded
        // instead.
        if(PlayerControl.playerLoaded)
        {
            BobbleMaster.Quit();
        }
        else
        {
            BobbleMaster.LoadLocal();
        }
    }
}
