// Stand-in for Google Play Games' PlayGamesPlatform: achievement increments are added up in memory,
// printed, and answered as accepted.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace GooglePlayGames
{
    public class PlayGamesPlatform
    {
        public static bool DebugLogEnabled { get; set; }

        public static PlayGamesPlatform Instance { get; } = new PlayGamesPlatform();

        public readonly Dictionary<string, int> achievementSteps = new Dictionary<string, int>();

        public static void Activate()
        {
            // Only logs; the real Activate makes PlayGamesPlatform the active Social platform.
            Debug.Log("Play Games platform activated");
        }

        public void IncrementAchievement(string achievementID, int steps, Action<bool> callback)
        {
            achievementSteps.TryGetValue(achievementID, out int total);
            achievementSteps[achievementID] = total + steps;
            Debug.Log("Play Games achievement " + achievementID + " incremented by " + steps + " to " + (total + steps));
            if (callback != null)
                callback(true);
        }
    }
}
