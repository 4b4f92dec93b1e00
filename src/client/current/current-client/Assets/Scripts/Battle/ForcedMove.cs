/// <summary>
/// The single move a tutorial battle allows (or, when Suggested, recommends) the local player next: its type and what it
/// involves, the card to play, the unit to move or attack with and the target tile; Preview tells whether the move is a
/// preview (a highlight) rather than a real action. BattleTutorial sets it from the server's tutorial_move_display
/// events and from the freeplay tutorial events, and resets it once the move is made.
/// </summary>
public class ForcedMove
{
	#region Properties
	public ForcedMoveType MoveType { get; set; }
	public CardReferenceBase Card { get; set; }
	public UnitBase Unit { get; set; }
	public IntVector2 Target { get; set; }
	public bool Preview { get; set; }
	public bool Suggested { get; set; }
	#endregion

	#region Public Methods
	/// <summary>
	/// Clears the move: no move type, card, unit or target. The battle keeps the (now empty) forced move, so the player
	/// stays held until the next move is given.
	/// </summary>
	public void reset()
	{
		MoveType = ForcedMoveType.Invalid;
		Card = null;
		Unit = null;
		Target = null;
		Preview = false;
		Suggested = false;
	}
	#endregion
}
