/*
 * Queues achievement IDs and sends them in batches, starting a batch at most once every five
 * seconds; subclasses handle authentication and the platform call. Start sets the authenticating
 * flag and calls Authenticate, and the subclass clears the flag when sign-in finishes. Update
 * starts a batch only when the queue is non-empty, no batch is still waiting on callbacks, and the
 * interval has passed. A failed submission puts its ID back in the queue for a later batch.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public abstract class AchievementSubmitter : BehaviourBase
{
	/// <summary>
	/// Each ID appears here at most once, because MarkAchievementForSubmission skips IDs already
	/// queued; subclasses keep any counts separately.
	/// </summary>
	private Queue<string> queuedAchievementsToSubmit = new Queue<string>();
	/// <summary>
	/// Minimum seconds between batch attempts, measured against Time.time.
	/// </summary>
	private const float TimePerAchievementSubmission = 5;
	/// <summary>
	/// No batch is sent while this is true.
	/// </summary>
	protected bool authenticating = false;
	/// <summary>
	/// True from the start of a batch until every callback of that batch has reported, so batches
	/// never overlap.
	/// </summary>
	protected bool submitting = false;

	private float nextAchievementSubmission = 0;
	
	protected override void Start()
	{
		base.Start();

		authenticating = true;
		Authenticate();
	}

	protected override void Update()
	{
		base.Update();

		if(queuedAchievementsToSubmit.Count > 0 && !submitting && Time.time > nextAchievementSubmission)
		{
			ProcessSubmissionQueue();
			// The timestamp moves forward even when ProcessSubmissionQueue skipped the batch for
			// pending authentication, so the next try comes five seconds later.
			nextAchievementSubmission = Time.time + TimePerAchievementSubmission;
		}
	}

	protected abstract void Authenticate();
	public abstract void IncrementAchievement(string achievementID, int achievementAtOccurances);
	public abstract void SubmitStatAchievement(string achievementID, float statValue, float achievementAtStat);

	protected void MarkAchievementForSubmission(string achievementID)
	{
		if(!queuedAchievementsToSubmit.Contains(achievementID))
		{
			queuedAchievementsToSubmit.Enqueue(achievementID);
		}
	}

	private void ProcessSubmissionQueue()
	{
		if(!authenticating)
		{
			submitting = true;

			// Counts outstanding callbacks; with three IDs it goes 3, 2, 1, 0, and submitting is
			// cleared only at 0.
			int toSubmit = queuedAchievementsToSubmit.Count;

			// The queue is copied and then emptied before any call, so IDs that fail and are
			// re-enqueued go into the empty queue for the next batch and are not looped over again
			// now.
			List<string> idsToSubmit = new List<string>(queuedAchievementsToSubmit);
			queuedAchievementsToSubmit.Clear();

			foreach(string achievementToSubmitID in idsToSubmit)
			{
				SubmitAchievement(achievementToSubmitID, didSubmit => {
					if(didSubmit)
					{
						DebugExtras.Log("Progress on achievement " + achievementToSubmitID + " reported");
					}
					else
					{
						queuedAchievementsToSubmit.Enqueue(achievementToSubmitID);
					}

					toSubmit--;
					if(toSubmit == 0)
					{
						submitting = false;
					}
				});
			}
		}
	}

	protected abstract void SubmitAchievement(string achievementID, System.Action<bool> didSubmit);
}
