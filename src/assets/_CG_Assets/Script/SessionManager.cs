using System;
using UnityEngine;

/// <summary>
/// Turns the engine's application callbacks into the game's session events: the application going to the background
/// (OnApplicationPauseEvent), coming back (OnApplicationResumeEvent) and quitting (OnApplicationQuitEvent).
/// The flag of the pause and resume events tells whether the return starts a new session: it does after a pause of
/// NEW_SESSION_PAUSE_SECONDS or more (a pause itself never starts one, so its flag is false).
/// The callbacks reach it through a hidden SessionManagerListener, made when the first listener subscribes and kept for
/// the application's life.
/// </summary>
public static class SessionManager
{
	#region Constants
	/// <summary>A pause at least this long (in seconds) makes the return a new session.</summary>
	public const float NEW_SESSION_PAUSE_SECONDS = 1800f;
	#endregion

	#region Fields
	private static Action<bool> s_on_application_pause;
	private static Action<bool> s_on_application_resume;
	private static Action s_on_application_quit;
	private static SessionManagerListener s_listener;
	private static float? s_pause_time;
	#endregion

	#region Events
	public static event Action<bool> OnApplicationPauseEvent
	{
		add { ensure_listener(); s_on_application_pause += value; }
		remove { s_on_application_pause -= value; }
	}

	public static event Action<bool> OnApplicationResumeEvent
	{
		add { ensure_listener(); s_on_application_resume += value; }
		remove { s_on_application_resume -= value; }
	}

	public static event Action OnApplicationQuitEvent
	{
		add { ensure_listener(); s_on_application_quit += value; }
		remove { s_on_application_quit -= value; }
	}
	#endregion

	#region Internal
	/// <summary>The engine's OnApplicationPause: true when the application goes to the background, false when it comes back.</summary>
	internal static void application_pause(bool paused)
	{
		float now = Time.realtimeSinceStartup;
		if (paused)
		{
			if (s_pause_time.HasValue)
			{
				return;
			}
			s_pause_time = now;
			if (s_on_application_pause != null)
			{
				s_on_application_pause(false);
			}
			return;
		}

		if (!s_pause_time.HasValue)
		{
			return;
		}
		bool is_new_session = now - s_pause_time.Value >= NEW_SESSION_PAUSE_SECONDS;
		s_pause_time = null;
		if (s_on_application_resume != null)
		{
			s_on_application_resume(is_new_session);
		}
	}

	/// <summary>The engine's OnApplicationQuit.</summary>
	internal static void application_quit()
	{
		if (s_on_application_quit != null)
		{
			s_on_application_quit();
		}
	}
	#endregion

	#region Private
	private static void ensure_listener()
	{
		if (s_listener != null)
		{
			return;
		}
		if (!ReferenceEquals(s_listener, null))
		{
			// The listener lives as long as the application: gone, it went with the program's previous run, and so did
			// the listeners of that run.
			s_on_application_pause = null;
			s_on_application_resume = null;
			s_on_application_quit = null;
			s_pause_time = null;
		}
		GameObject listener_object = new GameObject(typeof(SessionManagerListener).Name);
		UnityEngine.Object.DontDestroyOnLoad(listener_object);
		s_listener = listener_object.AddComponent<SessionManagerListener>();
	}
	#endregion
}
