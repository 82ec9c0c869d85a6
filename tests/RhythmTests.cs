/*
 * Drives the rhythm scene through the host's Do commands and the Engine clock, then reads results
 * from the Screen text, from scene objects looked up on demand and from saved player progress. The
 * static helpers search the scene again on every access, so they stay valid after a scene reload.
 * Touch and Release step the engine until a note's start or end marker reaches the runner's x and
 * then send the input. PlayNotes chains them, picking each next note only after the previous
 * release. The last two tests call the parser and scorer methods directly instead of playing.
 */
using System;
using System.Globalization;
using System.Linq;
using UnityEngine;
using Xunit;
using Object = UnityEngine.Object;

/// <summary>The rhythm runner played from the host with touch and release, and the rules it scores by.</summary>
public class RhythmTests : GameTest
{
    static float RunnerX { get { return Object.FindObjectOfType<Runner>().transform.position.x; } }
    static RunnerScorer Scorer { get { return Object.FindObjectOfType<RunnerScorer>(); } }
    /// <summary>
    /// Scores are shown with thousands separators, so a plain parse would throw on them; with no
    /// provider the current culture applies, so under comma grouping "1,200" gives 1200.
    /// </summary>
    static int Number(string text) { return int.Parse(text, NumberStyles.AllowThousands); }
    /// <summary>
    /// Single throws unless exactly one progress display has this name, so a missing or duplicated
    /// display fails the test.
    /// </summary>
    static int Shown(string progress) { return Number(Object.FindObjectsOfType<CurProgress>().Single(p => p.name == progress).scoreText.text); }
    /// <summary>
    /// Matches only the key's ending, so the test need not spell out any prefix the recorded design
    /// event keys carry.
    /// </summary>
    static bool Event(string ending) { return GA.API.Design.events.Any(e => e.Key.EndsWith(ending)); }

    /// <summary>The first note the runner hasn't finished, as the player sees it coming.</summary>
    static Note NextNote()
    {
        // The 0.05 margin ahead of the runner skips a note whose end marker has only just reached
        // it, so a note already released is not picked again; First throws if no note lies ahead.
        return Object.FindObjectsOfType<Note>().Where(n => n.noteEndMarker.position.x > RunnerX + 0.05f).OrderBy(n => n.transform.position.x).First();
    }

    /// <summary>
    /// RunUntil stops when the note reaches the runner or when its limit of 20 runs out, and the
    /// touch is sent either way.
    /// </summary>
    void Touch(Note note) { Engine.RunUntil(() => note.transform.position.x <= RunnerX, 20); Do("touch"); }
    /// <summary>
    /// The extra Step lets the scene handle the release before the caller searches for the next
    /// note.
    /// </summary>
    void Release(Note note) { Engine.RunUntil(() => note.noteEndMarker.position.x <= RunnerX, 20); Do("release"); Engine.Step(); }

    void PlayNotes(int count)
    {
        for (int i = 0; i < count; i++)
        {
            var note = NextNote();
            Touch(note);
            Release(note);
        }
    }

    /// <summary>
    /// The fresh profile keeps scores saved by other tests out of the hi-score and star checks.
    /// </summary>
    void OpenR1()
    {
        NewProfile("Ru");
        Do("press CurriculumButton", "press MissionButton", "press UnitButton#2", "wait 1");
    }

    [Fact]
    public void CurriculumUnitScoresTimedJumpsRewindsAMissAndSavesTheScore()
    {
        OpenR1();
        Assert.Contains("LevelTitle: CLICK TO pLAY EACH NOTE", Screen);
        Assert.Contains("note types: Quarter Note (new)", Screen);
        Do("press START", "wait 1");
        Assert.Contains("\"Click to play each note\"", Screen);
        var first = NextNote();
        Touch(first);
        // The short wait gives the runner time to leave the ground, so the screen shows it up over
        // the note.
        Do("wait 0.3");
        Assert.Contains("runner: up, at the runner: Quarter", Screen);
        Assert.Contains("\"perfect!\"", Screen);
        Release(first);
        // The first note plus three more complete the opening phrase, so Phrase Complete appears
        // straight after.
        PlayNotes(3);
        Assert.Contains("\"Phrase Complete\"", Screen);
        // With no input the next note goes unplayed, scores MISSED and costs a life, leaving 2
        // lives in phrase 2.
        Do("wait 3.5");
        Assert.Contains("\"MISSED!\"", Screen);
        Do("wait 4");
        Assert.Contains("lives 2, phrase 2", Screen);
        PlayNotes(11);
        Touch(NextNote());
        Do("wait 0.2", "release", "wait 0.1", "touch", "release");
        Assert.Contains("runner: running", Screen);
        Assert.Contains("combo x3", Screen);
        // The in-play score is read before the results screen, so the saved and shown totals can
        // be required to be exactly 2200 above it.
        int score = Number(Scorer.scoreText.text);
        Do("wait 6");
        // Lives left at the end of each of the four phrases: only phrase 2, where the miss
        // happened, ends below 3.
        Assert.Contains("lives per phrase: 3 2 3 3", Screen);
        Assert.Contains("Bonus: +400", Screen);
        Assert.Contains("ScoreLabel: NEW HI sCORE!", Screen);
        // A fresh profile has no best yet, so BestScore shows 0 of 3 stars.
        Assert.Contains("stars: BestScore 0/3, NewScore 3/3", Screen);
        Assert.Equal(score + 2200, Shown("NewScore"));
        // Unit progress holds the score itself, not a star count.
        Assert.Equal(score + 2200, PlayerControl.GetUnitProgress(CurriculumControl.GetUnitsOfType<RhythmUnit>()[0]));
        Do("press CONTINUE", "wait 2");
        Assert.Contains("# Curriculum", Screen);
    }

    [Fact]
    public void EarlyMissedAndHeldTooLongEachCostALifeAndTheFourthSkipsThePhraseWithoutBonus()
    {
        OpenR1();
        // Touching and releasing right after START, before any note arrives, is judged TOO EARLY
        // and kills the runner.
        Do("press START", "touch", "release", "wait 0.3");
        Assert.Contains("runner: dying", Screen);
        Assert.Contains("\"TOO EARLY!\"", Screen);
        // After a death the same phrase restarts with one life fewer.
        Do("wait 4.5");
        Assert.Contains("lives 2, phrase 1", Screen);
        Assert.Contains("runner: running, next Quarter in 4.", Screen);
        Do("wait 5.3");
        Assert.Contains("\"MISSED!\"", Screen);
        Do("wait 4.5");
        Assert.Contains("lives 1, phrase 1", Screen);
        // Holding a full second past the touch, with no release, is judged TOO LATE.
        Touch(NextNote());
        Do("wait 1");
        Assert.Contains("\"TOO LATE!\"", Screen);
        // The fourth failure ends the phrase as Incomplete; play moves on to phrase 2 with 3 lives
        // and no score.
        Do("release", "wait 4.5", "touch", "release", "wait 2.3");
        Assert.Contains("\"Phrase Incomplete\"", Screen);
        Do("wait 2.5");
        Assert.Contains("score 0, lives 3, phrase 2", Screen);
        // A phrase that was skipped is recorded as -1 lives and adds nothing, so the final score
        // stays 0.
        Assert.Equal(new[] { -1 }, Scorer.GetLivesPerPhrase());
        Assert.Equal(0, Scorer.GetFinalScore());
    }

    /// <summary>
    /// Each row gives a menu difficulty with the level index and tempo shown, the starting cloud
    /// alpha, and the factor applied to the saved best.
    /// </summary>
    [Theory]
    [InlineData("Easy", 0, 92, 0f, 1f)]
    [InlineData("Medium", 1, 92, 2 / 3f, 1.5f)]
    [InlineData("Hard", 2, 120, 0f, 2.75f)]
    public void EndlessAdvancesStagesEndsAtTheFirstDeathAndKeepsTheBest(string difficulty, int level, int bpm, float clouds, float multiplier)
    {
        NewProfile("En");
        Do("press GamesButton", "press EndlessRhythm", "press " + difficulty, "wait 1", "press START");
        Assert.Contains("Endless difficulty " + level + ", " + bpm + " bpm", Screen);
        var occluders = Object.FindObjectOfType<ScrollStuffSpawn>();
        Assert.Equal(clouds, occluders.spriteColor.a, 3);
        var first = NextNote();
        Touch(first);
        // The "ends in" figure uses a dot, so it is parsed with the invariant culture; the hold is
        // timed from the touch and must match it within 0.1 s.
        float endsIn = float.Parse(System.Text.RegularExpressions.Regex.Match(Screen, @"ends in ([\d.]+)s").Groups[1].Value, CultureInfo.InvariantCulture), from = Time.time;
        Release(first);
        Assert.InRange(Time.time - from, endsIn - 0.1f, endsIn + 0.1f); // in Hard each note passes at its own speed
        // Plays up to 100 notes until the cloud alpha changes, which marks a stage advance; the
        // next assert requires the change to be exactly one third.
        for (int i = 0; i < 100 && occluders.spriteColor.a == clouds; i++) PlayNotes(1);
        Assert.Equal(clouds + 1 / 3f, occluders.spriteColor.a, 3);
        PlayNotes(10);
        // With no input the next note goes unplayed and the run ends at this first death.
        Do("wait 6");
        Assert.Contains("ScoreLabel: NEW HI sCORE!", Screen);
        // The int cast truncates toward zero, so an in-play score of 1000 on Hard is saved as
        // 2750.
        int best = (int)(Number(Scorer.scoreText.text) * multiplier);
        Assert.Equal(best, Shown("NewScore"));
        Assert.Equal(best, PlayerControl.GetEndlessScore(GameType.Rhythm));
        Do("press QUIT", "wait 5");
        Assert.Contains("# Games", Screen);
        // The difficulty's score achievement must appear exactly when the best reaches 5000.
        Assert.Equal(best >= 5000, Social.achievementProgress.ContainsKey("ach_" + difficulty + "RhythmScore"));
    }

    [Fact]
    public void PracticePlaysWithoutSavingAndNextGoesToTheNextUnit()
    {
        NewProfile("Pr");
        Do("press GamesButton", "press RhythmPracticeButton", "press ListButton", "press Easy", "wait 1");
        Assert.Contains("Practice R1 difficulty 0, 92 bpm", Screen);
        Assert.Contains("LevelTitle: RHYTHM pRACTICE", Screen);
        Assert.DoesNotContain("Score: ", Screen);
        Do("press START");
        PlayNotes(16);
        Do("wait 6");
        Assert.Contains("lives per phrase: 3 3 3 3", Screen);
        // Practice does not save, so the first rhythm unit's progress stays 0.
        Assert.Equal(0, PlayerControl.GetUnitProgress(CurriculumControl.GetUnitsOfType<RhythmUnit>()[0]));
        Assert.True(Event(":Games:RhythmPractice:Exercise1:Completed:Time"));
        Do("press NEXT", "wait 1");
        Assert.Contains("Practice R2 difficulty 0", Screen);
        Assert.Contains("note types: Half Note (new), Quarter Note, Half Rest (new)", Screen);
        Do("press START", "wait 1", "press PauseButton", "press QUIT", "wait 2");
        Assert.True(Event(":Games:RhythmPractice:Exercise2:Aborted:Time"));
        Assert.Contains("# RhythmPractice", Screen);
    }

    [Fact]
    public void PauseButtonAndEscapeStopTheTrackResumeGoesOnAndQuitReturnsToTheMenu()
    {
        OpenR1();
        Do("press START", "wait 1", "press PauseButton");
        Assert.Contains("LevelTitle: pAUsED", Screen);
        var note = NextNote();
        float x = note.transform.position.x;
        Do("wait 2");
        // Compared exactly, because a paused note must not move at all.
        Assert.Equal(x, note.transform.position.x);
        Do("press RESUME");
        // Even with no wait after RESUME, the note has already moved left.
        Assert.True(note.transform.position.x < x);
        Assert.Contains("runner: running", Screen);
        Do("key Escape");
        Assert.Contains("runner: paused", Screen);
        Do("press QUIT", "wait 2");
        Assert.True(Event(":Missions:Mission1:Rhythm1:Aborted:Time"));
        Assert.Contains("# Curriculum", Screen);
    }

    [Fact]
    public void LevelStringsParseIntoPhrasesAndNoteTypesIntoBeatsAndScoresIntoStars()
    {
        Func<NoteType, bool, NoteInfo> n = (t, rest) => new NoteInfo(t, rest);
        // Per this string, capitals are notes and lower case letters rests, a following d makes
        // the note dotted, and both the comma and the bar end a phrase; Wd still gives Whole.
        var phrases = RhythmMaster.RhythmLevel.ParseLevelString("Qd e, Hh|WdE Hd,");
        Assert.Equal(new[] { new[] { n(NoteType.DottedQuarter, false), n(NoteType.Eighth, true) }, new[] { n(NoteType.Half, false), n(NoteType.Half, true) },
            new[] { n(NoteType.Whole, false), n(NoteType.Eighth, false), n(NoteType.DottedHalf, false) } }, phrases);
        // A leading comma gives an empty first phrase, and the q after it a one-note phrase.
        Assert.Equal(new[] { 0, 1 }, RhythmMaster.RhythmLevel.ParseLevelString(",q").Select(p => p.Length));
        // Enum order runs from longest to shortest: Whole, DottedHalf, Half, DottedQuarter,
        // Quarter and Eighth give 4, 3, 2, 1.5, 1 and 0.5 beats.
        Assert.Equal(new[] { 4f, 3f, 2f, 1.5f, 1f, 0.5f }, Enum.GetValues<NoteType>().Select(MusicalObject.NoteTypeToBeats));
        var unit = ScriptableObject.CreateInstance<RhythmUnit>();
        unit.starScoreThresholds = new[] { 100, 200, 300 };
        // A threshold counts once it is reached: 99 earns 0 stars, 100 earns 1, 299 earns 2 and
        // 300 earns 3.
        Assert.Equal(new[] { 0, 1, 2, 3 }, new[] { 99, 100, 299, 300 }.Select(unit.GetStarsEarned));
    }

    [Fact]
    public void TimingWindowsScorePerfectGoodOrOffAndEveryFiveInARowRaiseTheComboToFive()
    {
        Engine.LoadScene(RhythmScene.Name);
        Engine.Run(0.5f);
        Do("press START");
        var s = Scorer;
        // The windows are asymmetric: a start offset of -0.29 is accepted but 0.31 is not, and an
        // end offset of 0.4 is accepted but -0.21 is not.
        Assert.True(s.IsAtNoteOrRestStart(-0.29f));
        Assert.False(s.IsAtNoteOrRestStart(0.31f));
        Assert.True(s.IsAtNoteOrRestEnd(0.4f));
        Assert.False(s.IsAtNoteOrRestEnd(-0.21f));
        s.Jumped(0.04f, NoteType.Quarter);
        Assert.Contains("\"perfect!\"", Screen);
        s.Jumped(-0.08f, NoteType.Quarter);
        Assert.Contains("\"good\"", Screen);
        s.Jumped(-0.2f, NoteType.Quarter);
        Assert.Contains("\"A BIT LATE!\"", Screen);
        s.JumpedOff(0.01f);
        s.JumpedOff(0.08f);
        s.JumpedOff(-0.15f);
        // The three jumps and three jump-offs above add up to 350.
        Assert.Equal("350", s.scoreText.text);
        // Five on-time jumps in a row reach combo level 2 and add 600, bringing the score to 950.
        for (int i = 0; i < 5; i++) s.Jumped(0, NoteType.Quarter);
        Assert.Equal(2, RunnerScorer.comboLevel);
        Assert.Contains("\"combo up!\"", Screen);
        Assert.Equal("950", s.scoreText.text);
        // Thirty jumps in all would pass five levels, but the combo stays capped at 5.
        for (int i = 0; i < 25; i++) s.Jumped(0, NoteType.Quarter);
        Assert.Equal(5, RunnerScorer.comboLevel);
    }
}
