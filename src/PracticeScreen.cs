/*
 * Same flow as the pitch list but for RhythmUnit: one numbered button per unit, a click remembers
 * the unit and opens the rhythm difficulty popup, and a choice there starts the practice game.
 * Unlike the pitch screen it offers three levels.
 */
using UnityEngine;
using UnityEngine.UI;


public class PracticeScreen : ListScreen
{
    public Button difficultyBack;
    public Button difficultyEasy, difficultyMed, difficultyHard;
    public GameObject rhythmDifficultyPopup;

    RhythmUnit curRhythmUnit;

    protected override void Start()
    {
        base.Start();

        difficultyBack.onClick.AddListener(
            delegate () { rhythmDifficultyPopup.SetActive(false); }
        );
        // Easy, medium and hard pass 0, 1 and 2 unchanged to RunPracticeGame; back just closes the
        // popup and leaves curRhythmUnit as it was.
        difficultyEasy.onClick.AddListener(
            delegate () { OnRhythmDifficulty(0); }
        );
        difficultyMed.onClick.AddListener(
            delegate () { OnRhythmDifficulty(1); }
        );
        difficultyHard.onClick.AddListener(
            delegate () { OnRhythmDifficulty(2); }
        );
    }


    protected override void AddListItems()
    {
        // Numbers shown on the buttons count from 1 in the order the curriculum returns the units.
        var curIndex = 1;
        foreach(RhythmUnit rhythmUnit in CurriculumControl.GetUnitsOfType<RhythmUnit>()) {
            var button = AddListButton();
            button.GetComponent<RhythmPracticeButton>().ShowLevel(rhythmUnit, curIndex);
            curIndex++;
        }
    }

    protected override void OnButtonClicked(Button clickedButton)
    {
        curRhythmUnit = clickedButton.GetComponent<RhythmPracticeButton>().rhythmUnit;
        rhythmDifficultyPopup.SetActive(true);
    }

    void OnRhythmDifficulty(int difficulty)
    {
        DebugExtras.Assert(curRhythmUnit);
        CurriculumControl.RunPracticeGame(curRhythmUnit, difficulty);
    }

    protected override void OnEnable()
    {
        base.OnEnable();
        Debug.Log("Rhythm practice enabled");
    }

    protected override void OnDisable()
    {
        base.OnDisable();
        Debug.Log("Rhythm practice disabled");
    }
}
