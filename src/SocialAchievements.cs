/*
 * An AchievementSubmitter that treats authentication as done at once and ignores increments and
 * stats, so nothing is queued. SubmitAchievement reports success for any ID without calling a
 * service.
 */
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.SocialPlatforms;

public class SocialAchievements : AchievementSubmitter
{
	Dictionary<string, IAchievement> curAchievements = new Dictionary<string, IAchievement>();

	protected override void Authenticate()
	{
		// Clearing the flag at once lets base-class batches run without waiting.
		authenticating = false;
	}

	public override void IncrementAchievement(string achievementID, int achievementAtOccurances)
	{
	}

	public override void SubmitStatAchievement(string achievementID, float statValue, float achievementAtStat)
	{
	}

	protected override void SubmitAchievement(string achievementID, System.Action<bool> didSubmit)
	{
		// Success means the base class never puts an ID back in the queue.
		if(didSubmit != null) didSubmit(true);
	}
}
