/*
 * Tests the online layer: sign-up, sign-in and sign-out, storing and querying objects through the
 * online saver, following an online profile across restarts, and passing stars and scores on to
 * analytics and achievement services. Most calls finish through callbacks, so each test keeps a
 * flag or result that a callback fills and then runs the engine with Wait until that value is set.
 * The second class tests the achievement queue on its own. One subclass fails a set number of
 * submissions, and the Google Play submitter is checked for how it counts increments and completes
 * one-off achievements.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Parse;
using UnityEngine;
using Xunit;

public class OnlineTests : GameTest
{
    /// <summary>
    /// Runs the engine for at most 10 simulated seconds or until done() is true. It then asserts
    /// done() again, so a callback that never arrives fails the test instead of passing silently.
    /// </summary>
    void Wait(Func<bool> done) { Engine.RunUntil(done, 10f); Assert.True(done()); }

    /// <summary>
    /// Returns the new user's id. The nullable ok has three states: null means the callback has not
    /// arrived yet, and true or false is the result.
    /// </summary>
    string SignUp(string email, string pwd)
    {
        bool? ok = null; string id = null;
        SignInControl.currentSys.SignUp(email, pwd, (s, userId, e) => { ok = s; id = userId; });
        Wait(() => ok.HasValue);
        Assert.True(ok.Value);
        return id;
    }

    [Fact]
    public void SaverConnectsAtStartAndWithoutTheServiceTunesCountAsDone()
    {
        Assert.True(OnlineSaver.canSave);
        // The variable is set before Restart so that the restarted game starts without the
        // service. The finally block clears it, because environment variables belong to the whole
        // process and later tests would otherwise start offline too.
        Environment.SetEnvironmentVariable("PARSE_OFFLINE", "1");
        try
        {
            Restart();
            Assert.False(OnlineSaver.canSave);
            NewProfile("Off");
            // Each of the three units is marked complete directly with a score of 1000, which
            // bypasses playing them. Mission 2 must open anyway, even though nothing could be
            // synced.
            foreach (var unit in new[] { "P1", "R1", "V1" }) PlayerControl.UnitComplete(Assets.Get<Unit>(unit), 1000);
            Do("press CurriculumButton", "press MissionButton#2");
            Assert.Contains("MissionTitle: MIssION 2", Screen);
        }
        finally { Environment.SetEnvironmentVariable("PARSE_OFFLINE", null); }
    }

    [Fact]
    public void SavedObjectsComeBackFromEachSaver()
    {
        SignUp("kid@example.org", "secret1");
        var obj = new DBObject("Progress") { { "level", 3 }, { "notes", new List<string> { "A4" } } };
        bool saved = false; DBObject back = null;
        OnlineSaver.currentSaver.SaveObject(obj, (s, e) => saved = s);
        Wait(() => saved);
        OnlineSaver.currentSaver.QueryObject("Progress", (s, data, e) => back = data);
        Wait(() => back != null);
        Assert.Equal(3, back.GetInt("level"));
        Assert.Equal("A4", back.GetList("notes").Single());

        // The asserts below follow without Wait, so this test expects DummySaver to call back
        // before SaveObject and QueryObject return.
        var dummy = new GameObject("Dummy").AddComponent<DummySaver>();
        foreach (var online in new[] { true, false })
        {
            dummy.pretendToBeOnline = online;
            bool savedHere = false, found = false;
            dummy.SaveObject(obj, (s, e) => savedHere = s);
            // Counts as found only when the query succeeds and returns the level saved above.
            dummy.QueryObject("Progress", (s, data, e) => found = s && data["level"].Equals(3));
            Assert.Equal(online, savedHere);
            Assert.Equal(online, found);
        }
    }

    [Fact]
    public void SignUpSignInAndOut()
    {
        var id = SignUp("amy@example.org", "pw-123");
        var signIn = SignInControl.currentSys;
        Assert.True(signIn.IsSignedIn("amy@example.org"));
        Assert.NotNull(ParseUser.CurrentUser.ACL);
        // Signing out accepts a null callback.
        signIn.SignOut(null);
        Assert.False(signIn.IsSignedIn());

        string error = null; bool? ok = null;
        // A wrong password must report failure and leave no user signed in.
        signIn.SignIn("amy@example.org", "wrong", (s, u, e) => { ok = s; error = e; });
        Wait(() => ok.HasValue);
        Assert.False(ok.Value);
        Assert.False(signIn.IsSignedIn());
        ok = null; string signedId = null;
        signIn.SignIn("amy@example.org", "pw-123", (s, u, e) => { ok = s; signedId = u; });
        Wait(() => ok.HasValue);
        Assert.True(ok.Value);
        // Signing in again gives back the same user id that sign-up returned.
        Assert.Equal(id, signedId);
        Assert.True(signIn.IsSignedIn("amy@example.org"));
        signIn.ForgotPassword("amy@example.org");
        Assert.Contains("amy@example.org", ParseUser.passwordResetsSent);
    }

    [Fact]
    public void OnlineProfileFollowsProgressAndComesBackOnAFreshRoster()
    {
        NewProfile("Net");
        var id = SignUp("net@example.org", "pw-net");
        // Links the local profile to the account, so its later progress is uploaded.
        PlayerControl.SetCurPlayerOnline(id);
        PlayerControl.UnitComplete(Assets.Get<Unit>("P1"), 250);
        DBObject stored = null;
        // Gives the upload one simulated second to finish before the stored copy is queried.
        Engine.Run(1f);
        OnlineSaver.currentSaver.QueryObject("PlayerInfo", (s, data, e) => stored = data);
        Wait(() => stored != null);
        // The score is read through ToString and int.Parse, so the check does not depend on which
        // numeric type the stored dictionary holds.
        Assert.Equal(250, int.Parse(stored.GetDictionary("unitScores")["P1"].ToString()));

        var playerId = PlayerControl.GetLocalPlayers().Single().ID;
        // The local profile is deleted and the game restarted, so the roster is empty and the
        // profile loaded next can only come from the server.
        PlayerControl.DeleteLocalPlayer(playerId);
        Restart();
        Assert.Empty(PlayerControl.GetLocalPlayers());
        bool? loaded = null;
        PlayerControl.AddOnlinePlayer(s => loaded = s);
        Wait(() => loaded.HasValue);
        Assert.True(loaded.Value);
        Assert.Equal("Net", PlayerControl.playerName);
        Assert.True(PlayerControl.playerOnline);
        Assert.Equal(250, PlayerControl.GetUnitProgress(Assets.Get<Unit>("P1")));

        bool saved = false;
        // Overwrites the stored PlayerInfo with an object that holds only a name.
        OnlineSaver.currentSaver.SaveObject(new DBObject("PlayerInfo") { { "name", "Net" } }, (s, e) => saved = s);
        Wait(() => saved);
        loaded = null;
        PlayerControl.AddOnlinePlayer(s => loaded = s);
        Wait(() => loaded.HasValue);
        Assert.False(loaded.Value); // a stored profile that can't be read is not found
    }

    [Fact]
    public void StarsAndScoresReachAchievementsAndAnalytics()
    {
        // These collections are cleared first so the Contains, count and Last() checks below see
        // only this test's events.
        ParseAnalytics.events.Clear(); GA.API.Design.events.Clear(); Social.achievementProgress.Clear();
        GooglePlayGames.PlayGamesPlatform.Instance.achievementSteps.Clear();
        NewProfile("Ach");
        // A score of 100000 is enough to earn a star, which must log a StarEarned event carrying
        // the profile name.
        PlayerControl.UnitComplete(Assets.Get<Unit>("P1"), 100000);
        Assert.Contains(ParseAnalytics.events, e => e.Key == "StarEarned" && e.Value["username"] == "Ach");
        // Six seconds covers a submission batch; the queue test below sends nothing after one
        // second and sends the item after five more.
        Engine.Run(6f);
        Assert.Contains("ach_StarsEarned", Social.achievementProgress.Keys);
        Assert.Equal(1, GooglePlayGames.PlayGamesPlatform.Instance.achievementSteps["ach_StarEarned"]);
        Do("press GamesButton", "press EndlessPitch", "wait 2");
        // Sending the game to the background must record a session time above zero, and coming
        // back to the foreground must record a new session start as the latest event.
        GameHost.Execute("background");
        Assert.Contains(GA.API.Design.events, e => e.Key.EndsWith(":Sessions:Time") && e.Value > 0);
        GameHost.Execute("foreground");
        Assert.EndsWith(":Sessions:Start", GA.API.Design.events.Last().Key);
    }
}

public class AchievementQueueTests : GameTest
{
    /// <summary>
    /// Reports a failure for the first failuresLeft submissions. With failuresLeft = 1, the first
    /// call tests 1 &lt;= 0 (false) and fails, leaving 0; the second tests 0 &lt;= 0 and succeeds.
    /// </summary>
    class FlakySubmitter : AchievementSubmitter
    {
        public readonly List<string> sent = new List<string>();
        public int failuresLeft;
        /// <summary>
        /// Clears authenticating at once, so the queue is not held up waiting for a service.
        /// </summary>
        protected override void Authenticate() { authenticating = false; }
        /// <summary>
        /// Only marks the id for submission, so the test exercises the queue rather than any
        /// counting.
        /// </summary>
        public override void IncrementAchievement(string id, int at) { MarkAchievementForSubmission(id); }
        public override void SubmitStatAchievement(string id, float value, float at) { }
        protected override void SubmitAchievement(string id, Action<bool> didSubmit)
        {
            bool ok = failuresLeft-- <= 0;
            if (ok) sent.Add(id);
            didSubmit(ok);
        }
    }

    [Fact]
    public void FailedSubmissionsAreQueuedAgainForTheNextBatch()
    {
        var submitter = new GameObject("Flaky").AddComponent<FlakySubmitter>();
        submitter.failuresLeft = 1;
        // The same id is marked twice, and the failed first attempt is retried in a later batch.
        // The expected result is a single "a", so duplicate marks lead to one send.
        submitter.IncrementAchievement("a", 2);
        submitter.IncrementAchievement("a", 2);
        Engine.Run(1f);
        Assert.Empty(submitter.sent);
        Engine.Run(5f);
        Assert.Equal(new[] { "a" }, submitter.sent);
    }

    [Fact]
    public void GooglePlaySubmitterAddsUpIncrementsAndCompletesOneOffs()
    {
        GooglePlayGames.PlayGamesPlatform.Instance.achievementSteps.Clear(); Social.achievementProgress.Clear();
        var submitter = new GameObject("Play").AddComponent<GooglePlayAchievementSubmitter>();
        // Two increments of "many" give 2 steps, so each call adds one step. A one-off with a
        // target of 1 is reported at 100 percent. A stat of 40 against 50 reports no progress.
        submitter.IncrementAchievement("many", 10);
        submitter.IncrementAchievement("many", 10);
        submitter.IncrementAchievement("once", 1);
        submitter.SubmitStatAchievement("score", 40, 50);
        Engine.Run(1f);
        Assert.Equal(2, GooglePlayGames.PlayGamesPlatform.Instance.achievementSteps["many"]);
        Assert.Equal(100.0, Social.achievementProgress["once"]);
        Assert.DoesNotContain("score", Social.achievementProgress.Keys);
    }
}
