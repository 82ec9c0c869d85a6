using System.Collections.Generic;

/// <summary>
/// The stat tracker in use: each configured event also goes to the game's analytics through
/// ParseSaver, with its data as text.
/// </summary>
public class ParseStatTracker : StatTracker
{
	protected override void SubmitAnalyticEvent(string eventName, IDictionary<string, object> eventData = null)
	{
		var info = new Dictionary<string, string>();
		if (eventData != null)
		{
			foreach (var pair in eventData) info[pair.Key] = pair.Value == null ? null : pair.Value.ToString();
		}
		ParseSaver.SendAnalytics(eventName, info);
	}
}
