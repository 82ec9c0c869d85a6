/*
 * Links named game events and stat values to achievement thresholds set in the inspector. Start
 * puts the arrays into static dictionaries keyed by eventName, keeps the object across scene loads
 * and adds a GooglePlayAchievementSubmitter. SubmitEvent sends an analytics event through the
 * subclass, then increments each linked achievement. SubmitStat passes the value and each
 * threshold to the submitter. Calls made before Start has run do nothing, because the dictionaries
 * are still null.
 */
using UnityEngine;
using System.Collections.Generic;

public abstract class StatTracker : StaticBehaviour<StatTracker>
{
	#region Event Stat Classes
	[System.Serializable]
	public class EventStat
	{
		public string eventName;
		public EventAchievementThresholdInfo[] achievements;

		[System.Serializable]
		public class EventAchievementThresholdInfo
		{
			public string achievementID;
			public string androidAchievementID;
			/// <summary>
			/// 1 completes the achievement on the first event; other values are counted in steps by
			/// GooglePlayAchievementSubmitter.
			/// </summary>
			public int atOccurances;
		}
	}
	#endregion

	#region Value Stat Classes
	[System.Serializable]
	public class ValueStat
	{
		public string eventName;
		public ValueAchievementThresholdInfo[] achievements;

		[System.Serializable]
		public class ValueAchievementThresholdInfo
		{
			public string achievementID;
			public string androidAchievementID;
			/// <summary>
			/// Met when the submitted value is greater than or equal to this.
			/// </summary>
			public float atStatValue;
		}
	}
	#endregion

	public EventStat[] _eventStats;
	public ValueStat[] _valueStats;

	/// <summary>
	/// Null until Start, which SubmitEvent and SubmitStat check for.
	/// </summary>
	static Dictionary<string, EventStat> eventStats;
	static Dictionary<string, ValueStat> valueStats;

	static AchievementSubmitter achievementSubmitter;

	protected override void Start()
	{
		base.Start();

		DebugExtras.Assert(StatTracker.instance == this);

		DontDestroyOnLoad(gameObject);

		eventStats = new Dictionary<string, EventStat>();
		foreach(EventStat eventStat in _eventStats)
		{
			// Dictionary.Add throws on a duplicate or null eventName, which stops Start partway
			// through.
			eventStats.Add(eventStat.eventName, eventStat);
		}

		valueStats = new Dictionary<string, ValueStat>();
		foreach(ValueStat valueStat in _valueStats)
		{
			valueStats.Add(valueStat.eventName, valueStat);
		}

		// The submitter's own Start, and so its sign-in, runs later than this line.
		achievementSubmitter = gameObject.AddComponent<GooglePlayAchievementSubmitter>();
	}

	protected abstract void SubmitAnalyticEvent(string eventName, IDictionary<string, object> eventData = null);

	public static void SubmitEvent(string eventName, IDictionary<string, object> eventData = null)
	{
		EventStat eventStat;
		// Only configured events reach analytics; an unknown name does nothing at all.
		if(eventStats != null && eventStats.TryGetValue(eventName, out eventStat))
		{
			instance.SubmitAnalyticEvent(eventName, eventData);
			
			foreach(EventStat.EventAchievementThresholdInfo achievementInfo in eventStat.achievements)
			{
				string androidId = achievementInfo.androidAchievementID;

				// Only the android ID is passed on; achievementID is not read.
				achievementSubmitter.IncrementAchievement(androidId, achievementInfo.atOccurances);
			}
		}
	}

	public static void SubmitStat(string eventName, float statValue)
	{
		ValueStat valueStat;
		if(valueStats != null && valueStats.TryGetValue(eventName, out valueStat))
		{
			foreach(ValueStat.ValueAchievementThresholdInfo achievementInfo in valueStat.achievements)
			{
				string androidId = achievementInfo.androidAchievementID;

				// Sent on every call; the Google Play submitter reports each stat achievement only
				// once while it is still pending or completed.
				achievementSubmitter.SubmitStatAchievement(androidId, statValue, achievementInfo.atStatValue);
			}
		}
	}
}
