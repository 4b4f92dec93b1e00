/*
 * Provides the shared request flow for popups that link or log in to a social service.
 * attach_account and login look up the service's adapter, disable input, show a spinner, subscribe
 * to a SocialManager event and start the request. The matching listener unsubscribes, hides the
 * spinner and restores input before reporting. A successful attach shows a success message and
 * dismisses; a non-null login result goes to the overridable on_login.
 */
using UnityEngine;

public class PopupSocialLinkBase : PopupBase
{
	/// <summary>
	/// The adapter for the request in progress. Clearing it on dismiss makes a late attach result
	/// skip its report.
	/// </summary>
	private AccountAdapterBase m_current_account_adapter;

	protected override void on_dismiss_start()
	{
		base.on_dismiss_start();
		m_current_account_adapter = null;
	}

	protected virtual void on_login(AccountServiceType service_type, SocialAccountInfo account_info)
	{
	}

	protected void attach_account(AccountServiceType service_type)
	{
		if (service_type == AccountServiceType.NONE)
		{
			return;
		}

		// If no adapter exists for the type, nothing is disabled or subscribed.
		m_current_account_adapter = Singleton<AccountsManager>.Instance.get_account_adapter(service_type);

		if (m_current_account_adapter == null)
		{
			return;
		}

		disable_input(this);
		MonoBehaviourSingleton<UIManager>.Instance.enable_waiting_spinner(this);
		SocialManager.on_social_attach_event += on_social_attach_listener;
		SocialManager.attach_account(service_type);
	}

	protected void login(AccountServiceType service_type)
	{
		if (service_type == AccountServiceType.NONE)
		{
			return;
		}

		m_current_account_adapter = Singleton<AccountsManager>.Instance.get_account_adapter(service_type);

		if (m_current_account_adapter == null)
		{
			return;
		}

		disable_input(this);
		MonoBehaviourSingleton<UIManager>.Instance.enable_waiting_spinner(this);
		SocialManager.on_social_login_event += on_social_login_listener;
		SocialManager.login(service_type);
	}

	private void on_social_attach_listener(AccountServiceType service_type, bool success)
	{
		// Cleanup runs before the adapter check, so input and spinner are restored even if the
		// popup was dismissed meanwhile.
		SocialManager.on_social_attach_event -= on_social_attach_listener;
		MonoBehaviourSingleton<UIManager>.Instance.disable_waiting_spinner(this);
		enable_input(this);

		if (m_current_account_adapter == null)
		{
			return;
		}

		if (!success)
		{
			MonoBehaviourSingleton<PopupManager>.Instance.show_social_error_popup(service_type);
			dismiss();
			return;
		}

		string read_key = null;

		switch (service_type)
		{
			case AccountServiceType.Facebook:
				read_key = "DESCRIPTION_LINK_SUCCESSFUL_FACEBOOK";
				break;
			case AccountServiceType.GameCenter:
				read_key = "DESCRIPTION_LINK_SUCCESSFUL_GAMECENTER";
				break;
			case AccountServiceType.GooglePlayGames:
				read_key = "DESCRIPTION_LINK_SUCCESSFUL_GOOGLE_PLAY";
				break;
		}

		string title = Localization.Get("TITLE_LINK_SUCCESSFUL");
		// The adapter's DisplayName fills the success message.
		string message = Localization.Format(read_key, m_current_account_adapter.DisplayName);

		MonoBehaviourSingleton<PopupManager>.Instance.get<PopupGenericMessage>()
			.show(title, message);

		dismiss();
	}

	private void on_social_login_listener(AccountServiceType service_type, SocialAccountInfo account_info)
	{
		SocialManager.on_social_login_event -= on_social_login_listener;
		MonoBehaviourSingleton<UIManager>.Instance.disable_waiting_spinner(this);
		enable_input(this);

		// A null result means the login failed. The popup stays open here, whereas a failed attach
		// dismisses it.
		if (account_info == null)
		{
			MonoBehaviourSingleton<PopupManager>.Instance.show_social_error_popup(service_type);
			return;
		}

		on_login(service_type, account_info);
	}
}
