/*
 * Drives the pitch game end to end through the GameTest harness: Do sends menu presses, waits and
 * microphone tones, Screen is read back as text, and saved state is checked through PlayerControl
 * and Assets. The helpers build on each other: Level makes a profile that has finished the
 * tutorials and calibrates it, Shot plays one note until it fires, and PlayUntil keeps pressing
 * whatever button is offered or playing notes until a condition holds. The job tests play from the
 * menus with tones only. The rule tests put bobbles straight into the grid, or fire them with
 * Shoot, and then check the score and the grid.
 */
using System;
using System.Globalization;
using System.Linq;
using UnityEngine;
using Xunit;

/// <summary>The pitch game ("bobble"): played from the menu with notes fed to the microphone, then the grid's rules.</summary>
public class BobbleTests : GameTest
{
    /// <summary>
    /// Frequencies in Hz, sent as text to "mic tone". D is the 293.665 Hz of D4 cut to two
    /// decimals, and A is A4.
    /// </summary>
    const string D = "293.66", A = "440";

    /// <summary>
    /// Uses the MIDI numbering, where note 69 is 440 Hz. For example, 2 semitones from C in octave
    /// 4 gives 2 + 60 = 62, seven semitones below 69, so 440 × 2^(−7/12) ≈ 293.66 Hz.
    /// </summary>
    static float Hz(OctavedNote n) { return 440f * Mathf.Pow(2, (NoteUtil.GetSemitonesFromC(n.value) + 12 * (n.octave + 1) - 69) / 12f); }
    /// <summary>
    /// True from the moment a game-over screen object exists in the scene.
    /// </summary>
    static bool Over { get { return UnityEngine.Object.FindObjectOfType<BobbleCurriculumGameOverScreen>() != null; } }
    static BobbleGrid Grid { get { return UnityEngine.Object.FindObjectOfType<BobbleGrid>(); } }
    static int Score { get { return UnityEngine.Object.FindObjectOfType<BobbleScore>().score; } }
    /// <summary>
    /// Counts the entries in GA.API.Design.events whose key ends with the given suffix. Callers
    /// compare counts taken before and after an action, not absolute totals.
    /// </summary>
    static int Events(string ending) { return GA.API.Design.events.Count(e => e.Key.EndsWith(ending)); }

    /// <summary>Plays a note long enough to fill the cup and fire, then stops.</summary>
    void Shot(string hz) { Do("mic tone " + hz, "wait 1.4", "mic off", "wait 1.2"); }

    /// <summary>No sensitivity is saved yet: the calibration panel opens; a quiet room, then the manual setting is kept.</summary>
    void Calibrate() { Do("wait 2.5", "press Manual", "press ManualGo"); }

    /// <summary>The two tutorials a new player gets: one red row, then a red row under a green one.</summary>
    void Tutorials()
    {
        // First tutorial: Start, then two TutOK presses dismiss its panels before the single red
        // shot clears the row.
        Do("press Start", "press TutOK", "press TutOK");
        Shot(D);
        // The 3 s wait lets the first tutorial level end and the second load; it needs one TutOK,
        // then a red and a green shot.
        Do("wait 3", "press Start", "press TutOK");
        Shot(D);
        Shot(A);
        Do("wait 3");
    }

    /// <summary>Plays notes in turn (starting each level as it comes) until done.</summary>
    void PlayUntil(Func<bool> done, params string[] notes)
    {
        // i counts every step, button presses included, so the note is chosen by step and not by
        // shot. With notes D, A and i = 3 the note is A.
        for (int i = 0; !done(); i++)
        {
            // Caps the loop at 200 steps and fails with the current screen as the message, so a
            // game that never reaches the condition shows what was on display.
            Assert.True(i < 200, Screen);
            var screen = Screen;
            // Buttons are checked in this order, so a tutorial panel is dismissed before any Retry
            // or Start is pressed. A note is played only when none of the three is shown.
            if (screen.Contains("[TutOK]")) Do("press TutOK");
            else if (screen.Contains("[Retry]")) Do("press Retry");
            else if (screen.Contains("[Start]")) Do("press Start");
            else Shot(notes[i % notes.Length]);
        }
    }

    /// <summary>A player past the tutorials on a game's start screen, for the rules of the grid.</summary>
    BobbleGrid Level(params string[] launch)
    {
        NewProfile("Rae");
        // Marking both pitch tutorials complete makes the first level start directly, with no
        // tutorial levels.
        PlayerControl.CompleteTutorial(GameType.Pitch, 1);
        PlayerControl.CompleteTutorial(GameType.Pitch, 2);
        // With no launch presses given, it opens the curriculum's first mission and unit.
        Do(launch.Length > 0 ? launch : new[] { "press CurriculumButton", "press MissionButton", "press UnitButton" });
        Do("wait 1");
        // A new profile has no sensitivity saved, so the calibration panel has to be passed before
        // the grid can be played.
        Calibrate();
        return Grid;
    }

    static Bobble Shoot(Bobble prefab, Bobble.Colour colour, int[] at)
    {
        // Spawns the prefab three units below the target cell's world position and sends it
        // straight up at speed 10. One simulated second is enough for it to land or pop. A popped
        // bobble is left with a null coord.
        var b = (Bobble)UnityEngine.Object.Instantiate(prefab, Grid.GridCoordToWorld(at) - Vector2.up * 3, Quaternion.identity);
        b.colour = colour;
        b.rigidbody2D.velocity = Vector2.up * 10;
        Engine.Run(1f);
        return b;
    }

    // ---- jobs ----

    [Fact]
    public void CurriculumUnitIsPlayedWithNotesAndItsScoreAndStarsAreSaved()
    {
        // A violin profile, so the fingering text checked later is for violin strings.
        NewProfile("Ann", "Violin");
        Do("press CurriculumButton", "press MissionButton", "press UnitButton", "wait 1");
        Assert.Contains("Step1Text", Screen);
        Calibrate();
        Assert.Contains("LevelTitle: pOp THE ROW", Screen);
        Assert.Contains("notes: D4 Red, A4 Green", Screen);
        Do("press Start", "press TutOK", "press TutOK");
        // Waits up to 15 s of simulated time for the launcher to aim at 45 degrees.
        Engine.RunUntil(() => Screen.Contains("aim 45 deg"), 15);
        // Holds D for 0.6 s: long enough to show the cup filling with red, short of firing.
        Do("mic tone " + D, "wait 0.6");
        Assert.Matches("holding Red [1-9]", Screen);
        // A launched bobble has no grid coord until it lands, which is how the shot is told apart
        // from the grid.
        Engine.RunUntil(() => UnityEngine.Object.FindObjectsOfType<Bobble>().Any(b => b.coord == null), 2);
        var shot = UnityEngine.Object.FindObjectsOfType<Bobble>().Single(b => b.coord == null);
        Assert.Equal(Bobble.Colour.Red, shot.colour);
        // Equal x and y speeds, to two decimals, are the 45 degree aim.
        Assert.Equal(shot.rigidbody2D.velocity.x, shot.rigidbody2D.velocity.y, 2);
        Engine.RunUntil(() => shot.rigidbody2D.velocity.x < 0, 1);
        Assert.True(shot.rigidbody2D.velocity.y > 0); // bounced off the right wall
        Do("mic off", "wait 2");
        Assert.Contains("ScoreValue: 1,100", Screen); // it joined the red row: 11 popped
        Assert.Contains("TunerMeter: -0.03", Screen); // D4 is 293.665 Hz
        // The second tutorial: a red row under a green one, cleared with D then A.
        Do("wait 3", "press Start", "press TutOK");
        Shot(D);
        Shot(A);
        Do("wait 3");
        Assert.Contains("LevelTitle: pLAY D AND A", Screen); // the tutorials done, the unit's first level
        Assert.Contains("New: NEW!", Screen);
        Do("press Info");
        Assert.Contains("fingering: string 3 position 5 or string 2 position 0", Screen);
        Do("press Fingering");
        // Plays D, A, D in turn, pressing whatever Start, TutOK or Retry appears, until the
        // game-over screen shows.
        PlayUntil(() => Over, D, A, D);
        // The saved progress is the score × 1.75, truncated; a score of 1,000 saves 1,750. Stars
        // on the curriculum come from that saved value, while the game-over screen shows stars for
        // the raw score.
        int score = Score, saved = (int)(score * 1.75f), stars = Assets.Get<PitchUnit>("P1").GetStarsEarned(saved);
        Assert.True(score > 0);
        Assert.Equal(saved, PlayerControl.GetUnitProgress(Assets.Get<PitchUnit>("P1")));
        Assert.Contains("ScoreTitle: NEW HI sCORE!", Screen);
        Assert.Contains("YourScore: " + Assets.Get<PitchUnit>("P1").GetStarsEarned(score) + " stars", Screen);
        // In the curriculum, Retry at game over goes on to the unit's next level, ADD E.
        Do("press Retry");
        Assert.Contains("LevelTitle: ADD E", Screen);
        Do("press Quit", "wait 1");
        Assert.Contains("# Curriculum", Screen);
        Assert.Contains("Stars: " + stars, Screen);
    }

    [Fact]
    public void EndlessPitchGoesOnUntilTheBottomIsReachedAndKeepsTheBestScore()
    {
        NewProfile("Bo");
        Do("press GamesButton", "press EndlessPitch", "wait 1");
        Calibrate();
        Tutorials();
        // For a new profile the start screen's second line shows an empty Endless best.
        Assert.StartsWith("Endless: \"\"", Screen.Split('\n')[1]);
        PlayUntil(() => Over, D, A);
        // The same × 1.75 truncation as in the curriculum, kept as the endless best for pitch.
        int saved = (int)(Score * 1.75f);
        Assert.Equal(saved, PlayerControl.GetEndlessScore(GameType.Pitch));
        // The game-over score is shown with group separators (the N0 format).
        Assert.Contains("Score: " + Score.ToString("N0"), Screen);
        Do("press Quit", "wait 1");
        Assert.Contains("# Games", Screen);
        Do("press EndlessPitch", "wait 1");
        Assert.Contains("Score: " + saved.ToString("N0"), Screen); // the best so far, on the start screen
    }

    [Fact]
    public void PracticeRunsTheUnitWithoutSavingAndNextGoesToTheNextUnit()
    {
        NewProfile("Cy");
        PlayerControl.CompleteTutorial(GameType.Pitch, 1);
        PlayerControl.CompleteTutorial(GameType.Pitch, 2);
        // The first practice unit on Hard; the tutorials were marked complete above, so none are
        // shown.
        Do("press GamesButton", "press PitchPracticeButton", "press ListButton", "press Hard", "wait 1");
        Calibrate();
        Assert.DoesNotContain("LevelTitle", Screen);
        Assert.DoesNotContain("ScoreValue", Screen);
        Assert.Contains("<Note>", Screen); // hard: notes on staves
        // Failed and Completed are counted together before play, so the check after it holds
        // whichever way the exercise ends.
        int done = Events(":Games:PitchPractice:Exercise1:Failed:Time") + Events(":Games:PitchPractice:Exercise1:Completed:Time");
        PlayUntil(() => Over, D, A, "329.63");
        Assert.Equal(done + 1, Events(":Games:PitchPractice:Exercise1:Failed:Time") + Events(":Games:PitchPractice:Exercise1:Completed:Time"));
        Assert.Contains("Multiplier: WELL DONE!", Screen);
        Assert.Contains("Label: CONTINUE", Screen);
        // Practice saves no progress and never completes the unit.
        Assert.Equal(0, PlayerControl.GetUnitProgress(Assets.Get<PitchUnit>("P1")));
        Assert.False(PlayerControl.IsUnitComplete(Assets.Get<PitchUnit>("P1")));
        // Next loads the following practice unit, whose new powerup is introduced before it
        // starts.
        Do("press Next", "wait 1");
        Assert.Contains("notes: D4 Red, E4 Green, FSharp4 Blue, G4 Yellow", Screen);
        Assert.Contains("PowerupName: RAINBOW BOBBLE", Screen);
        // Quitting mid-level from the pause menu returns to the practice list and records the
        // level as aborted.
        Do("press PowerupOK", "press Start", "wait 2", "press Pause", "press Quit", "wait 1");
        Assert.Contains("# PitchPractice", Screen);
        Assert.Equal(1, Events(":Games:PitchPractice:Exercise2:Aborted:Time")); // the last unit is exercise 2
        Do("press Back", "press EndlessPitch", "wait 1");
        Assert.Equal(0, BobbleMaster.curDifficulty); // endless scores go to the easy stat, whatever was practised
        Do("press Quit", "wait 1", "press Back", "press CurriculumButton", "press MissionButton", "press UnitButton", "wait 1");
        Assert.Contains("New: NEW!", Screen); // the unit as the curriculum has it, not as practised
        Assert.DoesNotContain("<Note>", Screen);
    }

    [Fact]
    public void PauseStopsPlayResumeGoesOnAndQuitReturnsToTheMenu()
    {
        Level();
        // After 2 s of play, Pause shows the pause panel; its Start button now reads RESUME.
        Do("press Start", "wait 2", "press Pause");
        Assert.Contains("LevelTitle: pAUsED", Screen);
        Assert.Contains("Label: REsUME", Screen);
        int placed = Grid.GetBobbles().Count();
        // A full shot while paused must not add a bobble to the grid.
        Shot(D);
        Assert.Equal(placed, Grid.GetBobbles().Count()); // nothing fired while paused
        // Start resumes play and hides the Quit button.
        Do("press Start");
        Assert.DoesNotContain("[Quit]", Screen);
        Shot(D);
        Assert.NotEqual(placed, Grid.GetBobbles().Count());
        Do("press Pause", "press Quit", "wait 1");
        Assert.Contains("# Curriculum", Screen);
        // Leaving the game clears the static game instance and loads the menu scene.
        Assert.Null(BobbleMaster.instance);
        Assert.Equal("menu_unigui", Engine.loadedScene);
    }

    [Fact]
    public void TutorialsAreShownUntilThePlayerHasCompletedThem()
    {
        NewProfile("Di");
        Do("press GamesButton", "press EndlessPitch", "wait 1");
        Calibrate();
        Do("press Start");
        Assert.Contains("TutText: Play a note and hold it", Screen);
        Do("press TutOK");
        Assert.Contains("TutText: Three or more", Screen);
        // Quitting during the tutorial does not count it as done, so reopening shows the first
        // tutorial level again.
        Do("press Pause", "press Quit", "wait 1", "press EndlessPitch", "wait 1");
        Assert.Contains("LevelTitle: pOp THE ROW", Screen);
        Tutorials();
        // Both tutorials are counted as completed only after playing them through.
        Assert.Equal(2, PlayerControl.GetTutorialsCompleted(GameType.Pitch));
        Do("press Quit", "wait 1");
        // Quitting and restarting the engine reloads the profile from its save, so the checks
        // below read stored state, not memory.
        Engine.Quit();
        Restart();
        Do("press ProfileSlot", "press Continue", "press CurriculumButton", "press MissionButton", "press UnitButton", "wait 1");
        Assert.Contains("LevelTitle: pLAY D AND A", Screen);
        Assert.DoesNotContain("Step1Text", Screen); // the calibration was kept too
    }

    [Fact]
    public void AComboOfLevelNotesInOrderEarnsAPowerupThatTheNextNoteFires()
    {
        Level("press GamesButton", "press EndlessPitch");
        // One frequency per colour's note, formatted in the invariant culture so the tone command
        // always gets a decimal point.
        var notes = ColourControl.colours.Select(n => Hz(n.note).ToString(System.Globalization.CultureInfo.InvariantCulture)).ToArray();
        PlayUntil(() => UnityEngine.Object.FindObjectOfType<ComboControl>()?.comboActivated == true, notes); // 3 of each in one level (a lost level is retried)
        var combo = UnityEngine.Object.FindObjectOfType<ComboControl>();
        Assert.Contains("PowerupName:", Screen);
        // The active colour displays are the sequence the player must play to claim the powerup;
        // two of them are shown here.
        var parts = combo.comboColourDisplays.Where(p => p.gameObject.activeSelf).ToList();
        Assert.Equal(2, parts.Count);
        // Each part's note is held for 0.9 s in the order shown.
        foreach (var part in parts) Do("mic tone " + Hz(ColourControl.colours.Single(n => n.colour == part.colour).note).ToString(System.Globalization.CultureInfo.InvariantCulture), "wait 0.9");
        Assert.False(combo.comboActivated);
        // The earned powerup waits in the launcher's note filler until the next note fires it.
        var powerup = UnityEngine.Object.FindObjectOfType<BobbleLauncher>().noteFiller.GetComponentInChildren<Powerup>();
        Assert.NotNull(powerup);
        Assert.Contains("Message: play any note to fire", Screen);
        Do("wait 1", "mic off", "wait 2");
        Assert.DoesNotContain("Message:", Screen); // faded out
        Assert.True(powerup == null || powerup.coord != null); // fired: it popped or joined the grid
    }

    [Fact]
    public void StartScreenShowsTheFingeringOfEachNoteAndCalibratesWhenAsked()
    {
        // A flute profile, with both tutorials done, on its first curriculum unit.
        NewProfile("Flo", "Flute");
        PlayerControl.CompleteTutorial(GameType.Pitch, 1);
        PlayerControl.CompleteTutorial(GameType.Pitch, 2);
        Do("press CurriculumButton", "press MissionButton", "press UnitButton", "wait 1");
        Assert.Contains("Step1Text", Screen);
        // Start is ignored while the calibration panel is up.
        Do("press Start");
        Assert.Contains("[Start]", Screen); // not while calibrating
        Calibrate();
        Do("press Info");
        // Info opens the first note's flute fingering, with the thumb (T) and both hands.
        Assert.Contains("FingeringText: T 1 2 3 | 1 2 3", Screen);
        // The second Info button first closes the open text, then opens its own note's shorter
        // fingering.
        Do("press Info#2");
        Assert.DoesNotContain("FingeringText", Screen);
        Do("press Info#2");
        Assert.Contains("FingeringText: T 1 2", Screen);
        // The Calibrate button reopens calibration even though a sensitivity is saved.
        Do("press Fingering", "press Calibrate");
        Assert.Contains("Step1Text", Screen);
        // Backing out of calibration keeps the earlier setting, so reopening the unit skips the
        // panel.
        Do("press CalibrationBack", "press Quit", "wait 1", "press UnitButton", "wait 1");
        Assert.DoesNotContain("Step1Text", Screen);
    }

    // ---- rules ----

    [Fact]
    public void AGroupOfThreePopsAndWhatHangsFromItDropsUntilTheGridIsClear()
    {
        // Row 0 holds green, red, red at columns 0 to 2, and row 1 a green at column 1. The two
        // greens shot below them touch only each other.
        var grid = Level();
        grid.AddBobble(Bobble.Colour.Green, new[] { 0, 0 });
        grid.AddBobble(Bobble.Colour.Red, new[] { 0, 1 });
        grid.AddBobble(Bobble.Colour.Red, new[] { 0, 2 });
        grid.AddBobble(Bobble.Colour.Green, new[] { 1, 1 });
        var green = Shoot(grid.bobblePrefab, Bobble.Colour.Green, new[] { 1, 2 });
        Assert.Equal(new[] { 1, 2 }, green.coord); // two greens: no pop
        Assert.Equal(0, Score);
        // The red at (1,0) links both row-0 reds into a group of three. Trace: 3 × 100 for the
        // reds plus 2 × 200 for the greens left hanging makes 700.
        var red = Shoot(grid.bobblePrefab, Bobble.Colour.Red, new[] { 1, 0 });
        Assert.Null(red.coord);
        Assert.Equal(3 * 100 + 2 * 200, Score); // the reds (through the chain) pop, both greens under them drop
        Assert.Empty(grid.GetBobbles()); // the last green had no neighbour: complete, it drops unscored
        // A cleared grid completes the level, and its 700 carries over to the next one.
        Do("wait 2.5"); // on to the unit's next level
        Assert.Contains("LevelTitle: ADD E", Screen);
        Assert.Contains("ScoreValue: 700", Screen);
    }

    [Fact]
    public void GridCoordsGoBothWaysAndTheBottomLineFailsTheLevelOnce()
    {
        var grid = Level();
        // Every cell of every row, maxRows included, is mapped to world space and back. Offsets up
        // to 0.4 sideways and 0.3 up must still land in the same cell, with widths taken per row
        // from RowWidth.
        for (int r = 0; r <= grid.maxRows; r++)
            for (int c = 0; c < grid.RowWidth(r); c++)
                foreach (var dx in new[] { -0.4f, 0f, 0.4f })
                    Assert.Equal(new[] { r, c }, grid.WorldToGridCoord(grid.GridCoordToWorld(new[] { r, c }) + new Vector2(dx, 0.3f)));
        // A bobble placed in row maxRows reaches the bottom line, which fails the level.
        var low = (Bobble)UnityEngine.Object.Instantiate(grid.bobblePrefab);
        low.PlaceAtCoords(new[] { grid.maxRows, 0 }, true);
        Do("wait 2.5");
        Assert.Contains("LevelTitle: ADD E", Screen); // failed; the unit goes on
        grid = Grid;
        // Two reds in the last two rows, then the grid is pushed down after Start; the failure
        // event must rise by exactly one, not once per bobble.
        grid.AddBobble(Bobble.Colour.Red, new[] { grid.maxRows - 1, 0 });
        grid.AddBobble(Bobble.Colour.Red, new[] { grid.maxRows, 0 });
        int failed = Events(":Missions:Mission1:Pitch1:Failed:Time");
        Do("press Start");
        grid.ShiftDownTimed(0.1f);
        Do("wait 3");
        Assert.True(Over);
        Assert.Equal(failed + 1, Events(":Missions:Mission1:Pitch1:Failed:Time"));
    }

    [Fact]
    public void StarsFollowTheThresholdsAndEndlessLevelsAddNotesFromAWideningPool()
    {
        var unit = Assets.Get<PitchUnit>("P1");
        // P1's stars step up at 500, 1000 and 2000; 999 still gives one star.
        Assert.Equal(new[] { 0, 1, 1, 2, 3 }, new[] { 0, 500, 999, 1000, 2000 }.Select(unit.GetStarsEarned));
        Level("press GamesButton", "press EndlessPitch");
        var pool = Assets.Get<EndlessPitchInfo>("EndlessPitch").notes;
        for (int level = 0; level < 10; level++)
        {
            var notes = BobbleMaster.curLevel.notes;
            // Notes per endless level: levels 0–2 have 2, 3–5 have 3, 6–8 have 4, and level 9 has
            // 5 (the cap).
            int count = Math.Min(5, level / 3 + 2);
            Assert.Equal(count, notes.Length);
            Assert.Equal(count, notes.Select(n => pool.IndexOf(n)).Distinct().Count());
            // Notes come from the front of the pool, limited to the larger of pool.Count / 4 ×
            // (count − 1), using integer division, and count. With a pool of 12 and 3 notes, 12 /
            // 4 × 2 = 6, so indices 0 to 5.
            Assert.All(notes, n => Assert.InRange(pool.IndexOf(n), 0, Math.Max(pool.Count / 4 * (count - 1), count) - 1));
            // Ending the level unfailed moves to the next endless level; 0.3 s lets it load.
            BobbleMaster.LevelComplete(false);
            Engine.Run(0.3f);
        }
    }

    [Fact]
    public void ComboStartsWhenEachNoteIsLaunchedThriceAndClosesWhenTimeRunsOut()
    {
        Level("press GamesButton", "press EndlessPitch");
        Do("press Start", "wait 1");
        var combo = UnityEngine.Object.FindObjectOfType<ComboControl>();
        var launcher = UnityEngine.Object.FindObjectOfType<BobbleLauncher>();
        // Every colour gets two launches and the first a third, which is still short of a combo,
        // as the check a second later shows.
        foreach (var n in ColourControl.colours) { combo.NoteFired(n); combo.NoteFired(n); }
        combo.NoteFired(ColourControl.colours[0]);
        Do("wait 1");
        Assert.False(combo.comboActivated);
        combo.NoteFired(ColourControl.colours[1]);
        Do("wait 0.3");
        combo.NoteFired(ColourControl.colours[0]); // before the combo starts, which is 0.6 s after every note reached three
        // 0.3 + 0.7 s after the last third launch, past the 0.6 s delay, so the combo has been
        // running for 0.4 s.
        Do("wait 0.7");
        Assert.True(combo.comboActivated);
        Assert.False(launcher.enabled);
        Assert.Contains("combo: ", Screen);
        Do("wait 9.7");
        Assert.False(combo.comboActivated); // 10 s from its start: one combo, not a second one restarted by that note
        Assert.True(launcher.enabled);
        Assert.DoesNotContain("combo: ", Screen);
        var one = ColourControl.GetNoteColour(BobbleMaster.curLevel.notes[0]);
        // Cuts the level down to one note and resets the combo to it, then fires that note
        // numOfEachToTrigger times.
        BobbleMaster.curLevel.notes = new[] { one.note };
        combo.SetNotes(new[] { one });
        for (int i = 0; i < combo.numOfEachToTrigger; i++) combo.NoteFired(one);
        Do("wait 1");
        Assert.True(combo.comboActivated); // a level of one note: a combo of one
    }

    [Fact]
    public void NotesAndLevelsSentAsTextTakeTheUnitsSpellingWhateverTheLocale()
    {
        Level(); // P1 has no flats, so black keys are sharps
        var detector = UnityEngine.Object.FindObjectOfType<NoteDetector>();
        string heard = null; float level = 0;
        // Records the note name and cents as text in the invariant culture, so the check below
        // does not depend on the locale.
        detector.NoteDetected += (n, c) => heard = n + " " + c.ToString(CultureInfo.InvariantCulture);
        detector.NoiseDetected += l => level = l;
        var culture = CultureInfo.CurrentCulture;
        // German uses a decimal comma, so a parser that followed the current culture would misread
        // the comma-separated fields and "12.5". The culture is restored in finally so other tests
        // keep their own.
        CultureInfo.CurrentCulture = new CultureInfo("de-DE"); // a decimal comma
        try { detector.OnNoteDetected("Db,4,12.5"); detector.OnVolumeEvent("-24.5,-98"); }
        finally { CultureInfo.CurrentCulture = culture; }
        // The flat Db is reported as CSharp because P1 spells black keys as sharps.
        Assert.Equal("CSharp4 12.5", heard);
        Assert.Equal(0.75f, level);
    }

    [Fact]
    public void RainbowMatchesAnyColourExplodeyPopsItsNeighboursCannonballPopsItsPath()
    {
        var grid = Level();
        var powerups = UnityEngine.Object.FindObjectOfType<ComboControl>().powerupPrefabs;
        // Reds and greens along row 0, with a blue and a green below them and a third row at
        // column 8, set up the three powerups below.
        foreach (var (colour, r, c) in new[] { (Bobble.Colour.Red, 0, 0), (Bobble.Colour.Red, 0, 1), (Bobble.Colour.Green, 0, 2), (Bobble.Colour.Green, 0, 3),
            (Bobble.Colour.Red, 0, 4), (Bobble.Colour.Green, 0, 5), (Bobble.Colour.Blue, 1, 5), (Bobble.Colour.Green, 0, 6), (Bobble.Colour.Green, 0, 7),
            (Bobble.Colour.Red, 0, 9), (Bobble.Colour.Green, 1, 8), (Bobble.Colour.Blue, 2, 8) })
            grid.AddBobble(colour, new[] { r, c });
        Shoot(powerups.OfType<RainbowBobble>().Single(), Bobble.Colour.Rainbow, new[] { 1, 1 });
        Assert.Equal(500, Score); // itself, both reds and, through itself, both greens
        Shoot(powerups.OfType<ExplodeyBobble>().Single(), Bobble.Colour.Explodey, new[] { 1, 4 });
        Assert.Equal(900, Score); // its three neighbours of any colour, and itself
        // The cannonball starts below column 4 and moves up at 10 units/s; 1.5 s is enough to
        // reach the top.
        var cannon = (Bobble)UnityEngine.Object.Instantiate(powerups.OfType<CannonBobble>().Single(), new Vector2(4, -2), Quaternion.identity);
        cannon.rigidbody2D.velocity = Vector2.up * 10;
        Do("wait 1.5");
        Assert.Equal(1200, Score); // the three it went through
        Assert.Equal(0, cannon.coord[0]); // kept going up to the top
        // Only the greens at columns 6 and 7 are left besides the cannonball.
        Assert.Equal(new[] { 6, 7 }, grid.GetBobbles().Where(b => b != cannon).Select(b => b.coord[1]).OrderBy(c => c));
    }
}
