/*
 * Shows the settings popup. It has on/off toggles for music, sound effects, notifications and
 * vibration, links to URLs, and actions for changing the name, choosing a language, restoring
 * purchases and quitting. Each toggle handler flips the stored setting and then calls refresh.
 * Refresh relabels everything through localize_strings, sets each toggle button's IsAvailable,
 * plays tweens, shows or hides the offer-wall gem buttons, repositions the grids and refreshes the
 * social buttons. The social button widgets are collected in Awake, so refresh and
 * localize_strings need Awake to have run first. Listeners also refresh the popup when external
 * offers update while it is showing, or when a social attach or logout succeeds.
 */
using UnityEngine;
using System;

public class PopupSettings : PopupBase
{
	[SerializeField]
	private GameObject m_button_change_name;
	[SerializeField]
	private UIButton m_button_claim_gems;
	[SerializeField]
	private UIButton m_button_missing_gems;
	[SerializeField]
	private UIButton m_button_music;
	[SerializeField]
	private UIButton m_button_notifications;
	[SerializeField]
	private GameObject m_button_restore_debug_widget;
	[SerializeField]
	private UIButton m_button_sfx;
	[SerializeField]
	private UIButton m_button_vibration;
	[SerializeField]
	private UIGrid[] m_grid_buttons;
	[SerializeField]
	private UILabel m_label_language;
	[SerializeField]
	private UILabel m_label_music;
	[SerializeField]
	private UILabel m_label_notifications;
	[SerializeField]
	private UILabel m_label_player_id;
	[SerializeField]
	private UILabel m_label_sfx;
	[SerializeField]
	private UILabel m_label_version_number;
	[SerializeField]
	private UILabel m_label_vibration;
	[SerializeField]
	private string m_privacy_url;
	[SerializeField]
	private string m_terms_of_service_url;
	[SerializeField]
	private string m_tips_hints_url;
	[SerializeField]
	private UITweener[] m_tweens_notifications;
	[SerializeField]
	private UITweener[] m_tweens_vibration;

	private WidgetSocialButton[] m_widgets_social_button;

	public override void localize_strings()
	{
		PlayerProfile local_profile = Main.PlayerProfileManager.LocalProfile;

		// The tag is prefixed with "#" before it goes into the LABEL_PLAYER_ID format, so tag ABC
		// is shown as "#ABC".
		m_label_player_id.text = Localization.Format("LABEL_PLAYER_ID", string.Format("#{0}", local_profile.Tag));
		// Music and SFX are stored as mute flags, so the label reads OFF when the flag is true.
		// Notifications and vibration are stored as on-flags, which is why their ternaries are in
		// the opposite order.
		m_label_music.text = (MonoBehaviourSingleton<SoundManager>.Instance.MuteMusic ? Localization.Get("PHRASE_OFF") : Localization.Get("PHRASE_ON"));
		m_label_notifications.text = (Main.NotificationsOn ? Localization.Get("PHRASE_ON") : Localization.Get("PHRASE_OFF"));
		m_label_sfx.text = (MonoBehaviourSingleton<SoundManager>.Instance.MuteSFX ? Localization.Get("PHRASE_OFF") : Localization.Get("PHRASE_ON"));
		m_label_vibration.text = (Main.VibrationOn ? Localization.Get("PHRASE_ON") : Localization.Get("PHRASE_OFF"));

		// These widgets are collected once in Awake, and each one localizes its own text.
		for (int i = 0; i < m_widgets_social_button.Length; i++)
		{
			m_widgets_social_button[i].localize_strings();
		}
	}

	public void on_change_name_click()
	{
		MonoBehaviourSingleton<PopupManager>.Instance.get<PopupDisplayName>()
			.show(false, UIShowSource.Untracked);
	}

	public void on_claim_gems_click()
	{
		MonoBehaviourSingleton<PopupManager>.Instance.get<PopupOfferWall>()
			.show_claim();
	}

	public void on_credits_click()
	{
	}

	public void on_missing_gems_click()
	{
		// Opens the support URL from TapjoyAdapter. Refresh only shows this button after the offer
		// wall has been viewed and no premium offer is waiting.
		MonoBehaviourSingleton<UIManager>.Instance.open_url(TapjoyAdapter.SupportURL);
	}

	public void on_music_click()
	{
		// The toggle is followed by refresh so the label, IsAvailable state and tweens match the
		// new value.
		MonoBehaviourSingleton<SoundManager>.Instance.MuteMusic = !MonoBehaviourSingleton<SoundManager>.Instance.MuteMusic;
		refresh();
	}

	public void on_sfx_click()
	{
		MonoBehaviourSingleton<SoundManager>.Instance.MuteSFX = !MonoBehaviourSingleton<SoundManager>.Instance.MuteSFX;
		refresh();
	}

	public void on_notifications_click()
	{
		Main.NotificationsOn = !Main.NotificationsOn;
		refresh();
	}

	public void on_restore_debug_widget()
	{
		// The debug menu can only be toggled in debug builds. The restore button is then hidden
		// while the menu is showing.
		if (Debug.isDebugBuild)
		{
			UIManager.DebugMenu.toggle_visibility();
		}

		m_button_restore_debug_widget.SetActive(Debug.isDebugBuild && !UIManager.DebugMenu.IsShowing);
	}

	public void on_vibration_click()
	{
		Main.VibrationOn = !Main.VibrationOn;
		refresh();
	}

	public void on_privacy_click()
	{
		MonoBehaviourSingleton<UIManager>.Instance.open_url(m_privacy_url);
	}

	public void on_language_click()
	{
		MonoBehaviourSingleton<PopupManager>.Instance.get<PopupLanguageSelection>()
			.show(UIShowSource.Untracked);
	}

	public void on_restore_click()
	{
		// Both outcome handlers are attached before the restore starts. Whichever handler runs
		// detaches both of them.
		IAPHelper.OnRestoreTransactionsFailedEvent += on_store_kit_restore_transactions_failed_listener;
		IAPHelper.OnRestoreTransactionsFinishedEvent += on_store_kit_restore_transactions_finished_listener;
		IAPHelper.restore_transactions();
	}

	public void on_terms_of_service_click()
	{
		MonoBehaviourSingleton<UIManager>.Instance.open_url(m_terms_of_service_url);
	}

	public void on_tips_hints_click()
	{
		MonoBehaviourSingleton<UIManager>.Instance.open_url(m_tips_hints_url);
	}

	public void on_quit_click()
	{
		// Settings is dismissed before the quit confirmation opens.
		dismiss();
		MonoBehaviourSingleton<PopupManager>.Instance.get<PopupQuitGame>()
			.show(UIShowSource.Untracked);
	}

	protected override void on_show_start()
	{
		base.on_show_start();
		// Refresh sets the toggle state and labels first. The parts below only need setting once
		// per show.
		refresh();

		m_label_version_number.text = StringDefinitions.build_version_number();
		m_button_restore_debug_widget.SetActive(Debug.isDebugBuild && !UIManager.DebugMenu.IsShowing);
		// The change-name button appears only after the TutorialDisplayName tutorial is completed.
		m_button_change_name.SetActive(MonoBehaviourSingleton<TutorialManager>.Instance.has_completed_tutorial<TutorialDisplayName>());

		// Looks up the current language by ID. If no entry matches, the language label keeps
		// whatever text it already had.
		SettingLanguage setting_language = Array.Find(UIManager.s_language_settings, (x) => { return x.ID == UIManager.Language; });

		if (setting_language != null)
		{
			m_label_language.text = setting_language.DisplayName;
		}
	}

	protected override void add_listeners()
	{
		base.add_listeners();
		// Each subscription here has a matching removal in remove_listeners, and the two must stay
		// paired.
		ExternalOfferManager.on_external_offers_updated_event += on_external_offers_updated_listener;
		SocialManager.on_social_attach_event += on_social_attach_listener;
		SocialManager.on_social_logout_event += on_social_logout_listener;
	}

	protected override void remove_listeners()
	{
		base.remove_listeners();
		ExternalOfferManager.on_external_offers_updated_event -= on_external_offers_updated_listener;
		SocialManager.on_social_attach_event -= on_social_attach_listener;
		SocialManager.on_social_logout_event -= on_social_logout_listener;
	}

	private void on_external_offers_updated_listener()
	{
		// Offer updates that arrive while hidden are ignored, because on_show_start refreshes
		// anyway.
		if (IsShowing)
		{
			refresh();
		}
	}

	private void refresh()
	{
		localize_strings();

		// IsAvailable is true when the feature is on: music and SFX not muted, notifications and
		// vibration enabled.
		m_button_music.IsAvailable = !MonoBehaviourSingleton<SoundManager>.Instance.MuteMusic;
		m_button_notifications.IsAvailable = Main.NotificationsOn;
		m_button_sfx.IsAvailable = !MonoBehaviourSingleton<SoundManager>.Instance.MuteSFX;
		m_button_vibration.IsAvailable = Main.VibrationOn;

		UIHelper.play_tweens(m_tweens_notifications, !Main.NotificationsOn);
		UIHelper.play_tweens(m_tweens_vibration, Main.VibrationOn);

		// Offer Wall
		bool show_claim = MonoBehaviourSingleton<ExternalOfferManager>.Instance.NumOfferWallPremiumOffersReadyToConsume > 0;
		bool has_viewed_offer_wall = MonoBehaviourSingleton<ExternalOfferManager>.Instance.HasViewedOfferWall;
		NGUITools.SetActive(m_button_claim_gems, has_viewed_offer_wall && show_claim);
		NGUITools.SetActive(m_button_missing_gems, has_viewed_offer_wall && !show_claim);

		// Buttons were just shown or hidden, so the grids are repositioned to close any gaps.
		for (int i = 0; i < m_grid_buttons.Length; ++i)
		{
			m_grid_buttons[i].Reposition();
		}

		for (int i = 0; i < m_widgets_social_button.Length; ++i)
		{
			m_widgets_social_button[i].refresh();
		}
	}

	private void on_store_kit_restore_transactions_failed_listener(string error)
	{
		// Both restore handlers are unsubscribed so the next restore click starts with a fresh
		// pair, and then the failure message is shown.
		IAPHelper.OnRestoreTransactionsFailedEvent -= on_store_kit_restore_transactions_failed_listener;
		IAPHelper.OnRestoreTransactionsFinishedEvent -= on_store_kit_restore_transactions_finished_listener;

		MonoBehaviourSingleton<PopupManager>.Instance.get<PopupGenericMessage>()
			.show(Localization.Get("TITLE_ERROR"), Localization.Get("DESCRIPTION_PURCHASES_RESTORE_FAILED"));
	}

	private void on_store_kit_restore_transactions_finished_listener()
	{
		IAPHelper.OnRestoreTransactionsFailedEvent -= on_store_kit_restore_transactions_failed_listener;
		IAPHelper.OnRestoreTransactionsFinishedEvent -= on_store_kit_restore_transactions_finished_listener;

		MonoBehaviourSingleton<PopupManager>.Instance.get<PopupGenericMessage>()
			.show(Localization.Get("TITLE_PURCHASES_RESTORED"), Localization.Get("DESCRIPTION_PURCHASES_RESTORED"));
	}

	private void on_social_attach_listener(AccountServiceType service_type, bool success)
	{
		// A failed attach or logout leaves the display as it is.
		if (success)
		{
			refresh();
		}
	}

	private void on_social_logout_listener(AccountServiceType service_type, bool success)
	{
		if (success)
		{
			refresh();
		}
	}

	protected override void Awake()
	{
		base.Awake();
		// GetComponentsInChildren without includeInactive skips widgets on children that are
		// inactive at Awake time.
		m_widgets_social_button = GetComponentsInChildren<WidgetSocialButton>();
	}
}
