/*
 * Prompts a player who has no attached social account to link Facebook or the platform's own
 * service, with persisted counters controlling when the prompt may appear. try_set_is_pending
 * records whether the prerequisites hold. show_if_pending rechecks them, requires that no friendly
 * battle or matchmaking is pending and that a main screen is showing, then shows the popup and
 * clears the flag. Each show increments ShowCount and stores the current battle count and a
 * cooldown end time, and these feed BattlesCooldownRemaining and the next prerequisite check.
 * Login results arrive through the base class and are handled in on_login.
 */
using System;
using System.Diagnostics;
using UnityEngine;

public class PopupSocialGameDataProtect : PopupSocialLinkBase
{
	/// <summary>
	/// SaveSystem keys that keep these values across sessions. Changing a key orphans any value
	/// already saved under the old one.
	/// </summary>
	private const string SAVE_KEY_LAST_BATTLE_COUNT_SHOWN = "PopupSocialGameDataProtect::LastBattleCountShown";
	private const string SAVE_KEY_COOLDOWN_END = "PopupSocialGameDataProtect::LastDateShown";
	private const string SAVE_KEY_SHOW_COUNT = "PopupSocialGameDataProtect::ShowCount";

	[SerializeField] private WidgetIcon2D[] m_icons_social;
	[SerializeField] private UILabel m_label_platform_social;

	/// <summary>
	/// Unlike the counters below, IsPending is not persisted here.
	/// </summary>
	public static bool IsPending { get; set; }

	public static DateTime CooldownEnd
	{
		get { return SaveSystem.get_date(SAVE_KEY_COOLDOWN_END); }
		set { SaveSystem.set_date(SAVE_KEY_COOLDOWN_END, value); }
	}

	public static int BattlesCooldownRemaining
	{
		get
		{
			// Before the first show, this counts total battles against the initial threshold;
			// afterwards it counts battles since the last show against the cooldown. For example,
			// initial 5 with 3 played gives 2; cooldown 10, last shown at 20 and 25 played gives
			// 5. The result goes negative once the threshold is passed.
			int battles_played = Main.PlayerRankingManager.BattlesPlayed;

			if (ShowCount == 0)
			{
				return ABVariables.GC_ACCOUNT_PROMPT_INITIAL_GAMES.Value - battles_played;
			}

			return ABVariables.GC_ACCOUNT_PROMPT_COOLDOWN_GAMES.Value - (battles_played - LastBattleCountShown);
		}
	}

	public static int LastBattleCountShown
	{
		get { return SaveSystem.get_int(SAVE_KEY_LAST_BATTLE_COUNT_SHOWN); }
		private set { SaveSystem.set_int(SAVE_KEY_LAST_BATTLE_COUNT_SHOWN, value); }
	}

	public static int ShowCount
	{
		get { return SaveSystem.get_int(SAVE_KEY_SHOW_COUNT); }
		private set { SaveSystem.set_int(SAVE_KEY_SHOW_COUNT, value); }
	}

	private static AccountServiceType PlatformSocialType
	{
		get
		{
			// iOS maps to Game Center, Amazon to NONE, and everything else to Google Play. With
			// NONE, login returns without doing anything.
			if (Platforms.IsiOS)
			{
				return AccountServiceType.GameCenter;
			}
			else if (!Platforms.IsAmazon)
			{
				return AccountServiceType.GooglePlayGames;
			}

			return AccountServiceType.NONE;
		}
	}

	/// <summary>
	/// Calls to this method are compiled out unless DEBUG or UNITY_EDITOR is defined.
	/// </summary>
	[Conditional("DEBUG"), Conditional("UNITY_EDITOR")]
	public static void debug_reset()
	{
		IsPending = false;
		CooldownEnd = DateTime.MinValue;
		LastBattleCountShown = 0;
		ShowCount = 0;
	}

	public static bool show_if_pending()
	{
		// Every early return leaves IsPending as it was, so a later call can retry the prompt.
		if (!IsPending)
		{
			return false;
		}

		if (!are_prerequisites_met())
		{
			return false;
		}

		if (MonoBehaviourSingleton<FriendlyBattleManager>.Instance.IsWaitingForBattle)
		{
			return false;
		}

		if (Main.BattleManager.IsMatchMaking)
		{
			return false;
		}

		if (!MonoBehaviourSingleton<ScreenManager>.Instance.IsAnyMainScreenShowing)
		{
			return false;
		}

		MonoBehaviourSingleton<PopupManager>.Instance.get<PopupSocialGameDataProtect>().show();
		IsPending = false;
		return true;
	}

	public static void try_set_is_pending()
	{
		IsPending = are_prerequisites_met();
	}

	private static bool are_prerequisites_met()
	{
		if (SocialManager.HasAttachedAccounts)
		{
			return false;
		}

		// Once ShowCount reaches the limit, the prompt never appears again.
		if (ShowCount >= ABVariables.GC_ACCOUNT_PROMPT_DO_NOT_SHOW_LIMIT.Value)
		{
			return false;
		}

		// The first show waits only on the battle count, with no time condition.
		if (ShowCount == 0 && BattlesCooldownRemaining > 0)
		{
			return false;
		}

		// Later shows need either the battle cooldown used up or the time cooldown passed. For
		// example, 3 battles still remaining but CooldownEnd already passed still allows the
		// prompt.
		if (BattlesCooldownRemaining > 0 && Main.Date < CooldownEnd)
		{
			return false;
		}

		return true;
	}

	public void on_link_facebook_click()
	{
		login(AccountServiceType.Facebook);
	}

	public void on_link_platform_social_click()
	{
		login(PlatformSocialType);
	}

	public void on_remind_me_later_click()
	{
		// Confirming the "are you sure" popup dismisses this prompt as well.
		POPUP_SETTINGS_REMIND_ME_LATER.OnConfirm = dismiss;

		MonoBehaviourSingleton<PopupManager>.Instance.get<PopupConfirmation>()
			.show(POPUP_SETTINGS_REMIND_ME_LATER);
	}

	public override bool navigate_backwards()
	{
		// Back navigation is refused while any disable-input request is outstanding, such as
		// during a login.
		validate_disable_input_requests();

		if (m_disable_input_requests.Count > 0)
		{
			return false;
		}

		on_remind_me_later_click();
		return true;
	}

	public override void localize_strings()
	{
		base.localize_strings();

		// On Amazon the key stays null.
		string platform_label_key = null;

		if (Platforms.IsiOS)
		{
			platform_label_key = "LABEL_LINK_WITH_GAMECENTER";
		}
		else if (!Platforms.IsAmazon)
		{
			platform_label_key = "LABEL_LINK_WITH_GOOGLE_PLAY";
		}

		if (m_label_platform_social != null)
		{
			m_label_platform_social.text = Localization.Get(platform_label_key);
		}

		POPUP_SETTINGS_REMIND_ME_LATER.Title = Localization.Get("TITLE_ARE_YOU_SURE");
		POPUP_SETTINGS_REMIND_ME_LATER.Message = Localization.Get("DESCRIPTION_WARNING");
		POPUP_SETTINGS_REMIND_ME_LATER.TextConfirm = Localization.Get("LABEL_YES");
		POPUP_SETTINGS_REMIND_ME_LATER.TextDecline = Localization.Get("LABEL_NO");
	}

	protected override void on_show_start()
	{
		base.on_show_start();
		UIHelper.set_sprite(m_icons_social, UIManager.get_social_icon_name(PlatformSocialType));

		// The bookkeeping happens on every show, which restarts both cooldowns.
		++ShowCount;
		LastBattleCountShown = Main.PlayerRankingManager.BattlesPlayed;
		// The time cooldown runs for GC_ACCOUNT_PROMPT_COOLDOWN_TIME seconds from Main.Date.
		CooldownEnd = Main.Date.AddSeconds(ABVariables.GC_ACCOUNT_PROMPT_COOLDOWN_TIME.Value);
	}

	protected override void on_login(AccountServiceType service_type, SocialAccountInfo social_account_info)
	{
		// A null result means an error. A new account while none is attached leads to linking the
		// current progress. Anything else opens PopupSocialGameLoad to offer loading that account.
		if (social_account_info == null)
		{
			MonoBehaviourSingleton<PopupManager>.Instance.show_social_error_popup(service_type);
		}
		else if (social_account_info.IsNewAccount && !SocialManager.HasAttachedAccounts)
		{
			attach_account(service_type);
		}
		else
		{
			dismiss();
			MonoBehaviourSingleton<PopupManager>.Instance.get<PopupSocialGameLoad>()
				.show(social_account_info);
		}
	}

	/// <summary>
	/// Starts from PopupConfirmation.DEFAULT_SETTINGS. It is static, so every instance shares it.
	/// </summary>
	private static PopupConfirmationSettings POPUP_SETTINGS_REMIND_ME_LATER = PopupConfirmation.DEFAULT_SETTINGS;
}
