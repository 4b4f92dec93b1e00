using UnityEngine;

/// <summary>
/// Calls to UnityEngine.Debug that only development builds make: the calls are compiled away where DEBUG is not defined.
/// </summary>
public static class UnityDebugWrapper
{
	[System.Diagnostics.Conditional("DEBUG")]
	public static void LogWarning(object message)
	{
		Debug.LogWarning(message);
	}
}
