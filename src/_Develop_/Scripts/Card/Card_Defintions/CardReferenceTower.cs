using System.Collections.Generic;

/// <summary>
/// A tower card at one level: a spell played by the player's tower (CardDefinitionTower), with the tower's range and
/// health at that level.
/// </summary>
public class CardReferenceTower : CardReferenceSpell
{
	#region Constructors
	public CardReferenceTower() : this(null, 1)
	{
	}

	public CardReferenceTower(CardDefinitionExternalBase card_definition, int level) : base(card_definition, level)
	{
	}
	#endregion

	#region Properties
	private CardDefinitionTower CardDefinitionTower { get { return CardDefinition as CardDefinitionTower; } }

	/// <summary>The range around the tower that the card reaches at its level (negative: none).</summary>
	public int TargetRange { get { return CardDefinitionTower != null ? ListHelper.get_clamped_entry(CardDefinitionTower.TargetRange, Level - 1) : -1; } }

	/// <summary>The tower's health at the card's level.</summary>
	private int TowerHealth { get { return CardDefinitionTower != null ? ListHelper.get_clamped_entry(CardDefinitionTower.TowerHealth, Level - 1) : 0; } }

	protected override UnitType BoardUnitType { get { return UnitType.Tower; } }
	#endregion

	#region Methods
	protected override void fill_unit_data(Dictionary<string, object> data)
	{
		set_unit_stats(data, TowerHealth, 0, TargetRange, 0);
	}
	#endregion
}
