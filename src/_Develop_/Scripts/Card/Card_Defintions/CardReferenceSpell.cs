using System.Collections.Generic;

/// <summary>
/// A spell card at one level: its CardDefinitionSpell's targeting and effects read at that level.
/// </summary>
public class CardReferenceSpell : CardReferenceBase
{
	#region Constructors
	public CardReferenceSpell() : this(null, 1)
	{
	}

	public CardReferenceSpell(CardDefinitionExternalBase card_definition, int level) : base(card_definition, level)
	{
	}
	#endregion

	#region Properties
	private CardDefinitionSpell CardDefinitionSpell { get { return CardDefinition as CardDefinitionSpell; } }

	/// <summary>The card's effects at its level.</summary>
	public List<CardEffectReferenceBase> Effects { get { return CardDefinitionSpell != null ? CardDefinitionSpell.get_effects(Level) : new List<CardEffectReferenceBase>(); } }

	/// <summary>How many targets the card takes at its level (negative: every target in range).</summary>
	public int TargetCount { get { return CardDefinitionSpell != null ? ListHelper.get_clamped_entry(CardDefinitionSpell.TargetCount, Level - 1) : 0; } }

	public TargetType TargetType { get { return CardDefinitionSpell != null ? CardDefinitionSpell.TargetType : TargetType.Invalid; } }
	#endregion
}
