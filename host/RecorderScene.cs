// The host's builders for the "recorder" scene and the recorder's test scene "recordtest" (AudioRecordTest, with
// StreamTest and WebServerTest): the objects and inspector values a scene file would hold.
using System.Globalization;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using static Ui;

public static class RecorderScene
{
    /// <summary>
    /// Name is what MenuScene.PlaceServices stores as the curriculum's recorderScene. TestName
    /// names the scene that BuildRecordTest builds.
    /// </summary>
    public const string Name = "recorder", TestName = "recordtest";

    /// <summary>
    /// Builds the recording studio: a camera carrying a FreeverbDelay, and one RecordingScreen root
    /// holding the score, the slider holder, the recorder engine, record and listen controls,
    /// dialogues and an inactive Confirm group of message panels.
    /// </summary>
    public static void Build()
    {
        var camera = Obj("Main Camera", null, true, false);
        camera.AddComponent<Camera>().tag = "MainCamera";
        camera.AddComponent<FreeverbDelay>();

        var root = Obj("RecordingScreen", null);
        var data = root.AddComponent<TuneRecordData>();
        // Both track arrays start empty rather than null.
        data._parts = new TuneRecordData.RecordingPartTrack[0];
        data._drumParts = new TuneRecordData.DrumTrack[0];
        var s = root.AddComponent<RecordingScreen>();
        s.instrumentInfo = Assets.Get<InstrumentConfig>("InstrumentConfig");
        s.debugTune = Assets.Get<TuneUnit>("T1");
        s.titleHolder = Label("Title", root.transform);

        s.score_holder = Add<ScrollRect>("Score", root.transform);
        var pages = Obj("Pages", s.score_holder.transform);
        s.score_holder.content = (RectTransform)pages.transform;
        // Page is the base score image, 1200 by 300, placed inside the scroll content.
        s.scoreImageBase = Img("Page", pages.transform);
        s.scoreImageBase.rectTransform.sizeDelta = new Vector2(1200, 300);

        // The slider holder carries its own AudioSource and Top and Bottom children. The part and
        // reverb slider templates come from PartSlider and ReverbSlider.
        s.sliderHolder = (RectTransform)Obj("Sliders", root.transform).transform;
        s.sliderHolder.gameObject.AddComponent<AudioSource>();
        Obj("Top", s.sliderHolder);
        Obj("Bottom", s.sliderHolder);
        s.insturmentSliderPrefab = Prefab(PartSlider());
        s.reverbSliderPrefab = Prefab(ReverbSlider());

        // The engine object holds its AudioSource, BoostFilter and AudioRecorder together, with a
        // State label as its child.
        var engine = Add<RecorderEngine>("RecorderEngine", root.transform);
        engine.gameObject.AddComponent<AudioSource>();
        engine.gameObject.AddComponent<BoostFilter>();
        engine.recorder = engine.gameObject.AddComponent<AudioRecorder>();
        engine.curState = Label("State", engine.transform);
        s.recorderEngine = engine;

        // Controls sits two levels down, under RecordPanel. The StopButton image under Record
        // starts hidden.
        var controls = Obj("Controls", Obj("RecordPanel", root.transform).transform).transform;
        s.recordButton = Btn("Record", controls);
        Img("StopButton", s.recordButton.transform, false);
        s.recordText = Obj("RecordText", controls).AddComponent<FlashText>();
        s.recordText.GetComponent<Text>().text = "REC";
        s.recordText.flashColour = Color.red;
        s.practiceButton = Btn("Practice", controls);
        s.drumToggle = Btn("DrumStyle", controls);

        // The listen panel starts inactive, with player volume at 0.5 and StopTake hidden, so
        // PlayTake shows first.
        var listen = Obj("ListenPanel", root.transform, false).transform;
        s.playerVolumeSlider = Add<Slider>("PlayerVolume", listen);
        s.playerVolumeSlider.value = 0.5f;
        s.listenButtonPlay = Btn("PlayTake", listen);
        s.listenButtonStop = Btn("StopTake", listen, null, false);
        s.listenButtonDelete = Btn("Delete", listen);
        s.listenButtonDone = Btn("Done", listen);

        s.backButton = Btn("Back", root.transform);
        var intro = Add<DialogueBox>("Intro", root.transform);
        Label("Text", intro.transform, "Play along with the band and record yourself!");
        s.introBox = intro;
        // A single Button fills both introBoxOK and the dialogue's confirmButton, and it starts
        // non-interactable.
        s.introBoxOK = intro.confirmButton = Btn("IntroOK", intro.transform);
        s.introBoxOK.interactable = false;
        s.noSaveWarning = Obj("NoSaveWarning", root.transform, false);
        Label("Text", s.noSaveWarning.transform, "Your recording isn't saved yet. Quit anyway?");
        s.saveWarnBack = Btn("SaveWarnBack", s.noSaveWarning.transform);
        s.saveWarnQuit = Btn("SaveWarnQuit", s.noSaveWarning.transform);

        var share = Add<ShareDialogue>("Share", root.transform, false);
        share.loadingText = Label("Loading", share.transform);
        share.dialogueRoot = Obj("ShareControls", share.transform);
        share.shareButton = Btn("SendEmail", share.dialogueRoot.transform);
        share.shareButtonText = Label("Label", share.shareButton.transform);
        share.backButton = Btn("ShareClose", share.dialogueRoot.transform);
        share.reverber = share.gameObject.AddComponent<FreeverbDelay>();
        s.sharePanel = share.gameObject;

        // Each message panel below is an inactive child of the inactive Confirm object, with its
        // own text and buttons. DrumSelect also carries the DrumSelectionController.
        var confirm = s.confirmScreen = Obj("Confirm", root.transform, false);
        var ready = Panel(confirm, "Ready", "Ready to record? The band starts with a count-in.");
        s.readyToRecordButton = Btn("RecordGo", ready);
        s.notNowButton = Btn("NotNow", ready);
        var done = Panel(confirm, "RecordDone", "Keep this take?");
        s.saveRecording = Btn("Keep", done);
        s.discardRecoring = Btn("Redo", done);
        var played = Panel(confirm, "PlaybackDone", "Share your recording, or save it and quit.");
        s.shareBack = Btn("KeepListening", played);
        s.shareShare = Btn("ShareTake", played);
        s.shareQuit = Btn("SaveAndQuit", played);
        var drums = Panel(confirm, "DrumSelect", "Choose a drum style");
        var chooser = s.drumSelectionScreen = drums.gameObject.AddComponent<DrumSelectionController>();
        chooser.backButton = Btn("DrumsDone", drums);
        // The drum choice template is a button with empty text. The controller also gets the
        // selected and unselected sprites.
        chooser.drumChoicePrefab = Prefab(Btn("DrumChoice", null, ""));
        chooser.selectedbuttonSprite = Assets.Sprite("DrumSelected");
        chooser.unSelectedButtonSprite = Assets.Sprite("DrumUnselected");
        var error = Panel(confirm, "Error", "Sorry, the tune couldn't be loaded.");
        s.errorBackButton = Btn("ErrorBack", error);
        var discard = Panel(confirm, "Discard", "Delete this take?");
        s.discardScreenDiscard = Btn("ConfirmDelete", discard);
        s.discardScreenGoBack = Btn("CancelDelete", discard);
        var leave = Panel(confirm, "BackConfirm", "Leave the studio? Your take won't be saved.");
        s.backConfirmBack = Btn("Stay", leave);
        s.backConfirmQuit = Btn("Leave", leave);
    }

    /// <summary>
    /// Adds an inactive named panel under confirm with a Text label, and returns its Transform so
    /// buttons can be placed on it.
    /// </summary>
    static Transform Panel(GameObject confirm, string name, string text)
    {
        var panel = Obj(name, confirm.transform, false).transform;
        Label("Text", panel, text);
        return panel;
    }

    /// <summary>A part's slider: the AudioSource on the root, the 0..100 slider below it, labelled with the part's name.</summary>
    static GameObject PartSlider()
    {
        // The slider runs from 0 to 100 and starts full at 100. Insturment_Slider sits on the
        // slider object, not on the root that holds the AudioSource, and UnMute starts hidden.
        var root = Obj("PartSlider", null);
        root.AddComponent<AudioSource>();
        var slider = Add<Slider>("Slider", root.transform);
        slider.maxValue = 100;
        slider.value = 100;
        var part = slider.gameObject.AddComponent<Insturment_Slider>();
        Label("Name", slider.transform);
        part.muteButton = Btn("Mute", slider.transform);
        part.unMuteButton = Btn("UnMute", slider.transform, null, false);
        return root;
    }

    /// <summary>
    /// Same shape as PartSlider but with no AudioSource and no name label, and it starts halfway at
    /// 50.
    /// </summary>
    static GameObject ReverbSlider()
    {
        var root = Obj("ReverbSlider", null);
        var slider = Add<Slider>("Reverb", root.transform);
        slider.maxValue = 100;
        slider.value = 50;
        var reverb = slider.gameObject.AddComponent<Reverb_Slider>();
        reverb.muteButton = Btn("ReverbMute", slider.transform);
        reverb.unMuteButton = Btn("ReverbUnMute", slider.transform, null, false);
        return root;
    }

    /// <summary>
    /// Starts TuneServer before building anything. It then builds AudioRecordTest with its
    /// recorder, exporter, four buttons, State label and Clip row template, plus separate
    /// StreamTest and WebServerTest roots, each with an AudioSource.
    /// </summary>
    public static void BuildRecordTest()
    {
        TuneServer.Start("http://localhost:8888/");
        var t = Add<AudioRecordTest>("AudioRecordTest", null);
        t.gameObject.AddComponent<AudioSource>();
        t.recorder = t.gameObject.AddComponent<AudioRecorder>();
        t.exporter = t.gameObject.AddComponent<AudioExporter>();
        t.init = Btn("Init", t.transform, "initialise");
        t.record = Btn("RecordClip", t.transform, "record");
        t.mix = Btn("Mix", t.transform, "mix");
        t.save = Btn("Save", t.transform, "save");
        // The chained assignment disables the Button components of the other three, leaving only
        // Init enabled.
        t.record.enabled = t.mix.enabled = t.save.enabled = false;
        t.curState = Label("State", t.transform);
        t.clipUIRoot = Obj("Clips", t.transform).transform;
        var row = Obj("Clip", null);
        Label("Length", row.transform);
        Btn("Play", row.transform);
        Btn("Delete", row.transform);
        t.clipUIPrefab = Prefab(row.transform);
        Obj("StreamTest", null, true, false).AddComponent<AudioSource>().gameObject.AddComponent<StreamTest>();
        Obj("WebServerTest", null, true, false).AddComponent<AudioSource>().gameObject.AddComponent<WebServerTest>();
    }

    /// <summary>What plays and what the listener hears (for the host's show).</summary>
    public static string Status()
    {
        // Each playing AudioSource is named by its clip, or by "?" when it has none.
        var playing = Object.FindObjectsOfType<AudioSource>().Where(a => a.isPlaying).Select(a => a.clip ? a.clip.name : "?").ToArray();
        // The peak is the largest absolute sample in AudioSource.heard, or 0 when that is empty.
        // For example, {0.2, -0.75} gives 0.75, printed as "0.750". Invariant culture keeps the
        // decimal point the same in every locale.
        float peak = AudioSource.heard.Length == 0 ? 0 : AudioSource.heard.Max(System.Math.Abs);
        return "playing: " + (playing.Length == 0 ? "nothing" : string.Join(", ", playing)) + " | output peak " + peak.ToString("0.000", CultureInfo.InvariantCulture);
    }
}
