// Stand-in for the Parse SDK's ParseAnalytics: each event sent is recorded and printed.
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using UnityEngine;

namespace Parse
{
    public static class ParseAnalytics
    {
        public static readonly List<KeyValuePair<string, IDictionary<string, string>>> events = new List<KeyValuePair<string, IDictionary<string, string>>>();

        public static Task TrackAppOpenedAsync()
        {
            return TrackEventAsync("AppOpened", null);
        }

        public static Task TrackEventAsync(string name, IDictionary<string, string> dimensions)
        {
            return ParseStore.Run(store =>
            {
                events.Add(new KeyValuePair<string, IDictionary<string, string>>(name, dimensions == null ? null : new Dictionary<string, string>(dimensions)));
                // Nothing reaches a server here, unlike the SDK, which posts the event to Parse.
                Debug.Log("Parse analytics: " + name + (dimensions == null ? "" : " " + string.Join(", ", dimensions.Select(d => d.Key + "=" + d.Value))));
                return true;
            });
        }
    }
}
