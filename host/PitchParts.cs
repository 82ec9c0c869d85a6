// The host's builders for the pitch-detection objects as a scene holds them, for the scene builders to place.
using UnityEngine;
using UnityEngine.UI;
using static Ui;

public static class PitchParts
{
    /// <summary>NoteDetector, DaTunerTalker and MicCapture on one object; the capture starts when the detector does.</summary>
    public static NoteDetector Detector(Transform parent)
    {
        var go = Obj("NoteDetector", parent, true, false);
        go.AddComponent<MicCapture>().enabled = false;
        go.AddComponent<DaTunerTalker>();
        var detector = go.AddComponent<NoteDetector>();
        detector.detectionTimeOut = 0.5f;
        return detector;
    }

    /// <summary>The letter of the note heard, fading once it stops.</summary>
    public static UINoteDisplay NoteDisplay(Transform parent, NoteDetector detector)
    {
        // The display reads the given detector through its mic field. Letter then adds the
        // UINoteLetter to the display's own object.
        var display = Add<UINoteDisplay>("NoteDisplay", parent);
        display.mic = detector;
        display.fadeTime = 0.5f;
        Letter(display.gameObject);
        return display;
    }

    /// <summary>A meter showing how many cents (-50..50) the note heard is off.</summary>
    public static Tuner Tuner(Transform parent, NoteDetector detector)
    {
        var tuner = Add<Tuner>("Tuner", parent);
        tuner.noteDetector = detector;
        // The meter spans -50 to 50, matching the cent range, and returnToZero is false here,
        // unlike the three 0..1 calibration meters, which pass true.
        tuner.vuMeter = Meter("TunerMeter", tuner.transform, -50, 50, false);
        return tuner;
    }

    /// <summary>The microphone calibration panel (inactive, opened by the start screen): quiet room, play a note, or set by hand.</summary>
    public static SensitivityAdjuster Calibration(Transform parent, NoteDetector detector)
    {
        // The adjuster gets minTimeForNoNotes 2 and totalSensitivityChangeTime 20 before any panel
        // exists. The three step panels and the warning are each built inactive under the inactive
        // Calibration root.
        var s = Add<SensitivityAdjuster>("Calibration", parent, false);
        s.noteDetector = detector;
        s.minTimeForNoNotes = 2f;
        s.totalSensitivityChangeTime = 20f;
        s.backButton = Btn("CalibrationBack", s.transform);

        s.step1Panel = Obj("Step1", s.transform, false);
        Label("Step1Text", s.step1Panel.transform, "Stay quiet while the microphone listens to the room");
        s.step1VU = Meter("Step1Meter", s.step1Panel.transform, 0, 1, true);
        s.step1SensValue = Img("Step1Sensitivity", s.step1Panel.transform);
        // A Filled image draws only the part set by fillAmount, so this image can show the
        // sensitivity as a fraction.
        s.step1SensValue.type = Image.Type.Filled;
        s.step1Label = Label("Step1Label", s.step1Panel.transform);

        s.step2Panel = Obj("Step2", s.transform, false);
        Label("Step2Text", s.step2Panel.transform, "Play a note until the cup fills");
        s.step2noteFiller = Filler("Step2Filler", s.step2Panel.transform);
        s.step2noteLetter = Letter(Obj("Step2Letter", s.step2Panel.transform));
        s.step2VU = Meter("Step2Meter", s.step2Panel.transform, 0, 1, true);
        // The help button starts inactive (null text, false active), as does Step2Confirm below
        // with its OK and TryAgain buttons.
        s.helpButton = Btn("CalibrationHelp", s.step2Panel.transform, null, false);
        s.manualButton = Btn("Manual", s.step2Panel.transform);
        s.step2Confirm = Obj("Step2Confirm", s.step2Panel.transform, false);
        Label("ConfirmText", s.step2Confirm.transform, "Did the cup fill when you played?");
        s.okButton = Btn("CalibrationOK", s.step2Confirm.transform);
        s.tryAgainButton = Btn("TryAgain", s.step2Confirm.transform);

        s.step3Panel = Obj("Step3", s.transform, false);
        Label("Step3Text", s.step3Panel.transform, "Set how well the microphone hears");
        s.step3Slider = Add<Slider>("SensitivitySlider", s.step3Panel.transform);
        s.step3VU = Meter("Step3Meter", s.step3Panel.transform, 0, 1, true);
        s.step3noteFiller = Filler("Step3Filler", s.step3Panel.transform);
        s.step3noteLetter = Letter(Obj("Step3Letter", s.step3Panel.transform));
        s.step3Label = Label("Step3Label", s.step3Panel.transform);
        s.autoButton = Btn("Auto", s.step3Panel.transform);
        s.manualGoButton = Btn("ManualGo", s.step3Panel.transform);

        s.warning = Obj("CalibrationWarning", s.transform, false);
        Label("WarningText", s.warning.transform, "Play closer to the device, in a quiet room");
        s.warningOK = Btn("WarningOK", s.warning.transform);
        return s;
    }

    /// <summary>
    /// Adds a UINoteLetter to an existing object, with a NoteLetter image and an Accidental image
    /// that starts hidden. NoteConfig is fetched from Assets on each call.
    /// </summary>
    static UINoteLetter Letter(GameObject go)
    {
        var letter = go.AddComponent<UINoteLetter>();
        letter.noteSprite = Img("NoteLetter", go.transform);
        letter.accidentalSprite = Img("Accidental", go.transform, false);
        letter.noteConfig = Assets.Get<NoteConfig>("NoteConfig");
        return letter;
    }

    /// <summary>
    /// The Needle image is given a -60..60 angle range, while the value range and returnToZero come
    /// from the caller.
    /// </summary>
    static VUMeter Meter(string name, Transform parent, float min, float max, bool returnToZero)
    {
        var vu = Add<VUMeter>(name, parent);
        vu.indicator = Img("Needle", vu.transform);
        vu.angleRange = new MinMaxRangeFloat { min = -60, max = 60 };
        vu.minValue = min;
        vu.maxValue = max;
        vu.returnToZero = returnToZero;
        return vu;
    }

    /// <summary>
    /// The Cup image is Filled so it can draw part-full, and fillTime is set to 1.
    /// </summary>
    static NoteFiller Filler(string name, Transform parent)
    {
        var filler = Add<NoteFiller>(name, parent);
        filler.uiPreviewFiller = Img("Cup", filler.transform);
        filler.uiPreviewFiller.type = Image.Type.Filled;
        filler.fillTime = 1f;
        return filler;
    }
}
