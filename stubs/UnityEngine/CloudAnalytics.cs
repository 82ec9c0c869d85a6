// Stand-in for Unity Analytics' SDK start: the project id is printed.
namespace UnityEngine.Cloud.Analytics
{
    public static class UnityAnalytics
    {
        public static void StartSDK(string appId)
        {
            Debug.Log("Unity Analytics started for " + appId);
        }
    }
}
