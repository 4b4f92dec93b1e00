/*
 * Reads a unit card's per-level stats and abilities at the reference's level. The stats fill the
 * board unit that CardReferenceBase.create_unit builds, and the unit type is Aerial when the card
 * has the Flying ability and Troop otherwise.
 */
using System.Collections.Generic;

/// <summary>
/// A unit card at one level: the per-level stats of its CardDefinitionUnit (HP, attack, ranges) read at that level.
/// </summary>
public class CardReferenceUnit : CardReferenceBase
{
	#region Constructors
	public CardReferenceUnit() : this(null, 1)
	{
	}

	public CardReferenceUnit(CardDefinitionExternalBase card_definition, int level) : base(card_definition, level)
	{
	}
	#endregion

	#region Properties
	private CardDefinitionUnit CardDefinitionUnit { get { return CardDefinition as CardDefinitionUnit; } }

	/// <summary>
	/// Yields a new empty list when the definition is missing or is not a unit definition.
	/// </summary>
	public List<CardAbilityReferenceBase> Abilities { get { return CardDefinitionUnit != null ? CardDefinitionUnit.get_abilities(Level) : new List<CardAbilityReferenceBase>(); } }
	public int AttackDamageAll { get { return get_stat(CardDefinitionUnit != null ? CardDefinitionUnit.AttackDamageAll : null); } }
	public int AttackRange { get { return get_stat(CardDefinitionUnit != null ? CardDefinitionUnit.AttackRange : null); } }
	public int HP { get { return get_stat(CardDefinitionUnit != null ? CardDefinitionUnit.HP : null); } }
	public int MoveRange { get { return get_stat(CardDefinitionUnit != null ? CardDefinitionUnit.MoveRange : null); } }

	protected override UnitType BoardUnitType
	{
		// A missing definition also falls to Troop, so this override never gives UnitType.Invalid.
		get { return (CardDefinitionUnit != null && CardDefinitionUnit.has_ability(CardAbilityType.Flying)) ? UnitType.Aerial : UnitType.Troop; }
	}
	#endregion

	#region Methods
	/// <summary>
	/// create_unit calls this after the id, position and type keys are set. For example, MoveRange
	/// 2 and AttackRange 0 give move count 1, attack count 0 and attacking disabled.
	/// </summary>
	protected override void fill_unit_data(Dictionary<string, object> data)
	{
		set_unit_stats(data, HP, MoveRange, AttackRange, AttackDamageAll);
	}

	/// <summary>
	/// Index Level - 1, so level 1 reads the first entry of the per-level array.
	/// </summary>
	private int get_stat(int[] values_by_level)
	{
		return ListHelper.get_clamped_entry(values_by_level, Level - 1);
	}
	#endregion
}
