/*
 * Base row widget for an inbox message. populate fills the labels and clan emblem from the message
 * and clears its new flag. Its delete button asks InboxManager to remove the message. Viewing
 * player info fetches the sender's profile, then that player's clan if there is one, and only then
 * opens the info widget. The profile and clan are kept on the row, so later clicks open the widget
 * without fetching again.
 */
using UnityEngine;

public class WidgetInboxMessageBase : WidgetTableScrollablePlayerInfo
{
	[SerializeField]
	private Transform m_anchor_player_view_info;
	[SerializeField]
	protected GameObject m_display_new;
	[SerializeField]
	protected UILabel[] m_label_clan_name;
	[SerializeField]
	protected UILabel[] m_label_message;
	[SerializeField]
	protected UILabel[] m_label_player_name;
	[SerializeField]
	protected UILabel[] m_label_timestamp;
	[SerializeField]
	protected UILabel[] m_label_title;
	[SerializeField]
	private UISprite m_emblem_clan;
	
	private Clan m_clan;
	protected InboxMessageBase m_message;
	private PlayerProfile m_player_profile;

	public override ISortable Data { get { return m_message; } }

	public void on_delete_clicked()
	{ MonoBehaviourSingleton<InboxManager>.Instance.delete_message(m_message); }

	/// <summary>
	/// A cached profile is reused. Without one, the chain is get_profile, then
	/// on_get_player_profile_result, then on_get_player_clan when the player has a clan.
	/// </summary>
	public void on_view_player_info_clicked()
	{
		if (m_player_profile != null)
		{ 
			show_player_view_info<WidgetViewPlayerInfoRight>(
				m_anchor_player_view_info, m_player_profile, m_clan); return; 
		}
		Main.PlayerProfileManager.get_profile(on_get_player_profile_result, m_message.PlayerTag);
	}

	private void on_get_player_clan(Clan clan)
	{
		m_clan = clan;
		show_player_view_info<WidgetViewPlayerInfoRight>(m_anchor_player_view_info, m_player_profile, m_clan);
	}

	private void on_get_player_profile_result(PlayerProfile profile)
	{
		// A null result is stored as well, so the next click fetches again, and nothing is shown
		// this time.
		m_player_profile = profile;
		if(profile == null) return;
		// A player with no clan info is shown right away, with no clan.
		if(profile.ClanInfo == null)
		{
			show_player_view_info<WidgetViewPlayerInfoRight>(m_anchor_player_view_info, m_player_profile, null);
			return;
		}
		MonoBehaviourSingleton<ClanManager>.Instance.get_clan(on_get_player_clan, profile.ClanInfo.Tag);
	}

	public override void populate(ISortable data)
	{
		m_message = data as InboxMessageBase;
		if(m_message == null) return;
		if(m_emblem_clan != null)
			m_emblem_clan.spriteName = MonoBehaviourSingleton<ClanManager>.Instance.validate_clan_emblem_id(m_message.ClanIcon);
		// The new marker reflects the flag before it is cleared, so it appears only the first time
		// the row is populated for this message.
		NGUITools.SetActive(m_display_new, m_message.IsNew);
		m_message.IsNew = false;
		UIHelper.set_text(m_label_clan_name, m_message.ClanName);
		UIHelper.set_text(m_label_player_name, m_message.PlayerName);
		UIHelper.set_text(m_label_message, m_message.Message);
		UIHelper.set_text(m_label_timestamp, StringDefinitions.build_timer(m_message.Elapsed));
		UIHelper.set_text(m_label_title, m_message.DisplayName);
	}
}
