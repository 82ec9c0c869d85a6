/*
 * Runs a three-step calibration of the note detector's sensitivity, with curStep choosing which
 * panel reacts to detector events and to Update. Step 1 starts at full sensitivity and lowers it
 * while notes keep being heard, moving on once it has been quiet long enough. Step 2 asks the
 * player to fill a note cup to confirm the result, and step 3 lets them set the value with a
 * slider instead. Confirming saves the value and closes the panel. Disabling resets the step, the
 * retry count and every panel, so each enable starts again at step 1.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Linq;

/// <summary>
/// Menu to calibrate the sensitivity of the NoteDetector for the player, automatically or manually.
/// </summary>
public class SensitivityAdjuster : BehaviourBase
{
    public NoteDetector noteDetector;
    public Button backButton;
    public GameObject step1Panel;
    public VUMeter step1VU;
    public Image step1SensValue;
    public Text step1Label;
    public GameObject step2Panel;
    public NoteFiller step2noteFiller;
    public UINoteLetter step2noteLetter;
    public VUMeter step2VU;
    public Button helpButton;
    public GameObject step2Confirm;
    public Button okButton;
    public Button tryAgainButton;
    public Button manualButton;
    public GameObject step3Panel;
    public Slider step3Slider;
    public VUMeter step3VU;
    public NoteFiller step3noteFiller;
    public UINoteLetter step3noteLetter;
    public Button autoButton;
    public Button manualGoButton;
    public Text step3Label;
    public GameObject warning;
    public Button warningOK;
    /// <summary>
    /// Seconds without a detected note that end step 1.
    /// </summary>
    public float minTimeForNoNotes = 2f;
    /// <summary>
    /// Seconds a full drop from 1 to 0 would take in step 1: with 20, sensitivity falls by 0.05 for
    /// each second that notes keep being heard.
    /// </summary>
    public float totalSensitivityChangeTime = 20f;
    float sensitivity;
    /// <summary>
    /// 1, 2 or 3 for the visible step, or -1 while disabled; -1 makes Update and the note handlers
    /// do nothing.
    /// </summary>
    int curStep = 1;
    OctavedNote lastNoteDetected;
    float lastNoteTime;
    float lastSensitivityAdjust;
    float showHelpButtonTime;
    /// <summary>
    /// Try-again presses since the last warning; reset on disable and when the warning is shown.
    /// </summary>
    int retryCount;

    protected override void Awake()
    {
        base.Awake();
        backButton.onClick.AddListener(OnBack);
        okButton.onClick.AddListener(OnOK);
        manualGoButton.onClick.AddListener(OnOK);
        tryAgainButton.onClick.AddListener(OnRetry);
        autoButton.onClick.AddListener(OnRetry);
        helpButton.onClick.AddListener(ShowWarning);
        manualButton.onClick.AddListener(OnManual);
        // Every step's VU meter follows the detector's noise level, whichever panel is showing.
        noteDetector.NoiseDetected += (float f) =>
        {
            step1VU.SetValue(f);
            step2VU.SetValue(f);
            step3VU.SetValue(f);
        };
        noteDetector.NoteDetected += OnNoteDetected;
        noteDetector.NoteUndetected += OnNoteUndetected;
        step2noteFiller.NoteFilled += OnNoteFilled;
        step3Slider.onValueChanged.AddListener(OnSliderChanged);
        warningOK.onClick.AddListener(OnWarningOK);
    }

    protected override void OnEnable()
    {
        base.OnEnable();
        ShowStep1();
    }

    // Update is called once per frame
    protected override void Update()
    {
        base.Update();
        switch (curStep)
        {
            case 1:
                // Every detected note refreshes lastNoteTime, so step 1 ends only after
                // minTimeForNoNotes of silence; ShowStep1 also sets it, so step 1 lasts at least
                // that long.
                if (Time.time - lastNoteTime > minTimeForNoNotes)
                {
                    step1Panel.gameObject.SetActive(false);
                    ShowStep2();
                }
                else
                {
                    // Gradually reduce the sensitivity while notes are still being detected.
                    SetSensitivity(Mathf.Clamp01(sensitivity - Time.deltaTime/totalSensitivityChangeTime));
                }
                break;
            case 2:
                // The help button appears 6 seconds after step 2 opens; once it is active this
                // check no longer runs.
                if(!helpButton.gameObject.activeSelf && Time.time > showHelpButtonTime)
                {
                    helpButton.gameObject.SetActive(true);
                }
                break;
        }
    }

    protected override void OnDisable()
    {
        base.OnDisable();
        curStep = -1;
        retryCount = 0;
        step1Panel.SetActive(false);
        step2Panel.SetActive(false);
        step3Panel.SetActive(false);
        step2Confirm.SetActive(false);
        warning.SetActive(false);
    }


    void ShowStep1()
    {
        SetSensitivity(1.0f);
        curStep = 1;
        lastNoteTime = Time.time;
        step1Panel.SetActive(true);
    }

    void ShowStep2()
    {
        step2Confirm.SetActive(false);
        helpButton.gameObject.SetActive(false);
        showHelpButtonTime = Time.time + 6f;
        step2noteFiller.SetFill(0); //restore from last attempt
        curStep = 2;
        step2Panel.SetActive(true);
    }

    void ShowStep3()
    {
        step3noteFiller.SetFill(0); //restore from last attempt
        curStep = 3;
        step3Panel.SetActive(true);
    }

    void ShowWarning()
    {
        step2Panel.SetActive(false);
        step3Panel.SetActive(false);
        warning.SetActive(true);
    }

    void SetSensitivity(float newSensitivity)
    {
        sensitivity = newSensitivity;
        step1SensValue.fillAmount = newSensitivity;
        // Both labels show a rounded percentage: 0.754 gives 75%.
        step3Label.text = step1Label.text = Mathf.RoundToInt(sensitivity * 100) + "%";
        noteDetector.SetSensitivity(newSensitivity);
        // The slider is written last so it follows values set in code, such as the automatic drop
        // in step 1.
        step3Slider.value = newSensitivity;
    }

    /// <summary>
    /// Slider handler: repeats SetSensitivity's updates except the slider write, since the slider
    /// already holds the value.
    /// </summary>
    void OnSliderChanged(float newValue)
    {
        sensitivity = newValue;
        step1SensValue.fillAmount = newValue;
        step3Label.text = step1Label.text = Mathf.RoundToInt(sensitivity * 100) + "%";
        noteDetector.SetSensitivity(sensitivity);
    }

    /// <summary>
    /// Start note filling process.
    /// </summary>
    /// <param name="note"></param>
    /// <param name="centsError"></param>
    void OnNoteDetected(OctavedNote note, float centsError)
    {
        lastNoteTime = Time.time;
        if (curStep == 2)
        {
            // A note different from the last one switches the filler between red and blue;
            // repeating the same note keeps pouring the current colour.
            if (lastNoteDetected != note)
            {
                step2noteFiller.ColourDown(step2noteFiller.curDownColour == Bobble.Colour.Red ? Bobble.Colour.Blue : Bobble.Colour.Red);
            }
            else
            {
                step2noteFiller.ColourDown(step2noteFiller.curDownColour);
            }
            step2noteLetter.ShowNote(note.value);
            step2noteLetter.SetAlpha(1f);
        }
        else if (curStep == 3)
        {
            if (lastNoteDetected != note)
            {
                step3noteFiller.ColourDown(step3noteFiller.curDownColour == Bobble.Colour.Red ? Bobble.Colour.Blue : Bobble.Colour.Red);
            }
            else
            {
                step3noteFiller.ColourDown(step3noteFiller.curDownColour);
            }
            step3noteLetter.ShowNote(note.value);
            step3noteLetter.SetAlpha(1f);
        }
        lastNoteDetected = note;
    }

    /// <summary>
    /// Stop filling cup with note.
    /// </summary>
    /// <param name="note"></param>
    void OnNoteUndetected(OctavedNote note)
    {
        if (curStep == 2)
        {
            step2noteFiller.ColourUp(step2noteFiller.curDownColour);
            step2noteLetter.SetAlpha(0f);
        }
        else if (curStep == 3)
        {
            step3noteFiller.ColourUp(step3noteFiller.curDownColour);
            step3noteLetter.SetAlpha(0f);
        }
    }

    /// <summary>
    /// Note that has been filled - show confirm panel over the top.
    /// </summary>
    /// <param name="colour"></param>
    void OnNoteFilled(Bobble.Colour colour)
    {
        step2Confirm.SetActive(true);
    }

    void OnOK()
    {
        // Saved under general/pitchSensitivity and written out before the panel closes, which in
        // turn runs OnDisable.
        Saver.currentSaver.Save("general", "pitchSensitivity", sensitivity);
        Saver.currentSaver.WriteSave();
        gameObject.SetActive(false);
    }

    void OnManual()
    {
        step2Panel.SetActive(false);
        step2Confirm.SetActive(false);
        ShowStep3();
    }

    void OnWarningOK()
    {
        warning.SetActive(false);
        ShowStep1();
    }

    void OnBack()
    {
        // Back from step 1 leaves calibration; from any other step it returns to step 1 and
        // restarts the automatic drop from full sensitivity.
        if(curStep == 1)
        {
            gameObject.SetActive(false);
        }
        else if (curStep == 2)
        {
            step2Panel.SetActive(false);
            ShowStep1();
        }
        else
        {
            step3Panel.SetActive(false);
            ShowStep1();
        }
    }

    void OnRetry()
    {
        step2Confirm.SetActive(false);
        // Two retries go back through OnBack, and the third shows the warning and resets the
        // count: counts 0 and 1 retry, while count 2 warns.
        if (retryCount < 2)
        {
            retryCount++;
            OnBack();
        }
        else
        {
            retryCount = 0;
            ShowWarning();
        }
    }
}
