using System;
using System.Diagnostics;

using Debug = UnityEngine.Debug;

public static class DebugExtras
{
	public static bool debugBuild {
		get {
			bool value = false;
			#if DEBUG
			value = true;
			#endif
			return value;
		}
	}

	[Conditional("DEBUG")]
	public static void Assert(bool isTrue, string assertMsg = null)
	{
		if (!isTrue) {
			Debug.LogError("Assert failed " + assertMsg ?? string.Empty);
		}
	}

	[Conditional("DEBUG")]
	public static void Log(object toLog, UnityEngine.Object context = null)
	{
	}

	[Conditional("DEBUG")]
	public static void LogWarning(object toLog, UnityEngine.Object context = null)
	{
		UnityEngine.Debug.LogWarning(toLog + "\n-----------------------", context);
	}

	[Conditional("DEBUG")]
	public static void LogError(object toLog, UnityEngine.Object context = null)
	{
		UnityEngine.Debug.LogError(toLog + "\n-----------------------", context);
	}
}
