using UnityEngine;

/// <summary>
/// A social service's button in the settings (PopupSettings): it shows whether the game is linked to the service.
/// Clicked while not linked, it signs in to the service, then offers to link this progress to a new account of it
/// (PopupSocialLink) or to load the progress the service's account already has (PopupSocialGameLoad); clicked while
/// linked, it offers to sign out of Facebook (PopupSocialLogoutConfirmation) or shows the platform's page (PopupGameSocial).
/// </summary>
public class WidgetSocialButton : MonoBehaviour
{
	#region Fields
	[SerializeField] private AccountServiceType m_service_type = AccountServiceType.Unknown;
	[SerializeField] private UIButton m_button;
	[SerializeField] private UILabel m_label_status;
	[SerializeField] private UISprite[] m_sprites_social_icon;

	private bool m_is_logging_in;
	#endregion

	#region Methods
	public void localize_strings()
	{
		if (m_label_status != null)
		{
			m_label_status.text = Localization.Get(SocialManager.is_social_attached(m_service_type) ? "LABEL_CONNECTED" : "LABEL_CONNECT");
		}
	}

	public void refresh()
	{
		if (m_sprites_social_icon != null)
		{
			UIHelper.set_sprite(m_sprites_social_icon, UIManager.get_social_icon_name(m_service_type));
		}

		if (m_button != null)
		{
			m_button.isEnabled = !m_is_logging_in && !SocialManager.IsBusy;
		}

		localize_strings();
	}

	public void on_click()
	{
		if (m_is_logging_in || SocialManager.IsBusy)
		{
			return;
		}

		if (SocialManager.is_social_attached(m_service_type))
		{
			if (m_service_type == AccountServiceType.Facebook)
			{
				MonoBehaviourSingleton<PopupManager>.Instance.get<PopupSocialLogoutConfirmation>().show(m_service_type, null);
			}
			else
			{
				MonoBehaviourSingleton<PopupManager>.Instance.get<PopupGameSocial>().show();
			}
			return;
		}

		m_is_logging_in = true;
		SocialManager.on_social_login_event += on_social_login_listener;
		SocialManager.login(m_service_type);
		refresh();
	}

	private void on_social_login_listener(AccountServiceType service_type, SocialAccountInfo account_info)
	{
		if (service_type != m_service_type)
		{
			return;
		}

		SocialManager.on_social_login_event -= on_social_login_listener;
		m_is_logging_in = false;
		refresh();

		if (account_info == null)
		{
			MonoBehaviourSingleton<PopupManager>.Instance.show_social_error_popup(service_type);
		}
		else if (account_info.IsNewAccount)
		{
			MonoBehaviourSingleton<PopupManager>.Instance.get<PopupSocialLink>().show(service_type);
		}
		else
		{
			MonoBehaviourSingleton<PopupManager>.Instance.get<PopupSocialGameLoad>().show(account_info);
		}
	}

	private void OnDestroy()
	{
		SocialManager.on_social_login_event -= on_social_login_listener;
	}
	#endregion
}
