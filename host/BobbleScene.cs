// The host's builder for the "bobble" scene: the objects and inspector values a scene file would hold.
using System;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using static Ui;

public static class BobbleScene
{
    /// <summary>
    /// The name this builder is registered under, and the key GameHost's status table uses for
    /// Status.
    /// </summary>
    public const string Name = "bobble";
    /// <summary>
    /// The powerup colours sit after the five note colours; each Take(5) below relies on this order
    /// to get only the note colours.
    /// </summary>
    static readonly Bobble.Colour[] colours = { Bobble.Colour.Red, Bobble.Colour.Green, Bobble.Colour.Blue, Bobble.Colour.Yellow,
        Bobble.Colour.Purple, Bobble.Colour.Rainbow, Bobble.Colour.Explodey, Bobble.Colour.Cannonball };
    /// <summary>
    /// These are matched to colours by index in the ColourInfo Select, so both arrays must keep the
    /// same length and order.
    /// </summary>
    static readonly Color[] colourValues = { new Color(0.9f, 0.2f, 0.2f), new Color(0.2f, 0.8f, 0.3f), new Color(0.2f, 0.4f, 0.9f),
        new Color(0.95f, 0.85f, 0.2f), new Color(0.6f, 0.3f, 0.8f), Color.white, new Color(0.3f, 0.3f, 0.3f), new Color(0.5f, 0.5f, 0.5f) };

    // Prefabs are assets: made once and shared by every load of the scene.
    static Bobble bobblePrefab;
    /// <summary>
    /// The order is Rainbow, Explodey, Cannon, and Prefabs casts element 0 to RainbowBobble.
    /// </summary>
    static Bobble[] powerupPrefabs;
    static ScoreSign scoreSignPrefab;
    static NoteValuePreview previewPrefab;
    /// <summary>
    /// One panel prefab for each value of Instrument, built by FingeringPanel.
    /// </summary>
    static FingeringViewControl.InstrumentFingeringPanel[] fingeringPanels;

    public static void Build()
    {
        var noteConfig = Assets.Get<NoteConfig>("NoteConfig");
        var instruments = Assets.Get<InstrumentConfig>("InstrumentConfig");
        // The prefabs are built only on the first Build, with bobblePrefab standing for the whole
        // set. They must exist before Launcher and the grid copy bobblePrefab.
        if (bobblePrefab == null) Prefabs(noteConfig, instruments);

        var cam = At("Main Camera", null, new Vector3(0, 0, -10)).AddComponent<Camera>();
        cam.tag = "MainCamera";
        // A half-height of 5 shows y from -5 to 5, which takes in the grid at y 4.5 and the
        // launcher at y -4.
        cam.orthographicSize = 5;

        var masterObj = At("BobbleMaster", null, Vector3.zero);
        var master = masterObj.AddComponent<BobbleMaster>();
        At("BackgroundAudio", masterObj.transform, Vector3.zero).AddComponent<BackgroundAudio>()._pads = new BackgroundAudio.Pad[0];
        master.debugUnit = Assets.Get<PitchUnit>("P1");
        master.noInstrumentEndlessLevel = Assets.Get<EndlessPitchInfo>("EndlessPitch");
        master.instrumentConfig = instruments;
        master.endlessLevelsPerNewNote = 3;
        master.showTutorials = true;
        master.timePerDrop = 30f;
        // Tutorial fills only the intro text and two default notes. The bobble layouts and info
        // cards come from tutLevelSetup.
        master.tutLevels = new[] { Tutorial("Pop the row"), Tutorial("Two colours") };
        // The second setup has ten green bobbles on row 0 and nine red ones on row 1, since Row
        // makes odd rows one shorter.
        master.tutLevelSetup = new[]
        {
            Setup(Row(0, Bobble.Colour.Red), "Play a note and hold it: the cup fills and a bobble of that note's colour flies along the arrow.",
                "Three or more bobbles of one colour together pop."),
            Setup(Row(0, Bobble.Colour.Green).Concat(Row(1, Bobble.Colour.Red)).ToArray(), "Each note has its own colour. Clear every bobble to finish the level.")
        };
        At("TimerManager", null, Vector3.zero).AddComponent<TimerManager>();

        // The play field: walls at the sides, the grid with its top (they move down together) and the launcher below.
        foreach (var x in new[] { -5.5f, 5.5f }) At("Wall", null, new Vector3(x, 0)).AddComponent<BoxCollider2D>().size = new Vector2(1, 12);
        // The walls at x ±5.5, each 1 wide, leave 10 units between their inner faces, which
        // matches grid.width 10 times bobbleWidth 1. The Top collider, 12 wide, sits 0.5 above the
        // grid's origin, at world y 5.
        var gridObj = At("Grid", null, new Vector3(0, 4.5f));
        At("Top", gridObj.transform, new Vector3(0, 0.5f)).AddComponent<BoxCollider2D>().size = new Vector2(12, 1);
        var grid = gridObj.AddComponent<BobbleGrid>();
        grid.width = 10;
        grid.bobbleWidth = 1;
        grid.maxRows = 7;
        grid.bobblePrefab = bobblePrefab;
        grid.bottomLine = Spr("BottomLine", gridObj.transform, Vector3.zero).transform;
        var gen = gridObj.AddComponent<LevelGen>();
        gen.grid = grid;
        gen.numBobblesRange = new MinMaxRangeInt { min = 12, max = 18 };
        gen.chanceOfRepeatColour = 0.5f;
        gen.maxBranchSize = 6;
        gen.maxGroupSize = 2;

        // One detector instance is shared by colourControl, the note display, the tuner and the
        // calibration adjuster.
        var detector = PitchParts.Detector(null);
        // Launcher reads bobblePrefab, so it must run after Prefabs.
        var launcher = Launcher();
        var avatar = At("Avatar", null, new Vector3(-3.5f, -4)).AddComponent<BobbleAvatar>();
        avatar.headSprite = Spr("Head", avatar.transform, Vector3.up);
        avatar.instrumentSprite = Spr("Instrument", avatar.transform, Vector3.zero);
        // The chained assignment gives the play and no-play states the same placeholder sprite as
        // the one shown, so the avatar looks the same either way.
        avatar.headSprite.sprite = avatar.headNoPlay = avatar.headPlay = Assets.Sprite("HeadStand");
        avatar.instrumentSprite.sprite = avatar.instrumentNoPlay = avatar.instrumentPlay = Assets.Sprite("InstrumentStand");

        // The heads-up display.
        var ui = Add<Canvas>("BobbleUI", null).transform;
        var score = Add<BobbleScore>("Score", ui);
        score.scoreLabel = Label("ScoreLabel", score.transform, "SCORE");
        score.scoreField = Label("ScoreValue", score.transform, "0");
        score.scoreSignPrefab = scoreSignPrefab;
        // The grid and the game-over screen share this one score component.
        grid.scorer = score;

        var colourControl = At("ColourControl", null, Vector3.zero).AddComponent<ColourControl>();
        // Both colourControl and the launcher start disabled.
        colourControl.enabled = false;
        // Each ColourInfo pairs colours[i] with colourValues[i] and a blank 4×4 pop texture named
        // after the colour, such as "RedPop" for index 0.
        colourControl._colourInfo = colours.Select((c, i) => new ColourControl.ColourInfo { colour = c, colourValue = colourValues[i], popTexture = new Texture2D(4, 4) { name = c + "Pop" } }).ToArray();
        // There are five keys, as many as the colour displays made below.
        colourControl.debugKeys = new[] { "q", "w", "e", "r", "t" };
        colourControl.noteConfig = noteConfig;
        var colourBar = Obj("Colours", ui);
        // Range(1, 5) yields 1 to 5, so the displays are named Colour1 to Colour5, and all start
        // inactive.
        colourControl.availableColourDisplays = Enumerable.Range(1, 5).Select(i => ColourDisplay("Colour" + i, colourBar.transform, noteConfig, instruments)).ToArray();
        colourControl.launcher = launcher;
        colourControl.useMic = true;
        colourControl.noteDetector = detector;
        colourControl.avatar = avatar;
        // The launcher and colourControl point at each other, and the combo control is given to
        // both once it exists.
        launcher.colourControl = colourControl;
        PitchParts.NoteDisplay(ui, detector);
        PitchParts.Tuner(ui, detector);

        var combo = At("ComboControl", null, Vector3.zero).AddComponent<ComboControl>();
        combo.colourControl = colourControl;
        combo.powerupPrefabs = powerupPrefabs;
        combo.launcher = launcher;
        // The combo panel starts inactive, so the background, combo parts, time bar and powerup
        // preview made under it start hidden with it.
        combo.panel = Obj("ComboPanel", ui, false);
        combo.bgRenderer = Img("ComboBackground", combo.panel.transform);
        combo.normalBG = Assets.Sprite("ComboBackground");
        combo.longBG = Assets.Sprite("ComboBackgroundLong");
        // There are four combo note slots; Status lists only the active ones.
        combo.comboColourDisplays = Enumerable.Range(1, 4).Select(i => ComboPart("ComboNote" + i, combo.panel.transform, instruments)).ToArray();
        combo.comboTimeoutBar = Img("TimeBar", combo.panel.transform).transform;
        combo.powerupPreview = PowerupPreview("ComboPowerup", combo.panel.transform, false);
        var message = Label("Message", ui);
        combo.messager = message.gameObject.AddComponent<MessagePrompt>();
        colourControl.comboControl = launcher.comboControl = combo;

        // The pause button and tutorial card belong to the grid. The card starts inactive, so its
        // text and OK button are hidden with it.
        grid.pauseButton = Btn("Pause", ui, "PAUSE");
        grid.tutCard = Obj("TutCard", ui, false);
        grid.tutCardText = Label("TutText", grid.tutCard.transform);
        grid.tutCardOKButton = Btn("TutOK", grid.tutCard.transform, "OK");

        // Start/pause and game-over screens.
        var uiControl = Add<BobbleUIControl>("Menus", ui);
        uiControl.menuUI = Obj("MenuUI", uiControl.transform);
        var start = Add<BobbleStartPauseScreen>("StartPauseScreen", uiControl.menuUI.transform);
        start.levelTitle = Label("LevelTitle", start.transform);
        start.startButton = Btn("Start", start.transform, "START");
        start.quitButton = Btn("Quit", start.transform, "QUIT");
        start.calibrationButton = Btn("Calibrate", start.transform, "MICROPHONE");
        start.grid = grid;
        start.sensitivityAdjuster = PitchParts.Calibration(start.transform, detector);
        // On the start screen both progress displays start inactive; on the game-over screen they
        // start active.
        start.curProgress = Progress("BestScore", start.transform, false);
        start.soFarProgress = Progress("SoFar", start.transform, false);
        start.noteValuePreviewMenu = (RectTransform)Obj("Notes", start.transform).transform;
        start.noteValuePreviewPrefab = previewPrefab;
        var fingering = Add<FingeringViewControl>("Fingering", start.transform);
        fingering.gameObject.AddComponent<Image>();
        fingering.gameObject.AddComponent<Button>();
        fingering.fingeringPanels = fingeringPanels;
        fingering.noteLetter = Letter("FingeringLetter", fingering.transform, noteConfig);
        fingering.stave = Stave("FingeringStave", fingering.transform, instruments);
        start.fingeringControl = fingering;
        start.newPowerupPreview = PowerupPreview("NewPowerup", start.transform, false);
        start.powerupOK = Btn("PowerupOK", start.newPowerupPreview.transform, "OK");
        uiControl.startPauseScreen = start;

        // The game-over screen starts inactive, beside the start screen under menuUI.
        var over = Add<BobbleCurriculumGameOverScreen>("GameOverScreen", uiControl.menuUI.transform, false);
        over.scoreLabel = Label("ScoreTitle", over.transform);
        over.curProgress = Progress("BestScore", over.transform);
        over.newProgress = Progress("YourScore", over.transform);
        over.retryButton = Btn("Retry", over.transform, "RETRY");
        over.quitButton = Btn("Quit", over.transform, "QUIT");
        // Next starts inactive, while Retry and Quit start shown.
        over.nextButton = Btn("Next", over.transform, "NEXT", false);
        // The label text is built once, from diffMultiplier's value at build time, and then
        // hidden.
        over.multiplierLabel = Label("Multiplier", over.transform, "STAVES BONUS x" + score.diffMultiplier);
        over.multiplierLabel.gameObject.SetActive(false);
        over.scorer = score;
        over.confetti = Img("Confetti", over.transform, false).gameObject;
        uiControl.gameOverScreen = over;
    }

    // ---- the launcher ----
    static BobbleLauncher Launcher()
    {
        // The launcher sits at y -4, one unit above the camera's lower edge. Its arrow starts
        // rotated 90 degrees about z, which Status reports as an aim of 0 degrees.
        var obj = At("Launcher", null, new Vector3(0, -4));
        var launcher = obj.AddComponent<BobbleLauncher>();
        launcher.enabled = false;
        launcher.force = 12;
        launcher.bobblePrefab = bobblePrefab;
        launcher.arrow = Spr("Arrow", obj.transform, Vector3.zero).transform;
        launcher.arrow.localEulerAngles = new Vector3(0, 0, 90);
        // The preview line is a child of the arrow, so it turns whenever the arrow does.
        launcher.previewLineT = At("PreviewLine", launcher.arrow, Vector3.zero).transform;
        Spr("Line", launcher.previewLineT, Vector3.zero);
        launcher.preview = true;
        launcher.centreArrowPos = Spr("Tick", obj.transform, Vector3.zero).transform;
        // Seven tick angles, from -45 to 45 in steps of 15.
        launcher.tickAngles = new[] { -45f, -30f, -15f, 0f, 15f, 30f, 45f };
        launcher.tickTime = 1.5f;
        // The filler sits one unit above the launcher and starts disabled. Its previewFiller is a
        // SpriteRenderer on the same object, and Status reads that renderer's material.
        var filler = At("NoteFiller", obj.transform, Vector3.up).AddComponent<NoteFiller>();
        filler.enabled = false;
        filler.fillTime = 1f;
        filler.previewFiller = filler.gameObject.AddComponent<SpriteRenderer>();
        launcher.noteFiller = filler;
        var bap = At("BapParticles", obj.transform, Vector3.zero);
        bap.AddComponent<MeshRenderer>();
        // The MeshRenderer goes on the same object before the ParticleSystem, whose emission then
        // starts off.
        launcher.bapParticles = bap.AddComponent<ParticleSystem>();
        launcher.bapParticles.enableEmission = false;
        return launcher;
    }

    // ---- prefabs ----
    static void Prefabs(NoteConfig noteConfig, InstrumentConfig instruments)
    {
        bobblePrefab = BobblePrefab<Bobble>("Bobble", Bobble.Colour.Red);
        // Index 0 must stay RainbowBobble for the cast below. That cast limits it to popping only
        // the first five colours, the note colours.
        powerupPrefabs = new Bobble[] { BobblePrefab<RainbowBobble>("RainbowBobble", Bobble.Colour.Rainbow),
            BobblePrefab<ExplodeyBobble>("ExplodeyBobble", Bobble.Colour.Explodey), BobblePrefab<CannonBobble>("CannonBobble", Bobble.Colour.Cannonball) };
        ((RainbowBobble)powerupPrefabs[0]).canPopColours = colours.Take(5).ToArray();

        var sign = At("ScoreSign", null, Vector3.zero);
        sign.AddComponent<TextMesh>();
        sign.AddComponent<MeshRenderer>();
        // The sign object gets a TextMesh and MeshRenderer before ScoreSign is added.
        scoreSignPrefab = Prefab(sign.AddComponent<ScoreSign>());

        var preview = Add<NoteValuePreview>("NotePreview", null);
        preview.infobutton = Btn("Info", preview.transform, "?");
        preview.newLabel = Label("New", preview.transform, "NEW!");
        preview.noteName = Letter("Letter", preview.transform, noteConfig, false);
        preview.stave = Stave("Stave", preview.transform, instruments, false);
        previewPrefab = Prefab(preview);

        // One entry per Instrument value, in enum order, each with its own panel prefab.
        fingeringPanels = Enum.GetValues(typeof(Instrument)).Cast<Instrument>().Select(i => new FingeringViewControl.InstrumentFingeringPanel { instrument = i, panel = FingeringPanel(i) }).ToArray();
    }

    static T BobblePrefab<T>(string name, Bobble.Colour colour) where T : Bobble
    {
        var go = At(name, null, Vector3.zero);
        // A radius of 0.5 makes each bobble 1 across, the grid's bobbleWidth.
        go.AddComponent<CircleCollider2D>().radius = 0.5f;
        var b = go.AddComponent<T>();
        b.colour = colour;
        b.bobbleRenderer = Spr("Fill", go.transform, Vector3.zero);
        b.outlineRenderer = Spr("Outline", go.transform, Vector3.zero);
        b.outlines = new[] { Assets.Sprite("Outline1"), Assets.Sprite("Outline2"), Assets.Sprite("Outline3") };
        b.greyColour = new Color(0.5f, 0.5f, 0.5f);
        // Groups of three pop, as the first tutorial card tells the player.
        b.bobbleGroupPopSize = 3;
        // The harness is a child half a unit up and starts hidden.
        b.harness = Spr("Harness", go.transform, Vector3.up * 0.5f).gameObject;
        b.harness.SetActive(false);
        var pop = At("PopEffect", go.transform, Vector3.zero);
        pop.AddComponent<MeshRenderer>();
        b.popEffect = pop.AddComponent<ParticleSystem>();
        // The pop effect does not start by itself when a bobble object wakes.
        b.popEffect.playOnAwake = false;
        return Prefab(b);
    }

    static FingeringPanel FingeringPanel(Instrument instrument)
    {
        FingeringPanel panel;
        // Instruments up to DB in the enum's order get a StringPanel; every later one gets a
        // FontPanel.
        if (instrument <= Instrument.DB)
        {
            var sp = Add<StringPanel>("StringPanel", null);
            var board = Img("Fingerboard", sp.transform);
            sp.baseHighlight = Img("Highlight", board.transform);
            sp.stringXs = new[] { 0.2f, 0.4f, 0.6f, 0.8f };
            // The eight position anchors run 0.95, 0.83, 0.71 down to 0.11 in steps of 0.12.
            // Status finds a highlight's string and position by looking up its anchor in stringXs
            // and these values.
            sp.positionYs = Enumerable.Range(0, 8).Select(i => 0.95f - i * 0.12f).ToArray();
            panel = sp;
        }
        else
        {
            var fp = Add<FontPanel>("FontPanel", null);
            fp.fingeringListRoot = Add<HorizontalLayoutGroup>("Fingerings", fp.transform);
            // .transform.parent steps from the label up to the Fingering object, so fingeringText
            // is that container and not the label.
            fp.fingeringText = (RectTransform)Label("FingeringText", Obj("Fingering", fp.fingeringListRoot.transform).transform).transform.parent;
            fp.alternateOrText = Label("Or", fp.fingeringListRoot.transform, "or");
            fp.alternateOrText.gameObject.SetActive(false);
            panel = fp;
        }
        // Each Instrument value needs an asset named after it plus "Fingering", or Get throws
        // KeyNotFoundException.
        panel.fingeringInfo = Assets.Get<FingeringAsset>(instrument + "Fingering");
        return Prefab(panel);
    }

    // ---- parts ----
    static PitchLevel Tutorial(string intro)
    {
        // Status lists level.notes, so a tutorial shows its two default OctavedNote values there.
        return new PitchLevel { intro = intro, notes = new OctavedNote[2], newNotes = new OctavedNote[0], powerupBobbles = new Bobble.Colour[0], newPowerup = Bobble.Colour.NONE };
    }

    static BobbleGrid.BobblePos[] Row(int row, Bobble.Colour colour)
    {
        // 10 - row % 2 gives ten bobbles on even rows and nine on odd ones; Row(1, Red) fills
        // columns 0 to 8.
        return Enumerable.Range(0, 10 - row % 2).Select(c => new BobbleGrid.BobblePos { bobble = colour, row = row, column = c }).ToArray();
    }

    static BobbleGrid.CustomLevel Setup(BobbleGrid.BobblePos[] bobbles, params string[] cards)
    {
        // params lets a setup take any number of info cards, from none upward.
        return new BobbleGrid.CustomLevel { bobbles = bobbles, infoCards = cards };
    }

    static UINoteLetter Letter(string name, Transform parent, NoteConfig noteConfig, bool active = true)
    {
        var letter = Add<UINoteLetter>(name, parent, active);
        letter.noteSprite = Img("NoteLetter", letter.transform);
        // The accidental starts inactive inside each letter, whether the letter itself starts
        // active or not.
        letter.accidentalSprite = Img("Accidental", letter.transform, false);
        letter.noteConfig = noteConfig;
        return letter;
    }

    static StaveUI Stave(string name, Transform parent, InstrumentConfig instruments, bool active = true)
    {
        var s = Add<StaveUI>(name, parent, active);
        s.treble = Img("Treble", s.transform);
        s.bass = Img("Bass", s.transform);
        s.alto = Img("Alto", s.transform);
        s.extraLineTemplate = Img("LedgerLine", s.transform);
        s.note = Img("Note", s.transform).rectTransform;
        s.flat = Img("Flat", s.transform);
        s.sharp = Img("Sharp", s.transform);
        s.semiToneSpacing = 5;
        s.instrumentConfig = instruments;
        return s;
    }

    static NoteColourDisplay ColourDisplay(string name, Transform parent, NoteConfig noteConfig, InstrumentConfig instruments)
    {
        // Each display starts inactive with its played image hidden. Its sprites are looked up by
        // names such as "RedBobble" and "RedPip", for the five note colours only.
        var d = Add<NoteColourDisplay>(name, parent, false);
        d.bobbleRenderer = Img("Bobble", d.transform);
        d.playedImage = Img("Played", d.transform);
        d.playedImage.enabled = false;
        d.colourSprites = colours.Take(5).Select(c => new NoteColourDisplay.ColourSprite { colour = c, bobbleSprite = Assets.Sprite(c + "Bobble"), fullPipSprite = Assets.Sprite(c + "Pip") }).ToArray();
        d.noteLetter = Letter("Letter", d.transform, noteConfig, false);
        d.stave = Stave("Stave", d.transform, instruments, false);
        return d;
    }

    static ComboPart ComboPart(string name, Transform parent, InstrumentConfig instruments)
    {
        var p = Add<ComboPart>(name, parent);
        p.bobbleColour = Img("Bobble", p.transform);
        p.outline = Img("Outline", p.transform);
        // The outline is a Filled image. The tick starts hidden, and Status marks a combo part
        // with "+" once its tick is enabled.
        p.outline.type = Image.Type.Filled;
        p.tick = Img("Tick", p.transform);
        p.tick.enabled = false;
        p.stave = Stave("Stave", p.transform, instruments);
        return p;
    }

    static PowerupPreview PowerupPreview(string name, Transform parent, bool active)
    {
        var p = Add<PowerupPreview>(name, parent, active);
        p.bobbleSprite = Img("PowerupBobble", p.transform);
        p.powerupName = Label("PowerupName", p.transform);
        p.powerupDesc = Label("PowerupText", p.transform);
        // One entry per powerup colour, the same three that powerupPrefabs holds.
        p.powerupDisplayInfo = new[]
        {
            Powerup("Rainbow bobble", "Matches any colour.", Bobble.Colour.Rainbow),
            Powerup("Explodey bobble", "Pops every bobble next to where it lands.", Bobble.Colour.Explodey),
            Powerup("Cannonball", "Smashes through every bobble in its way.", Bobble.Colour.Cannonball)
        };
        return p;
    }

    static PowerupPreview.PowerupDisplayInfo Powerup(string name, string description, Bobble.Colour colour)
    {
        // A name such as "RainbowBobble" is a key into the same sprite cache ColourDisplay uses,
        // so equal names share one sprite.
        return new PowerupPreview.PowerupDisplayInfo { name = name, description = description, colour = colour, guiSprite = Assets.Sprite(colour + "Bobble") };
    }

    // ---- what `show` adds ----
    public static string Status()
    {
        // Status answers "(loading)" while the grid, the current level or ColourControl.instance
        // is missing. It also answers "(loading)" when Lines throws a null reference or a missing
        // key.
        var grid = UnityEngine.Object.FindObjectOfType<BobbleGrid>();
        var level = BobbleMaster.curLevel;
        if (grid == null || level == null || ColourControl.instance == null) return "(loading)";
        try { return Lines(grid, level); }
        catch (Exception e) when (e is NullReferenceException || e is System.Collections.Generic.KeyNotFoundException) { return "(loading)"; }
    }

    static string Lines(BobbleGrid grid, PitchLevel level)
    {
        var score = UnityEngine.Object.FindObjectOfType<BobbleScore>();
        var lines = new System.Collections.Generic.List<string>();
        lines.Add(BobbleMaster.gameMode + (BobbleMaster.curUnit != null ? " " + BobbleMaster.curUnit.id : "") + ": \"" + level.intro + "\""
            + (score != null ? ", score " + score.score : ""));
        lines.Add("notes: " + string.Join(", ", level.notes.Select(n => n + " " + ColourControl.GetNoteColour(n).colour)));
        var launcher = UnityEngine.Object.FindObjectOfType<BobbleLauncher>();
        if (launcher != null)
        {
            var filler = launcher.noteFiller;
            // The true argument includes inactive objects, so a Bobble under the filler is found
            // even while it is hidden.
            var waiting = filler.GetComponentInChildren<Bobble>(true);
            // localEulerAngles.z lies between 0 and 360, and the formula maps the starting z of 90
            // to 0 degrees, z 45 to 45 and z 135 to -45, because Repeat(z + 180, 360) gives 270,
            // 225 and 315. The fill percent is 1 minus the material's _Cutoff, so a cutoff of 0.25
            // reads 75%.
            lines.Add("launcher: aim " + Mathf.RoundToInt(90 - Mathf.Repeat(launcher.arrow.localEulerAngles.z + 180, 360) + 180) + " deg"
                + (ColourControl.curColour != Bobble.Colour.NONE ? ", holding " + ColourControl.curColour + " " + Mathf.RoundToInt(100 * (1 - filler.previewFiller.material.GetFloat("_Cutoff"))) + "%" : "")
                + (waiting != null ? ", " + waiting.colour + " ready to fire" : ""));
        }
        var placed = grid.GetBobbles().ToList();
        // A bobble counts as flying only while it has no grid coord, a non-kinematic Rigidbody2D
        // and a nonzero velocity.
        var flying = UnityEngine.Object.FindObjectsOfType<Bobble>().Where(b => b.coord == null && b.rigidbody2D != null && !b.rigidbody2D.isKinematic && b.rigidbody2D.velocity != Vector2.zero);
        // The row reported as lowest is the largest coord[0] among placed bobbles, shown against
        // maxRows.
        lines.Add("grid: " + placed.Count + " (" + string.Join(", ", placed.GroupBy(b => b.colour).Select(g => g.Key + " " + g.Count())) + ")"
            + (placed.Count > 0 ? ", lowest row " + placed.Max(b => b.coord[0]) + " of " + grid.maxRows : "")
            + (flying.Any() ? ", flying: " + string.Join(", ", flying.Select(b => b.colour)) : ""));
        var combo = UnityEngine.Object.FindObjectOfType<ComboControl>();
        // The combo line appears only while comboActivated is set. Its time is the timeout bar's x
        // scale, so a scale of 0.4 reads 40%.
        if (combo != null && combo.comboActivated)
            lines.Add("combo: " + string.Join(" ", combo.comboColourDisplays.Where(p => p.gameObject.activeSelf).Select(p => p.colour + (p.tick.enabled ? "+" : "")))
                + ", time " + Mathf.RoundToInt(100 * combo.comboTimeoutBar.localScale.x) + "%");
        // Stars are counted by matching each Image's colour to earnedColour, and only for progress
        // displays whose star root is active in the hierarchy.
        foreach (var p in UnityEngine.Object.FindObjectsOfType<CurProgress>().Where(p => p.starRoot.gameObject.activeInHierarchy))
            lines.Add(p.name + ": " + p.starRoot.GetComponentsInChildren<Image>().Count(i => i.color == p.earnedColour) + " stars");
        var panel = UnityEngine.Object.FindObjectOfType<StringPanel>();
        // Each highlight's anchorMin is looked up by exact float value in stringXs and positionYs.
        // Strings count from 1 and positions from 0, so a value in neither array reads as string 0
        // or position -1.
        if (panel != null)
            lines.Add("fingering: " + string.Join(" or ", panel.GetComponentsInChildren<Image>().Where(i => i.name.StartsWith("Highlight"))
                .Select(i => "string " + (Array.IndexOf(panel.stringXs, i.rectTransform.anchorMin.x) + 1) + " position " + Array.IndexOf(panel.positionYs, i.rectTransform.anchorMin.y))));
        return string.Join("\n", lines);
    }
}
