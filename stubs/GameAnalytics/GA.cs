// Stand-in for the GameAnalytics SDK's design events: each event is recorded and printed.
using System.Collections.Generic;
using UnityEngine;

public static class GA
{
    public static class API
    {
        public static class Design
        {
            public static readonly List<KeyValuePair<string, float?>> events = new List<KeyValuePair<string, float?>>();

            public static void NewEvent(string eventName)
            {
                Record(eventName, null);
            }

            public static void NewEvent(string eventName, float value)
            {
                Record(eventName, value);
            }

            static void Record(string eventName, float? value)
            {
                events.Add(new KeyValuePair<string, float?>(eventName, value));
                // Nothing is sent here, unlike the SDK, which submits design events to
                // GameAnalytics servers.
                Debug.Log("GameAnalytics design event: " + eventName + (value.HasValue ? " = " + value.Value : ""));
            }
        }
    }
}
