/*
 * Fills a battle player's panel when enabled, for the player matching m_player_type. Trophies are
 * shown only in ranked battles. Tutorial battles replace the name with localized You or Enemy and
 * blank the clan, and an empty clan name shows a no-clan phrase. The emblem sprite, trophy count
 * and tower name are set, and a tower card is spawned under the anchor. OnDisable returns that
 * card to its pool.
 */
using UnityEngine;

public class WidgetBattlePlayer : MonoBehaviour
{
	[SerializeField] private BattlePlayerType m_player_type = BattlePlayerType.Invalid;
	[SerializeField] private UILabel[] m_label_clan_name;
	[SerializeField] private UILabel[] m_label_player_name;
	[SerializeField] private UILabel[] m_label_tower_name;
	[SerializeField] private UILabel[] m_label_trophy_count;
	[SerializeField] private UISprite m_sprite_clan_emblem;
	[SerializeField] private GameObject[] m_objects_trophies;
	[SerializeField] private Transform m_anchor_tower_card;

	/// <summary>
	/// Kept so OnDisable can return it to the pool; it stays null without an anchor or tower card.
	/// </summary>
	private WidgetCardBase m_tower_card = null;

	private void populate_tower_info(BattlePlayer player)
	{
		// Without a tower card, the tower name label is left unchanged.
		if (player.TowerCard == null)
		{
			return;
		}

		UIHelper.set_text(m_label_tower_name, player.TowerCard.DisplayName);
		if (m_anchor_tower_card != null)
		{
			m_tower_card = WidgetCardExternalBase.create(player.TowerCard, m_anchor_tower_card);
		}
	}
		
	private void OnEnable()
	{
		if (Main.BattleManager == null || Main.BattleManager.Battle == null)
		{
			return;
		}

		var battle = Main.BattleManager.Battle;
		if (battle == null)
		{
			return;
		}

		var player = Main.BattleManager.Battle.get_player(m_player_type);
		if (player == null)
		{
			return;
		}

		NGUITools.SetActive(m_objects_trophies, battle.BattleType == BattleType.Ranked);

		string player_name = null;
		// Igore the players name and use "You" or "Enemy" in the tutorial.
		if (Main.BattleManager.Battle is BattleTutorial && m_player_type == BattlePlayerType.Local)
		{
			player_name = Localization.Get("LABEL_YOU");
		}
		else if (Main.BattleManager.Battle is BattleTutorial)
		{
			player_name = Localization.Get("LABEL_ENEMY");
		}
		else
		{
			player_name = player.Name;
		}

		UIHelper.set_text(m_label_player_name, player_name);

		if (battle.BattleType == BattleType.Tutorial)
		{
			UIHelper.set_text(m_label_clan_name, string.Empty);
		}
		else if (string.IsNullOrEmpty(player.ClanName))
		{
			UIHelper.set_text(m_label_clan_name, Localization.Get("PHRASE_NO_CLAN"));
		}
		else
		{
			UIHelper.set_text(m_label_clan_name, player.ClanName);
		}

		if (m_sprite_clan_emblem != null)
		{
			m_sprite_clan_emblem.spriteName = player.ClanEmblem.ID;
		}

		UIHelper.set_text(m_label_trophy_count, player.Trophies.ToString());

		populate_tower_info(player);
	}

	private void OnDisable()
	{
		if (m_tower_card != null)
		{
			m_tower_card.return_to_pool();
			m_tower_card = null;
		}
	}
}
