/*
 * Lists one button per PitchUnit from the curriculum, numbered from 1; a click stores that unit
 * and opens a difficulty panel, and a difficulty button then starts the practice game for the
 * stored unit.
 */
using UnityEngine;
using UnityEngine.UI;

public class PitchPracticeScreen : ListScreen
{
    public GameObject difficultyObject;
    public Button difficultyBack, difficultyEasy, difficultyHard;

    PitchUnit curPitchUnit;

    protected override void Start()
    {
        base.Start();

        difficultyBack.onClick.AddListener(delegate() { difficultyObject.SetActive(false); });
        // Easy passes 0 and Hard 2 straight to RunPracticeGame; the panel's back button only hides
        // it.
        difficultyEasy.onClick.AddListener(delegate() { OnDifficulty(0); });
        difficultyHard.onClick.AddListener(delegate() { OnDifficulty(2); });
    }

    protected override void AddListItems()
    {
        var curIndex = 1;
        foreach (PitchUnit pitchUnit in CurriculumControl.GetUnitsOfType<PitchUnit>()) {
            var button = AddListButton();
            button.GetComponent<PitchPracticeButton>().ShowLevel(pitchUnit, curIndex);
            curIndex++;
        }

    }

    protected override void OnButtonClicked(Button clickedButton)
    {
        curPitchUnit = clickedButton.GetComponent<PitchPracticeButton>().pitchUnit;
        difficultyObject.SetActive(true);
    }

    void OnDifficulty(int difficulty)
    {
        // curPitchUnit is set by the list click that opens this panel.
        DebugExtras.Assert(curPitchUnit);
        CurriculumControl.RunPracticeGame(curPitchUnit, difficulty);
    }

    protected override void OnEnable()
    {
        base.OnEnable();
        Debug.Log("Pitch practice enabled");
    }

    protected override void OnDisable()
    {
        base.OnDisable();
        Debug.Log("Pitch practice disabled");
    }
}
