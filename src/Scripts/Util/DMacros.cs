/// <summary>
/// Names of the build's scripting define symbols, for [Conditional] attributes.
/// </summary>
public static class DMacros
{
	public const string DEBUG = "DEBUG";
	public const string UNITY_EDITOR = "UNITY_EDITOR";
}
