using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The game's logging hub. Messages carry a LogLevel and optionally the id of the system that logs them
/// ("ActionQueue", "GameMetrics", "SocketIO", ...). A message is written (through UnityEngine.Debug) when its level
/// is at least LogLevel and its system is enabled; errors and exceptions are written even for disabled systems.
/// Every written message is then announced through OnLogEvent.
/// </summary>
public static class DebugManager
{
	#region Events
	/// <summary>
	/// Raised after a message was written, with its level and text.
	/// </summary>
	public static event Action<LogLevel, string> OnLogEvent;
	#endregion

	#region Properties
	/// <summary>
	/// The lowest level that is written.
	/// </summary>
	public static LogLevel LogLevel { get; set; } = LogLevel.Debug;

	/// <summary>
	/// True while a message of ours is being handed to UnityEngine.Debug (ErrorManager marks those as developer logs).
	/// </summary>
	public static bool IsWritingDevLog { get; private set; }
	#endregion

	#region Members
	private static readonly HashSet<string> s_disabled_systems = new HashSet<string>(StringComparer.Ordinal);
	#endregion

	static DebugManager()
	{
		// Errors that our own logging produces must reach the ErrorManager before anybody else hears of them.
		ErrorManager.initialize();
	}

	#region Systems
	public static bool is_system_enabled(string system_id)
	{
		return string.IsNullOrEmpty(system_id) || !s_disabled_systems.Contains(system_id);
	}

	public static void enable_system_logging(string system_id)
	{
		if (string.IsNullOrEmpty(system_id))
		{
			return;
		}

		s_disabled_systems.Remove(system_id);
	}

	public static void disable_system_logging(string system_id)
	{
		if (string.IsNullOrEmpty(system_id))
		{
			return;
		}

		s_disabled_systems.Add(system_id);
	}
	#endregion

	#region Logging
	/// <summary>
	/// Logs a message of the given level for the given system (null or empty: no system).
	/// Returns whether the message was written.
	/// </summary>
	public static bool log(LogLevel level, string system_id, string message)
	{
		if (level < LogLevel)
		{
			return false;
		}

		if (!is_system_enabled(system_id) && level < LogLevel.Error)
		{
			return false;
		}

		string text = string.IsNullOrEmpty(system_id) ? (message ?? string.Empty) : "[" + system_id + "] " + message;

		IsWritingDevLog = true;
		try
		{
			switch (level)
			{
				case LogLevel.Diagnostic:
				case LogLevel.Debug:
					Debug.Log(text);
					break;
				case LogLevel.Warning:
					Debug.LogWarning(text);
					break;
				default:
					Debug.LogError(text);
					break;
			}
		}
		finally
		{
			IsWritingDevLog = false;
		}

		if (OnLogEvent != null)
		{
			OnLogEvent(level, text);
		}

		return true;
	}
	#endregion
}
