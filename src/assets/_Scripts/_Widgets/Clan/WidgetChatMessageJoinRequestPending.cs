/*
 * Chat row for a pending join request. The accept and reject buttons are shown available only when
 * the local profile can accept join requests, and each click repeats that check before calling
 * accept or reject on the message. Info fetches the requester's profile and opens the profile
 * popup.
 */
using UnityEngine;

public class WidgetChatMessageJoinRequestPending : WidgetChatMessageBase
{
	[SerializeField] private UIButton m_button_accept;
	[SerializeField] private UIButton m_button_reject;

	private ChatMessageJoinRequestPending Message
	{
		// Returns null when the stored message is not a ChatMessageJoinRequestPending.
		get { return m_message as ChatMessageJoinRequestPending; }
	}

	public override void populate(ISortable data)
	{
		base.populate(data);

		m_button_accept.IsAvailable = Main.PlayerProfileManager.LocalProfile.can_accept_clan_join_request();
		// Reject always mirrors accept, since both depend on the same permission.
		m_button_reject.IsAvailable = m_button_accept.IsAvailable;
	}

	public void on_accept_click()
	{
		if (Main.PlayerProfileManager.LocalProfile.can_accept_clan_join_request())
		{
			Message.accept();
		}
	}

	public void on_reject_click()
	{
		if (Main.PlayerProfileManager.LocalProfile.can_accept_clan_join_request())
		{
			Message.reject();
		}
	}

	public void on_info_click()
	{
		Main.PlayerProfileManager.get_profile(on_get_profile, m_message.P1PlayerTag);
	}

	private void on_get_profile(PlayerProfile profile)
	{
		MonoBehaviourSingleton<PopupManager>.Instance.get<PopupPlayerProfile>().show(profile);
	}
}
