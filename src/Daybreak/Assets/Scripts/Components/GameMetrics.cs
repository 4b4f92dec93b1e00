using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text;

/// <summary>
/// Collects game events (gameplay, UI, shop, chests, tutorials, social, network)
/// and forwards them to the metrics system.
/// </summary>
public class GameMetrics : MonoBehaviourSingleton<GameMetrics>, ITrackMetricEvent
{
    #region CONST DATA

    /// <summary>
    /// Constant log ID.
    /// </summary>
    public const string LOG_ID = "GameMetrics";

    /// <summary>
    /// Donation buffer data used to track card donations.
    /// </summary>
    private const float DONATION_BUFFER_THRESHOLD = 5f;

    /// <summary>
    /// Heartbeat rate.
    /// </summary>
    private const float HEARTBEAT_RATE = 600f;

    /// <summary>
    /// Heartbeat poll rate.
    /// </summary>
    private const float HEARTBEAT_POLL_RATE = 30f;

    /// <summary>
    /// Save key (data sent).
    /// </summary>
    private const string SAVE_KEY_DATA_SENT = "GameMetrics::DataSent";

    /// <summary>
    /// Save key (heartbeat seconds remaining).
    /// </summary>
    private const string SAVE_KEY_HEARTBEAT_SECONDS_REMAINING = "GameMetrics::HeartbeatSecondsRemaining";

    /// <summary>
    /// Save key (amount pending IAP).
    /// </summary>
    private const string SAVE_KEY_AMOUNT_PENDING_IAP = "GameMetrics::AmountPendingIAP";

    /// <summary>
    /// Socket latency threshold (in seconds).
    /// </summary>
    private const double SOCKET_LATENCY_THRESHOLD = 0.5d;

    /// <summary>
    /// Events related to cards.
    /// </summary>
    private const string SUBTYPE_1_CARD = "Card";

    /// <summary>
    /// Events related to chests.
    /// </summary>
    private const string SUBTYPE_1_CHEST = "Chest";

    /// <summary>
    /// Events related to Facebook.
    /// </summary>
    private const string SUBTYPE_1_FACEBOOK = "Facebook";

    /// <summary>
    /// Events related to feedback.
    /// </summary>
    private const string SUBTYPE_1_FEEDBACK = "Feedback";

    /// <summary>
    /// Events related to free offers.
    /// </summary>
    private const string SUBTYPE_1_FREE_OFFERS = "FreeOffers";

    /// <summary>
    /// Events related to FTUE.
    /// </summary>
    private const string SUBTYPE_1_FTUE = "FTUE";

    /// <summary>
    /// Events related to gameplay.
    /// </summary>
    private const string SUBTYPE_1_GAMEPLAY = "Gameplay";

    /// <summary>
    /// Events related to monetization.
    /// </summary>
    private const string SUBTYPE_1_MONETIZATION = "Monetization";

    /// <summary>
    /// Events related to notifications.
    /// </summary>
    private const string SUBTYPE_1_NOTIFICATION = "Notifications";

    /// <summary>
    /// Events related to game progression.
    /// </summary>
    private const string SUBTYPE_1_PROGRESSION = "Progression";

    /// <summary>
    /// Events related to performance.
    /// </summary>
    private const string SUBTYPE_1_PERFORMANCE = "Performance";

    /// <summary>
    /// Events related to social interaction.
    /// </summary>
    private const string SUBTYPE_1_SOCIAL = "Social";

    /// <summary>
    /// Events related to UI.
    /// </summary>
    private const string SUBTYPE_1_UI = "UI";

    /// <summary>
    /// Events related to battle.
    /// </summary>
    private const string SUBTYPE_2_BATTLE = "Battle";

    /// <summary>
    /// Events related to battle buttons.
    /// </summary>
    private const string SUBTYPE_2_BATTLE_BUTTON = "BattleButton";

    /// <summary>
    /// Events related to dialogs.
    /// </summary>
    private const string SUBTYPE_2_DIALOGS = "Dialogs";

    /// <summary>
    /// Events related to the GameCenter.
    /// </summary>
    private const string SUBTYPE_2_GAME_CENTER = "GameCenter";

    /// <summary>
    /// Events related to the GooglePlay.
    /// </summary>
    private const string SUBTYPE_2_GOOGLE_PLAY = "GooglePlay";

    /// <summary>
    /// Events related to gameplay not on the server.
    /// </summary>
    private const string SUBTYPE_2_LOCAL = "Local";

    /// <summary>
    /// Events related to loot drops.
    /// </summary>
    private const string SUBTYPE_2_LOOT_DROP = "LootDrop";

    /// <summary>
    /// Events related to the meta system.
    /// </summary>
    private const string SUBTYPE_2_META = "Meta";

    /// <summary>
    /// Events related to progression.
    /// </summary>
    private const string SUBTYPE_2_PROGRESSION = "Progression";

    /// <summary>
    /// Events related to rate us popup.
    /// </summary>
    private const string SUBTYPE_2_RATE_US = "RateUs";

    /// <summary>
    /// Events related to toasts.
    /// </summary>
    private const string SUBTYPE_2_TOASTS = "Toasts";

    /// <summary>
    /// Events related to achievements.
    /// </summary>
    private const string SUBTYPE_3_ACHIEVEMENTS = "Achievements";

    /// <summary>
    /// Events related to confirmation.
    /// </summary>
    private const string SUBTYPE_3_CONFIRMATION = "Confirmation";

    /// <summary>
    /// Events related to currency premium rewards.
    /// </summary>
    private const string SUBTYPE_3_CURRENCY_PREMIUM_REWARDS = "GemRewards";

    /// <summary>
    /// Events related to feature info.
    /// </summary>
    private const string SUBTYPE_3_FEATURE_INFO = "FeatureInfo";

    /// <summary>
    /// Events related to gameplay on the server.
    /// </summary>
    private const string SUBTYPE_3_GAMEPLAY = "Gameplay";

    /// <summary>
    /// Events related to offer wall.
    /// </summary>
    private const string SUBTYPE_3_OFFER_WALL = "OfferWall";

    /// <summary>
    /// Events related to promos.
    /// </summary>
    private const string SUBTYPE_3_PROMO = "Promo";

    /// <summary>
    /// Events related to shop.
    /// </summary>
    private const string SUBTYPE_3_SHOP = "Shop";

    /// <summary>
    /// ActionPromptDisplayed data key.
    /// </summary>
    private const string DATA_KEY_ACTION_PROMPT_DISPLAYED = "ActionPromptDisplayed";

    /// <summary>
    /// ActiveDurationTime data key.
    /// </summary>
    private const string DATA_KEY_ACTIVE_DURATION_TIME = "ActiveDurationTime";

    /// <summary>
    /// AvgLatency data key.
    /// </summary>
    private const string DATA_KEY_AVG_LATENCY = "AvgLatency";

    /// <summary>
    /// AvgDeckManaCostPlayer data key.
    /// </summary>
    private const string DATA_KEY_AVG_DECK_MANA_COST_PLAYER = "AvgManaCostPlayer";

    /// <summary>
    /// BattleAwaitsTimesSent data key.
    /// </summary>
    private const string DATA_KEY_BATTLE_AWAITS_TIMES_SENT = "BattleAwaitsTimesSent";

    /// <summary>
    /// CardName data key.
    /// </summary>
    private const string DATA_KEY_CARD_NAME = "CardName";

    /// <summary>
    /// CardRarity data key.
    /// </summary>
    private const string DATA_KEY_CARD_RARITY = "CardRarity";

    /// <summary>
    /// CardRequestAvailableTimesSent data key.
    /// </summary>
    private const string DATA_KEY_CARD_REQUEST_AVAILABLE_TIMES_SENT = "CardRequestAvailableTimesSent";

    /// <summary>
    /// CardSwappedIn data key.
    /// </summary>
    private const string DATA_KEY_CARD_SWAPPED_IN = "CardSwappedIn";

    /// <summary>
    /// CardSwappedOut data key.
    /// </summary>
    private const string DATA_KEY_CARD_SWAPPED_OUT = "CardSwappedOut";

    /// <summary>
    /// ChestArena data key.
    /// </summary>
    private const string DATA_KEY_CHEST_ARENA = "ChestArena";

    /// <summary>
    /// ChestID data key.
    /// </summary>
    private const string DATA_KEY_CHEST_ID = "ChestType";

    /// <summary>
    /// ChestName data key.
    /// </summary>
    private const string DATA_KEY_CHEST_TYPE = "Name";

    /// <summary>
    /// ChestSlotsFull data key.
    /// </summary>
    private const string DATA_KEY_CHEST_SLOTS_FULL = "ChestSlotsFull";

    /// <summary>
    /// ChestsInSlots data key.
    /// </summary>
    private const string DATA_KEY_CHESTS_IN_SLOTS = "ChestsInSlots";

    /// <summary>
    /// ConfirmedToRate data key.
    /// </summary>
    private const string DATA_KEY_CONFIRMED_TO_RATE = "ConfirmedToRate";

    /// <summary>
    /// Contents data key.
    /// </summary>
    private const string DATA_KEY_CONTENTS = "Contents";

    /// <summary>
    /// ContentType1 data key.
    /// </summary>
    private const string DATA_KEY_CONTENT_TYPE_1 = "ContentType1";

    /// <summary>
    /// ContentType2 data key.
    /// </summary>
    private const string DATA_KEY_CONTENT_TYPE_2 = "ContentType2";

    /// <summary>
    /// ContextualUXShown data key.
    /// </summary>
    private const string DATA_KEY_CONTEXTUAL_UX_SHOWN = "ContextualUXShown";

    /// <summary>
    /// CurrentArena data key.
    /// </summary>
    private const string DATA_KEY_CURRENT_ARENA = "CurrentArena";

    /// <summary>
    /// CurrentChestSlotsOccupied data key.
    /// </summary>
    private const string DATA_KEY_CURRENT_CHEST_SLOTS_OCCUPIED = "ChestSlotsOccupied";

    /// <summary>
    /// CurrentCopies data key.
    /// </summary>
    private const string DATA_KEY_CURRENT_COPIES = "CurrentCopies";

    /// <summary>
    /// CurrentClan data key.
    /// </summary>
    private const string DATA_KEY_CURRENT_CLAN = "CurrentClan";

    /// <summary>
    /// CurrentClanRank data key.
    /// </summary>
    private const string DATA_KEY_CURRENT_CLAN_RANK = "CurrentClanRank";

    /// <summary>
    /// CurrentDeck data key.
    /// </summary>
    private const string DATA_KEY_CURRENT_DECK = "CurrentDeck";

    /// <summary>
    /// CurrentLevel data key.
    /// </summary>
    private const string DATA_KEY_CURRENT_LEVEL = "CurrentLevel";

    /// <summary>
    /// CurrentPlayerLevel data key.
    /// </summary>
    private const string DATA_KEY_CURRENT_PLAYER_LEVEL = "CurrentPlayerLevel";

    /// <summary>
    /// CurrentSessionLength data key.
    /// </summary>
    private const string DATA_KEY_CURRENT_SESSION_LENGTH = "CurrentSessionLength";

    /// <summary>
    /// CurrentStreakScore data key.
    /// </summary>
    private const string DATA_KEY_CURRENT_STREAK_SCORE = "CurrentStreakScore";

    /// <summary>
    /// CurrentTime data key.
    /// </summary>
    private const string DATA_KEY_CURRENT_TIME = "CurrentTime";

    /// <summary>
    /// CurrentTrueSkill data key.
    /// </summary>
    private const string DATA_KEY_CURRENT_TRUE_SKILL = "CurrentTrueSkill";

    /// <summary>
    /// DailyCount data key.
    /// </summary>
    private const string DATA_KEY_DAILY_COUNT = "DailyCount";

    /// <summary>
    /// DailyGamesPlayed data key.
    /// </summary>
    private const string DATA_KEY_DAILY_GAMES_PLAYED = "DailyGamesPlayed";

    /// <summary>
    /// Date data key.
    /// </summary>
    private const string DATA_KEY_DATE = "Date";

    /// <summary>
    /// DeckNumber data key.
    /// </summary>
    private const string DATA_KEY_DECK_NUMBER = "DeckNumber";

    /// <summary>
    /// DeployedEnvironment data key.
    /// </summary>
    private const string DATA_KEY_DEPLOYED_ENVIRONMENT = "DeployedEnvironment";

    /// <summary>
    /// Declined data key.
    /// </summary>
    private const string DATA_KEY_DECLINED = "Declined";

    /// <summary>
    /// EnemyTowerHealth data key.
    /// </summary>
    private const string DATA_KEY_ENEMY_TOWER_HEALTH = "EnemyTowerHealth";

    /// <summary>
    /// Errors data key.
    /// </summary>
    private const string DATA_KEY_ERRORS = "Errors";

    /// <summary>
    /// FirstTime data key.
    /// </summary>
    private const string DATA_KEY_FIRST_TIME = "FirstTime";

    /// <summary>
    /// FirstTimeEarned data key.
    /// </summary>
    private const string DATA_KEY_FIRST_TIME_EARNED = "FirstTimeEarned";

    /// <summary>
    /// ForgotChestTimesSent data key.
    /// </summary>
    private const string DATA_KEY_FORGOT_CHEST_TIMES_SENT = "ForgotChestTimesSent";

    /// <summary>
    /// FTUE data key.
    /// </summary>
    private const string DATA_KEY_FTUE = "FTUE";

    /// <summary>
    /// FTUEGameNumber data key.
    /// </summary>
    private const string DATA_KEY_FTUE_GAME_NUMBER = "FTUEGameNumber";

    /// <summary>
    /// FTUEGamesCompleted data key.
    /// </summary>
    private const string DATA_KEY_FTUE_GAMES_COMPLETED = "FTUEGamesCompleted";

    /// <summary>
    /// FreeChestPending data key.
    /// </summary>
    private const string DATA_KEY_FREE_CHEST_PENDING = "FreeChestPending";

    /// <summary>
    /// InCurrentDeck data key.
    /// </summary>
    private const string DATA_KEY_IN_CURRENT_DECK = "InCurrentDeck";

    /// <summary>
    /// IsAccountCreated data key.
    /// </summary>
    private const string DATA_KEY_IS_ACCOUNT_CREATED = "IsAccountCreated";

    /// <summary>
    /// IsSaveFileLoaded data key.
    /// </summary>
    private const string DATA_KEY_IS_SAVE_FILE_LOADED = "IsSaveFileLoaded";

    /// <summary>
    /// Language data key.
    /// </summary>
    private const string DATA_KEY_LANGUAGE = "Language";

    /// <summary>
    /// LastSent data key.
    /// </summary>
    private const string DATA_KEY_LAST_SENT = "LastSent";

    /// <summary>
    /// Latency data key.
    /// </summary>
    private const string DATA_KEY_LATENCY = "Latency";

    /// <summary>
    /// LethalDamageDealt data key.
    /// </summary>
    private const string DATA_KEY_LETHAL_DAMAGE_DEALT = "LethalDamageDealt";

    /// <summary>
    /// Level data key.
    /// </summary>
    private const string DATA_KEY_LEVEL = "Level";

    /// <summary>
    /// LevelBattlesPlayed data key.
    /// </summary>
    private const string DATA_KEY_LEVEL_BATTLES_PLAYED = "LevelBattlesPlayed";

    /// <summary>
    /// LevelBattlesWon data key.
    /// </summary>
    private const string DATA_KEY_LEVEL_BATTLES_WON = "LevelBattlesWon";

    /// <summary>
    /// LevelCardsLeveled data key.
    /// </summary>
    private const string DATA_KEY_LEVEL_CARDS_LEVELED = "LevelCardsLeveled";

    /// <summary>
    /// LevelCardsUnlocked data key.
    /// </summary>
    private const string DATA_KEY_LEVEL_CARDS_UNLOCKED = "LevelCardsUnlocked";

    /// <summary>
    /// LevelPremiumCurrencyGained data key.
    /// </summary>
    private const string DATA_KEY_LEVEL_CURRENCY_PREMIUM_GAINED = "LevelPremiumCurrencyGained";

    /// <summary>
    /// LevelPremiumCurrencySpent data key.
    /// </summary>
    private const string DATA_KEY_LEVEL_CURRENCY_PREMIUM_SPENT = "LevelPremiumCurrencySpent";

    /// <summary>
    /// LevelPrimaryCurrencyGained data key.
    /// </summary>
    private const string DATA_KEY_LEVEL_CURRENCY_SOFT_GAINED = "LevelPrimaryCurrencyGained";

    /// <summary>
    /// LevelPrimaryCurrencySpent data key.
    /// </summary>
    private const string DATA_KEY_LEVEL_CURRENCY_SOFT_SPENT = "LevelPrimaryCurrencySpent";

    /// <summary>
    /// LevelTimeInApp data key.
    /// </summary>
    private const string DATA_KEY_LEVEL_TIME_IN_APP = "LevelTimeInApp";

    /// <summary>
    /// LevelTrophiesGained data key.
    /// </summary>
    private const string DATA_KEY_LEVEL_TROPHIES_GAINED = "LevelTrophiesGained";

    /// <summary>
    /// LevelXPEarned data key.
    /// </summary>
    private const string DATA_KEY_LEVEL_XP_EARNED = "LevelXPEarned";

    /// <summary>
    /// LifetimeBattlesPlayed data key.
    /// </summary>
    private const string DATA_KEY_LIFETIME_BATTLES_PLAYED = "LifetimeBattlesPlayed";

    /// <summary>
    /// LifetimeBattlesWon data key.
    /// </summary>
    private const string DATA_KEY_LIFETIME_BATTLES_WON = "LifetimeBattlesWon";

    /// <summary>
    /// LifetimeCardsLeveled data key.
    /// </summary>
    private const string DATA_KEY_LIFETIME_CARDS_LEVELED = "LifetimeCardsLeveled";

    /// <summary>
    /// LifetimeCardsUnlocked data key.
    /// </summary>
    private const string DATA_KEY_LIFETIME_CARDS_UNLOCKED = "LifetimeCardsUnlocked";

    /// <summary>
    /// LifetimeIn_app data key.
    /// </summary>
    private const string DATA_KEY_LIFETIME_IN_APP = "LifetimeTimeInApp";

    /// <summary>
    /// LifetimeOfferwallsCompleted data key.
    /// </summary>
    private const string DATA_KEY_LIFETIME_OFFERWALLS_COMPLETED = "LifetimeOfferwallsCompleted";

    /// <summary>
    /// LifetimeOfferwallPrimaryCurrencyGained data key.
    /// </summary>
    private const string DATA_KEY_LIFETIME_OFFERWALL_PRIMARY_CURRENCY_GAINED = "LifetimeOfferwallPrimaryCurrencyGained";

    /// <summary>
    /// LifetimePremiumCurrencyGained data key.
    /// </summary>
    private const string DATA_KEY_LIFETIME_PREMIUM_CURRENCY_GAINED = "LifetimePremiumCurrencyGained";

    /// <summary>
    /// LifetimePremiumCurrencySpent data key.
    /// </summary>
    private const string DATA_KEY_LIFETIME_PREMIUM_CURRENCY_SPENT = "LifetimePremiumCurrencySpent";

    /// <summary>
    /// LifetimePurchasesCompleted data key.
    /// </summary>
    private const string DATA_KEY_LIFETIME_PURCHASES_COMPLETED = "LifetimePurchasesCompleted";

    /// <summary>
    /// LifetimeCurrencySoftGained data key.
    /// </summary>
    private const string DATA_KEY_LIFETIME_CURRENCY_SOFT_GAINED = "LifetimePrimaryCurrencyGained";

    /// <summary>
    /// LifetimeCurrencySoftSpent data key.
    /// </summary>
    private const string DATA_KEY_LIFETIME_CURRENCY_SOFT_SPENT = "LifetimePrimaryCurrencySpent";

    /// <summary>
    /// LifetimeSessionNumber data key.
    /// </summary>
    private const string DATA_KEY_LIFETIME_SESSION_NUMBER = "LifetimeSessionNumber";

    /// <summary>
    /// LifetimeRankedChestsEarned data key.
    /// </summary>
    private const string DATA_KEY_LIFETIME_RANKED_CHESTS_EARNED = "LifetimeRankedChestsEarned";

    /// <summary>
    /// LifetimeVideosCompleted data key.
    /// </summary>
    private const string DATA_KEY_LIFETIME_VIDEOS_COMPLETED = "LifetimeVideosCompleted";

    /// <summary>
    /// LoadTime data key.
    /// </summary>
    private const string DATA_KEY_LOAD_TIME = "LoadTime";

    /// <summary>
    /// ManaRemaining data key.
    /// </summary>
    private const string DATA_KEY_MANA_REMAINING = "ManaRemaining";

    /// <summary>
    /// Match token data key.
    /// </summary>
    private const string DATA_KEY_MATCH_TOKEN = "MatchToken";

    /// <summary>
    /// MaxLatency data key.
    /// </summary>
    private const string DATA_KEY_MAX_LATENCY = "MaxLatency";

    /// <summary>
    /// Method data key.
    /// </summary>
    private const string DATA_KEY_METHOD = "Method";

    /// <summary>
    /// NetworkType data key.
    /// </summary>
    private const string DATA_KEY_NETWORK_TYPE = "NetworkType";

    /// <summary>
    /// NewVersion data key.
    /// </summary>
    private const string DATA_KEY_NEW_VERSION = "NewVersion";

    /// <summary>
    /// OfferwallPrimaryCurrencyGainedThisLevel data key.
    /// </summary>
    private const string DATA_KEY_OFFERWALL_PREMIUM_CURRENCY_GAINED_THIS_LEVEL = "OfferwallPrimaryCurrencyGainedThisLevel";

    /// <summary>
    /// OldVersion data key.
    /// </summary>
    private const string DATA_KEY_OLD_VERSION = "OldVersion";

    /// <summary>
    /// PlayerTowerHealth data key.
    /// </summary>
    private const string DATA_KEY_PLAYER_TOWER_HEALTH = "PlayerTowerHealth";

    /// <summary>
    /// PlayersDeck data key.
    /// </summary>
    private const string DATA_KEY_PLAYERS_DECK = "PlayersDeck";

    /// <summary>
    /// PremiumEarned data key.
    /// </summary>
    private const string DATA_KEY_PREMIUM_EARNED = "PremiumEarned";

    /// <summary>
    /// PresetPack data key.
    /// </summary>
    private const string DATA_KEY_PRESET_PACK = "PresetPack";

    /// <summary>
    /// QuestChestPending data key.
    /// </summary>
    private const string DATA_KEY_QUEST_CHEST_PENDING = "QuestChestPending";

    /// <summary>
    /// QuestProgress data key.
    /// </summary>
    private const string DATA_KEY_QUEST_PROGRESS = "QuestProgress";

    /// <summary>
    /// RememberToRequestTimesSent data key.
    /// </summary>
    private const string DATA_KEY_CARD_REMEMBER_TO_REQUEST_TIMES_SENT = "RememberToRequestTimesSent";

    /// <summary>
    /// QuestChestReadyTimesSent data key.
    /// </summary>
    private const string DATA_KEY_QUEST_CHEST_READY_TIMES_SENT = "QuestChestReadyTimesSent";

    /// <summary>
    /// RelativeValue data key.
    /// </summary>
    private const string DATA_KEY_RELATIVE_VALUE = "RelativeValue";

    /// <summary>
    /// SentList data key.
    /// </summary>
    private const string DATA_KEY_SENT_LIST = "SentList";

    /// <summary>
    /// ShopPlacement data key.
    /// </summary>
    private const string DATA_KEY_SHOP_PLACEMENT = "ShopPlacement";

    /// <summary>
    /// ShowCount data key.
    /// </summary>
    private const string DATA_KEY_SHOW_COUNT = "ShowCount";

    /// <summary>
    /// SoftEarned data key.
    /// </summary>
    private const string DATA_KEY_SOFT_EARNED = "SoftEarned";

    /// <summary>
    /// StartingEpic data key.
    /// </summary>
    private const string DATA_KEY_STARTING_EPIC = "StartingEpic";

    /// <summary>
    /// Package data key.
    /// </summary>
    private const string DATA_KEY_PACKAGE = "Package";

    /// <summary>
    /// PriceStatus data key.
    /// </summary>
    private const string DATA_KEY_PRICE_STATUS = "PriceStatus";

    /// <summary>
    /// Priority data key.
    /// </summary>
    private const string DATA_KEY_PRIORITY = "Priority";

    /// <summary>
    /// Source data key.
    /// </summary>
    private const string DATA_KEY_SOURCE = "Source";

    /// <summary>
    /// TargetID data key.
    /// </summary>
    private const string DATA_KEY_TARGET_ID = "TargetID";

    /// <summary>
    /// TargetTile data key.
    /// </summary>
    private const string DATA_KEY_TARGET_TILE = "TargetTile";

    /// <summary>
    /// Text data key.
    /// </summary>
    private const string DATA_KEY_TEXT = "Text";

    /// <summary>
    /// Time data key.
    /// </summary>
    private const string DATA_KEY_TIME = "Time";

    /// <summary>
    /// TimeAway data key.
    /// </summary>
    private const string DATA_KEY_TIME_AWAY = "TimeAway";

    /// <summary>
    /// TimeSinceInstall data key.
    /// </summary>
    private const string DATA_KEY_TIME_SINCE_INSTALL = "TimeSinceInstall";

    /// <summary>
    /// TimeSinceLast data key.
    /// </summary>
    private const string DATA_KEY_TIME_SINCE_LAST = "TimeSinceLast";

    /// <summary>
    /// TimedOut data key.
    /// </summary>
    private const string DATA_KEY_TIMED_OUT = "TimedOut";

    /// <summary>
    /// TotalDamageDealt data key.
    /// </summary>
    private const string DATA_KEY_TOTAL_DAMAGE_DEALT = "TotalDamageDealt";

    /// <summary>
    /// TotalDeckSlots data key.
    /// </summary>
    private const string DATA_KEY_TOTAL_DECK_SLOTS = "TotalDeckSlots";

    /// <summary>
    /// TotalGameTime data key.
    /// </summary>
    private const string DATA_KEY_TOTAL_GAME_TIME = "TotalGameTime";

    /// <summary>
    /// TowerDamageDealt data key.
    /// </summary>
    private const string DATA_KEY_TOWER_DAMAGE_DEALT = "TowerDamageDealt";

    /// <summary>
    /// TriggeringEvent data key.
    /// </summary>
    private const string DATA_KEY_TRIGGERING_EVENT = "TriggeringEvent";

    /// <summary>
    /// TurnNumber data key.
    /// </summary>
    private const string DATA_KEY_TURN_NUMBER = "TurnNumber";

    /// <summary>
    /// Type data key.
    /// </summary>
    private const string DATA_KEY_TYPE = "Type";

    /// <summary>
    /// UnlockTimeRemaining data key.
    /// </summary>
    private const string DATA_KEY_UNLOCK_TIME_REMAINING = "UnlockTimeRemaining";

    /// <summary>
    /// UnitDamageDealt data key.
    /// </summary>
    private const string DATA_KEY_UNIT_DAMAGE_DEALT = "UnitDamageDealt";

    /// <summary>
    /// Data key.
    /// </summary>
    private const string DATA_KEY_VALUE = "Value";

    /// <summary>
    /// VideosCompletedThisLevel data key.
    /// </summary>
    private const string DATA_KEY_VIDEOS_COMPLETED_THIS_LEVEL = "VideosCompletedThisLevel";

    /// <summary>
    /// WentFirst data key.
    /// </summary>
    private const string DATA_KEY_WENT_FIRST = "WentFirst";

    /// <summary>
    /// WinLossCurrentSession data key.
    /// </summary>
    private const string DATA_KEY_WIN_LOSS_CURRENT_SESSION = "WinLossCurrentSession";

    /// <summary>
    /// Name data key.
    /// </summary>
    private const string DATA_KEY_NAME = "Name";

    /// <summary>
    /// Friendly battle.
    /// </summary>
    private const string FRIENDLY = "Friendly";

    /// <summary>
    /// Ranked battle.
    /// </summary>
    private const string RANKED = "Ranked";

    /// <summary>
    /// Training battle.
    /// </summary>
    private const string TRAINING = "Training";

    /// <summary>
    /// Unknown battle.
    /// </summary>
    private const string UNKNOWN = "Unknown";

    /// <summary>
    /// Classic game mode.
    /// </summary>
    private const string CLASSIC = "Classic";

    /// <summary>
    /// Quickplay game mode.
    /// </summary>
    private const string QUICK_PLAY = "QuickPlay";

    /// <summary>
    /// Tutorial battle.
    /// </summary>
    private const string TUTORIAL = "Tutorial";

    /// <summary>
    /// Friendly classic battle.
    /// </summary>
    private const string FRIENDLY_CLASSIC = FRIENDLY + CLASSIC;

    /// <summary>
    /// Friendly quick play battle.
    /// </summary>
    private const string FRIENDLY_QUICK_PLAY = FRIENDLY + QUICK_PLAY;

    /// <summary>
    /// Friendly unknown battle.
    /// </summary>
    private const string FRIENDLY_UNKNOWN = FRIENDLY + UNKNOWN;

    /// <summary>
    /// Ranked classic battle.
    /// </summary>
    private const string RANKED_CLASSIC = RANKED + CLASSIC;

    /// <summary>
    /// Ranked quick play battle.
    /// </summary>
    private const string RANKED_QUICK_PLAY = RANKED + QUICK_PLAY;

    /// <summary>
    /// Ranked unknown battle.
    /// </summary>
    private const string RANKED_UNKNOWN = RANKED + UNKNOWN;

    /// <summary>
    /// Training classic battle.
    /// </summary>
    private const string TRAINING_CLASSIC = TRAINING + CLASSIC;

    /// <summary>
    /// Training quick play battle.
    /// </summary>
    private const string TRAINING_QUICK_PLAY = TRAINING + QUICK_PLAY;

    /// <summary>
    /// Training unknown battle.
    /// </summary>
    private const string TRAINING_UNKNOWN = TRAINING + UNKNOWN;

    /// <summary>
    /// Tutorial classic battle.
    /// </summary>
    private const string TUTORIAL_CLASSIC = TUTORIAL + CLASSIC;

    /// <summary>
    /// Tutorial quick play battle.
    /// </summary>
    private const string TUTORIAL_QUICK_PLAY = TUTORIAL + QUICK_PLAY;

    /// <summary>
    /// Tutorial unknown battle.
    /// </summary>
    private const string TUTORIAL_UNKNOWN = TUTORIAL + UNKNOWN;

    /// <summary>
    /// Unkown classic battle.
    /// </summary>
    private const string UNKNOWN_CLASSIC = UNKNOWN + CLASSIC;

    /// <summary>
    /// Unkown quick play battle.
    /// </summary>
    private const string UNKNOWN_QUICK_PLAY = UNKNOWN + QUICK_PLAY;

    /// <summary>
    /// Unkown unknown battle.
    /// </summary>
    private const string UNKNOWN_UNKNOWN = UNKNOWN + UNKNOWN;

    #endregion

    #region DATA VALUE/KEY ARRAYS

    /// <summary>
    /// The value result dictionary.
    /// </summary>
    private static readonly Dictionary<CardInventorySource, string> DATA_VALUE_CARD_INVENTORY_SOURCE = new Dictionary<CardInventorySource, string>(new EnumEqualityComparer<CardInventorySource>())
    {
        { CardInventorySource.Invalid, "CardInventorySourceInvalid" },
        { CardInventorySource.Chest, SUBTYPE_1_CHEST },
        { CardInventorySource.DebugMenu, "DebugMenu" },
        { CardInventorySource.Donation, "Donation" },
        { CardInventorySource.ExternalOffer, "ExternalOffer" },
        { CardInventorySource.IAP, "IAP" },
        { CardInventorySource.Loot, "Loot" },
        { CardInventorySource.ProductCard, "ShopCard" },
        { CardInventorySource.ProductChest, "ShopChest" },
        { CardInventorySource.Setup, string.Empty },
        { CardInventorySource.Tutorial, TUTORIAL },
        { CardInventorySource.Upgrade, "Upgrade" },
    };

    /// <summary>
    /// The string dictionary for card rarity.
    /// </summary>
    private static readonly Dictionary<CardRarity, string> DATA_VALUE_CARD_RARITY = new Dictionary<CardRarity, string>(new EnumEqualityComparer<CardRarity>())
    {
        { CardRarity.Invalid, "CardRarityInvalid" },
        { CardRarity.Common, "Common" },
        { CardRarity.Rare, "Rare" },
        { CardRarity.Epic, "Epic" },
        { CardRarity.Legendary, "Legendary" },
    };

    /// <summary>
    /// The data value dictionary.
    /// </summary>
    private static readonly Dictionary<ChestType, string> DATA_VALUE_CHEST_TYPE = new Dictionary<ChestType, string>(new EnumEqualityComparer<ChestType>())
    {
        { ChestType.Invalid, "{0}CardRarityInvalid" },
        { ChestType.Free, "{0}Free" },
        { ChestType.FreeDelta, "{0}FreeDelta" },
        { ChestType.Quest, "{0}Quest" },
        { ChestType.Wooden, "{0}Wooden" },
        { ChestType.Silver, "{0}Silver" },
        { ChestType.SilverPlus, "{0}SilverPlus" },
        { ChestType.QuickSilver, "{0}Quicksilver" },
        { ChestType.QuickSilverPlus, "{0}QuicksilverPlus" },
        { ChestType.Gold, "{0}Gold" },
        { ChestType.GoldPlus, "{0}GoldPlus" },
        { ChestType.Giant, "{0}Giant" },
        { ChestType.GiantPlus, "{0}GiantPlus" },
        { ChestType.Mythic, "{0}Mythic" },
        { ChestType.MythicPlus, "{0}MythicPlus" },
        { ChestType.Diamond, "{0}Diamond" },
        { ChestType.DiamondPlus, "{0}DiamondPlus" },
        { ChestType.Tutorial01, "{0}Tutorial01" },
        { ChestType.Tutorial02, "{0}Tutorial02" },
        { ChestType.Tutorial03, "{0}Tutorial03" },
        { ChestType.Tutorial04, "{0}Tutorial04" },
        { ChestType.Tutorial05, "{0}Tutorial05" },
        { ChestType.Tutorial06, "{0}Tutorial06" },
    };

    /// <summary>
    /// The string dictionary for networking types.
    /// </summary>
    private static readonly Dictionary<DeviceUtilities.NetworkType, string> DATA_VALUE_NETWORK_TYPE = new Dictionary<DeviceUtilities.NetworkType, string>(new EnumEqualityComparer<DeviceUtilities.NetworkType>())
    {
        { DeviceUtilities.NetworkType.Invalid, "NetworkTypeInvalid" },
        { DeviceUtilities.NetworkType.Mobile, "Mobile" },
        { DeviceUtilities.NetworkType.WIFI, "WIFI" },
    };

    /// <summary>
    /// The data key dictionary for player resources.
    /// </summary>
    private static readonly Dictionary<PlayerResourceType, string> DATA_KEY_PLAYER_RESOURCE_TOTAL = new Dictionary<PlayerResourceType, string>(new EnumEqualityComparer<PlayerResourceType>())
    {
        { PlayerResourceType.Invalid, "PlayerResourceTotalInvalid" },
        { PlayerResourceType.CurrencyPremium, "CurrentPremiumTotal" },
        { PlayerResourceType.CurrencySoft, "CurrentPrimaryTotal" },
        { PlayerResourceType.Trophy, "CurrentTrophyTotal" },
        { PlayerResourceType.XP, "CurrentXPTotal" },
    };

    /// <summary>
    /// The string dictionary to override the data key depending on what screen source tracked a UI.
    /// </summary>
    private static readonly Dictionary<UIShowSource, string> UI_SHOW_SOURCE = new Dictionary<UIShowSource, string>(new EnumEqualityComparer<UIShowSource>())
    {
        { UIShowSource.GameNotification, "GameNotificaion" },
        { UIShowSource.HUDTopButtonCurrencyPremium, "HUDGemsButton" },
        { UIShowSource.HUDTopButtonCurrencySoft, "HUDCurrencySoftButton" },
        { UIShowSource.InternalInterstitial, "InternalInterstitial" },
        { UIShowSource.PopupCurrencyPremiumSaleButton, "PopupGemSaleButtonGetGems"},
        { UIShowSource.PopupProductCouponButton, "PopupProductCouponButton" },
        { UIShowSource.PopupNotEnoughCurrencyButtonExchange, "NotEnoughCurrencyButtonExchange"},
        { UIShowSource.PopupNotEnoughCurrencyButtonPremium, "NotEnoughCurrencyButtonPremium"},
        { UIShowSource.PopupRewardButtonClaim, "RewardClaimButton"},
        { UIShowSource.PopupVideoIncentButtonClaim, "VideoIncentButtonClaim"},
        { UIShowSource.ToastProductCoupon, "CouponToast"},
        { UIShowSource.ToastShopOffer, "ShopOfferToast"},
        { UIShowSource.ToastShopPackStatus, "ShopPackStatusToast"},
        { UIShowSource.ToastStarterPack, "StarterPackToast"},
    };

    /// <summary>
    /// The dictionary that converts <see cref="SocketErrorType"/> to a data value. 
    /// </summary>
    private static readonly Dictionary<SocketErrorType, string> DATA_VALUE_SOCKET_ERROR_TYPE = new Dictionary<SocketErrorType, string>(new EnumEqualityComparer<SocketErrorType>())
    {
        { SocketErrorType.None, "None" },
        { SocketErrorType.GameError, "GameError" },
        { SocketErrorType.ServiceUnavailable, "ServiceUnavailable" },
        { SocketErrorType.SocketError, "SocketError" },
    };

    /// <summary>
    /// The dictionary that converts a bool to a string value.
    /// </summary>
    private static readonly Dictionary<bool, string> BOOL_NAME = new Dictionary<bool, string>
    {
        { true, "True" },
        { false, "False" }
    };

    #endregion

    #region MEMBERS

    /// <summary>
    /// Events waiting until tracking is ready.
    /// </summary>
    private static Queue<MetricEventData> s_event_queue = new Queue<MetricEventData>();

    /// <summary>
    /// Whether events can be tracked.
    /// </summary>
    private static bool s_ready_to_track_events = false;

    /// <summary>
    /// The pending tracked donations.
    /// </summary>
    private Dictionary<string, PendingTrackedDonation> m_pending_tracked_donations = new Dictionary<string, PendingTrackedDonation>(4);

    /// <summary>
    /// The pool pending tracked donation.
    /// </summary>
    private List<PendingTrackedDonation> m_pool_pending_tracked_donation = new List<PendingTrackedDonation>(4);

    /// <summary>
    /// Temp card list.
    /// </summary>
    private List<CardDefinitionExternalBase> m_temp_cards = new List<CardDefinitionExternalBase>(4);

    /// <summary>
    /// Temp integer list.
    /// </summary>
    private List<int> m_temp_ints = new List<int>(4);

    /// <summary>
    /// The battle attempt begin time (in seconds).
    /// </summary>
    private double m_battle_attempt_begin_time;

    /// <summary>
    /// The battle begin time (in seconds).
    /// </summary>
    private double m_battle_begin_time;

    /// <summary>
    /// The last forced move time (in seconds).
    /// </summary>
    private double m_last_forced_move_time;

    /// <summary>
    /// The last tutorial prompt type (if any).
    /// </summary>
    private TutorialPromptType m_last_tutorial_prompt_type;

    /// <summary>
    /// The last tutorial step identifier (if any).
    /// </summary>
    private string m_last_tutorial_step_id;

    /// <summary>
    /// The mulligan begin time (in seconds).
    /// </summary>
    private double m_mulligan_begin_time;

    /// <summary>
    /// The server data load begin time (in seconds).
    /// </summary>
    private double m_server_data_load_begin_time;

    /// <summary>
    /// The map that stores the time when a ui was shown.
    /// </summary>
    private Dictionary<string, float> m_ui_show_time = new Dictionary<string, float>();

    #endregion

    #region PROPERTIES

    /// <summary>
    /// Gets or sets the number of bytes sent.
    /// </summary>
    /// <value>The number of bytes sent.</value>
    public static double NumBytesSent
    {
        get
        {
            return SaveSystem.get_double(SAVE_KEY_DATA_SENT, 0d);
        }

        set
        {
            SaveSystem.set_double(SAVE_KEY_DATA_SENT, value);
        }
    }

    /// <summary>
    /// The heartbeat seconds remaining property.
    /// </summary>
    private float HeartbeatSecondsRemaining
    {
        get
        {
            return SaveSystem.get_float(SAVE_KEY_HEARTBEAT_SECONDS_REMAINING, HEARTBEAT_RATE);
        }

        set
        {
            SaveSystem.set_float(SAVE_KEY_HEARTBEAT_SECONDS_REMAINING, value);
        }
    }

    #endregion

    #region DATA METHODS

    /// <summary>
    /// Setup this instance.
    /// </summary>
	public void setup ()
	{
		Metrics.add_global_event_data(DATA_KEY_DEPLOYED_ENVIRONMENT, EnvironmentManager.EnvironmentName.ToLower());

		try
		{
			DeviceUtilities.OnAdvertiserIDObtained += on_advertiser_id_obtained_listener;
		}
		catch(System.Exception)
		{
			return;
		}

		add_listeners();

        if (!SaveSystem.IsDataLoaded && SaveStateExporter.Errors.Count > 0)
        {
            on_load_game_state_finished_listener(false);
        }
    }

    /// <summary>
    /// Adds the listeners.
    /// </summary>
    public void add_listeners()
    {
        AchievementGroup.on_achievement_tier_claimed_event += on_achievement_tier_claimed_listener;
        AchievementGroup.on_achievement_tier_complete_event += on_achievement_tier_complete_listener;
        AdSystem.OnIncentivizedDismissedEvent += on_incentivized_dismissed_listener;
        AdSystem.OnRewardGrantedEvent += on_incentivized_award_points_listener;
        Battle.on_battle_card_play_event += on_battle_card_play_listener;
        Battle.on_battle_card_play_error_event += on_battle_card_play_error_listener;
        Battle.on_battle_init_complete_event += on_battle_init_complete_listener;

        Battle.on_battle_mulligan_phase_begin_event += on_battle_mulligan_phase_begin_listener;
        Battle.on_battle_mulligan_phase_complete_event += on_battle_mulligan_phase_complete_listener;
        Battle.on_battle_mulligan_phase_time_out_event += on_battle_mulligan_phase_time_out_listener;
        Battle.on_battle_quit_event += on_battle_quit_listener;
        Battle.on_battle_turn_end_event += on_battle_turn_end_listener;
        Battle.on_battle_unit_attack_event += on_battle_unit_attack_listener;
        Battle.on_battle_unit_attack_error_event += on_battle_unit_attack_error_listener;
        Battle.on_battle_unit_move_event += on_battle_unit_move_listener;
        Battle.on_battle_unit_move_error_event += on_battle_unit_move_error_listener;
        BattleManager.on_battle_reconnect_event += on_battle_reconnect_listener;
        BattleManager.on_match_making_begin_event += on_match_making_begin_listener;
        BattleManager.on_match_making_end_event += on_match_making_end_listener;
        BattleManager.on_battle_rewards_available_event += on_battle_rewards_available_listener;
        BattleManager.on_tutorial_server_connect_event += on_tutorial_server_connect_listener;

        BattlePlayer.on_battle_player_mana_coin_used_event += on_battle_player_mana_coin_used_listener;
        CardInventory.on_card_upgrade_started_event += on_card_upgrade_started_listener;
        CardManager.on_card_inventory_update_event += on_card_inventory_update_listener;
        ChestBase.on_chest_open_event += on_chest_open_listener;
        ChestRanked.on_chest_ranked_timer_started_event += on_chest_ranked_timer_started_listener;
        ChestManager.on_pending_ranked_chest_added_event += on_pending_ranked_chest_added_listener;
        ChestManager.on_quest_chest_change_event += on_quest_chest_change_listener;
        ChestManager.on_ranked_chest_change_event += on_ranked_chest_change_listener;
        DonationManager.on_clan_donate_cards_event += on_clan_donate_cards_listener;
        DonationManager.on_clan_claim_donations_event += on_clan_claim_donations_listener;
        DonationManager.on_clan_request_card_event += on_clan_request_card_listener;
        EnvironmentManager.on_version_override_set_event += on_version_override_set_listener;
        GameNotificationManager.on_game_notifications_fired_event += on_game_notifications_fired_listener;
        Main.on_new_session_event += on_new_session_listener;
        Main.on_notifications_toggled_event += on_notifications_toggled_listener;
        SaveSystem.on_load_game_state_finished_event += on_load_game_state_finished_listener;
        SaveSystem.on_save_game_state_event += on_save_game_state_listener;
        Main.on_server_data_load_begin_event += on_server_data_load_begin_listener;
        Main.on_server_data_loaded_event += on_server_data_loaded_listener;
        Main.on_server_data_reload_started += on_server_data_reload_listener;
        Main.on_server_data_shutdown_event += on_server_data_shutdown_listener;
        Main.PlayerProfileManager.on_arena_level_changed_event += on_arena_level_changed_listener;
        MetaGamePlayer.on_player_account_created_event += on_player_account_created_listener;
        NetworkStateManager.OnNetworkTypeChangedEvent += on_network_type_change_listener;
        PlayerResourceManager.on_player_level_up_finished_event += on_player_level_up_finished_listener;
        PopupBase.on_popup_show_event += on_popup_show_listener;
        PopupBase.on_popup_dismiss_event += on_popup_dismiss_listener;
        PopupNotEnoughCurrency.on_button_click_event += on_not_enough_currency_button_click_listner;
        PopupRateUs.on_decline_click_event += on_rate_us_decline_click_listener;
        PopupRateUs.on_rate_click_event += on_rate_us_rate_click_listener;
        ProductBase.on_purchased_event += on_product_purchase_listener;
        ProductChest.on_product_chest_open_event += on_product_chest_open_listener;
        ScreenBase.on_screen_show_event += on_screen_show_listener;
        ScreenBase.on_screen_dismiss_event += on_screen_dismiss_listener;
        ScreenBattle.on_emote_shown_event += on_emote_shown_listener;
        ScreenCardCollection.on_card_swap_event += on_card_swap_listener;
        SocialManager.on_social_login_event += on_social_login_listener;
        SocialManager.on_social_logout_event += on_social_logout_listener;
        SocketIOAdapterBase.on_socket_error_event += on_socket_error_listener;
        SocketIOAdapterBase.on_socket_ping_event += on_socket_ping_listener;
        ToastBase.on_show_tweens_finished_event += on_toast_show_tweens_finished_listener;
        ToastBase.on_toast_click_event += on_toast_click_listener;
        TutorialBase.on_tutorial_complete_event += on_tutorial_complete_listener;
        TutorialBase.on_tutorial_show_event += on_tutorial_show_listener;
        TutorialBattleBase.on_tutorial_event_dismissed_event += on_tutorial_event_dismissed_listener;
        TutorialBattleBase.on_tutorial_prompt_show_event += on_tutorial_prompt_show_listener;
        TutorialManager.on_tutorial_set_previously_completed_step_event += on_tutorial_set_previously_completed_step_listener;
        TutorialManager.on_tutorial_skip_event += on_tutorial_skip_listener;
        UIBase.on_feedback_click_event += on_feedback_click_listener;
        UnitActionLootDrop.on_loot_drop_event += on_loot_drop_listener;
        WidgetFeatureInfo.on_feature_info_dismiss_event += on_feature_info_dismiss_listener;
	}

    /// <summary>
    /// Builds the global data.
    /// </summary>
    public void setup_global_data()
    {
        Metrics.add_global_event_data(DATA_KEY_LIFETIME_SESSION_NUMBER, Main.Session.ToString());
        Metrics.add_global_event_data(DATA_KEY_CURRENT_PLAYER_LEVEL, Main.MetaGamePlayer.Level.ToString());
        Metrics.add_global_event_data(DATA_KEY_NETWORK_TYPE, DATA_VALUE_NETWORK_TYPE[NetworkStateManager.NetworkType]);
        Metrics.add_global_event_data(DATA_KEY_CURRENT_CHEST_SLOTS_OCCUPIED, MonoBehaviourSingleton<ChestManager>.Instance.NumRankedChests.ToString());
        add_global_quest_progress_data();
    }

    /// <summary>
    /// Tracks the metric event on the singleton instance.
    /// </summary>
    /// <param name="data">Data.</param>
    /// <param name="level">Level.</param>
    public static void track_event(MetricEventData data, MetricsLevel level = MetricsLevel.BASIC)
    {
        MonoBehaviourSingleton<GameMetrics>.Instance.track_metric_event(data, level);
    }

    /// <summary>
    /// Tracks the metric event.
    /// </summary>
    /// <param name="data">Data.</param>
    /// <param name="level">Level.</param>
    public void track_metric_event(MetricEventData data, MetricsLevel level = MetricsLevel.BASIC)
    {
        // Queue event if not ready to track
        if (!s_ready_to_track_events)
        {
            s_event_queue.Enqueue(data);
            return;
        }

        data.AdditionalData[DATA_KEY_LIFETIME_IN_APP] = Main.PlayTimeSeconds.ToString();
        data.AdditionalData[DATA_KEY_CURRENT_SESSION_LENGTH] = Main.SessionTimeSeconds.ToString();
        data.AdditionalData[DATA_KEY_PLAYER_RESOURCE_TOTAL[PlayerResourceType.CurrencySoft]] = MonoBehaviourSingleton<PlayerResourceManager>.Instance.get_amount(PlayerResourceType.CurrencySoft).ToString();
        data.AdditionalData[DATA_KEY_PLAYER_RESOURCE_TOTAL[PlayerResourceType.CurrencyPremium]] = MonoBehaviourSingleton<PlayerResourceManager>.Instance.get_amount(PlayerResourceType.CurrencyPremium).ToString();
        data.AdditionalData[DATA_KEY_PLAYER_RESOURCE_TOTAL[PlayerResourceType.Trophy]] = MonoBehaviourSingleton<PlayerResourceManager>.Instance.get_amount(PlayerResourceType.Trophy).ToString();
        data.AdditionalData[DATA_KEY_PLAYER_RESOURCE_TOTAL[PlayerResourceType.XP]] = MonoBehaviourSingleton<PlayerResourceManager>.Instance.get_amount(PlayerResourceType.XP).ToString();
        data.AdditionalData[DATA_KEY_CURRENT_TRUE_SKILL] = Main.PlayerRankingManager.TrueSkill.ToString();
        data.AdditionalData[DATA_KEY_CURRENT_STREAK_SCORE] = Main.PlayerRankingManager.WinStreak.ToString();
        data.AdditionalData[DATA_KEY_CURRENT_ARENA] = Main.PlayerProfileManager.LocalProfile.ArenaID.ToString();

        ChestQuest quest_chest = MonoBehaviourSingleton<ChestManager>.Instance.QuestChest;
        data.AdditionalData[DATA_KEY_QUEST_CHEST_PENDING] = (quest_chest == null || quest_chest.IsLocked) ? "0" : "1";
        data.AdditionalData[DATA_KEY_FREE_CHEST_PENDING] = (MonoBehaviourSingleton<ChestManager>.Instance.NumFreeChests < 1) ? "0" : "1";

        // Send
        Singleton<Metrics>.Instance.track_metric_event(data, level);

        // Append if debug
        if (Debug.isDebugBuild)
        {
            NumBytesSent += get_approximate_bytes(data);
        }
    }

    /// <summary>
    /// Fetches the game information.
    /// </summary>
    /// <returns>The game information.</returns>
    public string fetch_game_info()
    {
        StringBuilder builder = new StringBuilder(1024);
        if ((Main.PlayerProfileManager != null) && (Main.PlayerProfileManager.LocalProfile != null))
        {
            builder.AppendLine(string.Format("Arena: {0}", Main.PlayerProfileManager.LocalProfile.ArenaID));
        }

        builder.AppendLine(DATA_KEY_LEVEL + string.Format(": {0}", MonoBehaviourSingleton<PlayerResourceManager>.Instance.PlayerLevel));
        builder.AppendLine("LifetimeTimeInApp: " + Main.PlayTimeSeconds);
        builder.AppendLine("LifetimeSessionNumber: " + Main.Session);
        builder.AppendLine("LifetimePrimaryCurrencyGained: " + Statistics.get_num_acquired(PlayerResourceType.CurrencySoft));
        builder.AppendLine("LevelPrimaryCurrencyGained: " + Statistics.get_num_acquired_this_level(PlayerResourceType.CurrencySoft));
        builder.AppendLine("LevelPremiumCurrencySpent: " + Statistics.get_num_spent_this_level(PlayerResourceType.CurrencyPremium));
        builder.AppendLine("LevelPremiumCurrencyGained: " + Statistics.get_num_acquired_this_level(PlayerResourceType.CurrencyPremium));
        builder.AppendLine("LifetimePremiumCurrencySpent: " + Statistics.get_num_spent(PlayerResourceType.CurrencyPremium));
        builder.AppendLine("LifetimePremiumCurrencyGained: " + Statistics.get_num_acquired(PlayerResourceType.CurrencyPremium));
        builder.AppendLine("LifetimeOfferwallsCompleted: " + Statistics.NumOfferwallsCompleted);
        builder.AppendLine("LifetimeOfferwallPrimaryCurrencyGained: " + Statistics.OfferWallCurrencyPremium);
        builder.AppendLine("OfferwallPrimaryCurrencyGainedThisLevel: " + Statistics.NumAcquiredOfferwallThisLevel);
        builder.AppendLine("LifetimeVideosCompleted: " + Statistics.NumVideosCompleted);
        builder.AppendLine("VideosCompletedThisLevel: " + Statistics.NumVideosCompletedThisLevel);
        builder.AppendLine("Language: " + UIManager.Language);
        builder.AppendLine("Date: " + string.Format("{0} {1}", Main.Date.ToShortDateString(), Main.Date.ToLongTimeString()));
        builder.AppendLine("CurrentTime: " + Main.CurrentTime);

        return builder.ToString().Trim();
    }

    /// <summary>
    /// Builds the progression data.
    /// </summary>
    /// <param name="data">Data.</param>
    public void build_progression_data(Dictionary<string, string> data)
    {
        // Build data dictionary
        data[DATA_KEY_LEVEL_TIME_IN_APP] = Main.PlayTimeSecondsLevel.ToString();
        data[DATA_KEY_LEVEL_XP_EARNED] = Statistics.get_num_acquired_this_level(PlayerResourceType.XP).ToString();
        data[DATA_KEY_LEVEL_CURRENCY_SOFT_SPENT] = Statistics.get_num_spent_this_level(PlayerResourceType.CurrencySoft).ToString();
        data[DATA_KEY_LEVEL_CURRENCY_SOFT_GAINED] = Statistics.get_num_acquired_this_level(PlayerResourceType.CurrencySoft).ToString();
        data[DATA_KEY_LIFETIME_CURRENCY_SOFT_SPENT] = Statistics.get_num_spent(PlayerResourceType.CurrencySoft).ToString();
        data[DATA_KEY_LIFETIME_CURRENCY_SOFT_GAINED] = Statistics.get_num_acquired(PlayerResourceType.CurrencySoft).ToString();
        data[DATA_KEY_LEVEL_CURRENCY_PREMIUM_SPENT] = Statistics.get_num_spent_this_level(PlayerResourceType.CurrencyPremium).ToString();
        data[DATA_KEY_LEVEL_CURRENCY_PREMIUM_GAINED] = Statistics.get_num_acquired_this_level(PlayerResourceType.CurrencyPremium).ToString();
        data[DATA_KEY_LIFETIME_PREMIUM_CURRENCY_SPENT] = Statistics.get_num_spent(PlayerResourceType.CurrencyPremium).ToString();
        data[DATA_KEY_LIFETIME_PREMIUM_CURRENCY_GAINED] = Statistics.get_num_acquired(PlayerResourceType.CurrencyPremium).ToString();
        data[DATA_KEY_LEVEL_TROPHIES_GAINED] = Statistics.get_num_acquired_this_level(PlayerResourceType.Trophy).ToString();
        data[DATA_KEY_LEVEL_CARDS_LEVELED] = Statistics.NumCardsUpgradedThisLevel.ToString();
        data[DATA_KEY_LEVEL_CARDS_UNLOCKED] = Statistics.NumCardsUnlockedThisLevel.ToString();
        data[DATA_KEY_LIFETIME_CARDS_LEVELED] = Statistics.NumCardsUpgraded.ToString();
        data[DATA_KEY_LIFETIME_CARDS_UNLOCKED] = Main.CardManager.Inventory.Count.ToString();
        data[DATA_KEY_STARTING_EPIC] = Main.CardManager.StartingEpicID;
        data[DATA_KEY_LEVEL_BATTLES_PLAYED] = Statistics.NumBattlesPlayedThisLevel.ToString();
        data[DATA_KEY_LEVEL_BATTLES_WON] = Statistics.NumBattlesWonThisLevel.ToString();
        data[DATA_KEY_LIFETIME_BATTLES_PLAYED] = Main.PlayerRankingManager.BattlesPlayed.ToString();
        data[DATA_KEY_LIFETIME_BATTLES_WON] = Main.PlayerRankingManager.BattlesWon.ToString();
        data[DATA_KEY_LIFETIME_OFFERWALLS_COMPLETED] = Statistics.NumOfferwallsCompleted.ToString();
        data[DATA_KEY_LIFETIME_OFFERWALL_PRIMARY_CURRENCY_GAINED] = Statistics.OfferWallCurrencyPremium.ToString();
        data[DATA_KEY_OFFERWALL_PREMIUM_CURRENCY_GAINED_THIS_LEVEL] = Statistics.NumAcquiredOfferwallThisLevel.ToString();
        data[DATA_KEY_LIFETIME_VIDEOS_COMPLETED] = Statistics.NumVideosCompleted.ToString();
        data[DATA_KEY_VIDEOS_COMPLETED_THIS_LEVEL] = Statistics.NumVideosCompletedThisLevel.ToString();
        data[DATA_KEY_LANGUAGE] = UIManager.Language;
        data[DATA_KEY_DATE] = string.Format("{0} {1}", Main.Date.ToShortDateString(), Main.Date.ToLongTimeString());
        data[DATA_KEY_CURRENT_TIME] = Main.CurrentTime.ToString();
        data[DATA_KEY_LIFETIME_PURCHASES_COMPLETED] = ProductIAP.NumPurchasesAll.ToString();
    }

    /// <summary>
    /// Builds the pack data.
    /// </summary>
    /// <param name="data">Data.</param>
    /// <param name="pack">Pack.</param>
    public void build_pack_data(Dictionary<string, string> data, ProductIAPPack pack)
    {
        // Build contents dictionary
        Dictionary<string, object> pack_contents = build_pack_contents(pack);

        // Build data dictionary
        data[DATA_KEY_CONTENTS] = pack_contents.to_json();
        data[DATA_KEY_TOTAL_DECK_SLOTS] = 3.ToString();
        data[DATA_KEY_PRESET_PACK] = BOOL_NAME[!pack.IsRandom];
        data[DATA_KEY_RELATIVE_VALUE] = pack.RelativeValue.ToString();
        data[DATA_KEY_SHOP_PLACEMENT] = ProductIAPPack.SHOP_POSITION_STRINGS[pack.ShopPosition];
        data[DATA_KEY_UNLOCK_TIME_REMAINING] = pack.SecondsUntilExpiration.ToString();
        data[DATA_KEY_ACTIVE_DURATION_TIME] = pack.Duration.ToString();
        data[DATA_KEY_LIFETIME_RANKED_CHESTS_EARNED] = (Statistics.NumChestsOpenedRanked + MonoBehaviourSingleton<ChestManager>.Instance.NumRankedChests).ToString();

        if (MonoBehaviourSingleton<ClanManager>.Instance.CurrentClan != null)
        {
            data[DATA_KEY_CURRENT_CLAN] = MonoBehaviourSingleton<ClanManager>.Instance.CurrentClan.ClanTag;
            data[DATA_KEY_CURRENT_CLAN_RANK] = MonoBehaviourSingleton<ClanManager>.Instance.CurrentClanRole;
        }

        if (pack.Contents != null)
        {
            if (pack.Contents.Count >= 1)
            {
                data[DATA_KEY_CONTENT_TYPE_1] = ProductIAPPack.CONTENT_TYPE_STRINGS[pack.Contents[0].ContentType];
            }

            if (pack.Contents.Count >= 3)
            {
                data[DATA_KEY_CONTENT_TYPE_2] = ProductIAPPack.CONTENT_TYPE_STRINGS[pack.Contents[2].ContentType];
            }
        }

        // Build win-loss list
        StringBuilder win_loss = new StringBuilder();
        win_loss.Append("[");

        for (int i = 0; i < Main.BattleManager.WinLossCurrentSession.Count; ++i)
        {
            if (i > 0)
            {
                win_loss.Append(',');
            }

            win_loss.Append('"');
            win_loss.Append(EnumCache.BATTLE_RESULT[Main.BattleManager.WinLossCurrentSession[i]]);
            win_loss.Append('"');
        }

        win_loss.Append("]");
        data[DATA_KEY_WIN_LOSS_CURRENT_SESSION] = win_loss.ToString();

        // Build pack list
        List<CardReferenceBase> deck = Main.DeckManager.ActiveDeck.Cards;
        StringBuilder deck_builder = new StringBuilder("[");

        for (int i = 0; i < deck.Count; ++i)
        {
            CardReferenceBase reference = deck[i];

            if (reference == null)
            {
                continue;
            }

            if (i > 0)
            {
                deck_builder.Append(',');
            }

            deck_builder.Append("{\"id\":\"");
            deck_builder.Append(reference.BaseID);
            deck_builder.Append("\",\"lvl\":");
            deck_builder.Append(reference.Level);
            deck_builder.Append("}");
        }

        deck_builder.Append("]");
        data[DATA_KEY_CURRENT_DECK] = deck_builder.ToString();

        // Build token data
        if (MonoBehaviourSingleton<ProductManager>.Instance.PackMetricsData != null)
        {
            foreach (KeyValuePair<string, object> entry in MonoBehaviourSingleton<ProductManager>.Instance.PackMetricsData)
            {
                string entry_value = entry.Value as string;
                if (entry_value != null)
                {
                    data[entry.Key] = entry_value;
                }
                else
                {
                    data[entry.Key] = JSONUtility.encode_json(entry.Value);
                }
            }
        }

        // Build chest dictionary
        Dictionary<string, object> chest_json = new Dictionary<string, object>(MonoBehaviourSingleton<ChestManager>.Instance.NumRankedChestSlots);

        foreach (ChestRanked chest in MonoBehaviourSingleton<ChestManager>.Instance.RankedChests)
        {
            if (chest == null)
            {
                continue;
            }

            Dictionary<string, object> chest_data = chest.get_chest_data();
            chest_data["index"] = chest.Index;
            chest_data["display_at"] = chest.TimeUnlock.HasValue ? chest.TimeUnlock.Value : -1d;
            chest_data["arena"] = chest.Arena;
            chest_data["can_upgrade"] = chest.CanUpgrade;
            chest_data["per_chest_limit"] = chest.NumTimerReductionsAllowed;

            chest_json[chest.Index] = chest_data;
        }

        data[DATA_KEY_CHESTS_IN_SLOTS] = chest_json.to_json();
    }

    /// <summary>
    /// Builds the shop contents.
    /// </summary>
    /// <param name="data">Data.</param>
    public void build_shop_contents(Dictionary<string, string> data)
    {
        List<ProductIAPPack> available_packs = MonoBehaviourSingleton<ProductManager>.Instance.get_available_products_iap_pack();
        List<Dictionary<string, object>> packs = new List<Dictionary<string, object>>(available_packs.Count);

        for (int i = 0; i < available_packs.Count; ++i)
        {
            ProductIAPPack pack = available_packs[i];
            packs.Add(build_pack_contents(pack));
        }

        data[DATA_KEY_CONTENTS] = packs.to_json();
    }

    #endregion

    #region GAME HANDLING METHODS

    /// <summary>
    /// Gets the approximate bytes.
    /// </summary>
    /// <returns>The approximate bytes.</returns>
    private static long get_approximate_bytes(MetricEventData data)
    {
        long bytes = 0L;

        if (data.EventName != null)
        {
            bytes += Encoding.UTF8.GetByteCount(data.EventName);
        }

        if (data.AdditionalData != null)
        {
            foreach (KeyValuePair<string, string> entry in data.AdditionalData)
            {
                bytes += Encoding.UTF8.GetByteCount(entry.Key);

                if (entry.Value != null)
                {
                    bytes += Encoding.UTF8.GetByteCount(entry.Value);
                }
            }
        }

        return bytes;
    }

    /// <summary>
    /// Adds a chest identifier.
    /// </summary>
    /// <param name="data">Data.</param>
    /// <param name="chest">Chest.</param>
    private void add_chest_id(Dictionary<string, string> data, ChestBase chest)
    {
        data[DATA_KEY_CHEST_ID] = chest.ChestID;
    }

    /// <summary>
    /// Adds a battle token.
    /// </summary>
    /// <param name="data">Data.</param>
    /// <param name="chest_ranked">Chest ranked.</param>
    private void add_battle_token(Dictionary<string, string> data, ChestRanked chest_ranked)
    {
        data[DATA_KEY_MATCH_TOKEN] = chest_ranked.BattleToken;
    }

    /// <summary>
    /// Adds the chest identifier and battle token.
    /// </summary>
    /// <param name="data">Data.</param>
    /// <param name="chest">Chest.</param>
    private void add_chest_id_and_battle_token(Dictionary<string, string> data, ChestBase chest)
    {
        add_chest_id(data, chest);

        ChestRanked chest_ranked = chest as ChestRanked;
        if (chest_ranked != null)
        {
            add_battle_token(data, chest_ranked);
        }
    }

    /// <summary>
    /// Adds the chest identifier and battle token.
    /// </summary>
    /// <param name="data">Data.</param>
    /// <param name="chest_ranked">Chest ranked.</param>
    private void add_chest_id_and_battle_token(Dictionary<string, string> data, ChestRanked chest_ranked)
    {
        add_chest_id(data, chest_ranked);
        add_battle_token(data, chest_ranked);
    }

    /// <summary>
    /// Logging method
    /// </summary>
    /// <param name="data">Data to log</param>
    [System.Diagnostics.Conditional("DEBUG")]
    [System.Diagnostics.Conditional("UNITY_EDITOR")]
    private void log(MetricEventData data)
    {
        string event_string = data.EventName;
        if (data.HasEventValue)
        {
            event_string += ": " + data.ValueToString;
        }

        if (!string.IsNullOrEmpty(data.TertiaryType))
        {
            event_string = data.TertiaryType + "/" + event_string;
        }

        if (!string.IsNullOrEmpty(data.SecondaryType))
        {
            event_string = data.SecondaryType + "/" + event_string;
        }

        if (!string.IsNullOrEmpty(data.PrimaryType))
        {
            event_string = data.PrimaryType + "/" + event_string;
        }

        event_string = "New Event - " + event_string;
        if ((data.AdditionalData != null) && (data.AdditionalData.Count > 0))
        {
            event_string += " [ ";
            foreach (KeyValuePair<string, string> entry in data.AdditionalData)
            {
                event_string += " {" + entry.Key + ": " + entry.Value + "} ";
            }

            event_string += " ]";
        }

        if (UnityEngine.Application.isEditor)
        {
            event_string = "<color=olive>" + event_string + "</color>";
        }

        Main.collect_garbage();
    }

    /// <summary>
    /// Gets a data category for the specified UI.
    /// </summary>
    /// <returns>The ui category.</returns>
    /// <param name="ui_base">Ui base.</param>
    private string get_ui_category(UIBase ui_base)
    {
        if (ui_base is ScreenShop)
        {
            return SUBTYPE_3_SHOP;
        }
        else if (ui_base is PopupConfirmation)
        {
            return SUBTYPE_3_CONFIRMATION;
        }

        return null;
    }

    /// <summary>
    /// Builds the battle action parameter.
    /// </summary>
    /// <returns>The battle action parameter.</returns>
    private void build_battle_action_data(Battle battle, BattleEventBase battle_event, Dictionary<string, string> data)
    {
        data[DATA_KEY_TURN_NUMBER] = (battle.Round + 1).ToString();

        UnitBase player_tower = battle.UnitManager.get_tower(BattlePlayerType.Local);
        if (player_tower != null)
        {
            data[DATA_KEY_PLAYER_TOWER_HEALTH] = player_tower.CurrentHP.ToString();
        }

        UnitBase enemy_tower = battle.UnitManager.get_tower(BattlePlayerType.Enemy);
        if (enemy_tower != null)
        {
            data[DATA_KEY_ENEMY_TOWER_HEALTH] = enemy_tower.CurrentHP.ToString();
        }

        if (battle_event == null)
        {
            return;
        }

        data[DATA_KEY_TARGET_TILE] = battle_event.Position.Index.ToString();

        UnitBase target = battle.UnitManager.get_unit(battle_event.Position);
        if (target != null)
        {
            data[DATA_KEY_TARGET_ID] = target.CardID;
        }
    }

    /// <summary>
    /// Builds the damage stats.
    /// </summary>
    /// <param name="damage_stats">Damage stats.</param>
    /// <param name="data">Data.</param>
    private void build_damage_stats(DamageStats damage_stats, Dictionary<string, string> data)
    {
        if (damage_stats == null)
        {
            return;
        }

        data[DATA_KEY_TOTAL_DAMAGE_DEALT] = damage_stats.TotalDamage.ToString();
        data[DATA_KEY_UNIT_DAMAGE_DEALT] = damage_stats.UnitDamage.ToString();
        data[DATA_KEY_TOWER_DAMAGE_DEALT] = damage_stats.TowerDamage.ToString();
        data[DATA_KEY_LETHAL_DAMAGE_DEALT] = BOOL_NAME[damage_stats.IsLethal];
    }

    /// <summary>
    /// Builds the latency data.
    /// </summary>
    /// <param name="ping_info">Ping info.</param>
    /// <param name="data">Data.</param>
    private void build_latency_data(PingInfo ping_info, Dictionary<string, string> data, bool include_current)
    {
        data[DATA_KEY_AVG_LATENCY] = (ping_info.LatencyAvg * 1000d).ToString();
        data[DATA_KEY_MAX_LATENCY] = (ping_info.LatencyMax * 1000d).ToString();

        if (include_current)
        {
            data[DATA_KEY_LATENCY] = (ping_info.Latency * 1000d).ToString();
        }
    }

    /// <summary>
    /// Builds the pack contents.
    /// </summary>
    /// <returns>The pack contents.</returns>
    /// <param name="pack">Pack.</param>
    private Dictionary<string, object> build_pack_contents(ProductIAPPack pack)
    {
        // Build list
        List<Dictionary<string, string>> contents = new List<Dictionary<string, string>>(pack.Contents.Count);
        for (int i = 0; i < pack.Contents.Count; ++i)
        {
            PackContentBase content_base = pack.Contents[i];
            Dictionary<string, string> content_data = new Dictionary<string, string>();

            content_data[DATA_KEY_TYPE] = ProductIAPPack.CONTENT_TYPE_STRINGS[content_base.ContentType];

            PackContentCard pack_content_card = content_base as PackContentCard;
            if (pack_content_card != null)
            {
                content_data["CardID"] = pack_content_card.CardDefinition.BaseID;
                content_data["Amount"] = pack_content_card.Amount.ToString();
            }

            PackContentChest pack_content_chest = content_base as PackContentChest;
            if (pack_content_chest != null)
            {
                content_data[DATA_KEY_CHEST_ID] = string.Format(DATA_VALUE_CHEST_TYPE[pack_content_chest.Chest.ChestType], string.Empty);
                content_data["Arena"] = pack_content_chest.ArenaID.ToString();
            }

            PackContentCurrency pack_content_currency = content_base as PackContentCurrency;
            if (pack_content_currency != null)
            {
                content_data["Amount"] = pack_content_currency.Amount.Amount.ToString();
            }

            contents.Add(content_data);
        }

        Dictionary<string, object> json_data = new Dictionary<string, object>()
        {
            { "PackageID", pack.ProductID },
            { "OfferID", pack.OfferID },
            { "HasBeenPurchased", BOOL_NAME[pack.HasBeenPurchased] },
            { DATA_KEY_CONTENTS, contents }
        };

        return json_data;
    }

    /// <summary>
    /// Heartbeat coroutine.
    /// </summary>
    private IEnumerator heartbeat_coroutine()
    {
        Dictionary<string, string> data = new Dictionary<string, string>();
        WaitForSeconds poll_rate = new WaitForSeconds(HEARTBEAT_POLL_RATE);

        while (true)
        {
            // Wait for poll
            yield return poll_rate;

            // Decrement
            HeartbeatSecondsRemaining -= HEARTBEAT_POLL_RATE;

            // Check if in game
            if (!Main.IsServerDataLoaded)
            {
                continue;
            }

            // Check if we should trigger
            if (HeartbeatSecondsRemaining > 0f)
            {
                continue;
            }

            // Check if we can track events
            if (!s_ready_to_track_events)
            {
                continue;
            }

            HeartbeatSecondsRemaining = HEARTBEAT_RATE;

            // Track event
            build_progression_data(data);
            track_event(new MetricEventData("Heartbeat", SUBTYPE_1_GAMEPLAY, SUBTYPE_1_PROGRESSION, data));
            Main.collect_garbage();
        }
    }

    #endregion

    #region EVENT HANDLING METHODS

    /// <summary>
    /// Event handler for a game notification being fired.
    /// </summary>
    private void on_game_notifications_fired_listener()
    {
        List<GameNotificationBase> notifications = MonoBehaviourSingleton<GameNotificationManager>.Instance.PreviousNotificationsFired;
        if (notifications.Count == 0)
        {
            return;
        }

        Dictionary<string, string> data = new Dictionary<string, string>();

        IEnumerable<string> types = notifications.Select(x => EnumCache.NOTIFICATION_TYPE[x.NotificationType]);
        int forgot_to_open_chest_count = notifications.FindAll(x => (x.NotificationType >= NotificationType.ChestUnlockedLapsed01) && (x.NotificationType == NotificationType.ChestUnlockedLapsed01)).Count;
        int quest_chest_ready_count = notifications.FindAll(x => x.NotificationType == NotificationType.QuestChestAvailable).Count;
        int battle_awaits_count = notifications.FindAll(x => (x.NotificationType >= NotificationType.PlayerLapsed00) && (x.NotificationType <= NotificationType.PlayerLapsed05)).Count;
        int card_request_available_count = notifications.FindAll(x => x.NotificationType == NotificationType.CardRequestAvailable).Count;
        int card_remembered_to_request_count = notifications.FindAll(x => x.NotificationType == NotificationType.CardRequestLapsed).Count;

        GameNotificationBase last_notification = notifications[0];
        for (int i = 1; i < notifications.Count; ++i)
        {
            if (notifications[i].FireTime > last_notification.FireTime)
            {
                last_notification = notifications[i];
            }
        }

        data[DATA_KEY_SENT_LIST] = JSONUtility.encode_json(types);
        data[DATA_KEY_LAST_SENT] = EnumCache.NOTIFICATION_TYPE[last_notification.NotificationType];
        data[DATA_KEY_TIME_AWAY] = MonoBehaviourSingleton<GameNotificationManager>.Instance.TimeSinceNotificationsFired.TotalSeconds.ToString(System.Globalization.CultureInfo.InvariantCulture);
        data[DATA_KEY_FORGOT_CHEST_TIMES_SENT] = forgot_to_open_chest_count.ToString();
        data[DATA_KEY_QUEST_CHEST_READY_TIMES_SENT] = quest_chest_ready_count.ToString();
        data[DATA_KEY_BATTLE_AWAITS_TIMES_SENT] = battle_awaits_count.ToString();
        data[DATA_KEY_CARD_REQUEST_AVAILABLE_TIMES_SENT] = card_request_available_count.ToString();
        data[DATA_KEY_CARD_REMEMBER_TO_REQUEST_TIMES_SENT] = card_remembered_to_request_count.ToString();

        track_event(new MetricEventData("Sent", SUBTYPE_2_LOCAL, SUBTYPE_1_NOTIFICATION, data));
    }

    /// <summary>
    /// Event handler for an achievement tier being claimed.
    /// </summary>
    /// <param name="achievement_group">Achievement group.</param>
    /// <param name="tier">Tier.</param>
    /// <param name="success">Success.</param>
    private void on_achievement_tier_claimed_listener(AchievementGroup achievement_group, int tier, bool success)
    {
        if (!success)
        {
            return;
        }

        Dictionary<string, string> data = new Dictionary<string, string>();

        build_progression_data(data);
        data[DATA_KEY_TYPE] = achievement_group.ObjectName;
        data[DATA_KEY_LEVEL] = (tier + 1).ToString();

        track_event(new MetricEventData("Claimed", SUBTYPE_1_GAMEPLAY, SUBTYPE_1_PROGRESSION, SUBTYPE_3_ACHIEVEMENTS, data, tier));
    }

    /// <summary>
    /// Event handler for an achievement tier being complete.
    /// </summary>
    /// <param name="achievement_group">Achievement group.</param>
    /// <param name="tier">Tier.</param>
    private void on_achievement_tier_complete_listener(AchievementGroup achievement_group, int tier)
    {
        Dictionary<string, string> data = new Dictionary<string, string>();

        build_progression_data(data);
        data[DATA_KEY_TYPE] = achievement_group.ObjectName;

        track_event(new MetricEventData("Completed", SUBTYPE_1_GAMEPLAY, SUBTYPE_1_PROGRESSION, SUBTYPE_3_ACHIEVEMENTS, data, tier));
        Main.collect_garbage();
    }

    /// <summary>
    /// Event handler for an arena level change.
    /// </summary>
    /// <param name="old_arena">Old arena.</param>
    /// <param name="new_arena">New arena.</param>
    private void on_arena_level_changed_listener(int old_arena, int new_arena)
    {
        if (Main.PlayerProfileManager == null || Main.PlayerProfileManager.LocalProfile == null)
        {
            return;
        }

        switch (Main.PlayerProfileManager.LocalProfile.MaxArenaLevel)
        {
            case 2:
                track_ppe_event("ReachArena2");
                break;
            case 3:
                track_ppe_event("ReachArena3");
                break;
            case 4:
                track_ppe_event("ReachArena4");
                break;
        }
    }

    /// <summary>
    /// Event handler for a card being played in battle.
    /// </summary>
    private void on_battle_card_play_listener(Battle battle, CardActionPlay play_action)
    {
        if (play_action == null || play_action.OwnerType != BattlePlayerType.Local)
        {
            return;
        }

        Dictionary<string, string> data = new Dictionary<string, string>();
        build_battle_action_data(battle, play_action, data);
        build_damage_stats(play_action.DamageStats, data);
        data[DATA_KEY_CARD_NAME] = play_action.CardReference.BaseID;
        data[DATA_KEY_LEVEL] = play_action.CardReference.Level.ToString();
        data[DATA_KEY_MATCH_TOKEN] = battle.BattleToken;

        switch (play_action.CardReference.CardType)
        {
            case CardType.Spell:
                data[DATA_KEY_TYPE] = "spell";
                break;
            case CardType.Tower:
                data[DATA_KEY_TYPE] = "tower";
                break;
            case CardType.Unit:
                data[DATA_KEY_TYPE] = "unit";
                break;
        }

        track_event(new MetricEventData("CardPlayed", SUBTYPE_1_GAMEPLAY, SUBTYPE_2_BATTLE, data));
    }

    /// <summary>
    /// Event handler for a card being played in battle that failed.
    /// </summary>
    private void on_battle_card_play_error_listener(CardReferenceBase card, IntVector2 board_position, PlayerActionError error)
    {
        if (card == null || board_position == null)
        {
            return;
        }

        // Filter out erroneous client-side error messages (like trying to play while animations are playing)
        if (error == PlayerActionError.None || error == PlayerActionError.Invalid)
        {
            return;
        }

        Dictionary<string, string> data = new Dictionary<string, string>();

        data[DATA_KEY_CARD_NAME] = card.BaseID;
        data[DATA_KEY_TARGET_TILE] = board_position.Index.ToString();
        data[DATA_KEY_MATCH_TOKEN] = Main.BattleManager.MatchToken;

        switch (card.CardType)
        {
            case CardType.Spell:
                data[DATA_KEY_TYPE] = "spell";
                break;
            case CardType.Tower:
                data[DATA_KEY_TYPE] = "tower";
                break;
            case CardType.Unit:
                data[DATA_KEY_TYPE] = "unit";
                break;
        }

        string error_string;

        if (StringDefinitions.KEYS_ERROR_PLAYER_ACTION.TryGetValue(error, out error_string))
        {
            data[DATA_KEY_TEXT] = error_string;
        }

        track_event(new MetricEventData("InvalidMoveAttempted", SUBTYPE_1_GAMEPLAY, SUBTYPE_2_BATTLE, data));
    }

    /// <summary>
    /// Event handler for a unit attacking another unit that finished.
    /// </summary>
    /// <param name="battle">Battle.</param>
    /// <param name="action">Action.</param>
    /// <param name="is_move_attack">Is move attack.</param>
    private void on_battle_unit_attack_listener(Battle battle, UnitActionAttack action, bool is_move_attack)
    {
        if (action == null)
        {
            return;
        }

        UnitBase unit = action.Unit;
        if (unit == null || unit.Owner == null || unit.Owner.BattlePlayerType != BattlePlayerType.Local)
        {
            return;
        }

        Dictionary<string, string> data = new Dictionary<string, string>();
        build_battle_action_data(battle, action, data);
        build_damage_stats(action.DamageStats, data);
        data[DATA_KEY_TYPE] = is_move_attack ? "move-attack" : "attack";
        data[DATA_KEY_CARD_NAME] = unit.CardID;
        data[DATA_KEY_LEVEL] = unit.Level.ToString();
        data[DATA_KEY_MATCH_TOKEN] = Main.BattleManager.MatchToken;
        track_event(new MetricEventData("UnitActionTaken", SUBTYPE_1_GAMEPLAY, SUBTYPE_2_BATTLE, data));
    }

    /// <summary>
    /// Event handler for a unit attacking another unit that failed.
    /// </summary>
    private void on_battle_unit_attack_error_listener(UnitBase attacker, UnitBase target, PlayerActionError error)
    {
        if (attacker == null || target == null)
        {
            return;
        }

        // Filter out erroneous client-side error messages (like trying to move while animations are playing)
        if (error == PlayerActionError.None || error == PlayerActionError.Invalid)
        {
            return;
        }

        Dictionary<string, string> data = new Dictionary<string, string>();

        data[DATA_KEY_CARD_NAME] = attacker.CardID;
        data[DATA_KEY_TARGET_TILE] = target.BoardPosition.Index.ToString();
        data[DATA_KEY_MATCH_TOKEN] = Main.BattleManager.MatchToken;

        int distance = IntVector2.distance(attacker.BoardPosition, target.BoardPosition);

        if (distance <= attacker.AttackRange)
        {
            data[DATA_KEY_TYPE] = "attack";
        }
        else
        {
            data[DATA_KEY_TYPE] = "move-attack";
        }

        string error_string;

        if (StringDefinitions.KEYS_ERROR_PLAYER_ACTION.TryGetValue(error, out error_string))
        {
            data[DATA_KEY_TEXT] = error_string;
        }

        track_event(new MetricEventData("InvalidMoveAttempted", SUBTYPE_1_GAMEPLAY, SUBTYPE_2_BATTLE, data));
    }

    /// <summary>
    /// Event handler for a unit moving.
    /// </summary>
    private void on_battle_unit_move_listener(Battle battle, UnitActionMove action)
    {
        if (action == null)
        {
            return;
        }

        UnitBase unit = action.Unit;
        if (unit == null || unit.Owner == null || unit.Owner.BattlePlayerType != BattlePlayerType.Local)
        {
            return;
        }

        Dictionary<string, string> data = new Dictionary<string, string>();
        build_battle_action_data(battle, action, data);
        data[DATA_KEY_TYPE] = "move";
        data[DATA_KEY_CARD_NAME] = unit.CardID;
        data[DATA_KEY_LEVEL] = unit.Level.ToString();
        data[DATA_KEY_MATCH_TOKEN] = Main.BattleManager.MatchToken;
        track_event(new MetricEventData("UnitActionTaken", SUBTYPE_1_GAMEPLAY, SUBTYPE_2_BATTLE, data));
    }

    /// <summary>
    /// Event handler for a unit moving that failed.
    /// </summary>
    private void on_battle_unit_move_error_listener(UnitBase unit, IntVector2 board_position, PlayerActionError error)
    {
        if (unit == null || board_position == null)
        {
            return;
        }

        // Filter out erroneous client-side error messages (like trying to move while animations are playing)
        if (error == PlayerActionError.None || error == PlayerActionError.Invalid)
        {
            return;
        }

        Dictionary<string, string> data = new Dictionary<string, string>();

        data[DATA_KEY_CARD_NAME] = unit.CardID;
        data[DATA_KEY_TARGET_TILE] = board_position.Index.ToString();
        data[DATA_KEY_MATCH_TOKEN] = Main.BattleManager.MatchToken;

        data[DATA_KEY_TYPE] = "move";

        string error_string;

        if (StringDefinitions.KEYS_ERROR_PLAYER_ACTION.TryGetValue(error, out error_string))
        {
            data[DATA_KEY_TEXT] = error_string;
        }

        track_event(new MetricEventData("InvalidMoveAttempted", SUBTYPE_1_GAMEPLAY, SUBTYPE_2_BATTLE, data));
    }

    /// <summary>
    /// Gets the battle type parameter value.
    /// </summary>
    /// <returns>The battle type parameter value.</returns>
    /// <param name="battle">Battle.</param>
    public static string get_battle_type_parameter_value(Battle battle)
    {
        BattleTutorial battle_tutorial = battle as BattleTutorial;
        return get_battle_type_parameter_value(battle.BattleType, battle.GameMode, (battle_tutorial != null) ? battle_tutorial.TutorialID : null);
    }

    /// <summary>
    /// Gets the battle type parameter value.
    /// </summary>
    /// <returns>The battle type parameter value.</returns>
    /// <param name="battle_type">Battle type.</param>
    /// <param name="game_mode">Game mode.</param>
    /// <param name="tutorial_id">Tutorial identifier.</param>
    public static string get_battle_type_parameter_value(BattleType battle_type, GameMode game_mode, string tutorial_id = null)
    {
        string battle_type_parameter = null;

        switch (battle_type)
        {
            case BattleType.Ranked:
                switch (game_mode)
                {
                    case (GameMode.Classic):
                        battle_type_parameter = RANKED_CLASSIC;
                        break;
                    case (GameMode.QuickPlay):
                        battle_type_parameter = RANKED_QUICK_PLAY;
                        break;
                    default:
                        battle_type_parameter = RANKED_UNKNOWN;
                        break;
                }
                break;
            case BattleType.Clan:
                switch (game_mode)
                {
                    case (GameMode.Classic):
                        battle_type_parameter = FRIENDLY_CLASSIC;
                        break;
                    case (GameMode.QuickPlay):
                        battle_type_parameter = FRIENDLY_QUICK_PLAY;
                        break;
                    default:
                        battle_type_parameter = FRIENDLY_UNKNOWN;
                        break;
                }
                break;
            case BattleType.Training:
                switch (game_mode)
                {
                    case (GameMode.Classic):
                        battle_type_parameter = TRAINING_CLASSIC;
                        break;
                    case (GameMode.QuickPlay):
                        battle_type_parameter = TRAINING_QUICK_PLAY;
                        break;
                    default:
                        battle_type_parameter = TRAINING_UNKNOWN;
                        break;
                }
                break;
            case BattleType.TrainingTutorial:
            case BattleType.Tutorial:
                if (tutorial_id != null)
                {
                    battle_type_parameter = tutorial_id;
                }
                else
                {
                    switch (game_mode)
                    {
                        case (GameMode.Classic):
                            battle_type_parameter = TUTORIAL_CLASSIC;
                            break;
                        case (GameMode.QuickPlay):
                            battle_type_parameter = TUTORIAL_QUICK_PLAY;
                            break;
                        default:
                            battle_type_parameter = TUTORIAL_UNKNOWN;
                            break;
                    }
                }
                break;
            default:
                switch (game_mode)
                {
                    case (GameMode.Classic):
                        battle_type_parameter = UNKNOWN_CLASSIC;
                        break;
                    case (GameMode.QuickPlay):
                        battle_type_parameter = UNKNOWN_QUICK_PLAY;
                        break;
                    default:
                        battle_type_parameter = UNKNOWN_UNKNOWN;
                        break;
                }
                break;
        }

        return battle_type_parameter;
    }

    /// <summary>
    /// Event handler for a battle being initialized.
    /// </summary>
    /// <param name="battle">Battle object.</param>
    private void on_battle_init_complete_listener(Battle battle, bool is_reconnect)
    {
        m_battle_begin_time = Time.realtimeSinceStartup;
        m_last_forced_move_time = 0f;

        Dictionary<string, string> data = new Dictionary<string, string>();
        data[DATA_KEY_TYPE] = get_battle_type_parameter_value(battle);
        data[DATA_KEY_MATCH_TOKEN] = Main.BattleManager.MatchToken;

        // Build load time
        int load_time_int = (int)System.Math.Ceiling(Main.CurrentTime - m_battle_attempt_begin_time);
        data[DATA_KEY_LOAD_TIME] = load_time_int.ToString();

        string event_name;
        string event_type;

        if (is_reconnect)
        {
            event_name = "MatchReconnectComplete";
            event_type = SUBTYPE_1_PERFORMANCE;
        }
        else
        {
            event_name = "Started";
            event_type = SUBTYPE_1_GAMEPLAY;

            // Build deck list
            BattlePlayer player = battle.get_player(BattlePlayerType.Local);
            if (player != null)
            {
                StringBuilder deck_builder = new StringBuilder("[");

                for (int i = 0; i < player.Hand.Count; ++i)
                {
                    CardReferenceBase reference = player.Hand[i];

                    if (reference == null)
                    {
                        continue;
                    }

                    if (i > 0)
                    {
                        deck_builder.Append(',');
                    }

                    deck_builder.Append(reference.BaseID);
                }

                deck_builder.Append("]");
                data[DATA_KEY_PLAYERS_DECK] = deck_builder.ToString();
            }
        }

        track_event(new MetricEventData(event_name, event_type, SUBTYPE_2_BATTLE, data));

        if (battle.BattleType == BattleType.Ranked && Main.PlayerRankingManager.BattlesPlayed == 0)
        {
            track_ppe_event("StartedFirstMultiplayerBattle", false);
        }
    }

    /// <summary>
    /// Event handler for an emote being shown.
    /// </summary>
    /// <param name="player">Player.</param>
    private void on_emote_shown_listener(BattlePlayer player, string emote_id)
    {
        if (player == null || player.BattlePlayerType != BattlePlayerType.Local)
        {
            return;
        }

        Dictionary<string, string> data = new Dictionary<string, string>
        {
            { DATA_KEY_TYPE, emote_id },
            { DATA_KEY_MATCH_TOKEN, Main.BattleManager.MatchToken }
        };

        track_event(new MetricEventData("Emoted", SUBTYPE_1_GAMEPLAY, SUBTYPE_2_BATTLE, data));
    }

    /// <summary>
    /// Event handler for a battle mulligan phase beginning.
    /// </summary>
    /// <param name="time_out">Time out.</param>
    private void on_battle_mulligan_phase_begin_listener(double time_out)
    {
        m_mulligan_begin_time = Main.CurrentTime;
    }

    /// <summary>
    /// Event handler for a battle mulligan phase completing.
    /// </summary>
    /// <param name="mulliganed_cards">Mulliganed cards.</param>
    private void on_battle_mulligan_phase_complete_listener(List<string> mulliganed_cards)
    {
        Battle battle = Main.BattleManager.Battle;
        if (battle == null)
        {
            return;
        }
        Dictionary<string, string> data = new Dictionary<string, string>();
        data[DATA_KEY_TIME] = (Main.CurrentTime - m_mulligan_begin_time).ToString("0.#");
        data[DATA_KEY_TIMED_OUT] = BOOL_NAME[false];
        data[DATA_KEY_WENT_FIRST] = BOOL_NAME[battle.PlayerFirst != null && battle.PlayerFirst.BattlePlayerType == BattlePlayerType.Local];
        data[DATA_KEY_MATCH_TOKEN] = Main.BattleManager.MatchToken;
        if (Main.DeckManager != null && Main.DeckManager.ActiveDeck != null)
        {
            data[DATA_KEY_AVG_DECK_MANA_COST_PLAYER] = Main.DeckManager.ActiveDeck.calculate_average_mana_cost().ToString("0.#");
        }

        int mulliganed_count = mulliganed_cards != null ? mulliganed_cards.Count : 0;
        data[DATA_KEY_VALUE] = mulliganed_count.ToString();
        track_event(new MetricEventData("MulliganConfirmed", SUBTYPE_1_GAMEPLAY, SUBTYPE_2_BATTLE, data));
    }

    /// <summary>
    /// Event handler for a battle mulligan phase timing out.
    /// </summary>
    private void on_battle_mulligan_phase_time_out_listener()
    {
        Battle battle = Main.BattleManager.Battle;
        if (battle == null)
        {
            return;
        }
        Dictionary<string, string> data = new Dictionary<string, string>();
        data[DATA_KEY_TIME] = (Main.CurrentTime - m_mulligan_begin_time).ToString("0.#");
        data[DATA_KEY_TIMED_OUT] = BOOL_NAME[true];
        data[DATA_KEY_WENT_FIRST] = BOOL_NAME[battle.PlayerFirst != null && battle.PlayerFirst.BattlePlayerType == BattlePlayerType.Local];
        data[DATA_KEY_VALUE] = "0";
        data[DATA_KEY_MATCH_TOKEN] = Main.BattleManager.MatchToken;
        if (Main.DeckManager != null && Main.DeckManager.ActiveDeck != null)
        {
            data[DATA_KEY_AVG_DECK_MANA_COST_PLAYER] = Main.DeckManager.ActiveDeck.calculate_average_mana_cost().ToString("0.#");
        }
        track_event(new MetricEventData("MulliganConfirmed", SUBTYPE_1_GAMEPLAY, SUBTYPE_2_BATTLE, data));
    }

    /// <summary>
    /// Event handler for a mana coin being used.
    /// </summary>
    /// <param name="player">Player.</param>
    /// <param name="mana_coin_event">Mana coin event.</param>
    private void on_battle_player_mana_coin_used_listener(BattlePlayer player, BattleEventManaCoin mana_coin_event)
    {
        if (player == null || player.BattlePlayerType != BattlePlayerType.Local)
        {
            return;
        }

        Dictionary<string, string> data = new Dictionary<string, string>();
        build_battle_action_data(Main.BattleManager.Battle, null, data);
        data[DATA_KEY_TYPE] = "mana coin";
        data[DATA_KEY_MATCH_TOKEN] = Main.BattleManager.MatchToken;

        track_event(new MetricEventData("CardPlayed", SUBTYPE_1_GAMEPLAY, SUBTYPE_2_BATTLE, data));
    }

    /// <summary>
    /// Event handler for a battle quitting.
    /// </summary>
    private void on_battle_quit_listener(Battle battle, BattleQuitSource source)
    {
        string event_name = null;
        Dictionary<string, string> data;

        switch (source)
        {
            case BattleQuitSource.DebugDisconnect:
            case BattleQuitSource.OpponentCancelled:
            case BattleQuitSource.ServerCancelled:
            case BattleQuitSource.TutorialCancelled:
                return;
            case BattleQuitSource.BattleAborted:
                event_name = "MatchSurrender";
                data = new Dictionary<string, string>(5);
                break;
            case BattleQuitSource.BattleEnded:
                event_name = "MatchEnd";
                data = new Dictionary<string, string>(6);
                data[DATA_KEY_TYPE] = get_battle_type_parameter_value(battle);
                break;
            case BattleQuitSource.BattleError:
                event_name = "MatchDisconnect";
                data = new Dictionary<string, string>(6);
                data[DATA_KEY_TYPE] = get_battle_type_parameter_value(battle);
                break;
            case BattleQuitSource.TutorialSkip:
                event_name = "Skipped";
                data = new Dictionary<string, string>(5);
                break;
            default:
                data = new Dictionary<string, string>(5);
                break;
        }

        int battle_time_in_seconds = (int)(Time.realtimeSinceStartup - m_battle_begin_time);
        build_latency_data(battle.SocketAdapter.PingInfo, data, false);
        data[DATA_KEY_MATCH_TOKEN] = battle.BattleToken;
        data[DATA_KEY_TOTAL_GAME_TIME] = battle_time_in_seconds.ToString();

        if (source != BattleQuitSource.TutorialSkip)
        {
            track_event(new MetricEventData(event_name, SUBTYPE_1_PERFORMANCE, SUBTYPE_2_BATTLE, data));
            return;
        }

        BattleTutorial battle_tutorial = battle as BattleTutorial;
        if (battle_tutorial == null)
        {
            return;
        }

        int tutorial_index = MonoBehaviourSingleton<TutorialManager>.Instance.get_tutorial_battle_index(battle_tutorial.TutorialID) + 1;

        if (string.IsNullOrEmpty(m_last_tutorial_step_id))
        {
            m_last_tutorial_step_id = MonoBehaviourSingleton<TutorialManager>.Instance.build_battle_tutorial_step_id(battle_tutorial);
        }


        data[DATA_KEY_FTUE] = m_last_tutorial_step_id;
        data[DATA_KEY_FTUE_GAME_NUMBER] = tutorial_index.ToString();
        m_last_tutorial_step_id = null;

        if (m_last_forced_move_time > 0d)
        {
            int time_since_last = (int)(Time.realtimeSinceStartup - m_last_forced_move_time);
            data[DATA_KEY_TIME_SINCE_LAST] = time_since_last.ToString();
        }

        track_event(new MetricEventData(event_name, DATA_KEY_FTUE, SUBTYPE_2_BATTLE, data));
    }

    /// <summary>
    /// Event handler for a battle being reconnected.
    /// </summary>
    /// <param name="battle_meta_data">Battle meta data.</param>
    private void on_battle_reconnect_listener(BattleMetaData battle_meta_data)
    {
        m_battle_attempt_begin_time = Main.CurrentTime;

        Dictionary<string, string> data = new Dictionary<string, string>();
        data[DATA_KEY_MATCH_TOKEN] = Main.BattleManager.MatchToken;
        data[DATA_KEY_TYPE] = get_battle_type_parameter_value(battle_meta_data.BattleType, battle_meta_data.GameMode, battle_meta_data.TutorialID);
        track_event(new MetricEventData("MatchReconnectAttempt", SUBTYPE_1_PERFORMANCE, SUBTYPE_2_BATTLE, data));
    }

    /// <summary>
    /// Event handler for battle rewards being available.
    /// </summary>
    /// <param name="rewards">Rewards.</param>
    private void on_battle_rewards_available_listener(BattleRewards rewards)
    {
        if (rewards.BattleType != BattleType.Ranked)
        {
            return;
        }

        // Check for win
        if (rewards.Result == BattleResult.Win)
        {
            switch (Main.PlayerRankingManager.BattlesWon)
            {
                case 1:
                    track_ppe_event("Win1RankedGame");
                    break;
                case 3:
                    track_ppe_event("Win3RankedGames");
                    break;
            }
        }

        // Check number of battles finished
        if (Main.PlayerRankingManager.BattlesPlayed == 5)
        {
            track_ppe_event("Complete5RankedGames");
        }
    }

    /// <summary>
    /// Event handler for a battle ending a turn.
    /// </summary>
    /// <param name="battle">Battle.</param>
    /// <param name="is_timeout">Is timeout.</param>
    /// <param name="local_mana_remaining">Local player mana remaining.</param>
    private void on_battle_turn_end_listener(Battle battle, bool is_timeout, int local_mana_remaining)
    {
        if (battle == null)
        {
            return;
        }

        if (battle.PlayerActive == null || battle.PlayerActive.BattlePlayerType != BattlePlayerType.Local)
        {
            return;
        }

        Dictionary<string, string> data = new Dictionary<string, string>();
        data[DATA_KEY_TYPE] = is_timeout ? "TurnTimedOut" : "ButtonPressed";
        data[DATA_KEY_TIME] = battle.TurnSecondsRemaining.ToString("0.#");
        data[DATA_KEY_TURN_NUMBER] = (battle.Round + 1).ToString();
        data[DATA_KEY_MANA_REMAINING] = local_mana_remaining.ToString();
        data[DATA_KEY_MATCH_TOKEN] = battle.BattleToken;

        BattlePlayer local_player = battle.get_player(BattlePlayerType.Local);
        if (local_player != null)
        {
            data[DATA_KEY_WENT_FIRST] = BOOL_NAME[local_player == battle.PlayerFirst];
        }

        track_event(new MetricEventData("TurnEnded", SUBTYPE_1_GAMEPLAY, SUBTYPE_2_BATTLE, data));
    }

    /// <summary>
    /// Event handler for match making beginning.
    /// </summary>
    /// <param name="on_match_making_begin_event_data">On match making begin event data.</param>
    private void on_match_making_begin_listener(OnMatchMakingBeginEventData on_match_making_begin_event_data)
    {
        string source = on_match_making_begin_event_data.Source;
        BattleType battle_type = on_match_making_begin_event_data.BattleType;
        GameMode game_mode = on_match_making_begin_event_data.GameMode;
        string tutorial_id = on_match_making_begin_event_data.TutorialID;

        // Start battle search
        m_battle_attempt_begin_time = Main.CurrentTime;

        Dictionary<string, string> data = new Dictionary<string, string>();
        data[DATA_KEY_SOURCE] = source;
        data[DATA_KEY_TYPE] = get_battle_type_parameter_value(battle_type, game_mode, tutorial_id);
        build_progression_data(data);
        track_event(new MetricEventData("Pressed", SUBTYPE_1_UI, SUBTYPE_2_BATTLE_BUTTON, data));
    }

    /// <summary>
    /// Event handler for match making ending.
    /// </summary>
    /// <param name="on_match_making_end_event_data">On match making end event data.</param>
    private void on_match_making_end_listener(OnMatchMakingEndEventData on_match_making_end_event_data)
    {
        MatchMakingResult result = on_match_making_end_event_data.Result;
        BattleType battle_type = on_match_making_end_event_data.BattleType;
        GameMode game_mode = on_match_making_end_event_data.GameMode;
        string tutorial_id = on_match_making_end_event_data.TutorialID;

        string event_name = null;
        Dictionary<string, string> data = null;

        switch (result)
        {
            case MatchMakingResult.Success:
                event_name = "BattleLoadAttempt";
                data = new Dictionary<string, string>();
                data[DATA_KEY_MATCH_TOKEN] = Main.BattleManager.MatchToken;
                data[DATA_KEY_TYPE] = get_battle_type_parameter_value(battle_type, game_mode, tutorial_id);
                break;
            case MatchMakingResult.Cancelled:
                event_name = "SearchCancelled";
                data = new Dictionary<string, string>();
                int search_time = (int)System.Math.Ceiling(Main.CurrentTime - m_battle_attempt_begin_time);
                data[DATA_KEY_TIME] = search_time.ToString();
                break;
            case MatchMakingResult.Error:
                event_name = "SearchError";
                break;
            case MatchMakingResult.FriendlyBattleCanceled:
                event_name = "FriendlyBattleCanceled";
                break;
            case MatchMakingResult.FriendlyBattleCreatorNotOnline:
                event_name = "FriendlyBattleCreatorNotOnline";
                break;
            case MatchMakingResult.FriendlyBattleStatusNotWaiting:
                event_name = "FriendlyBattleStatusNotWaiting";
                break;
            case MatchMakingResult.NoOpponent:
                event_name = "SearchTimedOut";
                data = new Dictionary<string, string>();
                data[DATA_KEY_TYPE] = get_battle_type_parameter_value(battle_type, game_mode, tutorial_id);
                break;
        }

        track_event(new MetricEventData(event_name, SUBTYPE_1_PERFORMANCE, SUBTYPE_2_BATTLE, data));
    }

    /// <summary>
    /// Event handler for the network type changing.
    /// </summary>
    /// <param name="from">From.</param>
    /// <param name="to">To.</param>
    private void on_network_type_change_listener(DeviceUtilities.NetworkType from, DeviceUtilities.NetworkType to)
    {
        Metrics.add_global_event_data(DATA_KEY_NETWORK_TYPE, DATA_VALUE_NETWORK_TYPE[to]);
    }

    /// <summary>
    /// Event handler for notifications toggling.
    /// </summary>
    /// <param name="is_enabled">Is enabled.</param>
    private void on_notifications_toggled_listener(bool is_enabled)
    {
        string event_name = is_enabled ? "Enabled" : "Disabled";
        track_event(new MetricEventData(event_name, SUBTYPE_2_LOCAL, SUBTYPE_1_NOTIFICATION, null));
    }

    /// <summary>
    /// Event handler for when <see cref="PopupNotEnoughCurrency"/>'s <see cref="PopupNotEnoughCurrency.Variant"/> button is clicked.
    /// </summary>
    /// <param name="variant"></param>
    private void on_not_enough_currency_button_click_listner(PopupNotEnoughCurrency.Variant variant)
    {
        Dictionary<string, string> data = new Dictionary<string, string>();
        data[DATA_KEY_TYPE] = variant.ToString();
        ProductIAPCurrencyPremium product = MonoBehaviourSingleton<PopupManager>.Instance.get<PopupNotEnoughCurrency>().Product;
        if (product != null)
        {
            data[DATA_KEY_PACKAGE] = product.Offer.OfferID;
        }

        track_event(new MetricEventData("Pressed", SUBTYPE_1_UI, SUBTYPE_2_DIALOGS, "PopupNotEnoughCurrency", data));
    }

    /// <summary>
    /// Popup show event listener.
    /// </summary>
    private void on_popup_show_listener(PopupBase popup)
    {
        if (popup is PopupBattleEmotes)
        {
            return;
        }

        string popup_id = popup.ClassName;

        if (m_ui_show_time.ContainsKey(popup_id))
        {
            return;
        }

        string category = get_ui_category(popup);
        m_ui_show_time[popup_id] = Time.time;

        Dictionary<string, string> data = new Dictionary<string, string>();
        data[DATA_KEY_NAME] = popup_id;

        if (popup.ShowSource != UIShowSource.Untracked)
        {
            data[DATA_KEY_SOURCE] = UI_SHOW_SOURCE[popup.ShowSource];
        }

        if (popup is PopupNotEnoughCurrency)
        {
            PopupNotEnoughCurrency popup_not_enough_currency = popup as PopupNotEnoughCurrency;
            data[DATA_KEY_TYPE] = popup_not_enough_currency.get_active_variant().ToString();

            if (popup_not_enough_currency.Product != null)
            {
                data[DATA_KEY_PACKAGE] = popup_not_enough_currency.Product.Offer.OfferID;
            }
        }

        if (category != null)
        {
            track_event(new MetricEventData("Displayed", SUBTYPE_1_UI, SUBTYPE_2_DIALOGS, category, data));
        }
        else
        {
            track_event(new MetricEventData("Displayed", SUBTYPE_1_UI, SUBTYPE_2_DIALOGS, data));
        }

        Singleton<ABTestManager>.Instance.advance_to_state(popup_id);
    }

    /// <summary>
    /// Popup dismiss event listener.
    /// </summary>
    private void on_popup_dismiss_listener(PopupBase popup)
    {
        if (popup is PopupBattleEmotes)
        {
            return;
        }

        string popup_id = popup.ClassName;
        string category = get_ui_category(popup);
        int show_duration = 0;

        if (m_ui_show_time.ContainsKey(popup_id))
        {
            show_duration = (int)(Time.time - m_ui_show_time[popup_id]);
            m_ui_show_time.Remove(popup_id);
        }

        Dictionary<string, string> data = new Dictionary<string, string>();
        data[DATA_KEY_NAME] = popup_id;
        data[DATA_KEY_TIME] = show_duration.ToString();

        if (popup.ShowSource != UIShowSource.Untracked)
        {
            data[DATA_KEY_SOURCE] = UI_SHOW_SOURCE[popup.ShowSource];
        }

        if (popup is PopupNotEnoughCurrency)
        {
            PopupNotEnoughCurrency popup_not_enough_currency = popup as PopupNotEnoughCurrency;
            data[DATA_KEY_DECLINED] = BOOL_NAME[popup_not_enough_currency.IsDeclined];
            if (popup_not_enough_currency.PriceStatus != PriceStatus.Invalid)
            {
                data[DATA_KEY_PRICE_STATUS] = EnumCache.PRICE_STATUS[popup_not_enough_currency.PriceStatus];
            }
        }

        if (category != null)
        {
            track_event(new MetricEventData("Dismissed", SUBTYPE_1_UI, SUBTYPE_2_DIALOGS, category, data));
        }
        else
        {
            track_event(new MetricEventData("Dismissed", SUBTYPE_1_UI, SUBTYPE_2_DIALOGS, data));
        }

        Singleton<ABTestManager>.Instance.advance_to_state(null);
    }

    /// <summary>
    /// Screen show event listener.
    /// </summary>
    private void on_screen_show_listener(ScreenBase screen)
    {
        if (screen is ScreenLoading || screen is ScreenWorldBase)
        {
            return;
        }

        string screen_id = screen.ClassName;

        if (m_ui_show_time.ContainsKey(screen_id))
        {
            return;
        }

        string category = get_ui_category(screen);
        m_ui_show_time[screen_id] = Time.time;

        Dictionary<string, string> data = new Dictionary<string, string>();
        data[DATA_KEY_NAME] = screen_id;
        if (screen.ShowSource != UIShowSource.Untracked)
        {
            data[DATA_KEY_SOURCE] = UI_SHOW_SOURCE[screen.ShowSource];
        }

        if (screen is ScreenShop)
        {
            build_shop_contents(data);
        }

        if (category != null)
        {
            track_event(new MetricEventData("Displayed", SUBTYPE_1_UI, SUBTYPE_2_DIALOGS, category, data));
        }
        else
        {
            track_event(new MetricEventData("Displayed", SUBTYPE_1_UI, SUBTYPE_2_DIALOGS, data));
        }

        Singleton<ABTestManager>.Instance.advance_to_state(screen_id);
    }

    /// <summary>
    /// Screen dismiss event listener.
    /// </summary>
    private void on_screen_dismiss_listener(ScreenBase screen)
    {
        if (screen is ScreenLoading || screen is ScreenWorldBase)
        {
            return;
        }

        string screen_id = screen.ClassName;

        if (!m_ui_show_time.ContainsKey(screen_id))
        {
            return;
        }

        string category = get_ui_category(screen);
        int show_duration = (int)(Time.time - m_ui_show_time[screen_id]);
        m_ui_show_time.Remove(screen_id);

        Dictionary<string, string> data = new Dictionary<string, string>();
        data[DATA_KEY_NAME] = screen_id;
        data[DATA_KEY_TIME] = show_duration.ToString();

        if (screen.ShowSource != UIShowSource.Untracked)
        {
            data[DATA_KEY_SOURCE] = UI_SHOW_SOURCE[screen.ShowSource];
        }

        if (category != null)
        {
            track_event(new MetricEventData("Dismissed", SUBTYPE_1_UI, SUBTYPE_2_DIALOGS, category, data));
        }
        else
        {
            track_event(new MetricEventData("Dismissed", SUBTYPE_1_UI, SUBTYPE_2_DIALOGS, data));
        }

        Singleton<ABTestManager>.Instance.advance_to_state(null);
    }

    /// <summary>
    /// Event handler for a card being swapped in a deck.
    /// </summary>
    /// <param name="deck">Deck.</param>
    /// <param name="card_before">Card before.</param>
    /// <param name="card_after">Card after.</param>
    private void on_card_swap_listener(Deck deck, CardReferenceBase card_before, CardReferenceBase card_after)
    {
        Dictionary<string, string> data = new Dictionary<string, string>();
        data[DATA_KEY_CARD_SWAPPED_OUT] = card_before.BaseID;
        data[DATA_KEY_CARD_SWAPPED_IN] = card_after.BaseID;
        data[DATA_KEY_DECK_NUMBER] = deck.ID.ToString();
        track_event(new MetricEventData("Swapped", SUBTYPE_1_CARD, data));
    }

    /// <summary>
    /// Waits until a donation buffer expires, then tracks the donated cards.
    /// </summary>
    private IEnumerator wait_to_track_donation_coroutine(PendingTrackedDonation pending)
    {
        // Wait
        yield return pending;

        // Cache
        CardReferenceBase card = pending.Card;
        int amount = pending.Amount;

        // Remove pending
        m_pending_tracked_donations.Remove(pending.Card.BaseID);
        m_pool_pending_tracked_donation.Add(pending);

        // Get card data
        int current_level = -1;
        int current_copies = -1;
        CardInventory inventory;
        if (Main.CardManager.Inventory.TryGetValue(card.BaseID, out inventory))
        {
            current_level = inventory.Level;
            current_copies = inventory.Count;
        }

        // Build data
        Dictionary<string, string> data = new Dictionary<string, string>();
        data[DATA_KEY_CARD_NAME] = card.BaseID;
        data[DATA_KEY_CARD_RARITY] = DATA_VALUE_CARD_RARITY[card.Rarity];
        data[DATA_KEY_VALUE] = amount.ToString();
        data[DATA_KEY_CURRENT_LEVEL] = current_level.ToString();
        data[DATA_KEY_CURRENT_COPIES] = current_copies.ToString();

        track_event(new MetricEventData("Donated", SUBTYPE_1_CARD, data));
    }

    /// <summary>
    /// Gets a pooled pending tracked donation.
    /// </summary>
    /// <returns>The pooled pending tracked donation.</returns>
    private PendingTrackedDonation get_pooled_pending_tracked_donation()
    {
        PendingTrackedDonation donation;

        if (m_pool_pending_tracked_donation.Count > 0)
        {
            donation = m_pool_pending_tracked_donation.pop();
        }
        else
        {
            donation = new PendingTrackedDonation();
        }

        return donation;
    }

    /// <summary>
    /// Event handler for cards being donated to the clan.
    /// </summary>
    /// <param name="event_data">Event data.</param>
    private void on_clan_donate_cards_listener(OnClanDonateCardsEventData event_data)
    {
        // Check if succeeded
        if (!event_data.Success)
        {
            return;
        }

        // Cache
        CardRequest request = event_data.CardRequest;
        CardReferenceBase card = request.Card;
        float expire_time = Time.unscaledTime + DONATION_BUFFER_THRESHOLD;

        // Update pending or create if needed
        PendingTrackedDonation pending;
        if (m_pending_tracked_donations.TryGetValue(card.BaseID, out pending))
        {
            pending.Amount += event_data.Amount;
            pending.ExpireTime = expire_time;
        }
        else
        {
            pending = get_pooled_pending_tracked_donation();

            m_pending_tracked_donations.Add(card.BaseID, pending);
            pending.Card = card;
            pending.Amount = event_data.Amount;
            pending.ExpireTime = expire_time;

            StartCoroutine(wait_to_track_donation_coroutine(pending));
        }
    }

    /// <summary>
    /// Event handler for a card being requested.
    /// </summary>
    private void on_clan_request_card_listener(OnClanRequestCardEventData event_data)
    {
        // Check if succeeded
        if (!event_data.Success)
        {
            return;
        }

        // Cache
        CardRequest request = event_data.CardRequest;
        CardReferenceBase card = request.Card;

        // Get card data
        int current_level = -1;
        int current_copies = -1;
        CardInventory inventory;
        if (Main.CardManager.Inventory.TryGetValue(card.BaseID, out inventory))
        {
            current_level = inventory.Level;
            current_copies = inventory.Count;
        }

        // Build data
        Dictionary<string, string> data = new Dictionary<string, string>();
        data[DATA_KEY_CARD_NAME] = card.BaseID;
        data[DATA_KEY_CARD_RARITY] = DATA_VALUE_CARD_RARITY[card.Rarity];
        data[DATA_KEY_CURRENT_LEVEL] = current_level.ToString();
        data[DATA_KEY_CURRENT_COPIES] = current_copies.ToString();
        data[DATA_KEY_IN_CURRENT_DECK] = Main.DeckManager.ActiveDeck.Cards.Contains(card).ToString();

        // Fire event
        track_event(new MetricEventData("Requested", SUBTYPE_1_CARD, data));
    }

    /// <summary>
    /// Event handler for donations being claimed.
    /// </summary>
    private void on_clan_claim_donations_listener(List<CardReceived> claimed_cards)
    {
        // Group the cards received
        m_temp_cards.Clear();
        m_temp_ints.Clear();

        // Go through response for card objects
        for (int i = 0; i < claimed_cards.Count; ++i)
        {
            CardReceived result = claimed_cards[i];
            CardDefinitionExternalBase card = result.Card;
            int donation_count = result.NumReceived;

            int group_index = m_temp_cards.IndexOf(card);
            if (group_index < 0)
            {
                m_temp_cards.Add(card);
                m_temp_ints.Add(donation_count);
            }
            else
            {
                m_temp_ints[group_index] += donation_count;
            }
        }

        // Go through the results of the cards
        for (int i = 0; i < m_temp_cards.Count; ++i)
        {
            track_card_received(m_temp_cards[i], m_temp_ints[i], "Donation");
        }
    }

    /// <summary>
    /// Event handler for a card inventory updating.
    /// </summary>
    private void on_card_inventory_update_listener(CardInventoryUpdateData card_inventory_update_data)
    {
        // Validate
        CardInventorySource source = card_inventory_update_data.Source;
        if (source == CardInventorySource.Setup)
        {
            return;
        }

        // Determine where card came from
        ChestDefinition chest = card_inventory_update_data.Chest;
        string source_string;
        if (chest != null)
        {
            // Determine chest subtype
            string chest_type = string.Empty;

            switch (source)
            {
                case (CardInventorySource.ExternalOffer):
                case (CardInventorySource.ProductChest):
                    chest_type = SUBTYPE_3_SHOP;
                    break;
            }

            source_string = string.Format(DATA_VALUE_CHEST_TYPE[chest.ChestType], chest_type);
        }
        else
        {
            source_string = DATA_VALUE_CARD_INVENTORY_SOURCE[card_inventory_update_data.Source];
        }

        // Continue tracking data
        track_card_received(card_inventory_update_data.Inventory.Card.CardDefinition, card_inventory_update_data.Amount, source_string, card_inventory_update_data.Inventory, chest);
    }

    /// <summary>
    /// Tracks a card being received.
    /// </summary>
    private void track_card_received(CardDefinitionExternalBase card, int amount, string source, CardInventory inventory = null, ChestDefinition chest = null)
    {
        // Get card stats
        int current_level = -1;
        int current_copies = -1;
        bool first_time = true;

        if (inventory != null || Main.CardManager.Inventory.TryGetValue(card.BaseID, out inventory))
        {
            current_level = inventory.Level;
            current_copies = inventory.Count;
            first_time = inventory.IsNew;
        }

        Dictionary<string, string> data = new Dictionary<string, string>();
        data[DATA_KEY_CARD_NAME] = card.BaseID;
        data[DATA_KEY_CARD_RARITY] = DATA_VALUE_CARD_RARITY[card.Rarity];
        data[DATA_KEY_VALUE] = amount.ToString();
        data[DATA_KEY_SOURCE] = source;
        data[DATA_KEY_CURRENT_LEVEL] = current_level.ToString();
        data[DATA_KEY_CURRENT_COPIES] = current_copies.ToString();
        data[DATA_KEY_IN_CURRENT_DECK] = Main.DeckManager.ActiveDeck.contains(card).ToString();
        data[DATA_KEY_FIRST_TIME_EARNED] = first_time.ToString();

        if (chest != null)
        {
            data[DATA_KEY_CHEST_ARENA] = chest.Arena.ToString();
        }

        track_event(new MetricEventData("Received", SUBTYPE_1_CARD, data));
    }

    /// <summary>
    /// Event handler for toasts being finished.
    /// </summary>
    private void on_toast_show_tweens_finished_listener(ToastBase toast)
    {
        on_toast_listener(toast, "Displayed");
    }

    /// <summary>
    /// Event handler for toasts being clicked.
    /// </summary>
    private void on_toast_click_listener(ToastBase toast)
    {
        on_toast_listener(toast, "Pressed");
    }

    /// <summary>
    /// Event handler for toast event.
    /// </summary>
    private void on_toast_listener(ToastBase toast, string event_name)
    {
        string toast_type = toast.ClassName;
        Dictionary<string, string> data = new Dictionary<string, string>();
        data[DATA_KEY_TYPE] = toast_type;
        data[DATA_KEY_PRIORITY] = toast.Priority.ToString();
        track_event(new MetricEventData(event_name, SUBTYPE_1_UI, SUBTYPE_2_TOASTS, SUBTYPE_1_GAMEPLAY, data));
    }

    /// <summary>
    /// Event handler for a product chest being opened.
    /// </summary>
    private void on_product_chest_open_listener(ProductChest product, ChestRewardData chest_data)
    {
        Dictionary<string, string> data = new Dictionary<string, string>();

        build_progression_data(data);
        data["Name"] = string.Format(DATA_VALUE_CHEST_TYPE[product.Chest.ChestType], string.Empty);
        data[DATA_KEY_CHEST_ARENA] = product.Chest.Arena.ToString();
        data[DATA_KEY_METHOD] = SUBTYPE_3_SHOP;
        data[DATA_KEY_SOFT_EARNED] = chest_data.CurrencySoft.ToString();
        data[DATA_KEY_PREMIUM_EARNED] = chest_data.CurrencyPremium.ToString();

        // Build contents list
        string contents = JSONUtility.encode_json(chest_data.CardRewards.Select(x => x.Inventory.Card.BaseID).ToList());
        data[DATA_KEY_CONTENTS] = contents;
        data[DATA_KEY_CHEST_SLOTS_FULL] = MonoBehaviourSingleton<ChestManager>.Instance.IsRankedChestSlotsFull.ToString();

        track_event(new MetricEventData("Opened", SUBTYPE_1_CHEST, data));
    }

    /// <summary>
    /// Event handler for a product being purchased.
    /// </summary>
    private void on_product_purchase_listener(ProductBase product, ProductSource source)
    {
        ProductIAP product_iap = product as ProductIAP;

        if (product_iap != null && product_iap.PriceTier == PriceTier.Five && product_iap.NumPurchases == 1)
        {
            track_ppe_event("MakeIAP5");
        }
    }

    /// <summary>
    /// Event handler for the player leveling up.
    /// </summary>
    private void on_player_level_up_finished_listener()
    {
        string new_player_level = Main.MetaGamePlayer.Level.ToString();
        Metrics.add_global_event_data(DATA_KEY_CURRENT_PLAYER_LEVEL, new_player_level);

        Dictionary<string, string> data = new Dictionary<string, string>();
        build_progression_data(data);
        data[DATA_KEY_LEVEL] = new_player_level;

        track_event(new MetricEventData("PlayerLevelUp", SUBTYPE_1_PROGRESSION, data));
    }

    /// <summary>
    /// Event handler for connecting to the tutorial battle server.
    /// </summary>
    /// <param name="tutorial_id">Tutorial identifier.</param>
    private void on_tutorial_server_connect_listener(string tutorial_id)
    {
        m_battle_attempt_begin_time = Main.CurrentTime;
    }

    /// <summary>
    /// On tutorial show listener.
    /// </summary>
    /// <param name="tutorial"></param>
    private void on_tutorial_show_listener(TutorialBase tutorial)
    {
        string tutorial_id = tutorial.ClassName;

        if (m_ui_show_time.ContainsKey(tutorial_id))
        {
            return;
        }

        m_ui_show_time[tutorial_id] = Time.time;
    }

    /// <summary>
    /// On tutorial complete listener.
    /// </summary>
    /// <param name="tutorial"></param>
    private void on_tutorial_complete_listener(TutorialBase tutorial, bool previously_completed)
    {
        string tutorial_id = tutorial.ClassName;
        m_ui_show_time.Remove(tutorial_id);

        if (previously_completed)
        {
            return;
        }

        // Check if only PPE step (i.e. not in-game)
        if ((tutorial as TutorialBattleBase) != null)
        {
            track_ppe_event(tutorial_id + "Complete", false);
        }
        else
        {
            int num_completed_tutorials = MonoBehaviourSingleton<TutorialManager>.Instance.get_num_completed_battle_tutorials();

            Dictionary<string, string> data = new Dictionary<string, string>();
            data[DATA_KEY_FTUE] = tutorial_id;
            data[DATA_KEY_FTUE_GAMES_COMPLETED] = num_completed_tutorials.ToString();
            track_event(new MetricEventData("StepCompleted", DATA_KEY_FTUE, SUBTYPE_2_META, data));

            if ((tutorial as TutorialUnlockedMultiplayer) != null)
            {
                track_ppe_event("TutorialsComplete");

                data = new Dictionary<string, string>();
                data[DATA_KEY_CONTEXTUAL_UX_SHOWN] = MonoBehaviourSingleton<TutorialManager>.Instance.TutorialEventIdsShown.to_json();
                track_event(new MetricEventData("AllGamesCompleted", DATA_KEY_FTUE, SUBTYPE_2_BATTLE, data));
            }
        }
    }

    /// <summary>
    /// On tutorial skip listener.
    /// </summary>
    private void on_tutorial_skip_listener(System.Type type)
    {
        if (type == typeof(TutorialUnlockedMultiplayer))
        {
            track_ppe_event("TutorialsComplete");

            Dictionary<string, string> data = new Dictionary<string, string>();
            data[DATA_KEY_CONTEXTUAL_UX_SHOWN] = MonoBehaviourSingleton<TutorialManager>.Instance.TutorialEventIdsShown.to_json();
            track_event(new MetricEventData("AllGamesCompleted", DATA_KEY_FTUE, SUBTYPE_2_BATTLE, data));
        }
    }

    /// <summary>
    /// On tutorial event dismissed listener.
    /// </summary>
    private void on_tutorial_event_dismissed_listener(TutorialEvent tutorial_event, float show_duration)
    {
        int game_index = MonoBehaviourSingleton<TutorialManager>.Instance.get_num_completed_battle_tutorials() + 1;

        Dictionary<string, string> data = new Dictionary<string, string>();
        data[DATA_KEY_TYPE] = tutorial_event.ID;
        data[DATA_KEY_FTUE_GAME_NUMBER] = game_index.ToString();
        data[DATA_KEY_TIME] = show_duration.ToString();
        track_event(new MetricEventData("ContextualUXDismissed", DATA_KEY_FTUE, SUBTYPE_2_BATTLE, data));
    }

    /// <summary>
    /// On tutorial prompt show listener.
    /// </summary>
    private void on_tutorial_prompt_show_listener(TutorialPromptType prompt_type)
    {
        // Cleared again once the next tutorial step is completed.
        m_last_tutorial_prompt_type = prompt_type;
    }

    /// <summary>
    /// Event handler for a tutorial battle manager set previously completed step.
    /// </summary>
    private void on_tutorial_set_previously_completed_step_listener()
    {
        BattleTutorial battle_tutorial = Main.BattleManager.Battle as BattleTutorial;
        if (battle_tutorial == null)
        {
            return;
        }

        m_last_tutorial_step_id = MonoBehaviourSingleton<TutorialManager>.Instance.build_battle_tutorial_step_id(battle_tutorial);
        int game_index = MonoBehaviourSingleton<TutorialManager>.Instance.get_num_completed_battle_tutorials() + 1;
        int total_battle_time = (int)(UnityEngine.Time.realtimeSinceStartup - m_battle_begin_time);

        Dictionary<string, string> data = new Dictionary<string, string>();
        data[DATA_KEY_FTUE] = m_last_tutorial_step_id;
        data[DATA_KEY_TOTAL_GAME_TIME] = total_battle_time.ToString();
        data[DATA_KEY_FTUE_GAME_NUMBER] = game_index.ToString();
        data[DATA_KEY_FIRST_TIME] = (!MonoBehaviourSingleton<TutorialManager>.Instance.has_previously_completed_step(m_last_tutorial_step_id)).ToString();
        data[DATA_KEY_ACTION_PROMPT_DISPLAYED] = BOOL_NAME[m_last_tutorial_prompt_type != TutorialPromptType.Invalid];
        m_last_tutorial_prompt_type = TutorialPromptType.Invalid;

        if (m_last_forced_move_time > 0d)
        {
            int time_since_last = (int)(UnityEngine.Time.realtimeSinceStartup - m_last_forced_move_time);
            data[DATA_KEY_TIME_SINCE_LAST] = time_since_last.ToString();
        }

        m_last_forced_move_time = UnityEngine.Time.realtimeSinceStartup;
        track_event(new MetricEventData("StepCompleted", DATA_KEY_FTUE, SUBTYPE_2_BATTLE, data));
    }

    /// <summary>
    /// Event handler for clicking the feedback button on a UI that has one.
    /// </summary>
    /// <param name="ui"></param>
    private void on_feedback_click_listener(UIBase ui)
    {
        if (ui is PopupSettings)
        {
            track_event(new MetricEventData("ContactUs", SUBTYPE_1_FEEDBACK, null));
        }
    }

    /// <summary>
    /// Event handler for clicking decline from the rate us popup.
    /// </summary>
    private void on_rate_us_decline_click_listener()
    {
        Dictionary<string, string> data = new Dictionary<string, string>();
        data[DATA_KEY_CONFIRMED_TO_RATE] = "false";
        data[DATA_KEY_TRIGGERING_EVENT] = EnumCache.POPUP_RATE_US_SOURCE[PopupRateUs.Source];
        data[DATA_KEY_SHOW_COUNT] = (PopupRateUs.ShowCount - 1).ToString();
        track_event(new MetricEventData("Displayed", SUBTYPE_1_UI, SUBTYPE_2_RATE_US, data));
    }

    /// <summary>
    /// Event handler for clicking rate from the rate us popup.
    /// </summary>
    private void on_rate_us_rate_click_listener()
    {
        Dictionary<string, string> data = new Dictionary<string, string>();
        data[DATA_KEY_CONFIRMED_TO_RATE] = "true";
        data[DATA_KEY_TRIGGERING_EVENT] = EnumCache.POPUP_RATE_US_SOURCE[PopupRateUs.Source];
        data[DATA_KEY_SHOW_COUNT] = (PopupRateUs.ShowCount - 1).ToString();
        track_event(new MetricEventData("Displayed", SUBTYPE_1_UI, SUBTYPE_2_RATE_US, data));
    }

    /// <summary>
    /// Event handler for a socket error.
    /// </summary>
    /// <param name="error_type">Error type.</param>
    private void on_socket_error_listener(SocketErrorType error_type, string error_message)
    {
        if (error_type == SocketErrorType.None)
        {
            return;
        }

        Dictionary<string, string> data = new Dictionary<string, string>();
        data[DATA_KEY_TYPE] = DATA_VALUE_SOCKET_ERROR_TYPE[error_type];
        data[DATA_KEY_ERRORS] = error_message;

        if (Main.BattleManager.Battle != null)
        {
            build_latency_data(Main.BattleManager.Battle.SocketAdapter.PingInfo, data, false);
        }

        track_event(new MetricEventData("NetworkError", SUBTYPE_1_PERFORMANCE, SUBTYPE_2_BATTLE, data));
    }

    /// <summary>
    /// Event handler for a socket ping finishing.
    /// </summary>
    /// <param name="ping_info">Ping info.</param>
    private void on_socket_ping_listener(PingInfo ping_info)
    {
        // Ensure latency is high enough
        if (ping_info.Latency < SOCKET_LATENCY_THRESHOLD)
        {
            return;
        }

        Dictionary<string, string> data = new Dictionary<string, string>();
        build_latency_data(ping_info, data, true);

        track_event(new MetricEventData("Lag", SUBTYPE_1_PERFORMANCE, SUBTYPE_2_BATTLE, data));
    }

    /// <summary>
    /// Event handler for a feature info dismiss event.
    /// </summary>
    private void on_feature_info_dismiss_listener(WidgetFeatureInfo widget)
    {
        Dictionary<string, string> data = new Dictionary<string, string>();
        data[DATA_KEY_NAME] = NGUITools.FindInParents<UIBase>(widget.gameObject).ClassName;
        data[DATA_KEY_TYPE] = EnumCache.FEATURE_INFO_TYPE[widget.FeatureInfoType];
        data[DATA_KEY_TIME] = widget.SecondsShown.ToString();
        track_event(new MetricEventData("Closed", SUBTYPE_1_UI, SUBTYPE_2_DIALOGS, SUBTYPE_3_FEATURE_INFO, data));
    }

    /// <summary>
    /// Event handler for an incentivized ad being dismissed.
    /// </summary>
    private void on_incentivized_dismissed_listener(string placement_alias, string placement_id)
    {
        // Check if redirecting
        if (Main.LastWebRedirectDestination != WebRedirectDestination.Invalid)
        {
            return;
        }

        track_event(new MetricEventData("Dismissed", SUBTYPE_1_UI, SUBTYPE_2_DIALOGS, SUBTYPE_3_OFFER_WALL, null));
    }

    /// <summary>
    /// Event handler for an incentivized reward being granted.
    /// </summary>
    private void on_incentivized_award_points_listener(ref RewardInfo info)
    {
        // Check if no results
        if (info.m_reward_amount <= 0)
        {
            return;
        }

        if (info.m_provider_name.Contains("Tapjoy"))
        {
            track_tapjoy_points_awarded(info.m_reward_amount);
        }
        else
        {
            track_video_points_awarded(info.m_reward_amount);
        }
    }

    /// <summary>
    /// Event handler for a card being upgraded.
    /// </summary>
    private void on_card_upgrade_started_listener(CardInventory inventory)
    {
        Dictionary<string, string> data = new Dictionary<string, string>();
        build_progression_data(data);
        data[DATA_KEY_CARD_NAME] = inventory.Card.BaseID;
        data[DATA_KEY_LEVEL] = inventory.UpgradedCard.Level.ToString();
        data[DATA_KEY_IN_CURRENT_DECK] = Main.DeckManager.ActiveDeck.Cards.Contains(inventory.Card).ToString();

        track_event(new MetricEventData("CardLevelUp", SUBTYPE_1_PROGRESSION, data));
    }

    /// <summary>
    /// Event handler for a pending ranked chest being added.
    /// </summary>
    private void on_pending_ranked_chest_added_listener(ChestRanked chest)
    {
        // Track slots
        Metrics.add_global_event_data(DATA_KEY_CURRENT_CHEST_SLOTS_OCCUPIED, MonoBehaviourSingleton<ChestManager>.Instance.NumRankedChests.ToString());

        Dictionary<string, string> data = new Dictionary<string, string>();
        data["Name"] = string.Format(DATA_VALUE_CHEST_TYPE[chest.ChestType], string.Empty);
        data[DATA_KEY_CHEST_ARENA] = chest.Arena.ToString();
        add_chest_id_and_battle_token(data, chest);

        track_event(new MetricEventData("Earned", SUBTYPE_1_CHEST, data));
    }

    /// <summary>
    /// Event handler for the quest chest being changed.
    /// </summary>
    private void on_quest_chest_change_listener()
    {
        add_global_quest_progress_data();
    }

    /// <summary>
    /// Event handler for a ranked chest slot being changed.
    /// </summary>
    private void on_ranked_chest_change_listener()
    {
        Metrics.add_global_event_data(DATA_KEY_CURRENT_CHEST_SLOTS_OCCUPIED, MonoBehaviourSingleton<ChestManager>.Instance.NumRankedChests.ToString());
    }

    /// <summary>
    /// Event handler for a chest being opened.
    /// </summary>
    private void on_chest_open_listener(ChestBase chest, ChestRewardData chest_data)
    {
        Dictionary<string, string> data = new Dictionary<string, string>();

        build_progression_data(data);
        data["Name"] = string.Format(DATA_VALUE_CHEST_TYPE[chest.ChestType], string.Empty);
        data[DATA_KEY_CHEST_ARENA] = chest.Arena.ToString();
        data[DATA_KEY_METHOD] = chest.IsTimerSkipped ? "GemRushed" : "Timed";
        data[DATA_KEY_SOFT_EARNED] = chest_data.CurrencySoft.ToString();
        data[DATA_KEY_PREMIUM_EARNED] = chest_data.CurrencyPremium.ToString();

        // Build contents list
        string contents = JSONUtility.encode_json(chest_data.CardRewards.Select(x => x.Inventory.Card.BaseID).ToList());
        data[DATA_KEY_CONTENTS] = contents;
        data[DATA_KEY_CHEST_SLOTS_FULL] = MonoBehaviourSingleton<ChestManager>.Instance.IsRankedChestSlotsFull.ToString();
        add_chest_id_and_battle_token(data, chest);

        if (chest.IsTutorialChest)
        {
            data[DATA_KEY_CHEST_ARENA] = MonoBehaviourSingleton<TutorialManager>.Instance.get_num_completed_battle_tutorials().ToString();
        }

        track_event(new MetricEventData("Opened", SUBTYPE_1_CHEST, data));

        switch (ChestRanked.NumOpened)
        {
            case (1):
                track_ppe_event("Open1RankedChest");
                break;
            case (8):
                track_ppe_event("Open8RankedChests");
                break;
            case (15):
                track_ppe_event("Open15RankedChests");
                break;
        }
    }

    /// <summary>
    /// Event handler for a chest ranked timer being started.
    /// </summary>
    /// <param name="chest">Chest.</param>
    private void on_chest_ranked_timer_started_listener(ChestRanked chest)
    {
        Dictionary<string, string> data = new Dictionary<string, string>();
        data["Name"] = string.Format(DATA_VALUE_CHEST_TYPE[chest.ChestType], string.Empty);
        data[DATA_KEY_CHEST_ARENA] = chest.Arena.ToString();
        add_chest_id_and_battle_token(data, chest);
        track_event(new MetricEventData("TimerStarted", SUBTYPE_1_CHEST, data));
    }

    /// <summary>
    /// Tracks the video points awarded.
    /// </summary>
    /// <param name="points">Points.</param>
    private void track_video_points_awarded(int points)
    {
        Dictionary<string, string> data = new Dictionary<string, string>();
        data[DATA_KEY_VALUE] = points.ToString();
        track_event(new MetricEventData("VideoCompleted", SUBTYPE_1_FREE_OFFERS, data));
    }

    /// <summary>
    /// Tracks the offer wall points awarded.
    /// </summary>
    /// <param name="points">Points.</param>
    private void track_tapjoy_points_awarded(int points)
    {
        Dictionary<string, string> data = new Dictionary<string, string>();
        data[DATA_KEY_VALUE] = points.ToString();
        track_event(new MetricEventData("OfferWallOfferCompleted", SUBTYPE_1_FREE_OFFERS, data));
    }

    /// <summary>
    /// Event handler for a social login event.
    /// </summary>
    /// <param name="service_type">Service type.</param>
    /// <param name="account_info">Account info.</param>
    private void on_social_login_listener(AccountServiceType service_type, SocialAccountInfo account_info)
    {
        if (account_info == null)
        {
            return;
        }

        string service_type_string = null;

        switch (service_type)
        {
            case AccountServiceType.GameCenter:
                service_type_string = SUBTYPE_2_GAME_CENTER;
                break;
            case AccountServiceType.GooglePlay:
                service_type_string = SUBTYPE_2_GOOGLE_PLAY;
                break;
            default:
                return;
        }

        track_event(new MetricEventData("SignedIn", SUBTYPE_1_SOCIAL, service_type_string, null));
    }

    /// <summary>
    /// Event handler for a social logout event.
    /// </summary>
    /// <param name="service_type">Service type.</param>
    private void on_social_logout_listener(AccountServiceType service_type, bool success)
    {
        if (!success)
        {
            return;
        }

        string service_type_string = null;

        switch (service_type)
        {
            case AccountServiceType.GameCenter:
                service_type_string = SUBTYPE_2_GAME_CENTER;
                break;
            case AccountServiceType.GooglePlay:
                service_type_string = SUBTYPE_2_GOOGLE_PLAY;
                break;
            default:
                return;
        }

        track_event(new MetricEventData("SignedOut", SUBTYPE_1_SOCIAL, service_type_string, null));
    }

    /// <summary>
    /// Event handler for loading a game state finishing.
    /// </summary>
    /// <param name="success">Success.</param>
    private void on_load_game_state_finished_listener(bool success)
    {
        if (success)
        {
            return;
        }

        Dictionary<string, string> data = null;

        int exception_count = SaveStateExporter.Errors.Count;
        if (exception_count > 0)
        {
            StringBuilder stack_trace_builder = new StringBuilder();
            for (int i = 0; i < exception_count; ++i)
            {
                stack_trace_builder.AppendLine(SaveStateExporter.Errors[i]);
            }
            data = new Dictionary<string, string>();
            data[DATA_KEY_ERRORS] = stack_trace_builder.ToString();
        }

        track_event(new MetricEventData("SaveFileLoadFailed", SUBTYPE_1_PERFORMANCE, data));
    }

    /// <summary>
    /// Event handler for saving a game state.
    /// </summary>
    /// <param name="success">Success.</param>
    private void on_save_game_state_listener(bool success)
    {
        if (success)
        {
            return;
        }

        Dictionary<string, string> data = new Dictionary<string, string>();

        data[DATA_KEY_IS_ACCOUNT_CREATED] = BOOL_NAME[Main.MetaGamePlayer.IsGCAccountCreated];
        data[DATA_KEY_IS_SAVE_FILE_LOADED] = BOOL_NAME[SaveSystem.IsDataLoaded];

        int exception_count = SaveStateExporter.Errors.Count;
        if (exception_count > 0)
        {
            StringBuilder stack_trace_builder = new StringBuilder();
            for (int i = 0; i < exception_count; ++i)
            {
                stack_trace_builder.AppendLine(SaveStateExporter.Errors[i]);
            }
            data[DATA_KEY_ERRORS] = stack_trace_builder.ToString();
        }

        track_event(new MetricEventData("SaveFileWriteFailed", SUBTYPE_1_PERFORMANCE, data));
    }

    /// <summary>
    /// Event handler for a server data load begin event.
    /// </summary>
    private void on_server_data_load_begin_listener()
    {
        m_server_data_load_begin_time = Main.CurrentTime;

        Dictionary<string, string> data = new Dictionary<string, string>();
        data[DATA_KEY_IS_ACCOUNT_CREATED] = BOOL_NAME[Main.MetaGamePlayer.IsGCAccountCreated];
        data[DATA_KEY_IS_SAVE_FILE_LOADED] = BOOL_NAME[SaveSystem.IsDataLoaded];

        track_event(new MetricEventData("ServerDataLoadBegin", SUBTYPE_1_PERFORMANCE, data));
    }

    /// <summary>
    /// Event handler for a server data loading event.
    /// </summary>
    private void on_server_data_loaded_listener(bool success)
    {
        // Track time to load
        double load_time = Main.CurrentTime - m_server_data_load_begin_time;

        // Build data
        Dictionary<string, string> data = new Dictionary<string, string>();
        data[DATA_KEY_IS_ACCOUNT_CREATED] = BOOL_NAME[Main.MetaGamePlayer.IsGCAccountCreated];
        data[DATA_KEY_IS_SAVE_FILE_LOADED] = BOOL_NAME[SaveSystem.IsDataLoaded];
        data[DATA_KEY_TIME] = load_time.ToString();

        // Track completion
        track_event(new MetricEventData(success ? "ServerDataLoadComplete" : "ServerDataLoadFailed", SUBTYPE_1_PERFORMANCE, data));

        // Setup, if needed
        if (!s_ready_to_track_events && success)
        {
            // Start heartbeat
            StartCoroutine(heartbeat_coroutine());

            // Build global data
            setup_global_data();

            // Indicate ready
            s_ready_to_track_events = true;

            // Now send queued events
            send_queued_events();
        }
    }

    /// <summary>
    /// Event handler for a server reload.
    /// </summary>
    private void on_server_data_reload_listener()
    {
        s_ready_to_track_events = false;
    }

    /// <summary>
    /// Event handler for a server data shutdown event.
    /// </summary>
    private void on_server_data_shutdown_listener()
    {
        s_ready_to_track_events = false;
    }

    /// <summary>
    /// Event handler for the advertiser ID object obtain event.
    /// </summary>
    /// <param name="id">Identifier.</param>
    private void on_advertiser_id_obtained_listener(string id)
    {
        Metrics.initialize(id, Main.IsFirstSession, Debug.isDebugBuild);
    }

    /// <summary>
    /// Event handler for the player created account event.
    /// </summary>
    private void on_player_account_created_listener()
    {
        Dictionary<string, string> data = new Dictionary<string, string>();
        data[DATA_KEY_IS_SAVE_FILE_LOADED] = BOOL_NAME[SaveSystem.IsDataLoaded];
        track_event(new MetricEventData("AccountCreated", SUBTYPE_1_PERFORMANCE, data));
    }

    /// <summary>
    /// Event handler for a new session.
    /// </summary>
    private void on_new_session_listener(int session)
    {
        Metrics.add_global_event_data(DATA_KEY_LIFETIME_SESSION_NUMBER, session.ToString());
    }

    /// <summary>
    /// Event handler for a version override being set.
    /// </summary>
    /// <param name="old_version">Old version.</param>
    /// <param name="new_version">New version.</param>
    private void on_version_override_set_listener(string old_version, string new_version)
    {
        Dictionary<string, string> data = new Dictionary<string, string>();
        data[DATA_KEY_OLD_VERSION] = old_version;
        data[DATA_KEY_NEW_VERSION] = new_version;
        track_event(new MetricEventData("VersionOverridden", SUBTYPE_1_PERFORMANCE, data));
    }

    /// <summary>
    /// Event handler for a loot drop occurring
    /// </summary>
    /// <param name="action"></param>
    private void on_loot_drop_listener(UnitActionLootDrop action)
    {
        // Check if in battle
        if (!Main.BattleManager.IsInBattle)
        {
            return;
        }

        Dictionary<string, string> data = new Dictionary<string, string>();
        data[DATA_KEY_SOURCE] = EnumCache.UNIT_TYPE[action.Unit.UnitType];
        data[DATA_KEY_DAILY_COUNT] = Main.BattleManager.DailyLootDrops.ToString();
        data[DATA_KEY_TURN_NUMBER] = Main.BattleManager.Battle.Round.ToString();
        data[DATA_KEY_DAILY_GAMES_PLAYED] = Main.BattleManager.DailyBattlesPlayed.ToString();
        track_event(new MetricEventData("Earned", SUBTYPE_1_GAMEPLAY, SUBTYPE_2_LOOT_DROP, data));
    }

    /// <summary>
    /// Updates the global quest progress data.
    /// </summary>
    private void add_global_quest_progress_data()
    {
        // Build overall progress
        int quest_progress = 0;
        int quest_target = 0;

        ChestQuest quest_chest = MonoBehaviourSingleton<ChestManager>.Instance.QuestChest;
        if (quest_chest != null)
        {
            List<QuestObjective> objectives = quest_chest.Objectives;
            int num_objectives = objectives == null ? 0 : objectives.Count;
            for (int i = 0; i < num_objectives; ++i)
            {
                QuestObjective objective = objectives[i];
                quest_progress += objective.Current;
                quest_target += objective.Target;
            }
        }

        string percent_quest_complete;
        if (quest_progress < 1 || quest_target < 1)
        {
            percent_quest_complete = "0.00%";
        }
        else
        {
            percent_quest_complete = ((float)quest_progress / (float)quest_target).ToString("0.00%");
        }

        Metrics.add_global_event_data(DATA_KEY_QUEST_PROGRESS, percent_quest_complete);
    }

    /// <summary>
    /// Sends the queued events.
    /// </summary>
    private void send_queued_events()
    {
        if (!s_ready_to_track_events)
        {
            return;
        }

        while (s_event_queue.Count > 0)
        {
            track_event(s_event_queue.Dequeue());
        }
    }

    /// <summary>
    /// Tracks a PPE event.
    /// </summary>
    /// <param name="event_id">Event identifier.</param>
    /// <param name="send_to_tapjoy">If set to <c>true</c> send to tapjoy.</param>
    private void track_ppe_event(string event_id, bool send_to_tapjoy = true)
    {
        if (!NetworkStateManager.isConnected || Application.isEditor)
        {
            return;
        }

        // Send to apps flyer
        AppsFlyer.track_event(event_id);

        // Send to tapjoy
        if (send_to_tapjoy && !Platforms.IsAmazon)
        {
            TapjoyAdapter.action_complete(event_id);
        }
    }

    #endregion

    #region MONOBEHAVIOUR METHODS

    /// <summary>
    /// Awake this instance.
    /// </summary>
    private void Awake()
    {
        Instance = this;
    }

    #endregion

    private class PendingTrackedDonation : CustomYieldInstruction
    {
        public override bool keepWaiting
        {
            get
            {
                return Time.unscaledTime < ExpireTime;
            }
        }
        public CardReferenceBase Card { get; set; }

        public int Amount { get; set; }

        public float ExpireTime { get; set; }
    }
}
