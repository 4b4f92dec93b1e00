/// <summary>
/// The A/B tuning variables the game reads, with their dashboard names and default values. The A/B test service
/// is not part of this build, so each variable gives its default unless an override is set (see ABVariableFileOverrides).
/// </summary>
public static class ABVariables
{
	#region AI
	/// <summary>Seconds after a contextual tutorial event in battle before the next one may show.</summary>
	public static readonly ABVariableFloat AI_CONTEXTUAL_UX_DELAY = new ABVariableFloat("AI.ContextualUXDelay", 5f);
	#endregion

	#region Battles
	/// <summary>The game mode variant (BattleManager.CLASSIC_ONLY, BOTH_ACTIVE, BOTH_ACTIVE_SWAPPED, QUICK_PLAY_ONLY).</summary>
	public static readonly ABVariableString BATTLES_ACTIVE_GAME_MODE = new ABVariableString("Battles.ActiveGameMode", "ClassicOnly");

	/// <summary>Whether the battle outro centres the home button (hiding "next game") after non-ranked battles.</summary>
	public static readonly ABVariableBool BATTLES_NEXT_GAME_ACTIVE = new ABVariableBool("Battles.NextGameActive", true);

	/// <summary>Seconds a hovered tile must stay hovered before its preview is requested.</summary>
	public static readonly ABVariableFloat BATTLES_PREVIEW_DELAY = new ABVariableFloat("Battles.PreviewDelay", 0.25f);

	/// <summary>Player level that unlocks the second game mode; 1 or less unlocks it by ranked wins instead.</summary>
	public static readonly ABVariableInt BATTLES_SECOND_MODE_UNLOCK_LEVEL = new ABVariableInt("Battles.SecondModeUnlockLevel", 1);

	/// <summary>Ranked wins that unlock the second game mode (when it is not unlocked by level).</summary>
	public static readonly ABVariableInt BATTLES_SECOND_MODE_UNLOCK_WINS = new ABVariableInt("Battles.SecondModeUnlockWins", 0);

	/// <summary>Speed of the units' animations and sounds in battle (the world's time scale).</summary>
	public static readonly ABVariableFloat BATTLES_UNIT_SPEED_COEFFICIENT = new ABVariableFloat("Battles.UnitSpeedCoefficient", 1f);
	#endregion

	#region Chest
	/// <summary>Whether the "chest slots full" warning is shown.</summary>
	public static readonly ABVariableBool CHEST_FULL_DISPLAY = new ABVariableBool("Chest.FullDisplay", true);

	/// <summary>Unlock cost in gems = ceil((seconds remaining / interval) ^ (1 / exponent)).</summary>
	public static readonly ABVariableFloat CHEST_UNLOCK_COST_EXPONENT = new ABVariableFloat("Chest.UnlockCostExponent", 1f);

	/// <summary>Seconds of unlock time that one gem buys (with exponent 1): one gem per ten minutes.</summary>
	public static readonly ABVariableFloat CHEST_UNLOCK_COST_TIME_INTERVAL = new ABVariableFloat("Chest.UnlockCostTimeInterval", 600f);
	#endregion

	#region Clans
	public static readonly ABVariableInt CLANS_CREATION_SOFT_CURRENCY_COST = new ABVariableInt("Clans.CreationSoftCurrencyCost", 1000);
	public static readonly ABVariableInt CLANS_DONATION_REWARD_COMMON_SOFT_CURRENCY = new ABVariableInt("Clans.DonationRewardCommonSoftCurrency", 5);
	public static readonly ABVariableInt CLANS_DONATION_REWARD_COMMON_XP = new ABVariableInt("Clans.DonationRewardCommonXP", 1);
	public static readonly ABVariableInt CLANS_DONATION_REWARD_RARE_SOFT_CURRENCY = new ABVariableInt("Clans.DonationRewardRareSoftCurrency", 50);
	public static readonly ABVariableInt CLANS_DONATION_REWARD_RARE_XP = new ABVariableInt("Clans.DonationRewardRareXP", 10);
	public static readonly ABVariableInt CLANS_DONATION_REWARD_EPIC_SOFT_CURRENCY = new ABVariableInt("Clans.DonationRewardEpicSoftCurrency", 500);
	public static readonly ABVariableInt CLANS_DONATION_REWARD_EPIC_XP = new ABVariableInt("Clans.DonationRewardEpicXP", 100);

	/// <summary>Player level below which a player without a clan cannot use clans.</summary>
	public static readonly ABVariableInt CLANS_UNLOCK_LEVEL = new ABVariableInt("Clans.UnlockLevel", 1);
	#endregion

	#region Feedback
	/// <summary>Failed sends after which the feedback popup is no longer offered this run.</summary>
	public static readonly ABVariableInt FEEDBACK_FAIL_LIMIT = new ABVariableInt("Feedback.FailLimit", 3);

	/// <summary>Where feedback mail goes (the support address of the game's mailto fallback).</summary>
	public static readonly ABVariableString FEEDBACK_RECIPIENT_EMAIL = new ABVariableString("Feedback.RecipientEmail", "support@studio.example");

	// The mail server that sends feedback: a server on this machine.
	public static readonly ABVariableString FEEDBACK_SENDER_EMAIL = new ABVariableString("Feedback.SenderEmail", "feedback@studio.example");
	public static readonly ABVariableString FEEDBACK_SENDER_HOST = new ABVariableString("Feedback.SenderHost", "127.0.0.1");
	public static readonly ABVariableString FEEDBACK_SENDER_PASSWORD = new ABVariableString("Feedback.SenderPassword", "feedback");
	public static readonly ABVariableInt FEEDBACK_SENDER_PORT = new ABVariableInt("Feedback.SenderPort", 587);
	public static readonly ABVariableString FEEDBACK_SENDER_USER_NAME = new ABVariableString("Feedback.SenderUserName", "feedback");
	#endregion

	#region GC Account Prompt
	/// <summary>Battles between two prompts to protect the game data with an account.</summary>
	public static readonly ABVariableInt GC_ACCOUNT_PROMPT_COOLDOWN_GAMES = new ABVariableInt("GCAccountPrompt.CooldownGames", 5);

	/// <summary>Seconds between two prompts (a day).</summary>
	public static readonly ABVariableFloat GC_ACCOUNT_PROMPT_COOLDOWN_TIME = new ABVariableFloat("GCAccountPrompt.CooldownTime", 86400f);

	/// <summary>Prompts after which it is not shown again.</summary>
	public static readonly ABVariableInt GC_ACCOUNT_PROMPT_DO_NOT_SHOW_LIMIT = new ABVariableInt("GCAccountPrompt.DoNotShowLimit", 3);

	/// <summary>Battles before the first prompt.</summary>
	public static readonly ABVariableInt GC_ACCOUNT_PROMPT_INITIAL_GAMES = new ABVariableInt("GCAccountPrompt.InitialGames", 3);
	#endregion

	#region Loot Drops
	/// <summary>Loot drops a player can earn per day (shown in the arena info).</summary>
	public static readonly ABVariableInt LOOT_DROPS_BASE_DAILY_CAP = new ABVariableInt("LootDrops.BaseDailyCap", 10);
	#endregion

	#region Matchmaking
	// Trophies lost below the threshold: round(minuend - dividend / (1 + e^(coefficient * (own - opponent's trophies)))),
	// half the usual loss against an equal opponent; above it: round(60 - 60 / (1 + e^(...))). The coefficient is the
	// one of the trophies won.
	public static readonly ABVariableInt MATCHMAKING_LOSS_EASED_BASE_DIVIDEND = new ABVariableInt("Matchmaking.LossEasedBaseDividend", 40);
	public static readonly ABVariableInt MATCHMAKING_LOSS_EASED_BASE_MINUEND = new ABVariableInt("Matchmaking.LossEasedBaseMinuend", 40);
	public static readonly ABVariableFloat MATCHMAKING_LOSS_EASED_DIFFERENCE_COEFFICIENT = new ABVariableFloat("Matchmaking.LossEasedDifferenceCoefficient", 0.005f);
	public static readonly ABVariableInt MATCHMAKING_LOSS_EASED_TROPHY_THRESHOLD = new ABVariableInt("Matchmaking.LossEasedTrophyThreshold", 500);

	/// <summary>The screen shown while searching for an opponent (a prefab type name: ScreenMatchMakingArena or ScreenMatchMakingDeck).</summary>
	public static readonly ABVariableString MATCHMAKING_SEARCHING_SCREEN_TREATMENT = new ABVariableString("Matchmaking.SearchingScreenTreatment", "ScreenMatchMakingArena");

	/// <summary>Seconds of polling for a match before giving up (15 polls of BattleManager.POLL_DELAY).</summary>
	public static readonly ABVariableFloat MATCHMAKING_TIMEOUT_THRESHOLD = new ABVariableFloat("Matchmaking.TimeoutThreshold", 56f);
	#endregion

	#region Notifications
	// Which local notifications are scheduled.
	public static readonly ABVariableBool NOTIFICATIONS_LOCAL_BATTLE_AWAITS = new ABVariableBool("Notifications.LocalBattleAwaits", true);
	public static readonly ABVariableBool NOTIFICATIONS_LOCAL_CARD_REQUEST_AVAILABLE = new ABVariableBool("Notifications.LocalCardRequestAvailable", true);
	public static readonly ABVariableBool NOTIFICATIONS_LOCAL_CHEST_UNLOCKED = new ABVariableBool("Notifications.LocalChestUnlocked", true);
	public static readonly ABVariableBool NOTIFICATIONS_LOCAL_FORGOT_CHEST = new ABVariableBool("Notifications.LocalForgotChest", true);
	public static readonly ABVariableBool NOTIFICATIONS_LOCAL_FREE_CHEST_READY = new ABVariableBool("Notifications.LocalFreeChestReady", true);
	public static readonly ABVariableBool NOTIFICATIONS_LOCAL_QUEST_CHEST_READY = new ABVariableBool("Notifications.LocalQuestChestReady", true);
	public static readonly ABVariableBool NOTIFICATIONS_LOCAL_REMEMBER_TO_REQUEST = new ABVariableBool("Notifications.LocalRememberToRequest", true);

	// Scheduling rules, the same as GameNotificationManager's own settings: no notification from 23:00 to 8:00, at most
	// six a day, none sooner than 35 seconds from now, four hours apart.
	public static readonly ABVariableFloat NOTIFICATIONS_LOCAL_BLACKOUT_HOURS_END = new ABVariableFloat("Notifications.LocalBlackoutHoursEnd", 8f);
	public static readonly ABVariableFloat NOTIFICATIONS_LOCAL_BLACKOUT_HOURS_START = new ABVariableFloat("Notifications.LocalBlackoutHoursStart", 23f);
	public static readonly ABVariableInt NOTIFICATIONS_LOCAL_MAX_PER_DAY = new ABVariableInt("Notifications.LocalMaxPerDay", 6);
	public static readonly ABVariableFloat NOTIFICATIONS_LOCAL_MIN_DELAY = new ABVariableFloat("Notifications.LocalMinDelay", 35f);
	public static readonly ABVariableFloat NOTIFICATIONS_LOCAL_MIN_HOURS_BETWEEN = new ABVariableFloat("Notifications.LocalMinHoursBetween", 4f);
	#endregion

	#region Offerwall
	public static readonly ABVariableBool OFFERWALL_GEM_EVENT_TOAST_ACTIVE = new ABVariableBool("Offerwall.GemEventToastActive", true);
	#endregion

	#region Rate Us
	public static readonly ABVariableInt RATE_US_COOLDOWN_DAYS = new ABVariableInt("RateUs.CooldownDays", 3);
	public static readonly ABVariableInt RATE_US_COOLDOWN_SESSIONS = new ABVariableInt("RateUs.CooldownSessions", 3);
	public static readonly ABVariableInt RATE_US_MAX_SHOWING = new ABVariableInt("RateUs.MaxShowing", 3);
	public static readonly ABVariableFloat RATE_US_MIN_SESSION_LENGTH_SECONDS = new ABVariableFloat("RateUs.MinSessionLengthSeconds", 60f);
	public static readonly ABVariableBool RATE_US_RATE_US_ACTIVE = new ABVariableBool("RateUs.RateUsActive", true);
	public static readonly ABVariableInt RATE_US_SESSION_REQUIREMENT = new ABVariableInt("RateUs.SessionRequirement", 3);
	public static readonly ABVariableInt RATE_US_WIN_STREAK_TRIGGER = new ABVariableInt("RateUs.WinStreakTrigger", 3);
	#endregion

	#region Shop
	// Price of the n-th card of a rarity bought from the shop: base cost + (n - 1) * addend.
	public static readonly ABVariableInt SHOP_CARD_PURCHASES_COMMON_BASE_COST = new ABVariableInt("Shop.CardPurchasesCommonBaseCost", 10);
	public static readonly ABVariableInt SHOP_CARD_PURCHASES_COMMON_COST_ADDEND = new ABVariableInt("Shop.CardPurchasesCommonCostAddend", 10);
	public static readonly ABVariableInt SHOP_CARD_PURCHASES_RARE_BASE_COST = new ABVariableInt("Shop.CardPurchasesRareBaseCost", 100);
	public static readonly ABVariableInt SHOP_CARD_PURCHASES_RARE_COST_ADDEND = new ABVariableInt("Shop.CardPurchasesRareCostAddend", 100);
	public static readonly ABVariableInt SHOP_CARD_PURCHASES_EPIC_BASE_COST = new ABVariableInt("Shop.CardPurchasesEpicBaseCost", 1000);
	public static readonly ABVariableInt SHOP_CARD_PURCHASES_EPIC_COST_ADDEND = new ABVariableInt("Shop.CardPurchasesEpicCostAddend", 1000);
	public static readonly ABVariableInt SHOP_CARD_PURCHASES_LEGENDARY_BASE_COST = new ABVariableInt("Shop.CardPurchasesLegendaryBaseCost", 40000);
	public static readonly ABVariableInt SHOP_CARD_PURCHASES_LEGENDARY_COST_ADDEND = new ABVariableInt("Shop.CardPurchasesLegendaryCostAddend", 40000);

	/// <summary>Premium currency amount from which a purchase asks for confirmation.</summary>
	public static readonly ABVariableInt SHOP_CONFIRM_THRESHOLD = new ABVariableInt("Shop.ConfirmThreshold", 100);

	// Text that the shop looks for in its products' ids to scroll to, when opened from the HUD's currencies or from
	// the "not enough currency" popup.
	public static readonly ABVariableString SHOP_HYPERLINK_HUD_CURRENCY_PREMIUM = new ABVariableString("Shop.HyperlinkHUDCurrencyPremium", "currency_premium");
	public static readonly ABVariableString SHOP_HYPERLINK_HUD_CURRENCY_SOFT = new ABVariableString("Shop.HyperlinkHUDCurrencySoft", "currency_soft");
	public static readonly ABVariableString SHOP_HYPERLINK_NOT_ENOUGH_CURRENCY = new ABVariableString("Shop.HyperlinkNotEnoughCurrency", "currency_premium");
	#endregion

	#region Toast
	/// <summary>Seconds after a toast before the next one may show on the same side.</summary>
	public static readonly ABVariableFloat TOAST_GLOBAL_COOLDOWN = new ABVariableFloat("Toast.GlobalCooldown", 5f);
	#endregion

	#region Tutorial
	/// <summary>Seconds before a battle tutorial's action prompt shows.</summary>
	public static readonly ABVariableFloat TUTORIAL_ACTION_PROMPT_TIME_DELAY = new ABVariableFloat("Tutorial.ActionPromptTimeDelay", 3f);

	public static readonly ABVariableBool TUTORIAL_BATTLE_BUTTON_CONTEXTUAL_UX_ACTIVE = new ABVariableBool("Tutorial.BattleButtonContextualUXActive", true);
	public static readonly ABVariableBool TUTORIAL_BATTLE_BUTTON_FTUE_TUTORIAL = new ABVariableBool("Tutorial.BattleButtonFTUETutorial", true);

	/// <summary>The tutorial character shown (a TutorialManager character's name).</summary>
	public static readonly ABVariableString TUTORIAL_CHARACTER_ART = new ABVariableString("Tutorial.CharacterArt", "Albonius");

	/// <summary>Unlock seconds of the tutorial's chests.</summary>
	public static readonly ABVariableFloat TUTORIAL_CHEST_TIMERS = new ABVariableFloat("Tutorial.ChestTimers", 5f);

	public static readonly ABVariableBool TUTORIAL_CONGRATS_DIALOG_DISPLAYED = new ABVariableBool("Tutorial.CongratsDialogDisplayed", true);
	public static readonly ABVariableBool TUTORIAL_NEW_CARD_UX_ACTIVE = new ABVariableBool("Tutorial.NewCardUXActive", true);

	/// <summary>Per tutorial battle (TutorialBattle01 to 06): whether it and the ones after it offer a skip button.</summary>
	public static readonly ABVariableBool[] TUTORIAL_SKIP_BUTTONS = new ABVariableBool[]
	{
		new ABVariableBool("Tutorial.SkipButtonsBattle01", false),
		new ABVariableBool("Tutorial.SkipButtonsBattle02", false),
		new ABVariableBool("Tutorial.SkipButtonsBattle03", false),
		new ABVariableBool("Tutorial.SkipButtonsBattle04", false),
		new ABVariableBool("Tutorial.SkipButtonsBattle05", false),
		new ABVariableBool("Tutorial.SkipButtonsBattle06", false),
	};

	public static readonly ABVariableBool TUTORIAL_TERMS_OF_SERVICE_DISPLAYED = new ABVariableBool("Tutorial.TermsOfServiceDisplayed", true);

	/// <summary>Times the "upgrades ready" warning is shown at most.</summary>
	public static readonly ABVariableInt TUTORIAL_UPGRADE_WARNING_SHOW_LIMIT = new ABVariableInt("Tutorial.UpgradeWarningShowLimit", 3);

	public static readonly ABVariableBool TUTORIAL_UPGRADES_READY_UX_ACTIVE = new ABVariableBool("Tutorial.UpgradesReadyUXActive", true);
	#endregion

	#region Video
	/// <summary>Seconds after which a pending video reward is awarded without the server's confirmation.</summary>
	public static readonly ABVariableFloat VIDEO_AUTO_AWARD_THRESHOLD = new ABVariableFloat("Video.AutoAwardThreshold", 300f);

	/// <summary>Whether a finished video's reward waits for the server's confirmation.</summary>
	public static readonly ABVariableBool VIDEO_AWARD_CONFIRMATION_REQUIRED = new ABVariableBool("Video.AwardConfirmationRequired", false);

	/// <summary>Whether a video must be cached before it is offered.</summary>
	public static readonly ABVariableBool VIDEO_CACHE_REQUIRED = new ABVariableBool("Video.CacheRequired", false);

	/// <summary>Seconds to wait for a video's confirmation (and the short auto-award threshold).</summary>
	public static readonly ABVariableFloat VIDEO_CONFIRMATION_TIMEOUT = new ABVariableFloat("Video.ConfirmationTimeout", 30f);
	#endregion
}
