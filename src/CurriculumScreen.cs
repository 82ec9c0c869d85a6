/*
 * Builds one button per mission in the grid each time the screen is initialised, totals earned and
 * available stars across all missions, and opens a detail popup for the clicked mission. Missions
 * unlock in order: buttons are clickable up to and including the first incomplete mission, and
 * later ones are shown locked. The last opened mission is kept in showingMission, so Init reopens
 * its popup until the back button clears it. Disabling the screen hides the popup and destroys the
 * buttons, so each Init starts from an empty grid.
 */
#define DEBUG
using Ixdedor;
using static Curriculum;

using UnityEngine;
using UnityEngine.UI;

// Shows the curriculum unit checklist, and starts a mission based on which level the player clicks on.
public class CurriculumScreen : MenuScreen {
    public MissionPopup missionPopup;
    public MissionButton missionButtonPrefab;
    public RectTransform missionGrid;
    public Text earnedStarsText;
    public Text totalStarsText;
    /// <summary>
    /// When true, locked missions also get a launch listener; running in the editor has the same
    /// effect.
    /// </summary>
    public bool canLaunchAnyMission;

	private int showingMissionNumber;
    /// <summary>
    /// Nullable so Init can tell whether a popup was open; OnMissionButton sets it and OnBackButton
    /// clears it.
    /// </summary>
    private Lesson? showingMission;
	
	protected override void Awake() {
		base.Awake();
	}

	protected override void Start() {
		base.Start();
	}

	protected override void Update() {
        base.Update();
	}

	public override void Init() {
        // Stays true until the first incomplete mission is reached. For example, with missions 1
        // and 2 complete and 3 not, buttons 1 to 3 are clickable and 4 onward are locked.
        bool canClick = true;
        int missionNumber = 1;
        int totalEarnedStars = 0;
        int totalMaxStars = 0;
		foreach(Lesson mission in CurriculumControl.GetMissions()) {
            
			bool missionComplete = true;
            int earnedStars = 0;
            int maxStars = 0;
            for(int i = 0; i < mission.units.Count; i++) {
                Unit unit = mission.units[i];
                // A missing unit is skipped, so it adds no max stars and does not mark the mission
                // incomplete.
                if(unit == null) { DebugExtras.LogWarning("Mission " + missionNumber + " Unit " + (i+1) + " not found"); continue; }
                maxStars += unit.maxStars;
                // Tune units count as done when saving online is unavailable, so they cannot block
                // a mission's completion then.
                if(PlayerControl.IsUnitComplete(unit) || (unit is TuneUnit && !OnlineSaver.canSave)) {
                    earnedStars += unit.GetStarsEarned(PlayerControl.GetUnitProgress(unit));
                } else {
                    missionComplete = false;
                }
            }

            // Create a mission button in the list and make sure we stay on top.
            MissionButton missionButton = (MissionButton)Instantiate(missionButtonPrefab, missionGrid.transform.position, Quaternion.identity);
            missionButton.GetComponent<Button>().onClick.AddListener(MenuMaster.PlayClick);
            if(canClick) {
                if(missionComplete) { 
                    missionButton.ShowMission(missionNumber.ToString(), earnedStars, maxStars, true);
                } else {
                    missionButton.ShowMission(missionNumber.ToString(), earnedStars, maxStars, false);
                    canClick = false;
                }
                // Capture the values so the listener keeps this iteration's mission.
                Lesson thisMission = mission;
                int thisMissionNumber = missionNumber;
                missionButton.GetComponent<Button>().onClick.AddListener(
                    () => OnMissionButton(thisMission, thisMissionNumber));
            } else {
                // Locked buttons display zero earned stars, though the totals below still add this
                // mission's computed earned stars.
                missionButton.ShowMission(missionNumber.ToString(), 0, maxStars, false, false);

                // Locked missions can only be launched when testing.
                if (canLaunchAnyMission || Application.isEditor)
                {
                    // Capture the values so the listener keeps this iteration's mission.
                    Lesson thisMission = mission;
                    int thisMissionNumber = missionNumber;
                    missionButton.GetComponent<Button>().onClick.AddListener(
                        () => OnMissionButton(thisMission, thisMissionNumber));
                }
            }
            missionButton.transform.SetParent(missionGrid, false);
            missionButton.transform.SetZPos(0f, Space.Self);
            missionNumber++;
            totalEarnedStars += earnedStars;
            totalMaxStars += maxStars;
		}

        earnedStarsText.text = totalEarnedStars.ToString();
        totalStarsText.text = totalMaxStars.ToString();

        // Reopens the popup that was showing when the screen was last left, since OnDisable hides
        // it.
        if(showingMission.HasValue) {
            missionPopup.Show(showingMission.Value, showingMissionNumber);
        }
	}

    protected override void OnDisable() {
        base.OnDisable();
        if(missionPopup.isShowing) { missionPopup.Hide(); }
        foreach(Transform child in missionGrid) {
            GameObject.Destroy(child.gameObject);
        }
    }

    private void OnMissionButton(Lesson mission, int missionNumber) {
        if(missionPopup.isShowing) { missionPopup.Hide(); }
        showingMission = mission;
        showingMissionNumber = missionNumber;
        missionPopup.Show(mission, missionNumber);
    }

    protected override void OnBackButton() {
        base.OnBackButton();
        showingMission = null;
    }
}
