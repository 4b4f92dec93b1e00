using UnityEngine;

/// <summary>
/// The widget of a card of the card list (a unit, spell or tower card) at a level: shows its name, mana cost, level and
/// description, and in a battle plays it where it is dropped. WidgetCardUnit, WidgetCardSpell and WidgetCardTower add
/// what their kind of card shows.
/// </summary>
public class WidgetCardExternalBase : WidgetCardBase
{
	#region Fields
	[SerializeField] private UILabel m_label_name;
	[SerializeField] private UILabel m_label_mana_cost;
	[SerializeField] private UILabel m_label_level;
	[SerializeField] private UILabel m_label_description;
	[SerializeField] private GameObject m_display_mana_cost;
	#endregion

	#region Properties
	public CardReferenceBase CardReference { get; private set; }
	public CardDefinitionExternalBase CardDefinitionExternal { get { return CardReference != null ? CardReference.CardDefinition : null; } }
	#endregion

	#region Statics
	/// <summary>A widget of the card's kind and rarity, under parent, showing the card at its level; null if it has none.</summary>
	public static WidgetCardExternalBase create(CardReferenceBase card_reference, Transform parent, bool is_detailed = false, bool enable_clipping = false)
	{
		if (card_reference == null || card_reference.CardDefinition == null)
		{
			return null;
		}

		WidgetCardBase widget = WidgetCardBase.create(card_reference.CardDefinition, parent, is_detailed, enable_clipping);
		WidgetCardExternalBase widget_external = widget as WidgetCardExternalBase;
		if (widget_external == null)
		{
			if (widget != null)
			{
				widget.return_to_pool();
			}
			return null;
		}

		widget_external.set_card_reference(card_reference);
		return widget_external;
	}
	#endregion

	#region Methods
	public override void localize_strings()
	{
		base.localize_strings();
		if (CardReference == null)
		{
			return;
		}

		set_label(m_label_name, CardReference.DisplayName);
		set_label(m_label_level, StringDefinitions.build_card_level(CardReference, Localization.Get("LABEL_MAX_LEVEL")));
		set_label(m_label_description, CardReference.DescriptionPrimary);
	}

	/// <summary>Plays the card on a board position in the current battle; it is playing until the battle answers.</summary>
	public override PlayerActionError play_card(IntVector2 board_position, bool debug_force = false, bool debug_opponent = false)
	{
		Battle battle = get_battle();
		if (battle == null || CardReference == null)
		{
			return PlayerActionError.Invalid;
		}

		if (!debug_force && !is_valid_target(board_position))
		{
			return PlayerActionError.InvalidTile;
		}

		IsPlaying = true;
		PlayerActionError error = battle.play_card(CardReference, board_position, false, debug_force, debug_opponent);
		if (error != PlayerActionError.None)
		{
			IsPlaying = false;
		}
		return error;
	}

	/// <summary>Asks the battle for a preview of the card played on a board position.</summary>
	public override void preview_play_card(IntVector2 board_position, bool debug_force = false, bool debug_opponent = false)
	{
		Battle battle = get_battle();
		if (battle == null || CardReference == null || board_position == null)
		{
			return;
		}

		if (!debug_force && !is_valid_target(board_position))
		{
			return;
		}

		battle.play_card(CardReference, board_position, true, debug_force, debug_opponent);
	}

	public void set_mana_cost_display_active(bool active)
	{
		NGUITools.SetActive(m_display_mana_cost, active);
	}

	protected override bool is_valid_target(IntVector2 board_position)
	{
		return base.is_valid_target(board_position) && CardReference != null;
	}

	/// <summary>Shows the card at its level.</summary>
	protected virtual void set_card_reference(CardReferenceBase card_reference)
	{
		CardReference = card_reference;
		set_label(m_label_mana_cost, card_reference != null ? card_reference.ManaCost.ToString() : string.Empty);
		set_mana_cost_display_active(true);
		localize_strings();
	}

	private static void set_label(UILabel label, string text)
	{
		if (label != null)
		{
			label.text = text ?? string.Empty;
		}
	}

	private static Battle get_battle()
	{
		return (Main.BattleManager != null) ? Main.BattleManager.Battle : null;
	}
	#endregion
}
