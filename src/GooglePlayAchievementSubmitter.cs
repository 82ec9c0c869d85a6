/*
 * Google Play version of the achievement submitter. It turns on the Play Games platform and signs
 * in the local social user. It keeps pending step counts per ID in a dictionary and one-shot or
 * stat achievements in a list. When the base class sends an ID, SubmitAchievement picks a step
 * increment or a full 100% report by checking which collection holds the ID. An entry is removed
 * only on success, so a failed ID is retried later with whatever has built up.
 */
using UnityEngine;
using System.Collections.Generic;

public class GooglePlayAchievementSubmitter : AchievementSubmitter
{
	Dictionary<string, int> achievementsToIncrement = new Dictionary<string, int>();
	List<string> statAchievementsCompleted = new List<string>();

	protected override void Authenticate()
	{
		authenticating = true;

		GooglePlayGames.PlayGamesPlatform.DebugLogEnabled = true;
		GooglePlayGames.PlayGamesPlatform.Activate();

		Social.localUser.Authenticate(didAuthenticate => {
			if(!didAuthenticate)
			{
				DebugExtras.LogWarning("Failed to authenticate social user");
			}
			else
			{
				DebugExtras.Log("Authenticated local user");
			}

			// Cleared whatever the result, so the base class starts sending batches even after a
			// failed sign-in.
			authenticating = false;
		});
	}

	public override void IncrementAchievement(string achievementID, int achievementAtOccurances)
	{
		// A threshold of 1 means one event completes the achievement, so it is reported as 100%
		// progress and is not counted in steps.
		if(achievementAtOccurances == 1)
		{
			statAchievementsCompleted.AddUnique(achievementID);
		}
		else if(!achievementsToIncrement.TryAdd(achievementID, 1))
		{
			// Reached only when TryAdd found the ID already pending; a new ID starts at 1. Three
			// events before a flush send one increment of 3.
			achievementsToIncrement[achievementID]++;
		}

		MarkAchievementForSubmission(achievementID);
	}

	public override void SubmitStatAchievement(string achievementID, float statValue, float achievementAtStat)
	{
		// The threshold is inclusive: a stat of 50 against a threshold of 50 qualifies.
		if(statValue >= achievementAtStat)
		{
			// AddUnique return false if already added
			// Prevents multiple calls
			if(statAchievementsCompleted.AddUnique(achievementID))
			{
				// If a success later removes the ID from the list, the next qualifying stat adds
				// it and reports it again.
				MarkAchievementForSubmission(achievementID);
			}
		}
	}

	protected override void SubmitAchievement(string achievementID, System.Action<bool> didSubmit)
	{
		// Increments are checked first, so an ID held in both collections is sent as an increment.
		if(achievementsToIncrement.ContainsKey(achievementID))
		{
			GooglePlayGames.PlayGamesPlatform.Instance.IncrementAchievement(achievementID, achievementsToIncrement[achievementID], success => {
				// After a failure the count stays, and the retry sends it together with any steps
				// added in the meantime.
				if(success) achievementsToIncrement.Remove(achievementID);
				if(didSubmit != null) didSubmit(success);
			});
		}
		else if(statAchievementsCompleted.Contains(achievementID))
		{
			Social.ReportProgress(achievementID, 100.0f, success => {
				if(success) statAchievementsCompleted.Remove(achievementID);
				if(didSubmit != null) didSubmit(success);
			});
		}
		else
		{
			DebugExtras.LogError("Google play achievement (" + achievementID + ") marked for submission, but not found to increment or complete");
			// Reporting false makes the base class put the ID back in the queue.
			if(didSubmit != null) didSubmit(false);
		}
		
	}
}
