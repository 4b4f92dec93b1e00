using System.Collections.Generic;

/// <summary>
/// The card visual manager of the unit tests: plays no visuals, and keeps the targets of the last card play that
/// spawned them (the card play's own list), so that a test can check them and drive the card's events itself.
/// </summary>
public class CardVisualManagerFake : ICardVisualManager
{
	#region Properties
	public List<IntVector2> Targets { get; set; }
	#endregion

	#region Public Methods
	public void spawn_visuals(CardActionPlay play_action, List<IntVector2> targets)
	{
		Targets = targets;
	}
	#endregion
}
