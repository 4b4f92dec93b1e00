/*
 * Shows local progress next to a social account's progress (name, timestamp, level and trophies)
 * so the player can link or load. show(account_info) stores the account and opens the popup only
 * when it is non-null. on_show_start and localize_strings both read m_account_info, which is
 * cleared at dismiss start. The load button passes the account and this popup's dismiss to
 * PopupSocialLoadConfirmation.
 */
using UnityEngine;

public class PopupSocialGameLoad : PopupBase
{
	/// <summary>
	/// Month/day/two-digit year, then a line break, then 12-hour time with an AM/PM marker.
	/// </summary>
	private const string DATE_FORMAT = "M/d/yy\nh:mm tt";
	/// <summary>
	/// Shown instead of a timestamp when the social account is new.
	/// </summary>
	private const string LONG_DASH = "—";

	[SerializeField] private WidgetIcon2D[] m_icons_social;
	[SerializeField] private UILabel m_label_button_load;
	[SerializeField] private UILabel m_label_description_load;
	[SerializeField] private UILabel m_label_name_local;
	[SerializeField] private UILabel m_label_name_social;
	[SerializeField] private UILabel m_label_level_local;
	[SerializeField] private UILabel m_label_level_social;
	[SerializeField] private UILabel m_label_timestamp_local;
	[SerializeField] private UILabel m_label_timestamp_social;
	[SerializeField] private UILabel m_label_title;
	[SerializeField] private UILabel m_label_trophies_local;
	[SerializeField] private UILabel m_label_trophies_social;
	[SerializeField] private UILabel m_label_warning;

	private SocialAccountInfo m_account_info;

	public void on_load_click()
	{
		MonoBehaviourSingleton<PopupManager>.Instance.get<PopupSocialLoadConfirmation>()
			.show(m_account_info, dismiss);
	}

	public override void localize_strings()
	{
		base.localize_strings();

		string label = null;
		string title = null;
		string service_label = null;

		// Only three service types set keys. Any other type leaves label, title and service_label
		// null.
		switch (m_account_info.ServiceType)
		{
			case AccountServiceType.Facebook:
				label = m_account_info.IsNewAccount ? "DESCRIPTION_LINK_PROGRESS_FACEBOOK" : "DESCRIPTION_LOAD_PROGRESS_FACEBOOK";
				title = "TITLE_LOAD_FROM_FACEBOOK";
				service_label = Localization.Get("LABEL_FACEBOOK");
				break;
			case AccountServiceType.GameCenter:
				label = m_account_info.IsNewAccount ? "DESCRIPTION_LINK_PROGRESS_GAMECENTER" : "DESCRIPTION_LOAD_PROGRESS_GAMECENTER";
				title = "TITLE_LOAD_FROM_GAMECENTER";
				service_label = Localization.Get("LABEL_GAMECENTER");
				break;
			case AccountServiceType.GooglePlayGames:
				label = m_account_info.IsNewAccount ? "DESCRIPTION_LINK_PROGRESS_GOOGLE_PLAY" : "DESCRIPTION_LOAD_PROGRESS_GOOGLE_PLAY";
				title = "TITLE_LOAD_FROM_GOOGLE_PLAY";
				service_label = Localization.Get("LABEL_GOOGLE_PLAY");
				break;
		}

		if (m_label_button_load != null)
		{
			// A new account offers Link; an existing one offers Load.
			m_label_button_load.text = Localization.Get(m_account_info.IsNewAccount ? "LABEL_LINK" : "LABEL_LOAD");
		}

		if (m_label_description_load != null)
		{
			string display_name = SocialManager.get_display_name(m_account_info.ServiceType);
			m_label_description_load.text = Localization.Format(label, display_name);
		}

		if (m_label_title != null)
		{
			m_label_title.text = Localization.Get(title);
		}

		if (m_label_warning != null)
		{
			m_label_warning.text = Localization.Format("DESCRIPTION_NOTE_PROGRESS", service_label);
		}
	}

	public void show(SocialAccountInfo account_info)
	{
		m_account_info = account_info;

		// With null, the popup stays hidden and the field stays null.
		if (m_account_info == null)
		{
			return;
		}

		show();
	}

	protected override void on_show_start()
	{
		base.on_show_start();

		// Account info.
		UIHelper.set_sprite(m_icons_social, UIManager.get_social_icon_name(m_account_info.ServiceType));

		// Details.
		PlayerProfile local_profile = Main.PlayerProfileManager.LocalProfile;

		if (m_label_name_local != null)
		{
			m_label_name_local.text = local_profile.PlayerName;
		}

		if (m_label_name_social != null)
		{
			// A new account has no saved name, so a generic new-player phrase is shown.
			m_label_name_social.text = m_account_info.IsNewAccount ? Localization.Get("PHRASE_NEW_PLAYER") : m_account_info.DisplayName;
		}

		if (m_label_timestamp_local != null)
		{
			m_label_timestamp_local.text = Main.LastServerDate.ToString(DATE_FORMAT);
		}

		if (m_label_timestamp_social != null)
		{
			m_label_timestamp_social.text = (m_account_info.IsNewAccount ? LONG_DASH : m_account_info.LastActivityTime.ToString(DATE_FORMAT));
		}

		if (m_label_level_local != null)
		{
			m_label_level_local.text = local_profile.Level.ToString();
		}

		if (m_label_level_social != null)
		{
			// Unlike the name and timestamp, the level and trophies are shown even for new
			// accounts.
			m_label_level_social.text = m_account_info.Level.ToString();
		}

		if (m_label_trophies_local != null)
		{
			m_label_trophies_local.text = MonoBehaviourSingleton<PlayerResourceManager>
				.Instance.get_amount(PlayerResourceType.Trophy).ToString();
		}

		if (m_label_trophies_social != null)
		{
			m_label_trophies_social.text = m_account_info.Trophies.ToString();
		}
	}

	protected override void on_dismiss_start()
	{
		base.on_dismiss_start();
		// Cleared so that a later show cannot reuse stale account data.
		m_account_info = null;
	}
}
