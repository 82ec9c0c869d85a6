/*
 * Popup that lists the units of one lesson as buttons. Show activates it and creates a UnitButton
 * for each non-null unit with a type label, display text, stars and completion state. Each
 * button's click plays a sound and calls OnUnitButton. Video units play, are then marked watched
 * and get a quiz, while other units go to CurriculumControl. Buttons made by Show stay under
 * listOwner until Hide destroys them and deactivates the popup.
 */
using UnityEngine;
using UnityEngine.UI;

public class MissionPopup : BehaviourBase
{
    public RectTransform listOwner;
    public Text missionTitle;
    public UnitButton unitButtonprefab;
    public Button backButton;
    public VideoQuiz videoQuiz;

    public bool isShowing
    {
        get;
        private set;
    }

    protected override void Awake()
    {
        base.Awake();
        backButton.onClick.AddListener(OnBackButton);
    }

    public void Show(Curriculum.Lesson mission, int index)
    {
        gameObject.SetActive(true);
        missionTitle.text = GeomancyUtil.GetDisplayString("Mission " + index);

        foreach(Unit unit in mission.units)
        {
            if(unit != null)
            {
                DebugExtras.Log(unit.name);
                // Created at listOwner's position, then reparented below with worldPositionStays
                // false so it takes the layout's local placement.
                UnitButton newButton = (UnitButton)Instantiate(unitButtonprefab, listOwner.position, listOwner.rotation);
                newButton.GetComponent<Button>().onClick.AddListener(MenuMaster.PlayClick);

                string typeString;
                string displayString;

                if (unit is PitchUnit)
                {
                    typeString = "PITCH GAME";
                    // Pitch and rhythm games are labelled by their 1-based position among units of
                    // the same type.
                    displayString = (CurriculumControl.GetIndexOfUnitType(unit) + 1).ToString();
                }
                else if (unit is RhythmUnit)
                {
                    typeString = "RHYTHM GAME";
                    displayString = (CurriculumControl.GetIndexOfUnitType(unit) + 1).ToString();
                }
                else if (unit is VideoUnit)
                {
                    typeString = "VIDEO";
                    displayString = ((VideoUnit)unit).title;
                }
                else if (unit is TuneUnit)
                {
                    TuneUnit tuneUnit = unit as TuneUnit;

                    typeString = "TUNE RECORDING";
                    displayString = tuneUnit.title;

                    // Lessons and units are scanned in the order GetMissions returns. The first
                    // tune met is either this same unit, giving no suffix, or a different tune
                    // unit with the same title, giving " RECAP". For example, a tune titled X in
                    // missions 1 and 3 shows as "X RECAP" in mission 3.
                    bool tuneFound = false;
                    foreach(Curriculum.Lesson mc in CurriculumControl.GetMissions())
                    {
                        foreach(Unit checkUnit in mc.units)
                        {
                            TuneUnit checkTune = checkUnit as TuneUnit;

                            // "as" yields null for units that aren't tunes, and Unity's
                            // object-to-bool test skips them.
                            if(checkTune)
                            {
                                if(checkTune == unit)
                                {
                                    // fine
                                    tuneFound = true;
                                    break;
                                }
                                else if(checkTune.title == tuneUnit.title)
                                {
                                    displayString += " RECAP";
                                    tuneFound = true;
                                    break;
                                }
                            }
                        }

                        if(tuneFound)
                        {
                            // The inner break only leaves the unit loop; this one stops the scan
                            // of the remaining lessons.
                            break;
                        }
                    }
                    DebugExtras.Log("Finished looking at tunes");
                }
                else
                {
                    typeString = "UNKNOWN TYPE";
                    displayString = unit.name;
                }

                int starsEarned;
                bool isComplete;
                // Incomplete units show zero stars whatever progress is stored.
                if (PlayerControl.IsUnitComplete(unit))
                {
                    starsEarned = unit.GetStarsEarned(PlayerControl.GetUnitProgress(unit));
                    isComplete = true;
                }
                else
                {
                    starsEarned = 0;
                    isComplete = false;
                }

                newButton.ShowUnit(displayString, typeString, starsEarned, unit.maxStars, isComplete);

                // Local copy captured by the click lambda, so each button runs its own unit.
                Unit thisUnit = unit;
                newButton.GetComponent<Button>().onClick.AddListener(() => { OnUnitButton(thisUnit); });

                newButton.transform.SetParent(listOwner, false);
                newButton.transform.SetZPos(0.0f, Space.Self);
            }
        }

        // Moved to last sibling after the buttons are added, which places it after them if they
        // share a parent.
        backButton.transform.SetAsLastSibling();
        isShowing = true;
    }

    public void Hide()
    {
        // Destroy unit buttons
        foreach (UnitButton button in listOwner.GetComponentsInChildren<UnitButton>(true))
        {
            Destroy(button.gameObject);
        }

        isShowing = false;
        
        gameObject.SetActive(false);
    }

    private void OnUnitButton(Unit unit)
    {
        if(unit is VideoUnit)
        {
            RunVideoUnit((VideoUnit)unit);
        }
        else
        {
            CurriculumControl.RunCurriculumUnit(unit);
        }
    }

    private void RunVideoUnit(VideoUnit unit)
    {
        // Show the video, THEN mark video as complete and show quiz
        VideoMaster.PlayVideo(unit, () =>
        {
            PlayerControl.MarkVideoAsWatched(unit);
            videoQuiz.ShowQuiz(unit);
        });
    }

    private void OnBackButton()
    {
        Hide();
    }
}
