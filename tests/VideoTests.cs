/*
 * Plays video units through the menus and the host's web view, and the host's close command ends
 * playback and marks the video watched. Each test uses a fresh profile, and the last one restarts
 * the game to check that the watched mark is saved.
 */
using System.Linq;
using UnityEngine;
using Xunit;

public class VideoTests : GameTest
{
    [Fact]
    public void VideoScreenPlaysOneVideoAtATimeAndTicksItWhenClosed()
    {
        NewProfile("Vi");
        Do("press VideoButton");
        Assert.Contains("Title: HOLDING THE BOW", Screen);
        Assert.DoesNotContain("<Watched>", Screen);
        Do("press ListButton", "press ListButton#2");
        // Only one web view may exist at a time.
        Assert.Single(Object.FindObjectsOfType<UniWebView>());
        Assert.Contains("[web view] //player.vimeo.com/video/100000001/", Screen);
        GameHost.Execute("close");
        Assert.Empty(Object.FindObjectsOfType<UniWebView>());
        // Exactly one line must be the Watched tick, for the video just closed.
        Assert.Single(Screen.Split('\n'), l => l.Trim() == "<Watched>");
        Do("press ListButton#2");
        Assert.Contains("[web view] //player.vimeo.com/video/100000002/", Screen);
    }

    [Fact]
    public void MissionVideoEndsInAQuizWhoseScoreGivesStars()
    {
        NewProfile("Qu");
        Do("press CurriculumButton", "press MissionButton", "press Holding the bow");
        // Closing a mission video leads straight into its quiz.
        GameHost.Execute("close");
        Assert.Contains("Question: Which hand holds the bow?", Screen);
        Assert.Equal(3, Object.FindObjectsOfType<QuizAnswer>().Length);
        Do("press Right");
        Assert.Contains("Result: Well Done!", Screen);
        Assert.Contains("<RightMark>", Screen);
        Do("press QuizOK", "press In the air");
        Assert.Contains("Result: Sorry, Not Quite Right", Screen);
        Assert.Contains("<WrongMark>", Screen);
        Do("press QuizOK");
        Assert.DoesNotContain("Question:", Screen);
        // One right answer out of two is saved as progress 1 and gives two stars.
        Assert.Equal(1, PlayerControl.GetUnitProgress(Assets.Get<VideoUnit>("V1")));
        Assert.Contains("EarnedStars: 2", Screen);
        Assert.True(PlayerControl.HasVideoBeenWatched(Assets.Get<VideoUnit>("V1")));
        Assert.Contains(Object.FindObjectsOfType<UnitButton>(), b => b.titleLabel.text == "HOLDING THE BOW" && b.tick.enabled);
    }

    [Fact]
    public void QuizScoreGivesOneStarMoreThanItsRightAnswersUpToTheMaximum()
    {
        var video = Assets.Get<VideoUnit>("V1");
        // Stars are right answers plus one, capped at 3: 0 gives 1, 1 gives 2, 2 gives 3 and 5
        // gives 3.
        Assert.Equal(new[] { 1, 2, 3, 3 }, new[] { 0, 1, 2, 5 }.Select(video.GetStarsEarned));
    }

    [Fact]
    public void WatchedVideosAreSavedWithTheProfile()
    {
        NewProfile("Wa");
        PlayerControl.MarkVideoAsWatched(Assets.Get<VideoUnit>("V2"));
        // Restart drops the in-memory state, so the checks below read the profile as it was saved.
        Restart();
        Do("press ProfileSlot", "press Continue");
        Assert.True(PlayerControl.HasVideoBeenWatched(Assets.Get<VideoUnit>("V2")));
        Assert.False(PlayerControl.HasVideoBeenWatched(Assets.Get<VideoUnit>("V1")));
    }
}
