using UnityEngine;

/// <summary>
/// The hidden scene object through which the engine's application callbacks reach the SessionManager.
/// </summary>
public class SessionManagerListener : MonoBehaviour
{
	#region Unity Methods
	private void OnApplicationPause(bool paused)
	{
		SessionManager.application_pause(paused);
	}

	private void OnApplicationQuit()
	{
		SessionManager.application_quit();
	}
	#endregion
}
