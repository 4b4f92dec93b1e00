/// <summary>
/// Severity of a message logged through DebugManager (and Log). DebugManager.LogLevel is the lowest
/// severity that is written; the values are ordered from the most verbose to the most severe.
/// </summary>
public enum LogLevel
{
	Diagnostic = 0,
	Debug = 1,
	Warning = 2,
	Error = 3,
	Exception = 4,

	// Upper-case spellings used by older code: the same levels.
	ERROR = Error,
	EXCEPTION = Exception,
}
