using System;
using System.IO;
using UnityEngine;

/// <summary>
/// While enabled, appends every message the engine logs (with its type and time) to a log file in
/// Application.persistentDataPath, so that a session's log can be read after the fact.
/// </summary>
public static class FileLogger
{
	#region Constants
	private const string FILE_NAME = "Log.txt";
	#endregion

	#region Members
	private static bool s_is_enabled;
	#endregion

	#region Properties
	public static bool IsEnabled
	{
		get { return s_is_enabled; }
		set
		{
			if (s_is_enabled == value)
			{
				return;
			}

			s_is_enabled = value;
			if (value)
			{
				Application.logMessageReceived += on_log_message_received;
				write_line("--- File logging started " + DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + " ---");
			}
			else
			{
				Application.logMessageReceived -= on_log_message_received;
				write_line("--- File logging stopped " + DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + " ---");
			}
		}
	}

	public static string FilePath { get { return Path.Combine(Application.persistentDataPath, FILE_NAME); } }
	#endregion

	#region Private
	private static void on_log_message_received(string condition, string stack_trace, LogType log_type)
	{
		string line = string.Format("{0:0.000} [{1}] {2}", Time.realtimeSinceStartup, log_type, condition);
		if (log_type == LogType.Exception && !string.IsNullOrEmpty(stack_trace))
		{
			line += Environment.NewLine + stack_trace;
		}

		write_line(line);
	}

	private static void write_line(string line)
	{
		try
		{
			Directory.CreateDirectory(Application.persistentDataPath);
			File.AppendAllText(FilePath, line + Environment.NewLine);
		}
		catch (IOException)
		{
			// The log file is only a convenience: a failed write must not disturb the game.
		}
		catch (UnauthorizedAccessException)
		{
		}
	}
	#endregion
}
