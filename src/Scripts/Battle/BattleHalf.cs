/// <summary>
/// A half of the board in the server's board coordinates, named as a player on the left side sees it: the local half
/// (the left columns, where a left-side player's units enter) and the enemy half (the right columns). A player on the
/// right side of the board plays from the enemy half.
/// </summary>
public enum BattleHalf
{
	Local = 0,
	Enemy = 1,
}
