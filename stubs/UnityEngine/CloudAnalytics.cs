// Stand-in for Unity Analytics' SDK start: the project id is recorded and printed.
namespace UnityEngine.Cloud.Analytics
{
    public static class UnityAnalytics
    {
        public static string projectId { get; private set; }

        public static void StartSDK(string appId)
        {
            projectId = appId;
            Debug.Log("Unity Analytics started for " + appId);
        }
    }
}
