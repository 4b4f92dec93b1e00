/// <summary>
/// How a board tile is highlighted: not at all, as a tile of the local player's or the enemy's (selection, targets,
/// pings), as a tile a unit can move to and attack from, or as the target of a buff.
/// </summary>
public enum BoardTileHighlightState
{
	None = 0,
	Local = 1,
	Enemy = 2,
	MoveAttack = 3,
	Buff = 4,
}
