using UnityEngine;

/// <summary>
/// The mana coin card: once a battle, a player may drop it anywhere on the board to use the mana coin, which heals their
/// tower (by the amount shown on the card).
/// </summary>
public class WidgetCardManaCoin : WidgetCardBase
{
	#region Fields
	[SerializeField] private UILabel m_label_heal_amount;
	#endregion

	#region Statics
	/// <summary>The mana coin's widget under parent, showing the tower heal it gives; null if it has none.</summary>
	public static WidgetCardManaCoin create(int heal_amount, Transform parent, bool is_detailed = false, bool enable_clipping = false)
	{
		CardDefinitionInternal mana_coin = MonoBehaviourSingleton<CardManagerPrefabReferences>.Instance.ManaCoin;
		WidgetCardBase widget = WidgetCardBase.create(mana_coin, parent, is_detailed, enable_clipping);
		WidgetCardManaCoin widget_mana_coin = widget as WidgetCardManaCoin;
		if (widget_mana_coin == null)
		{
			if (widget != null)
			{
				widget.return_to_pool();
			}
			return null;
		}

		if (widget_mana_coin.m_label_heal_amount != null)
		{
			widget_mana_coin.m_label_heal_amount.text = string.Format("+{0}", heal_amount);
		}
		return widget_mana_coin;
	}
	#endregion

	#region Methods
	/// <summary>Uses the local player's mana coin in the current battle.</summary>
	public override PlayerActionError play_card(IntVector2 board_position, bool debug_force = false, bool debug_opponent = false)
	{
		Battle battle = (Main.BattleManager != null) ? Main.BattleManager.Battle : null;
		if (battle == null || !is_valid_target(board_position))
		{
			return PlayerActionError.Invalid;
		}
		return battle.use_mana_coin();
	}
	#endregion
}
