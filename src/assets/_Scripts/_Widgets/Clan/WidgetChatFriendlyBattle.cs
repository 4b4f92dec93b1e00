/*
 * Chat row for a friendly battle message. After the base fill, it sets both players' names, clan
 * names and clan emblems from the message's battle data, and the info button opens a popup with
 * that data. When the battle data is null, only the base fields are shown.
 */
using UnityEngine;

public class WidgetChatFriendlyBattle : WidgetChatMessageBase
{
	[SerializeField] private UILabel m_label_p1_clan_name;
	[SerializeField] private UILabel m_label_p2_clan_name;

	private ChatMessageBattleFriendly m_message_battle;

	public override void populate(ISortable data)
	{
		base.populate(data);

		m_message_battle = data as ChatMessageBattleFriendly;

		if(m_message_battle.Data == null)
			return;

		// These names replace the ones base.populate set; a later localize_strings call sets the
		// player 1 name back to P1DisplayNameOrYou.
		m_label_p1_display_name.text  = m_message_battle.Data.Player1.Name;
		m_label_p2_display_name.text  = m_message_battle.Data.Player2.Name;

		m_label_p1_clan_name.text     = m_message_battle.Data.Player1.ClanName;
		m_label_p2_clan_name.text     = m_message_battle.Data.Player2.ClanName;

		m_sprite_p1_clan_icon.spriteName = m_message_battle.Data.Player1.ClanEmblem.ID;
		m_sprite_p2_clan_icon.spriteName = m_message_battle.Data.Player2.ClanEmblem.ID;
	}

	public void on_watch_click()
	{
	}

	public void on_info_click()
	{
		MonoBehaviourSingleton<PopupManager>.Instance.get<PopupClanFriendlyBattleInfo>().show(m_message_battle.Data);
	}
}
