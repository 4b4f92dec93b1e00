/*
 * Rate-us prompt whose state is four player settings: rated, last date shown, last session shown
 * and show count. are_prerequisites_met combines these with A/B limits on show count, session
 * number, session length and session and day cooldowns. try_set_is_pending marks the prompt when
 * eligible, and show_if_pending shows it only when it is pending, still eligible and a main screen
 * is up outside battle matchmaking. Each show updates the cooldown values, and rating sets the
 * rated flag for good.
 */
using System;

public class PopupRateUs : PopupBase
{
	public static event Action on_decline_click_event;
	public static event Action on_rate_click_event;

	// Variables.
	private const string SAVE_KEY_HAS_RATED = "PopupRateUs::HasRated";
	private const string SAVE_KEY_LAST_DATE_SHOWN = "PopupRateUs::LastDateShown";
	private const string SAVE_KEY_LAST_SESSION_SHOWN = "PopupRateUs::LastSessionShown";
	private const string SAVE_KEY_SHOW_COUNT = "PopupRateUs::ShowCount";

	// Sigma.
	public static bool IsPending { get; set; }
	public static PopupRateUsSource Source { get; set; }

	public static bool HasRated
	{
		get { return Main.PlayerSettingsManager.get_bool(SAVE_KEY_HAS_RATED); }
		set { Main.PlayerSettingsManager.set_bool(SAVE_KEY_HAS_RATED, value); }
	}

	public static DateTime LastDateShown
	{
		get { return Main.PlayerSettingsManager.get_date_time(SAVE_KEY_LAST_DATE_SHOWN); }
		set { Main.PlayerSettingsManager.set_date_time(SAVE_KEY_LAST_DATE_SHOWN, value); }
	}

	public static int LastSessionShown
	{
		// The default of minus the session cooldown makes the first cooldown check pass. Example:
		// cooldown 3, never shown, session 0 gives 0 − (−3) = 3, which is not below 3.
		get { return Main.PlayerSettingsManager.get_int(SAVE_KEY_LAST_SESSION_SHOWN, -ABVariables.RATE_US_COOLDOWN_SESSIONS.Value); }
		set { Main.PlayerSettingsManager.set_int(SAVE_KEY_LAST_SESSION_SHOWN, value); }
	}

	public static int ShowCount
	{
		get { return Main.PlayerSettingsManager.get_int(SAVE_KEY_SHOW_COUNT, 0); }
		set { Main.PlayerSettingsManager.set_int(SAVE_KEY_SHOW_COUNT, value); }
	}

	// Static.
	[System.Diagnostics.Conditional("DEBUG")]
	[System.Diagnostics.Conditional("UNITY_EDITOR")]
	public static void debug_reset()
	{
		IsPending = false;
		HasRated = false;
		LastDateShown = DateTime.MinValue;
		LastSessionShown = -ABVariables.RATE_US_COOLDOWN_SESSIONS.Value;
		ShowCount = 0;
	}

	public static bool are_prerequisites_met()
	{
		if (!ABVariables.RATE_US_RATE_US_ACTIVE.Value)
		{
			return false;
		}

		if (HasRated)
		{
			return false;
		}

		if (ShowCount >= ABVariables.RATE_US_MAX_SHOWING.Value)
		{
			return false;
		}

		if (Main.Session < ABVariables.RATE_US_SESSION_REQUIREMENT.Value)
		{
			return false;
		}

		// Example: cooldown 3, current session 5, last shown in session 3 gives 2 < 3, so the
		// prompt is not eligible.
		if (Main.Session - LastSessionShown < ABVariables.RATE_US_COOLDOWN_SESSIONS.Value)
		{
			return false;
		}

		if (Main.SessionTimeSeconds < ABVariables.RATE_US_MIN_SESSION_LENGTH_SECONDS.Value)
		{
			return false;
		}

		if (Main.Date - LastDateShown < TimeSpan.FromDays(ABVariables.RATE_US_COOLDOWN_DAYS.Value))
		{
			return false;
		}

		return true;
	}

	public static void patch_save_data()
	{
		Main.PlayerSettingsManager.copy_from_local_save<bool>(SAVE_KEY_HAS_RATED);
		Main.PlayerSettingsManager.copy_from_local_save<DateTime>(SAVE_KEY_LAST_DATE_SHOWN);
		Main.PlayerSettingsManager.copy_from_local_save<int>(SAVE_KEY_LAST_SESSION_SHOWN);
		Main.PlayerSettingsManager.copy_from_local_save<int>(SAVE_KEY_SHOW_COUNT);
	}

	public static bool show_if_pending()
	{
		if (!IsPending)
		{
			return false;
		}

		// Eligibility is checked again at show time because the settings may have changed since
		// the prompt was marked pending.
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

		var popups = MonoBehaviourSingleton<PopupManager>.Instance;
		popups.get<PopupRateUs>()
			.show();
		// Pending is cleared only after a successful show; an early return leaves it set for a
		// later attempt.
		IsPending = false;
		return true;
	}

	public static void try_set_is_pending(PopupRateUsSource source)
	{
		// While already pending, later sources are ignored, so the first Source is kept.
		if (IsPending)
		{
			return;
		}

		if (!are_prerequisites_met())
		{
			return;
		}

		Source = source;
		IsPending = true;
	}

	// Interface.
	public void on_decline_click()
	{
		dismiss();

		if (on_decline_click_event != null)
		{
			on_decline_click_event();
		}
	}

	public void on_rate_us_click()
	{
		dismiss();

		if (on_rate_click_event != null)
		{
			on_rate_click_event();
		}

		// The rated flag is set even though only the store link is opened; are_prerequisites_met
		// then blocks every later prompt.
		HasRated = true;
		MonoBehaviourSingleton<UIManager>.Instance.open_url(Main.MarketURL);
	}

	// Show/Dismiss.
	protected override void on_show_start()
	{
		base.on_show_start();

		// These writes feed the session and day cooldowns and the show limit in
		// are_prerequisites_met.
		LastDateShown = Main.Date;
		LastSessionShown = Main.Session;
		ShowCount++;
	}
}
