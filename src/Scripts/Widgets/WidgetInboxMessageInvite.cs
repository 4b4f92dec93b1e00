/*
 * Invite row that adds accept, reject and clan-info buttons to the base inbox row.
 */
using UnityEngine;

public class WidgetInboxMessageInvite : WidgetInboxMessageBase
{
	/// <summary>
	/// Reads the shared message as an invite.
	/// </summary>
	private InboxMessageInvite Message { get { return m_message as InboxMessageInvite; } }

	public void on_accept_click()
	{ Message.accept(); }

	public void on_clan_info_click()
	{
		// Fetches the invite's clan by tag, then opens the clan info popup with it.
		MonoBehaviourSingleton<ClanManager>.Instance.get_clan((clan)
			=> MonoBehaviourSingleton<PopupManager>.Instance.get<PopupClanInfo>().show(clan), Message.ClanTag);
	}

	public void on_reject_click()
	{ Message.reject(); }
}
