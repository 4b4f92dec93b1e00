/*
 * Asks the player to link the local profile to one social service. show(service_type) ignores
 * NONE, stores the type and opens the popup, and the link button starts the base class's
 * attach_account flow. On dismiss, a service that is still not attached is logged out, and the
 * stored type is reset to NONE.
 */
using UnityEngine;

public class PopupSocialLink : PopupSocialLinkBase
{
	[SerializeField] private UILabel m_label_description;
	[SerializeField] private UILabel m_label_level;
	[SerializeField] private UILabel m_label_title;
	[SerializeField] private UISprite[] m_sprites_social_icon;

	private AccountServiceType m_service_type = AccountServiceType.NONE;

	public void on_link_click()
	{
		attach_account(m_service_type);
	}

	public override void localize_strings()
	{
		base.localize_strings();

		string key_description = null;
		string key_title = null;

		// Types other than these three leave both keys null.
		switch (m_service_type)
		{
			case AccountServiceType.Facebook:
				key_description = "DESCRIPTION_LINK_FACEBOOK";
				key_title = "TITLE_LINK_TO_FACEBOOK";
				break;
			case AccountServiceType.GameCenter:
				key_description = "DESCRIPTION_LINK_GAMECENTER";
				key_title = "TITLE_LINK_TO_GAMECENTER";
				break;
			case AccountServiceType.GooglePlayGames:
				key_description = "DESCRIPTION_LINK_GOOGLE_PLAY";
				key_title = "TITLE_LINK_TO_GOOGLE_PLAY";
				break;
		}

		if (m_label_description != null)
		{
			string player_name = Main.PlayerProfileManager.LocalProfile.PlayerName;
			string service_name = SocialManager.get_display_name(m_service_type);
			// The format takes the local player name first, then the service display name.
			m_label_description.text = Localization.Format(key_description, player_name, service_name);
		}

		if (m_label_title != null)
		{
			m_label_title.text = Localization.Get(key_title);
		}
	}

	public void show(AccountServiceType service_type)
	{
		if (service_type == AccountServiceType.NONE)
		{
			return;
		}

		m_service_type = service_type;
		show();
	}

	protected override void on_show_start()
	{
		base.on_show_start();

		UIHelper.set_sprite(m_sprites_social_icon, UIManager.get_social_icon_name(m_service_type));

		if (m_label_level != null)
		{
			m_label_level.text = Main.PlayerProfileManager.LocalProfile.Level.ToString();
		}
	}

	protected override void on_dismiss_start()
	{
		base.on_dismiss_start();

		// Closing without a completed link undoes the login, so the session is not left signed in
		// to an unattached service.
		if (!SocialManager.is_social_attached(m_service_type))
		{
			Singleton<AccountsManager>.Instance.logout(m_service_type);
		}

		m_service_type = AccountServiceType.NONE;
	}
}
