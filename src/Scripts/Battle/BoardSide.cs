/// <summary>
/// The side of the board a battle player's tower stands on, as the server names it ("left" or "right"). The local
/// player is always drawn on the left: a local player on the right means the board is drawn inverted.
/// </summary>
public enum BoardSide
{
	Invalid = -1,
	Left = 0,
	Right = 1,
}
