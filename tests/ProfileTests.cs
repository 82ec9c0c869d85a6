/*
 * Drives the profile and menu screens through GameHost commands and reads the text that
 * GameHost.Show renders, checking the results against the saved roster in PlayerControl. The tests
 * cover the loader, creating, continuing and deleting profiles, moving between the main menu
 * screens, and the About dialogues. RosterRuleTests then check the roster rules directly: the save
 * file round trip, handling a corrupt roster, merging records by keeping the best of each, and
 * keeping persistent services single when the menu loads again. Several tests quit and restart,
 * which only works because every test has its own save folder.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class ProfileTests : GameTest
{
    /// <summary>
    /// Counts rendered lines that equal the given text once spaces are trimmed, so lines that only
    /// contain it are not counted.
    /// </summary>
    static int Count(string screen, string what) { return screen.Split('\n').Count(l => l.Trim() == what); }

    [Fact]
    public void StartShowsTheLoaderThenEmptyProfileSlots()
    {
        // Resets without GameHost.Start so the test loads the menu itself and can see the loader
        // before its first step.
        Engine.Reset(typeof(PlayerControl).Assembly, typeof(GameHost).Assembly);
        Engine.RegisterScene(MenuScene.Name, MenuScene.Build);
        Engine.LoadScene(MenuScene.Name);
        Assert.True(Object.FindObjectOfType<LoadingScreen>() != null);
        Engine.Step();
        // One engine step is enough for the loader to go away.
        Assert.Null(Object.FindObjectOfType<LoadingScreen>());
        Engine.Run(1f);
        Assert.Contains("# ProfileSelect", Screen);
        Assert.Equal(3, Count(Screen, "EmptySlot: EMPTY"));
    }

    [Fact]
    public void NewProfileAsksForANameThenReachesTheMainMenu()
    {
        // Pressing OK with no name typed shows a prompt instead of moving on.
        Do("press ProfileSlot", "press NewPlayer", "press NameOK");
        Assert.Contains("Please type your name first!", Screen);
        Do("press OK", "type NameField Ada", "press Clarinet", "press NameOK", "press Leo", "press AvatarOK", "press BuddyHelp");
        Assert.Contains("Your buddy plays along", Screen);
        Do("press OK", "press Bells", "press BuddyOK");
        Assert.Contains("ConfirmName: ADA", Screen);
        Assert.Contains("ConfirmInstrument: CLARINET", Screen);
        Do("press ConfirmOK");
        Assert.Contains("Title: WHERE NEXT, ADA?", Screen);
        // Single also checks that exactly one profile was saved.
        var saved = PlayerControl.GetLocalPlayers().Single();
        Assert.Equal(Instrument.Clarinet, saved.instrument);
        Assert.Equal(AvatarName.Leo, saved.avatar);
        Assert.Equal(BlastAPhone.Bells, saved.blastAPhone);
    }

    [Fact]
    public void ProfileContinuesAndIsStillThereAfterARestart()
    {
        NewProfile("Bo");
        Do("press Back");
        // Of the active profile buttons, exactly one shows a name label, and there are three
        // buttons in all.
        Assert.Single(Object.FindObjectsOfType<ProfileButton>().Where(b => b.gameObject.activeInHierarchy).Take(4), b => b.nameLabel.gameObject.activeInHierarchy);
        Assert.Equal(3, Object.FindObjectsOfType<ProfileButton>().Length);
        // The quit command, then Engine.Quit, then Restart, act like closing the game and opening
        // it again on the same saves.
        GameHost.Execute("quit");
        Engine.Quit();
        Restart();
        Assert.Contains("Name: BO", Screen);
        Assert.Contains("Instrument: FLUTE", Screen);
        Assert.Contains("Stars: 0", Screen);
        Do("press ProfileSlot", "press Continue");
        Assert.Contains("Title: WHERE NEXT, BO?", Screen);
    }

    [Fact]
    public void DeleteAsksFirstAndEmptiesTheSlot()
    {
        NewProfile("Cy");
        Do("press Back", "press ProfileSlot", "press Delete");
        Assert.Contains("can't be brought back", Screen);
        Do("press Cancel");
        Assert.DoesNotContain("can't be brought back", Screen);
        Assert.Single(PlayerControl.GetLocalPlayers());
        // Cancel leaves the profile in place. Confirm empties its slot, so all three slots offer a
        // new player again, and the deletion survives a restart.
        Do("press Delete", "press Confirm");
        Assert.DoesNotContain("Name: CY", Screen);
        Assert.Equal(3, Count(Screen, "[NewPlayer]"));
        Restart();
        Assert.Empty(PlayerControl.GetLocalPlayers());
    }

    [Fact]
    public void MainMenuLeadsToEachScreenAndBack()
    {
        NewProfile("Di");
        // The avatar is shown on Curriculum, Games and About and hidden on Tunes and Video. It
        // must be visible again each time the test returns to the main menu.
        foreach (var (button, screen, avatar) in new[] { ("CurriculumButton", "Curriculum", true), ("GamesButton", "Games", true),
            ("TunesButton", "Tunes", false), ("VideoButton", "Video", false), ("AboutButton", "About", true) })
        {
            Do("press " + button);
            Assert.Contains("# " + screen, Screen);
            Assert.DoesNotContain("# MainMenu", Screen);
            Assert.Equal(avatar, MenuMaster.instance.avatar.gameObject.activeSelf);
            Do("press Back");
            Assert.Contains("# MainMenu", Screen);
            Assert.True(MenuMaster.instance.avatar.gameObject.activeSelf);
        }
    }

    [Fact]
    public void AboutDialoguesOpenCloseAndContactOpensAddresses()
    {
        NewProfile("Ed");
        Do("press AboutButton", "press CreditsButton");
        Assert.Contains("Made by", Screen);
        Do("press OK", "press PrivacyButton");
        Assert.DoesNotContain("Made by", Screen);
        Assert.Contains("Profiles are kept", Screen);
        // Both contact buttons open a URL: first a web address, then a mailto link. OK then closes
        // the dialogue.
        Do("press OK", "press ContactButton", "press Website", "press Email", "press OK");
        Assert.DoesNotContain("Get in touch", Screen);
        Assert.Equal(2, Application.openedUrls.Count);
        Assert.StartsWith("http", Application.openedUrls[0]);
        Assert.StartsWith("mailto:", Application.openedUrls[1]);
    }
}

public class RosterRuleTests : GameTest
{
    [Fact]
    public void RosterRoundTripsThroughTheSaveFile()
    {
        // Creates the profile directly, without going through the setup screens.
        PlayerControl.SetupNewPlayer("Fi", Instrument.Cello, AvatarName.Max, BlastAPhone.Pipes);
        PlayerControl.UnitComplete(Assets.Get<PitchUnit>("P1"), 250);
        PlayerControl.SetEndlessScore(GameType.Rhythm, 900);
        var before = PlayerControl.GetLocalPlayers().Single();
        Engine.Quit();
        Restart();
        var after = PlayerControl.GetLocalPlayers().Single();
        // The same ID after a restart shows the profile was reloaded, not created again.
        Assert.Equal(before.ID, after.ID);
        Assert.Equal(Instrument.Cello, after.instrument);
        Assert.Equal(250, after.GetUnitScore("P1"));
        Assert.Equal(900, after.endlessScores[GameType.Rhythm]);
    }

    [Fact]
    public void CorruptRosterIsKeptAsideAndTheRosterStartsEmpty()
    {
        // Writes text that is not valid JSON under the roster's key before the game starts again.
        PlayerPrefs.SetString("general_localPlayers", "{not json");
        PlayerPrefs.Save();
        Restart();
        Assert.Empty(PlayerControl.GetLocalPlayers());
        // The game starts with an empty roster. It keeps the raw text under localPlayersError and
        // removes the original key.
        Assert.Equal("{not json", PlayerPrefs.GetString("localPlayersError"));
        Assert.False(PlayerPrefs.HasKey("general_localPlayers"));
    }

    [Fact]
    public void PlayerInfoKeepsTheBestOfEachRecord()
    {
        var p = new PlayerInfo("Gus", Instrument.Violin, AvatarName.Ruby, BlastAPhone.Horn);
        // These methods return a PlayerInfo, so the result is reassigned and calls chain. A lower
        // score after a higher one leaves the higher: 300 then 100 keeps 300, and 50 then 20 keeps
        // 50.
        p = p.CompleteUnit("P1", 300).CompleteUnit("P1", 100).SetEndlessScore(GameType.Pitch, 50).SetEndlessScore(GameType.Pitch, 20);
        Assert.Equal(300, p.GetUnitScore("P1"));
        Assert.Equal(50, p.endlessScores[GameType.Pitch]);
        var other = new PlayerInfo(p).CompleteUnit("P2", 70).CompleteUnit("P1", 400).CompleteTutorial(GameType.Pitch, 2);
        // Sync keeps the higher value of each record from both sides: P1 becomes 400 from other,
        // and P2 (70) and the tutorial count (2) exist only in other.
        var synced = p.Sync(other);
        Assert.Equal(400, synced.GetUnitScore("P1"));
        Assert.Equal(70, synced.GetUnitScore("P2"));
        Assert.Equal(2, synced.GetTutorialsCompleted(GameType.Pitch));
    }

    [Fact]
    public void PersistentServicesKeepTheirFirstInstanceWhenTheMenuLoadsAgain()
    {
        var master = MenuMaster.instance;
        var players = PlayerControl.instance;
        // Loading the menu scene again creates a second MenuMaster object, but the static
        // instances stay the first ones. PlayerControl, ParseSaver and StatTracker each remain
        // single, and only one profile screen is shown.
        MenuMaster.LoadMenuScene();
        Engine.Run(2f);
        Assert.Same(master, MenuMaster.instance);
        Assert.Same(players, PlayerControl.instance);
        Assert.Equal(2, Object.FindObjectsOfType<MenuMaster>().Length);
        Assert.Single(Object.FindObjectsOfType<PlayerControl>());
        Assert.Single(Object.FindObjectsOfType<ParseSaver>());
        Assert.Single(Object.FindObjectsOfType<StatTracker>());
        Assert.Single(Screen.Split('\n'), l => l.Trim() == "# ProfileSelect");
        GooglePlayGames.PlayGamesPlatform.Instance.achievementSteps.Clear();
        NewProfile("Back");
        PlayerControl.UnitComplete(Assets.Get<Unit>("P1"), 100000);
        Engine.Run(6f);
        // A new profile's star still produces exactly one achievement step after the reload, not
        // one per menu load.
        Assert.Equal(1, GooglePlayGames.PlayGamesPlatform.Instance.achievementSteps["ach_StarEarned"]);
    }
}
