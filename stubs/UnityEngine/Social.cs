// Stand-in for Unity's Social API: the local user always authenticates, and reported achievement
// progress is recorded in memory, printed and answered as accepted.
using System;
using System.Collections.Generic;
using UnityEngine.SocialPlatforms;

namespace UnityEngine.SocialPlatforms
{
    public interface IAchievement
    {
    }

    public interface ILocalUser
    {
        void Authenticate(Action<bool> callback);
    }
}

namespace UnityEngine
{
    public static class Social
    {
        public static readonly Dictionary<string, double> achievementProgress = new Dictionary<string, double>();

        public static ILocalUser localUser { get; } = new LocalUser();

        public static void ReportProgress(string achievementID, double progress, Action<bool> callback)
        {
            achievementProgress[achievementID] = progress;
            Debug.Log("Achievement " + achievementID + " progress " + progress + "%");
            if (callback != null)
                callback(true);
        }

        class LocalUser : ILocalUser
        {
            public void Authenticate(Action<bool> callback)
            {
                Debug.Log("Local user authenticated");
                callback(true);
            }
        }
    }
}
