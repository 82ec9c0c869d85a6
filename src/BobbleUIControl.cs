/*
 * Switches the curriculum menu between three states by toggling the menu root and the two screens:
 * all hidden, start/pause shown, or game over shown. Showing one screen hides the other.
 */
using UnityEngine;

/// <summary>
/// Controls the UI for the curriculum version of Bobble of doom - start, pause, and game over screens.
/// </summary>
public class BobbleUIControl : BehaviourBase
{
    public BobbleStartPauseScreen startPauseScreen;
    public BobbleCurriculumGameOverScreen gameOverScreen;
    public GameObject menuUI;

    protected override void Awake()
    {
        base.Awake();
    }

    protected override void Start()
    {
        base.Start();
    }

    protected override void Update()
    {
        base.Update();
    }

    /// <summary>
    /// The start/pause screen calls this after a start or resume.
    /// </summary>
    public void Hide()
    {
        menuUI.SetActive(false);
        startPauseScreen.gameObject.SetActive(false);
        gameOverScreen.gameObject.SetActive(false);
    }

    public void ShowCalibration()
    {
        // Calibration only opens on top of a visible start/pause screen; otherwise the request is
        // logged and ignored.
        if (startPauseScreen.gameObject.activeSelf)
        {
            startPauseScreen.ShowCalibration();
        }
        else
        {
            DebugExtras.LogWarning("Tried to show calibration when start screen is hidden");
        }
    }

    public void ShowPauseScreen()
    {
        menuUI.SetActive(true);
        startPauseScreen.gameObject.SetActive(true);
        gameOverScreen.gameObject.SetActive(false);
    }

    public void ShowGameOverScreen()
    {
        menuUI.SetActive(true);
        gameOverScreen.gameObject.SetActive(true);
        startPauseScreen.gameObject.SetActive(false);
    }
}
