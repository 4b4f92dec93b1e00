using System.Collections.Generic;
using System.Collections.ObjectModel;
using UnityEngine;

/// <summary>
/// Collects the warnings, errors, exceptions and failed assertions that are logged while the game runs (everything
/// UnityEngine.Debug reports except plain logs). ErrorsViewed is the history of all of them (the newest MAX_ERRORS);
/// the ones not dismissed yet form a stack: peek() gives the newest, dismiss() removes it.
/// </summary>
public static class ErrorManager
{
	#region Nested Types
	public class Error
	{
		public Error(LogType log_type, string message, bool is_dev_log, bool is_whitelisted)
		{
			LogType = log_type;
			Message = message;
			IsDevLog = is_dev_log;
			IsWhitelisted = is_whitelisted;
		}

		public LogType LogType { get; private set; }
		public string Message { get; private set; }

		/// <summary>
		/// Logged by the game's own logging (DebugManager / Log) rather than by the engine or a plain Debug call.
		/// </summary>
		public bool IsDevLog { get; private set; }

		/// <summary>
		/// Expected: logged while the in-game unit tests were running their test code (tests provoke errors on purpose).
		/// </summary>
		public bool IsWhitelisted { get; private set; }
	}
	#endregion

	#region Constants
	private const int MAX_ERRORS = 100;
	#endregion

	#region Members
	private static readonly List<Error> s_errors = new List<Error>(MAX_ERRORS);
	private static readonly List<Error> s_pending = new List<Error>(MAX_ERRORS);
	private static readonly ReadOnlyCollection<Error> s_errors_read_only = s_errors.AsReadOnly();
	private static bool s_is_initialized;
	#endregion

	static ErrorManager()
	{
		initialize();
	}

	#region Properties
	/// <summary>
	/// Every error collected so far, oldest first.
	/// </summary>
	public static IList<Error> ErrorsViewed { get { return s_errors_read_only; } }

	/// <summary>
	/// Whether an error is waiting to be dismissed.
	/// </summary>
	public static bool HasErrors { get { return s_pending.Count > 0; } }

	/// <summary>
	/// While set, collected errors are marked as whitelisted (UnitTestManager sets it around the test code).
	/// </summary>
	public static bool IsWhitelisting { get; set; }
	#endregion

	#region Public
	/// <summary>
	/// Starts listening to the engine's log (once).
	/// </summary>
	public static void initialize()
	{
		if (s_is_initialized)
		{
			return;
		}

		s_is_initialized = true;
		Application.logMessageReceived += on_log_message_received;
	}

	/// <summary>
	/// The newest error that was not dismissed yet, or null.
	/// </summary>
	public static Error peek()
	{
		return s_pending.Count > 0 ? s_pending[s_pending.Count - 1] : null;
	}

	/// <summary>
	/// Dismisses the newest pending error, so that peek() gives the one before it.
	/// </summary>
	public static void dismiss()
	{
		if (s_pending.Count > 0)
		{
			s_pending.RemoveAt(s_pending.Count - 1);
		}
	}
	#endregion

	#region Private
	private static void on_log_message_received(string condition, string stack_trace, LogType log_type)
	{
		if (log_type == LogType.Log)
		{
			return;
		}

		string message = condition ?? string.Empty;
		if (log_type == LogType.Exception && !string.IsNullOrEmpty(stack_trace))
		{
			message += "\n" + stack_trace;
		}

		add(new Error(log_type, message, DebugManager.IsWritingDevLog, IsWhitelisting));
	}

	private static void add(Error error)
	{
		if (s_errors.Count >= MAX_ERRORS)
		{
			s_pending.Remove(s_errors[0]);
			s_errors.RemoveAt(0);
		}

		s_errors.Add(error);
		s_pending.Add(error);
	}
	#endregion
}
