using System;
using UnityEngine;

/// <summary>
/// Asks the player to confirm loading the progress of a social account (PopupSocialGameLoad): on confirming, the caller's
/// callback runs and the game switches to that account (the progress on this device is replaced by the account's).
/// </summary>
public class PopupSocialLoadConfirmation : PopupBase
{
	#region Fields
	[SerializeField] private UILabel m_label_message;
	[SerializeField] private UILabel m_label_title;
	[SerializeField] private WidgetIcon2D[] m_icons_social;

	private SocialAccountInfo m_account_info;
	private Action m_on_confirm;
	#endregion

	#region Methods
	public void show(SocialAccountInfo account_info, Action on_confirm)
	{
		if (account_info == null)
		{
			return;
		}

		m_account_info = account_info;
		m_on_confirm = on_confirm;
		show();
	}

	public override void localize_strings()
	{
		base.localize_strings();

		if (m_account_info == null)
		{
			return;
		}

		if (m_label_title != null)
		{
			m_label_title.text = Localization.Get("TITLE_ARE_YOU_SURE");
		}

		if (m_label_message != null)
		{
			string name = m_account_info.IsNewAccount ? Localization.Get("PHRASE_NEW_PLAYER") : m_account_info.DisplayName;
			m_label_message.text = Localization.Format("DESCRIPTION_CONFIRM_LOAD_PROGRESS", name, m_account_info.Level);
		}
	}

	public void on_confirm_click()
	{
		SocialAccountInfo account_info = m_account_info;
		Action on_confirm = m_on_confirm;
		dismiss();

		if (on_confirm != null)
		{
			on_confirm();
		}

		Main.MetaGamePlayer.switch_account(account_info);
	}

	public void on_cancel_click()
	{
		dismiss();
	}

	protected override void on_show_start()
	{
		base.on_show_start();
		localize_strings();
		UIHelper.set_sprite(m_icons_social, UIManager.get_social_icon_name(m_account_info.ServiceType));
	}

	protected override void on_dismiss_start()
	{
		base.on_dismiss_start();
		m_account_info = null;
		m_on_confirm = null;
	}
	#endregion
}
