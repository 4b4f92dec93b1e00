using System;
using UnityEngine;

/// <summary>
/// Asks the player to confirm signing out of a social service: on confirming, the caller's callback runs and the
/// service signs out (SocialManager.logout; SocialManager.on_social_logout_event reports the result).
/// </summary>
public class PopupSocialLogoutConfirmation : PopupBase
{
	#region Fields
	[SerializeField] private UILabel m_label_message;
	[SerializeField] private UILabel m_label_title;
	[SerializeField] private WidgetIcon2D[] m_icons_social;

	private AccountServiceType m_service_type;
	private Action m_on_confirm;
	#endregion

	#region Methods
	public void show(AccountServiceType service_type, Action on_confirm)
	{
		m_service_type = service_type;
		m_on_confirm = on_confirm;
		show();
	}

	public override void localize_strings()
	{
		base.localize_strings();

		if (m_label_title != null)
		{
			m_label_title.text = Localization.Get("TITLE_ARE_YOU_SURE");
		}

		if (m_label_message != null)
		{
			m_label_message.text = Localization.Format("DESCRIPTION_CONFIRM_SIGN_OUT", SocialManager.get_display_name(m_service_type));
		}
	}

	public void on_confirm_click()
	{
		AccountServiceType service_type = m_service_type;
		Action on_confirm = m_on_confirm;
		dismiss();

		if (on_confirm != null)
		{
			on_confirm();
		}

		SocialManager.logout(service_type);
	}

	public void on_cancel_click()
	{
		dismiss();
	}

	protected override void on_show_start()
	{
		base.on_show_start();
		localize_strings();
		UIHelper.set_sprite(m_icons_social, UIManager.get_social_icon_name(m_service_type));
	}

	protected override void on_dismiss_start()
	{
		base.on_dismiss_start();
		m_on_confirm = null;
	}
	#endregion
}
