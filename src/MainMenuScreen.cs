/*
 * Main menu shown after profile selection. Awake wires five buttons, each loading a screen by name
 * through MenuMaster, and Init greets the player by name and sets the back button to return to
 * profile selection.
 */
using UnityEngine;
using UnityEngine.UI;

// This is the first screen the player sees after selecting their proifile.
public class MainMenuScreen : MenuScreen {
	public Text title;
	
	public Button curriculumButton;
	public Button endlessButton;
	public Button recordingButton;
	public Button videoButton;
	public Button aboutButton;

	protected override void Awake() {
		base.Awake();
		curriculumButton.onClick.AddListener(OnCurriculum);
		endlessButton.onClick.AddListener(OnEndless);
		recordingButton.onClick.AddListener(OnRecording);
		videoButton.onClick.AddListener(OnVideo);
		aboutButton.onClick.AddListener(OnAbout);
	}

	public override void Init() {
		// Enable the profile selection screen when back button is pressed.
		this.backScreen = "ProfileSelect";
		// The player name goes through GeomancyUtil.GetDisplayString before it is placed in the
		// upper-case greeting.
		title.text = "WHERE NEXT, " + GeomancyUtil.GetDisplayString(PlayerControl.playerName) + "?";
	}

	protected override void Start() {
		base.Start();
	}

	protected override void Update() {
        base.Update();
	}

	protected override void OnDisable() {
		base.OnDisable();
	}

	private void OnCurriculum() {
		MenuMaster.LoadMenuScreen("Curriculum");
	}
	
	private void OnEndless() {
		MenuMaster.LoadMenuScreen("Games");
	}
	
	private void OnRecording() {
		MenuMaster.LoadMenuScreen("Tunes");
	}
	
	private void OnVideo() {
		MenuMaster.LoadMenuScreen("Video");
	}
	
	private void OnAbout() {
		MenuMaster.LoadMenuScreen("About");
	}
}
