/// <summary>
/// How a tutorial battle runs: scripted (the server drives every step) or freeplay (the player plays freely and tutorial
/// events trigger on what happens). None until the battle's tutorial settings have been read.
/// </summary>
public enum BattleTutorialMode
{
	None = 0,
	Scripted = 1,
	Freeplay = 2,
}
