using UnityEngine;
using Parse;
using UnityEngine.Cloud.Analytics;

public class UnityAnalyticsIntegration : MonoBehaviour
{
	// Use this for initialization
	void Start ()
	{
		// Starts the Unity Analytics SDK with the project ID string given here.
		UnityAnalytics.StartSDK ("YOUR_UNITY_ANALYTICS_PROJECT_ID");
	}
}
