/// <summary>
/// The side a battle player plays: the local player (the human at this device) or the enemy.
/// </summary>
public enum BattlePlayerType
{
	Invalid = -1,

	Local = 0,
	LocalHuman = Local,

	Enemy = 1,
}
