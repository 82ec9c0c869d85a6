/*
 * Serves first as the level's start screen and then, after the first start press, as its pause
 * screen, switching role through one flag. Before play it lists the level's notes as previews
 * whose info buttons toggle the fingering view. It can also open the sensitivity panel or a
 * new-powerup panel. Start, resume and quit are refused while the sensitivity panel is open, and
 * starting or resuming hides the whole menu through the parent BobbleUIControl.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Linq;
using System.Collections.Generic;

/// <summary>
/// Start screen at the beginning of a curriculum level and also pause screen in the middle of it (curriculum version only).
/// </summary>
public class BobbleStartPauseScreen : BehaviourBase
{
    public Text levelTitle;
    public Button startButton;
    public Button quitButton;
    public Button calibrationButton;
    public BobbleGrid grid;
    public SensitivityAdjuster sensitivityAdjuster;
    public CurProgress curProgress;
    public CurProgress soFarProgress;
    public RectTransform noteValuePreviewMenu;
    public NoteValuePreview noteValuePreviewPrefab;
    public FingeringViewControl fingeringControl;
    public PowerupPreview newPowerupPreview;
    public Button powerupOK;

    /// <summary>
    /// False until the first start press; afterwards the start button unpauses the grid instead of
    /// starting play.
    /// </summary>
    bool isPauseScreen;

    protected override void Awake()
    {
        base.Awake();
    }

    protected override void Start()
    {
        base.Start();
        startButton.onClick.AddListener(OnStartResumeButton);
        startButton.onClick.AddListener(MenuMaster.PlayClick);
        quitButton.onClick.AddListener(OnQuitButton);
        quitButton.onClick.AddListener(MenuMaster.PlayClick);
        calibrationButton.onClick.AddListener(ShowCalibration);
        calibrationButton.onClick.AddListener(MenuMaster.PlayClick);
        powerupOK.onClick.AddListener(ClosePowerup);
        powerupOK.onClick.AddListener(MenuMaster.PlayClick);
        fingeringControl.GetComponent<Button>().onClick.AddListener(MenuMaster.PlayClick);
    }


    protected override void Update()
    {
        base.Update();
    }

    public void SetLevelName(string levelName)
    {
        levelTitle.text = GeomancyUtil.GetDisplayString(levelName);
    }

    public void ShowNotes(IEnumerable<OctavedNote> notes, IList<OctavedNote> newNotes, bool showStaves)
    {
        foreach (OctavedNote curNote in notes)
        {
            // One preview is created per note and parented without keeping world position, so the
            // menu's layout places it.
            NoteValuePreview preview = (NoteValuePreview) Instantiate(noteValuePreviewPrefab, noteValuePreviewMenu.transform.position, Quaternion.identity);
            preview.transform.SetParent(noteValuePreviewMenu, false);
            // A note is flagged as new when newNotes contains it.
            preview.ShowNoteType(curNote, newNotes.Contains(curNote), showStaves);
            // The per-iteration copy gives each info-button listener its own note to capture,
            // rather than the shared loop variable.
            OctavedNote noteCopy = curNote;
            preview.infobutton.onClick.AddListener(() => fingeringControl.ToggleShowFingering(noteCopy));
        }
    }

    public void ShowCalibration()
    {
        sensitivityAdjuster.gameObject.SetActive(true);
    }

    public void ShowPowerupPreview(Bobble.Colour forPowerupType)
    {
        newPowerupPreview.gameObject.SetActive(true);
        newPowerupPreview.ShowPowerup(forPowerupType);
    }

    void ClosePowerup()
    {
        newPowerupPreview.gameObject.SetActive(false);
    }
    
    void OnStartResumeButton()
    {
        if (sensitivityAdjuster.gameObject.activeSelf)
        {
            DebugExtras.LogWarning("Can't start while sensitivity panel is open");
            return;
        }
        if (isPauseScreen)
        {
            grid.UnPause();
        }
        else
        {
            // On the first press the screen is relabelled before play starts, so the next time it
            // is shown it reads RESUME and paused.
            isPauseScreen = true;
            startButton.GetComponentInChildren<Text>().text = GeomancyUtil.GetDisplayString("RESUME");
            levelTitle.text = GeomancyUtil.GetDisplayString("paused");
            BobbleMaster.StartPlay();
        }
        // Both paths hide the menu, the start/pause screen and the game-over screen together.
        GetComponentInParent<BobbleUIControl>().Hide();
    }

    void OnQuitButton()
    {
        if (sensitivityAdjuster.gameObject.activeSelf)
        {
            DebugExtras.LogWarning("Can't start while sensitivity panel is open");
            return;
        }
        BobbleMaster.Quit();
    }
}
