/*
 * Checks the curriculum menus and unit lookup through the GameTest harness. Tests press buttons,
 * read Screen and check which scene and unit each game master was loaded with. Scores are written
 * straight into the profile with Complete, without playing, so their effect on unlocking and stars
 * can be checked. The last two tests call CurriculumControl and the units' star rules directly.
 */
using System.Linq;
using UnityEngine;
using Xunit;

public class CurriculumTests : GameTest
{
    /// <summary>
    /// Saves a unit score directly, as if the unit had been played to the end.
    /// </summary>
    static void Complete(string unit, int score) { PlayerControl.UnitComplete(Assets.Get<Unit>(unit), score); }

    [Fact]
    public void MissionsUnlockUpToTheFirstIncompleteOneAndListTheirUnits()
    {
        NewProfile("Cu");
        Do("press CurriculumButton");
        Assert.Contains("EarnedStars: 0", Screen);
        Assert.Contains("TotalStars: 18", Screen);
        // Mission 2 is listed but locked, and pressing it opens no mission popup.
        Assert.Contains("[MissionButton(Clone)] (locked)\n    Name: 2", Screen);
        Do("press MissionButton#2");
        Assert.DoesNotContain("MissionTitle", Screen);
        Do("press MissionButton");
        var units = Object.FindObjectsOfType<UnitButton>().Select(b => b.typeLabel.text).ToArray();
        Assert.Equal(new[] { "pITCH GAME", "RHYTHM GAME", "VIDEO", "TUNE RECORDING" }, units);

        // Completing all four units of mission 1 makes mission 2 current and marks mission 1
        // complete.
        Complete("P1", 1200); Complete("R1", 150); Complete("V1", 2); Complete("T1", 0);
        Do("press PopupBack", "press Back", "press CurriculumButton", "press MissionButton#2");
        Assert.Contains("MissionTitle: MIssION 2", Screen);
        Assert.Contains("EarnedStars: 6", Screen);
        Assert.Contains("[MissionButton(Clone)] (complete)\n    Name: 1", Screen);
        Assert.Contains("[MissionButton(Clone)] (current)\n    Name: 2", Screen);
        Do("press PopupBack", "press MissionButton");
        Assert.Contains("[UnitButton(Clone)] (stars 2/3)\n    Title: 1\n    Type: pITCH GAME", Screen);
        // Exactly one mission, the completed first, shows its tick.
        Assert.Single(Object.FindObjectsOfType<MissionButton>(), b => b.tick.enabled);
    }

    [Fact]
    public void EachUnitButtonLoadsItsGameWithTheUnit()
    {
        NewProfile("Go");
        Do("press CurriculumButton", "press MissionButton", "press UnitButton");
        // Two simulated seconds are given for each scene change before checking what loaded.
        Engine.Run(2f);
        Assert.Equal("bobble", Engine.loadedScene);
        Assert.Equal((GameMode.Curriculum, "P1"), (BobbleMaster.gameMode, BobbleMaster.curUnit.id));
        MenuMaster.LoadMenuScene();
        Engine.Run(2f);
        Assert.Contains("MissionTitle: MIssION 1", Screen);
        Do("press UnitButton#2");
        Engine.Run(2f);
        Assert.Equal((GameMode.Curriculum, "R1"), (RhythmMaster.gameMode, RhythmMaster.curUnit.id));
        MenuMaster.LoadMenuScene();
        Engine.Run(2f);
        // The fourth unit of mission 1 is the tune recording, which opens the recorder scene.
        Do("press UnitButton#4");
        Engine.Run(2f);
        Assert.Equal("recorder", Engine.loadedScene);
        Assert.Contains("Title: Hot Cross Buns", Screen);
    }

    [Fact]
    public void GamesAndPracticeListsLoadTheirGameAtTheChosenDifficulty()
    {
        NewProfile("Dif");
        Do("press GamesButton", "press EndlessRhythm", "press Hard");
        Engine.Run(2f);
        // The difficulty index here has Hard as 2 and Medium as 1.
        Assert.Equal((GameMode.Endless, 2), (RhythmMaster.gameMode, RhythmMaster.curDifficulty));
        MenuMaster.LoadMenuScene();
        Engine.Run(2f);
        Do("press EndlessPitch");
        Engine.Run(2f);
        Assert.Equal(GameMode.Endless, BobbleMaster.gameMode);
        MenuMaster.LoadMenuScene();
        Engine.Run(2f);
        // The second practice list entry is P2, loaded on Hard.
        Do("press PitchPracticeButton", "press ListButton#2", "press Hard");
        Engine.Run(2f);
        Assert.Equal((GameMode.Practice, "P2", 2), (BobbleMaster.gameMode, BobbleMaster.curUnit.id, BobbleMaster.curDifficulty));
        MenuMaster.LoadMenuScene();
        Engine.Run(2f);
        Do("press Back", "press RhythmPracticeButton", "press ListButton", "press Medium");
        Engine.Run(2f);
        Assert.Equal((GameMode.Practice, "R1", 1), (RhythmMaster.gameMode, RhythmMaster.curUnit.id, RhythmMaster.curDifficulty));
    }

    [Fact]
    public void ProfileSlotCountsStarsFromSavedScores()
    {
        NewProfile("St");
        // P1's 2500 is past the 2000 mark for three stars, so R2's 250 gives the fourth.
        Complete("P1", 2500); Complete("R2", 250);
        Do("press Back");
        Assert.Contains("Stars: 4", Screen);
    }

    [Fact]
    public void GamesScreenDifficultyPopupOpensAndCloses()
    {
        NewProfile("Ga");
        Do("press GamesButton", "press EndlessRhythm");
        Assert.Contains("[Medium]", Screen);
        Do("press DifficultyBack");
        Assert.DoesNotContain("[Medium]", Screen);
    }

    [Fact]
    public void PracticeListsShowEachUnitsNotes()
    {
        NewProfile("Pr");
        Do("press GamesButton", "press PitchPracticeButton");
        Assert.Contains("Notes: D, A, E", Screen);
        Assert.Contains("Notes: D, E, F#, G", Screen);
        Do("press Back", "press RhythmPracticeButton");
        Assert.Contains("<Rest_Half>", Screen);
    }

    [Fact]
    public void UnitsAreFoundByIdTypeAndPosition()
    {
        var p2 = Assets.Get<PitchUnit>("P2");
        Assert.True(CurriculumControl.IsUnitInCurriculum("R2"));
        Assert.False(CurriculumControl.IsUnitInCurriculum("nope"));
        Assert.Same(p2, CurriculumControl.GetUnit("P2"));
        Assert.Equal(new[] { "T1", "T2", "T2Fast" }, CurriculumControl.GetUnitsOfType<TuneUnit>().Select(u => u.id));
        Assert.Equal(1, CurriculumControl.GetIndexOfUnitType(p2));
        var curriculum = Assets.Get<Curriculum>("Curriculum");
        // A null slot at the start of mission 1 must not shift P2's index among pitch units. It is
        // removed in finally because the asset is shared with other tests.
        curriculum.missions[0].units.Insert(0, null);
        try { Assert.Equal(1, CurriculumControl.GetIndexOfUnitType(p2)); }
        finally { curriculum.missions[0].units.RemoveAt(0); }
    }

    [Fact]
    public void EachUnitTypeTurnsItsScoreIntoStars()
    {
        var pitch = Assets.Get<Unit>("P1");
        var rhythm = Assets.Get<Unit>("R1");
        // The pitch thresholds are 500, 1000 and 2000; the rhythm unit's are lower, and a tune
        // unit earns no stars.
        Assert.Equal(new[] { 0, 1, 2, 3 }, new[] { 499, 500, 1999, 2000 }.Select(pitch.GetStarsEarned));
        Assert.Equal(new[] { 0, 1, 3 }, new[] { 99, 100, 300 }.Select(rhythm.GetStarsEarned));
        Assert.Equal(0, Assets.Get<Unit>("T1").GetStarsEarned(1000));
    }
}
