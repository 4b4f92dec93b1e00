/// <summary>
/// The platform the game runs on (see Platforms.platform).
/// </summary>
public enum Platform
{
	Standalone = 0,
	Android = 1,
	iOS = 2
}
