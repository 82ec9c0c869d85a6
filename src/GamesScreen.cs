/*
 * Menu for the endless games. Awake wires each button once: pitch starts an endless pitch game at
 * difficulty 0, and rhythm first opens a difficulty popup whose easy, medium and hard buttons
 * start an endless rhythm game at 0, 1 or 2. The practice buttons load their named practice
 * screens instead, and Init points the back button at the main menu.
 */
using UnityEngine;
using UnityEngine.UI;

public class GamesScreen : MenuScreen {
    public Button pitchButton;
    public Button pitchPracticeButton;
    public Button rhythmButton;
    public Button rhythmPracticeButton;
    public GameObject rhythmDifficultyPopup;
    public Button difficultyBack;
    public Button difficultyEasy;
    public Button difficultyMed;
    public Button difficultyHard;

    protected override void Awake() {
        base.Awake();
        pitchButton.onClick.AddListener(OnPitchButton);
        pitchPracticeButton.onClick.AddListener(OnPitchPracticeButton);
        rhythmButton.onClick.AddListener(()=>{rhythmDifficultyPopup.SetActive(true);});
        rhythmPracticeButton.onClick.AddListener(OnRhythmPracticeButton);
        // Closing the popup only hides it; no game starts.
        difficultyBack.onClick.AddListener(()=>{rhythmDifficultyPopup.SetActive(false);});
        difficultyEasy.onClick.AddListener(()=>{OnRhythmButton(0);});
        difficultyMed.onClick.AddListener(()=>{OnRhythmButton(1);});
        difficultyHard.onClick.AddListener(()=>{OnRhythmButton(2);});
    }

    public override void Init() {
        base.Init();
        this.backScreen = "MainMenu";
        Debug.Log("Games screen enabled");
    }

    protected override void Start() {
        base.Start();
    }

    protected override void Update() {
        base.Update();
    }

    protected override void OnDisable() {
        base.OnDisable();
        Debug.Log("Games screen disabled");
    }

    private void OnPitchButton() {
        // Pitch offers no difficulty choice, so 0 is always passed.
        CurriculumControl.RunEndlessGame(GameType.Pitch, 0);
    }

    private void OnPitchPracticeButton() {
        MenuMaster.LoadMenuScreen("PitchPractice");
    }

    private void OnRhythmButton(int difficulty) {
        CurriculumControl.RunEndlessGame(GameType.Rhythm, difficulty);
    }

    private void OnRhythmPracticeButton() {
        MenuMaster.LoadMenuScreen("RhythmPractice");
    }
}
