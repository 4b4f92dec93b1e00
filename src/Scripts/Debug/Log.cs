using System;

/// <summary>
/// Short-hand for logging through DebugManager: Log.debug/warning/error(format, args) format the message like
/// string.Format and log it at LogLevel.Debug, Warning or Error.
/// </summary>
public static class Log
{
	#region Logging
	public static void debug(string format, params object[] args)
	{
		DebugManager.log(LogLevel.Debug, null, format_message(format, args));
	}

	public static void warning(string format, params object[] args)
	{
		DebugManager.log(LogLevel.Warning, null, format_message(format, args));
	}

	public static void error(string format, params object[] args)
	{
		DebugManager.log(LogLevel.Error, null, format_message(format, args));
	}
	#endregion

	#region Private
	private static string format_message(string format, object[] args)
	{
		if (format == null)
		{
			return string.Empty;
		}

		if (args == null || args.Length == 0)
		{
			return format;
		}

		try
		{
			return string.Format(format, args);
		}
		catch (FormatException)
		{
			// A message whose braces are not placeholders: keep it and append the arguments.
			return format + " " + string.Join(", ", args);
		}
	}
	#endregion
}
