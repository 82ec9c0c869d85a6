/*
 * Stores and loads game data as fields on the logged-in Parse user object, and sends analytics
 * events. Every Parse Task is passed to WaitForTaskCompleteInFrame, which polls it from a
 * coroutine on the saver instance, so result callbacks run inside Unity's frame loop. Saving
 * fetches the user first if needed and then sets the key. Querying always fetches the user fresh,
 * so it sees data saved elsewhere.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;

using Parse;
using System.Threading.Tasks;

/// <summary>
/// Saving and retrieval of data to and from parse cloud
/// </summary>
public class ParseSaver : OnlineSaver
{
	public bool userPublicRead = false;

	public Dictionary<string, ParseObject> currentObjects;

	/// <summary>
	/// Establishs the connection.
	/// </summary>
	protected override void DoEstablishConnection(OnlineSaveAction onEstablishedCallback)
	{
		ParseAnalytics.TrackAppOpenedAsync();

		DebugExtras.Log("Connecting to parse...");

		// Fetching the config serves as the connection check; any inner exceptions are joined into
		// the error message passed to the callback.
		Task<ParseConfig> configTask = ParseConfig.GetAsync();
		WaitForTaskCompleteInFrame(configTask, () =>
		{
			if (configTask.IsFaulted)
			{
				string errorMsg = string.Empty;
				foreach (Exception e in configTask.Exception.InnerExceptions)
				{
					DebugExtras.LogWarning("Error connecting to parse");
					errorMsg = errorMsg + e.ToString() + '\n';
				}

				if (onEstablishedCallback != null)
					onEstablishedCallback(false, errorMsg);
			}
			else
			{
				DebugExtras.Log("Parse connected");

				if (onEstablishedCallback != null)
					onEstablishedCallback(true, string.Empty);
			}
		});
	}

	public void SaveObjectToParse(string key, DBObject data, OnlineSaveAction callback)
	{
		if (ParseUser.CurrentUser == null)
		{
			DebugExtras.LogWarning("Tried to save but no current logged in user");
			if (callback != null)
				callback(false, "Tried to save but no current logged in user");
			return;
		}

		//Get latest user object
		Task<ParseUser> userFetch = ParseUser.CurrentUser.FetchIfNeededAsync();
		WaitForTaskCompleteInFrame(userFetch, () =>
		{
			if (userFetch.IsFaulted || userFetch.IsCanceled)
			{
				DebugExtras.LogWarning("Couldn't get latest user data, not saving");
				if (callback != null)
					callback(false, "Couldn't get latest user data");
				return;
			}

			//Update object
			if (!ParseUser.CurrentUser.ContainsKey(key))
				ParseUser.CurrentUser.Add(key, data);
			else
				ParseUser.CurrentUser[key] = data;

			//Save object
			Task saveTask = ParseUser.CurrentUser.SaveAsync();
			WaitForTaskCompleteInFrame(saveTask, () =>
			{
				if (saveTask.IsCanceled || saveTask.IsFaulted)
				{
					DebugExtras.LogWarning("Couldn't update key:" + key);
					if (callback != null)
						callback(false, "Couldn't save parse data");
				}
				else
				{
					DebugExtras.Log("saved " + key);
					if (callback != null)
						callback(true, string.Empty);
				}
			});

		}
		);
	}

	public void QueryObjectFromParse<T>(string key, Action<bool, T, string> callback)
	{
		if (ParseUser.CurrentUser == null)
		{
			DebugExtras.LogWarning("Tried to query but no current logged in user");
			if (callback != null)
				callback(false, default(T), "Tried to query but no current logged in user");
			return;
		}

		//Get latest user object
		Task<ParseUser> userFetch = ParseUser.CurrentUser.FetchAsync();
		WaitForTaskCompleteInFrame(userFetch, () =>
		{
			DebugExtras.Log("Fetched updated player ");

			if (userFetch.IsFaulted || userFetch.IsCanceled)
			{
				DebugExtras.LogWarning("Couldn't get latest user data, not saving");
				if (callback != null)
					callback(false, default(T), "Couldn't get latest user data");
				return;
			}

			// A key that holds null still counts as success, with null data. A missing key is
			// reported as failure with "Key not found".
			if (ParseUser.CurrentUser.ContainsKey(key))
			{
				T data = ParseUser.CurrentUser.Get<T>(key);

				if (data == null)
				{
					DebugExtras.Log("Fetched obj but data at " + key + " is null");
				}

				//If not null, or if it is, always allow people to get null data
				if (callback != null)
					callback(true, data, string.Empty);

			}
			else if (callback != null)
				callback(false, default(T), "Key not found");
		});
	}

	#region overrides

	public override void SaveObject(DBObject objToSave, OnlineSaveAction callback)
	{
		SaveObjectToParse(objToSave.id, objToSave, callback);
	}
	public override void QueryObject(string key, OnlineDataAction callback)
	{
		// Unlike the generic query, this wrapper reports null data as failure, because a DBObject
		// is built only from a non-null dictionary.
		QueryObjectFromParse<Dictionary<string, object>>(key,
			(success, data, error) =>
			{
				if (success && data != null)
					callback(true, new DBObject(key, data), error);
				else
					callback(false, null, error);
			});
	}

	#endregion

	#region utils

	static void WaitForTaskCompleteInFrame(Task task, Action onComplete)
	{
		// Assumes the shared instance is a ParseSaver; the coroutine runs on that object, so the
		// callback stops if the object is destroyed.
		instance.StartCoroutine(((ParseSaver)instance)._WaitForTaskCompleteInFrame(task, onComplete));
	}

	IEnumerator _WaitForTaskCompleteInFrame(Task task, Action onComplete)
	{
		// Checks once per frame; the callback reads IsFaulted and IsCanceled itself.
		while(!task.IsCompleted)
			yield return 0;

		if (onComplete != null)
			onComplete();

	}

	#endregion

	/// <summary>
	/// Sends analytics to parse about user events. Add to parse dashboard to see what they track
	/// </summary>
	/// <param name="analyticID">Analyty ID.</param>
	/// <param name="info">Info.</param>
	public static void SendAnalytics(string analyticID, Dictionary<string, string>info)
	{
		//Add parse information 
		if (PlayerControl.playerLoaded)
		{
			// TryAdd leaves keys the caller already set unchanged. The caller's info dictionary is
			// changed in place before the event is sent without waiting.
			info.TryAdd("username", PlayerControl.playerName);
			if (PlayerControl.playerOnline && ParseUser.CurrentUser != null)
			{
				info.TryAdd("parseID", ParseUser.CurrentUser.ObjectId);
			}
		}

		ParseAnalytics.TrackEventAsync(analyticID,info);
	}


}
