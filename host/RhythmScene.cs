// The host's builder for the "rhythm" scene: the objects and inspector values a scene file would hold.
using System;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.UI;
using static Ui;

/// <summary>
/// Build creates every object of the scene in one pass and wires their references by field
/// assignment, Status reads the running scene back as a multi-line text summary, and Secs is the
/// helper Status uses for note timings.
/// </summary>
public static class RhythmScene
{
    public const string Name = "rhythm";
    /// <summary>
    /// Each tempo yields one metronome music clip and one set of SuessAPhone note clips, so both
    /// lists always cover the same tempos.
    /// </summary>
    static readonly int[] tempos = { 92, 120 };

    /// <summary>
    /// Objects are built so that most references already exist when assigned. The spawner comes
    /// last, so the runner's and start screen's links back to it are set at the very end.
    /// </summary>
    public static void Build()
    {
        // The one NoteConfig asset is shared by the note-type preview and by both the note and
        // rest templates.
        var noteConfig = Assets.Get<NoteConfig>("NoteConfig");
        var master = At("RhythmMaster", null, Vector3.zero).AddComponent<RhythmMaster>();
        master.noInstrumentEndlessInfo = Assets.Get<EndlessRhythmInfo>("EndlessRhythm");
        master.debugLevel = Assets.Get<RhythmUnit>("R1");
        At("TimerManager", null, Vector3.zero).AddComponent<TimerManager>();

        // The camera and the full-view collider the runner's tap ray hits.
        var camera = At("Main Camera", null, new Vector3(0, 1, -10)).AddComponent<Camera>();
        camera.tag = "MainCamera";
        // The area is a child of the camera at local z 10, so with the camera at z -10 it sits at
        // world z 0, the plane the track objects are placed on.
        At("TapArea", camera.transform, new Vector3(0, 0, 10)).AddComponent<BoxCollider>().size = new Vector3(40, 20, 1);

        var scroller = At("Scroller", null, Vector3.zero).AddComponent<Scroller>();
        // Index 0 is the track layer at full speed, and the farther layers move at 0.6 and 0.3 of
        // it. The clouds use layer 1, and Status reads layer 0's speed.
        scroller.layerSpeedMultipliers = new[] { 1f, 0.6f, 0.3f };
        scroller._useKillDist = true;
        scroller._killDist = -40;

        var metronomeObj = At("Metronome", null, new Vector3(6, 4.5f, 0));
        var beep = metronomeObj.AddComponent<AudioSource>();
        beep.playOnAwake = false;
        // 0.05 s at the 8000 Hz rate in Tone gives a 400-sample click at 1000 Hz.
        beep.clip = Tone("Beep", 0.05f, 1000);
        var metronome = metronomeObj.AddComponent<Metronome>();
        metronome.toFlash = Spr("BeatLight", metronomeObj.transform, Vector3.zero);
        metronome.useMusic = true;
        metronome.music = At("Music", metronomeObj.transform, Vector3.zero).AddComponent<AudioSource>();
        metronome.music.playOnAwake = false;
        metronome.music.loop = true;
        // Each music clip lasts 8 beats, 8 × 60 / bpm seconds: 4 s at 120 bpm and about 5.22 s at
        // 92 bpm. It loops on the music source.
        metronome.clipsPerTempo = tempos.Select(bpm => new Metronome.TempoAudioClip { bpm = bpm, clips = new[] { Tone("Music" + bpm, 8 * 60f / bpm, 220) } }).ToArray();

        var sap = At("SuessAPhone", null, Vector3.zero).AddComponent<SuessAPhone>();
        sap.shuffleSounds = true;
        // For each tempo, each of the four note types gets three pitches (262, 330, 392 Hz),
        // making 2 × 4 × 3 = 24 clips. Each clip lasts the type's beat count × 60 / bpm, so a
        // 2-beat note at 120 bpm lasts 1 s.
        sap._clipsPerTempo = tempos.Select(bpm => new SuessAPhone.TempoClips { tempo = bpm, notes = new[] { NoteType.Whole, NoteType.Half, NoteType.Quarter, NoteType.Eighth }
            .Select(t => new SuessAPhone.NoteClips { noteType = t, clips = new[] { 262f, 330f, 392f }.Select(hz => Tone(t + "" + hz, MusicalObject.NoteTypeToBeats(t) * 60f / bpm, hz)).ToArray() }).ToArray() }).ToArray();

        // The runner, its animators and particles, and the scorer that rides with it.
        var runnerObj = At("Runner", null, new Vector3(-4, 0, 0));
        var runner = runnerObj.AddComponent<Runner>();
        runner.jumpHeight = 1;
        runner.jumpTime = 0.15f;
        runner.landTime = 0.25f;
        runner.swingUpTime = 0.1f;
        runner.swingDepth = 0.3f;
        runner.sap = sap;
        // The body animator isn't stored on the runner. Status finds it with
        // GetComponentInChildren, and because the runner itself has no Animator, this first child
        // is the one found, so its RunState is what Status reads.
        At("Body", runnerObj.transform, Vector3.zero).AddComponent<Animator>();
        runner.headAnim = At("Head", runnerObj.transform, new Vector3(0, 0.8f, 0)).AddComponent<Animator>();
        runner.bapAnim = At("Bap", runnerObj.transform, new Vector3(0.3f, 0.3f, 0)).AddComponent<Animator>();
        runner.instrumentEffects = At("InstrumentEffects", runnerObj.transform, new Vector3(0.3f, 0.3f, 0)).AddComponent<ParticleSystem>();
        // The marker is kept here and handed to the spawner further down.
        var playerMarker = Spr("PlayerMarker", runnerObj.transform, new Vector3(0, -0.5f, 0)).gameObject;
        var scorer = runnerObj.AddComponent<RunnerScorer>();
        runner.scorer = scorer;
        scorer.scoreSignHeight = 1.5f;
        scorer.comboTextColour = new Color(1, 0.9f, 0.2f);
        scorer.scoreTextColor = Color.white;
        // The score sign sits at the scene root rather than under the runner, and it starts
        // inactive.
        scorer.scoreSign = Text3D("ScoreSign", null, Vector3.zero, false).AddComponent<ScoreSign>();

        // The HUD and the start/pause and game-over screens.
        var ui = Add<RhythmUIControl>("RhythmUI", null);
        ui.gameObject.AddComponent<Canvas>();
        var hud = Obj("HUD", ui.transform);
        scorer.scoreRoot = Obj("ScoreRoot", hud.transform);
        scorer.scoreText = Label("Score", scorer.scoreRoot.transform, "0");
        scorer.comboText = Label("Combo", scorer.scoreRoot.transform);
        var pips = Add<PipsUI>("Lives", scorer.scoreRoot.transform);
        pips.filledSprite = Assets.Sprite("LifeFull");
        pips.emptySprite = Assets.Sprite("LifeEmpty");
        // Img loads each image's sprite by its object name, so these load "Life1" to "Life3" as
        // their starting sprites.
        pips.pips = Enumerable.Range(1, 3).Select(i => Img("Life" + i, pips.transform)).ToArray();
        scorer.lifePips = pips;
        scorer.hudRibbonEnd = Img("HudRibbonEnd", hud.transform).gameObject;
        var pauseButton = Btn("PauseButton", hud.transform);

        ui.menuUI = Obj("MenuUI", ui.transform);
        var start = Add<StartPauseScreen>("StartPauseScreen", ui.menuUI.transform);
        start.levelTitle = Label("LevelTitle", start.transform);
        // The cast holds because Obj gives UI objects a RectTransform by default.
        start.noteTypePreviewMenu = (RectTransform)Obj("NoteTypes", start.transform).transform;
        // The preview is built outside the UI hierarchy and then passed to Prefab as the start
        // screen's template.
        var preview = Add<NoteTypePreview>("NoteTypePreview", null);
        preview.noteConfig = noteConfig;
        preview.noteSprite = Img("NoteImage", preview.transform);
        preview.newLabel = Label("New", preview.transform, "NEW!").gameObject;
        // The NEW label starts hidden, and Status reports "(new)" only while it is active.
        preview.newLabel.SetActive(false);
        preview.infobutton = Btn("Info", preview.transform);
        preview.infoCard = Obj("InfoCard", preview.transform, false);
        preview.noteName = Label("NoteName", preview.infoCard.transform);
        start.noteTypePreviewPrefab = Prefab(preview);
        start.progress = Progress("Progress", start.transform);
        start.startButton = Btn("StartButton", start.transform, "START");
        start.quitButton = Btn("QuitButton", start.transform, "QUIT");
        ui.startPauseScreen = start;

        // The game-over screen starts inactive under the same menu root as the start screen.
        var over = Add<CurriculumRhythmGameOverScreen>("GameOverScreen", ui.menuUI.transform, false);
        over.scoreLabel = Label("ScoreLabel", over.transform);
        var progress = Obj("ProgressPanel", over.transform).transform;
        over.curProgress = Progress("BestScore", progress);
        over.newProgress = Progress("NewScore", progress);
        over.phraseRoot = Obj("Phrases", over.transform);
        over.phraseMenuRoot = (RectTransform)Obj("PhraseList", over.phraseRoot.transform).transform;
        // This is the template for one phrase row. Status counts its life images whose sprite is
        // remainingLifeSprite, so that sprite must be the very object the images get when a life
        // remains.
        var row = Add<PhraseScore>("PhraseScore", null);
        row.gameObject.AddComponent<Image>();
        row.phraseTitle = Label("Title", row.transform);
        row.livesLeftText = Label("LivesLeft", row.transform);
        row.livesRect = (RectTransform)Obj("Lives", row.transform).transform;
        // The life images aren't stored in fields; Status finds them as the children of livesRect.
        for (int i = 1; i <= 3; i++) Img("Life" + i, row.livesRect);
        row.score = Label("Bonus", row.transform);
        row.remainingLifeSprite = pips.filledSprite;
        row.usedLifeSprite = pips.emptySprite;
        over.phrasePrefab = Prefab(row);
        over.endlessBonusText = Label("EndlessBonus", over.transform);
        over.endlessBonusText.gameObject.SetActive(false);
        over.continueButton = Btn("Continue", over.transform, "CONTINUE");
        over.retryButton = Btn("Retry", over.transform, "RETRY");
        // The Next button starts hidden, while Continue and Retry start visible.
        over.nextButton = Btn("Next", over.transform, "NEXT", false);
        over.confetti = Obj("Confetti", over.transform, false);
        over.scorer = scorer;
        ui.gameOverScreen = over;

        // The track: notes and rests spawned ahead of the runner, bar lines, clouds over the track.
        var spawnerObj = At("NoteSpawner", null, new Vector3(0, 0.5f, 0));
        var spawner = spawnerObj.AddComponent<ObstacleSpawner>();
        // The further parts below are added to the object Prefab returned, so they end up on the
        // template the spawner holds.
        spawner.notePrefab = Prefab(Platform<Note>("Note", noteConfig, "Platform"));
        var note = spawner.notePrefab;
        note.endSpikeRenderer = Spr("EndSpike", note.transform, Vector3.zero);
        note.endSpikeRenderer.enabled = false;
        // The end spike gets sprite pieces for world sizes 1, 2 and 4, loaded as "Spike1",
        // "Spike2" and "Spike4".
        note.endSpikeSprites = Pieces("Spike");
        // The beam root starts inactive, 2.2 units above the note's origin, with the beam and its
        // shadow 0.05 below it as children.
        note.beam = At("BeamRoot", note.transform, new Vector3(0, 2.2f, 0), false).transform;
        Spr("Beam", note.beam, Vector3.zero);
        Spr("Shadow", note.beam, new Vector3(0, -0.05f, 0));
        // Rests get the same setup as notes but stand on the "Ground" sprites instead of
        // "Platform".
        spawner.restPrefab = Prefab(Platform<Rest>("Rest", noteConfig, "Ground"));
        spawner.barlinePrefab = Prefab(Spr("BarLine", null, Vector3.zero).transform);
        spawner.barLinePos = At("BarLinePos", spawnerObj.transform, new Vector3(0, 1, 0)).transform;
        spawner.rewindSound = Tone("Rewind", 0.5f, 440);
        spawner.message = Text3D("Message", null, new Vector3(0, 3.5f, 0)).AddComponent<RhythmMessage>();
        spawner.playerMarker = playerMarker;
        var clouds = At("Clouds", null, new Vector3(14, 3, 0)).AddComponent<ScrollStuffSpawn>();
        // Layer 1 moves at 0.6 of the track speed, as set on the scroller above.
        clouds.scrollLayer = 1;
        clouds.sprites = new[] { Assets.Sprite("Cloud1"), Assets.Sprite("Cloud2") };
        clouds.spriteSortingLayer = "Foreground";
        clouds.distanceToPreSpawn = -24;
        clouds.spawnDistRange = new MinMaxRangeFloat { min = 2, max = 6 };
        clouds.spawnYPosRange = new MinMaxRangeFloat { min = -1, max = 1 };
        spawner.occluderSpawner = clouds;
        spawner.metronome = metronome;
        spawner.player = runner;
        spawner.uiControl = ui;
        spawner.pauseButton = pauseButton;
        // These links back to the spawner can only be set now, since it was created after the
        // runner and the start screen.
        runner.noteSpawner = spawner;
        start.noteSpawner = spawner;
    }

    /// <summary>
    /// A world-space text object. Status lists every TextMesh in the scene whose text is non-empty
    /// and visible.
    /// </summary>
    static GameObject Text3D(string name, Transform parent, Vector3 position, bool active = true)
    {
        var go = At(name, parent, position, active);
        go.AddComponent<MeshRenderer>();
        go.AddComponent<TextMesh>();
        return go;
    }

    /// <summary>
    /// Shared setup for note and rest templates: a note sprite named name + "Sprite" at local y
    /// 1.5, a ground renderer and pieces named after ground, and an end marker at the object's
    /// origin. Status treats the span from the object's x to its end marker's x as where it lies on
    /// the track.
    /// </summary>
    static T Platform<T>(string name, NoteConfig config, string ground) where T : MusicalObject
    {
        var o = At(name, null, Vector3.zero).AddComponent<T>();
        o.noteConfig = config;
        o.noteRenderer = Spr(name + "Sprite", o.transform, new Vector3(0, 1.5f, 0));
        o.highlightNoteColour = new Color(1, 0.9f, 0.2f);
        o.worldRenderer = Spr(ground, o.transform, Vector3.zero);
        o.worldSprites = Pieces(ground);
        o.noteEndMarker = At("EndMarker", o.transform, Vector3.zero).transform;
        return o;
    }

    static MusicalObject.PlatformSprite[] Pieces(string name)
    {
        // Sprite names join the base name and the size, e.g. Pieces("Ground") loads "Ground1",
        // "Ground2" and "Ground4".
        return new[] { 1, 2, 4 }.Select(s => new MusicalObject.PlatformSprite { worldSize = s, sprites = new[] { Assets.Sprite(name + s) } }).ToArray();
    }

    /// <summary>A short fading sine tone, as a placeholder for the game's recorded sounds.</summary>
    static AudioClip Tone(string name, float seconds, float hz)
    {
        const int rate = 8000;
        // The sample count is truncated: 0.5 s gives 4000 samples, and 0.05 s gives 400.
        var clip = AudioClip.Create(name, (int)(seconds * rate), 1, rate, false);
        var data = new float[clip.samples];
        // The amplitude starts at 0.3 and falls linearly to just above zero at the last sample. i
        // / rate is the sample's time in seconds.
        for (int i = 0; i < data.Length; i++) data[i] = 0.3f * (1f - (float)i / data.Length) * Mathf.Sin(2 * Mathf.PI * hz * i / rate);
        clip.SetData(data, 0);
        return clip;
    }

    /// <summary>
    /// Returns an empty string while no spawner or runner exists. Otherwise it returns mode, state
    /// and runner lines, then signs, note types, lives per phrase and stars, each added only when
    /// it has content.
    /// </summary>
    public static string Status()
    {
        var spawner = UnityEngine.Object.FindObjectOfType<ObstacleSpawner>();
        var runner = UnityEngine.Object.FindObjectOfType<Runner>();
        if (spawner == null || runner == null) return "";
        var scorer = runner.scorer;
        bool endless = RhythmMaster.gameMode == GameMode.Endless;
        // Curriculum leaves out the difficulty, and the unit id is added only when a current unit
        // is set.
        string mode = RhythmMaster.gameMode + (RhythmMaster.curUnit ? " " + RhythmMaster.curUnit.id : "")
            + (RhythmMaster.gameMode != GameMode.Curriculum ? " difficulty " + RhythmMaster.curDifficulty : "") + ", " + spawner.bpm + " bpm";
        // Endless leaves out lives and phrase. Lives are clamped at 0, and the phrase number is
        // one more than the count of phrases that already have lives recorded.
        string state = "score " + scorer.scoreText.text + (scorer.comboText.text != "" ? " combo " + scorer.comboText.text : "")
            + (endless ? "" : ", lives " + Math.Max(0, RunnerScorer.lives) + ", phrase " + (scorer.GetLivesPerPhrase().Length + 1));
        // The layer speed's sign is dropped, so speed is a magnitude that Secs uses as a distance
        // rate.
        float rx = runner.transform.position.x, speed = Math.Abs(Scroller.GetLayerScrollSpeed(0));
        var notes = UnityEngine.Object.FindObjectsOfType<Note>();
        // A note is "at the runner" when it starts at or behind the runner's x and its end marker
        // is still ahead of it.
        var on = notes.FirstOrDefault(n => n.transform.position.x <= rx && n.noteEndMarker.position.x > rx);
        // The next note is the one whose start is nearest ahead of the runner.
        var next = notes.Where(n => n.transform.position.x > rx).OrderBy(n => n.transform.position.x).FirstOrDefault();
        // States are checked in priority order: level done, dying, paused, then waiting when the
        // base speed is 0. Otherwise RunState 0, 1 and 2 map to running, up and landing.
        string doing = spawner.levelDone ? "level done" : runner.dying ? "dying" : spawner.isPaused ? "paused" : Scroller.baseSpeed == 0 ? "waiting"
            : new[] { "running", "up", "landing" }[runner.GetComponentInChildren<Animator>().GetInteger("RunState")];
        string track = (on ? ", at the runner: " + on.noteType + " ends in " + Secs(on.noteEndMarker.position.x, rx, speed, spawner) : "")
            + (next ? ", next " + next.noteType + " in " + Secs(next.transform.position.x, rx, speed, spawner) : "");
        // Texts that are empty or nearly transparent (alpha 0.05 or less) are skipped, and each
        // remaining text is quoted.
        string texts = string.Join("", UnityEngine.Object.FindObjectsOfType<TextMesh>().Where(t => t.text != "" && t.color.a > 0.05f).Select(t => " \"" + t.text + "\""));
        // Each phrase row shows "x" when its lives-left text is set; otherwise it shows the count
        // of its life images that still show the remaining-life sprite.
        string lives = string.Join(" ", UnityEngine.Object.FindObjectsOfType<PhraseScore>().Select(p => p.livesLeftText.text == "" ? p.livesRect.Cast<Transform>().Count(l => l.GetComponent<Image>().sprite == p.remainingLifeSprite).ToString() : "x"));
        // Only the first line of each note name is shown.
        string types = string.Join(", ", UnityEngine.Object.FindObjectsOfType<NoteTypePreview>().Select(p => p.noteName.text.Split('\n')[0] + (p.newLabel.activeSelf ? " (new)" : "")));
        // Only star sets visible in the hierarchy are counted. A star counts as earned when its
        // image colour equals earnedColour.
        string stars = string.Join(", ", UnityEngine.Object.FindObjectsOfType<CurProgress>().Where(p => p.starRoot.gameObject.activeInHierarchy)
            .Select(p => p.name + " " + p.starRoot.Cast<Transform>().Count(s => s.GetComponent<Image>().color == p.earnedColour) + "/3"));
        return mode + "\n" + state + "\nrunner: " + doing + track + (texts != "" ? "\nsigns:" + texts : "")
            + (types != "" ? "\nnote types: " + types : "") + (lives != "" ? "\nlives per phrase: " + lives : "") + (stars != "" ? "\nstars: " + stars : "");
    }

    /// <summary>
    /// Seconds until the track point x reaches the runner. The track moves at the speed of the object the metronome is on,
    /// switching at each object's start time (the spawner's own list, read as a debugger would): with constant-length notes
    /// (Hard) the longer a note lasts, the slower it passes. Until the next switch it moves at its speed now.
    /// </summary>
    static string Secs(float x, float rx, float speed, ObstacleSpawner spawner)
    {
        // Reads the spawner's private list by reflection and turns each entry's musicObj and
        // startTime fields into (obj, start) pairs in list order. The walk below treats that order
        // as rising start times.
        var objects = ((System.Collections.IList)typeof(ObstacleSpawner).GetField("musicalObjects", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(spawner))
            .Cast<object>().Select(o => (obj: (MusicalObject)o.GetType().GetField("musicObj").GetValue(o), start: (float)o.GetType().GetField("startTime").GetValue(o))).ToList();
        // t is the metronome's time, and left is the distance the point still has to travel to
        // reach the runner.
        float t = spawner.metronome.time, secs = 0, left = x - rx;
        // i is the last object started before t, or -1 when none has started.
        int i = objects.FindLastIndex(o => o.start < t);
        // The lambda reads i each time it runs, so the loop's ++i switches the speed to the next
        // object's note type. Before any object starts, runSpeed alone is used.
        Func<float> speedNow = () => i < 0 ? spawner.runSpeed : spawner.runSpeed * Scroller.GetLayerScrollSpeedMultiplier(0) * spawner.GetSpeedMultiplier(objects[i].obj.noteType);
        // When the track is stopped (measured speed 0), the speed is estimated from the current
        // object instead.
        float v = speed > 0 ? speed : speedNow();
        // Whole segments up to the next start time are used up while the distance left exceeds
        // them. For example, with left 10, v 4 and the next start 1 s away: 4 is covered, secs
        // becomes 1, then the new v 2 gives 6 / 2, for 4 s in all.
        while (i + 1 < objects.Count && left > v * (objects[i + 1].start - t))
        {
            secs += objects[i + 1].start - t;
            left -= v * (objects[i + 1].start - t);
            t = objects[++i].start;
            v = speedNow();
        }
        // The invariant culture keeps the decimal point a dot, giving for example "4.00s".
        return (secs + left / v).ToString("0.00", System.Globalization.CultureInfo.InvariantCulture) + "s";
    }
}
