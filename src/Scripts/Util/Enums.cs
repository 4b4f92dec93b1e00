/*
 * Declares the game's shared vocabulary: plain enums whose explicit int values tie each name to a
 * fixed number, two [Flags] enums built from powers of two so members can be combined bitwise,
 * small data-only structs that carry settings or parsed values, and interfaces for pooled
 * resources, screens, server-data managers, sortable, weighted and sound items, and resize events.
 * None of these types holds state or runs logic. Behavior lives in the code that implements or
 * reads them. System supplies Type, Action and FlagsAttribute, and System.Collections.Generic
 * supplies the List taken by ICardVisualManager.
 */
using System;
using System.Collections.Generic;

/// <summary>
/// Each Self variant sits one above its base: MessageNormal 1 and MessageNormalSelf 2, Emote 3 and
/// EmoteSelf 4. Invalid is 0, so default(ChatMessageType) and a zero-initialized field both read as
/// Invalid.
/// </summary>
public enum ChatMessageType
{
    Invalid = 0,
    MessageNormal = 1,
    MessageNormalSelf = 2,
    Emote = 3,
    EmoteSelf = 4,
    JoinRequestPending = 5,
    JoinRequestAccepted = 6,
    JoinRequestRejected = 7,
    MemberJoined = 8,
    MemberLeft = 9,
    MemberKicked = 10,
    MemberPromoted = 11,
    MemberDemoted = 12,
    ClanBoost = 13,
    ClanReward = 14,
    ChestEarned = 15,
    CardEarned = 16,
    BattleFriendly = 17,
    BattleActivityLog = 18,
    BattleTacticzTV = 19
}

/// <summary>
/// No member marks an unset value, so a zero-initialized field reads as CurrencyPremium.
/// </summary>
public enum ChestExpediteType
{
    CurrencyPremium = 0,
    VideoOpenNow = 1,
    VideoSpeedUp = 2
}

/// <summary>
/// Invalid is -1 rather than 0, so default(ChestType) and a zero-initialized field read as Free,
/// not Invalid; an unset marker has to be assigned explicitly. Values 3 to 7 and 9 have no name,
/// and a cast from them gives an unnamed value.
/// </summary>
public enum ChestType
{
    Invalid = -1,
    Free = 0,
    FreeDelta = 1,
    Quest = 2,
    Wooden = 8,
    /// <summary>
    /// From Silver on, each Plus variant is its base plus one: Silver 10 and SilverPlus 11, Gold 12
    /// and GoldPlus 13, and so on up to QuickSilver 20 and QuickSilverPlus 21.
    /// </summary>
    Silver = 10,
    SilverPlus = 11,
    Gold = 12,
    GoldPlus = 13,
    Giant = 14,
    GiantPlus = 15,
    Mythic = 16,
    MythicPlus = 17,
    Diamond = 18,
    DiamondPlus = 19,
    QuickSilver = 20,
    QuickSilverPlus = 21,
    /// <summary>
    /// The tutorial chests take 101 to 106, far above the regular range, which ends at 21.
    /// </summary>
    Tutorial01 = 101,
    Tutorial02 = 102,
    Tutorial03 = 103,
    Tutorial04 = 104,
    Tutorial05 = 105,
    Tutorial06 = 106
}

/// <summary>
/// Values rise from 0 to 4 in declared order, so numeric comparisons follow this order.
/// </summary>
public enum ClanFriendlyBattleStatus
{
    Waiting = 0,
    Joined = 1,
    Ready = 2,
    InProgress = 3,
    Over = 4
}

/// <summary>
/// Invalid 0 and None 1 are separate members, so a zero-initialized field reads as Invalid and not
/// as None.
/// </summary>
public enum ClanJoinStatus
{
    Invalid = 0,
    None = 1,
    Pending = 2,
    Accepted = 3,
    Rejected = 4,
    Cancelled = 5
}

public enum ClanMemberSortMethod
{
    Trophies = 0,
    OnlineStatus = 1,
    Donations = 2,
    ClanGifts = 3,
    ChestProgress = 4
}

/// <summary>
/// Values rise from Member 1 to Leader 4. Comparing two roles with &lt; or &gt; therefore follows
/// this declared order. Invalid 0 sorts below every other role.
/// </summary>
public enum ClanRoleType
{
    Invalid = 0,
    Member = 1,
    Elder = 2,
    CoLeader = 3,
    Leader = 4
}

public enum DamageType
{
    Invalid = 0,
    Basic = 1,
    Confuse = 2,
    Counter = 3,
    Splash = 4,
    SplashDamage = 5,
    Serial = 6
}

public enum DebugMoveOpponentUnitState
{
    None = 0,
    SelectUnit = 1,
    SelectTile = 2
}

/// <summary>
/// No member has value 0, so default(DeployLocation) is an unnamed value and Enum.IsDefined returns
/// false for it.
/// </summary>
public enum DeployLocation
{
    Invalid = -1,
    BackRow = 1,
    Tower = 2,
    Any = 3,
    Unit = 4
}

/// <summary>
/// The members form pairs that differ only in the lowest bit: North 0 and South 1, East 2 and West
/// 3. Value ^ 1 gives the other member of the pair, for example 2 ^ 1 = 3.
/// </summary>
public enum Direction
{
    North = 0,
    South = 1,
    East = 2,
    West = 3
}

/// <summary>
/// None is 0, so a default value reports no failure.
/// </summary>
public enum DonationFailureReason
{
    None = 0,
    LimitDaily = 1,
    LimitPerRequest = 2,
    NoSpare = 3,
    Self = 4
}

/// <summary>
/// Three plain ints with no range checks. A default instance has all three set to zero.
/// </summary>
public struct DonationRarityData
{
    public int ResetLimitValue;
    public int RewardCurrencySoft;
    public int RewardXP;
}

public enum EditMode
{
    Animation = 0,
    AttachPoint = 1
}

/// <summary>
/// Count is 15, one above the highest member, VideoChestTimerReduction 14. Value 13 has no name, so
/// a loop from 0 to Count also passes through unnamed 0-based gaps such as 13.
/// </summary>
public enum ExternalOfferItemType
{
    Invalid = 0,
    VideoCurrencyPremium = 1,
    VideoCurrencySoft = 2,
    VideoCards = 3,
    VideoChest = 4,
    VideoChestUpgrade = 5,
    VideoLootDrop = 6,
    OfferWallCurrencyPremium = 7,
    OfferWallCurrencySoft = 8,
    WelcomeBackVideoCurrencyPremium = 9,
    WelcomeBackVideoCurrencySoft = 10,
    WelcomeBackVideoCards = 11,
    WelcomeBackVideoChest = 12,
    VideoChestTimerReduction = 14,
    Count = 15
}

public enum ExternalOfferRewardType
{
    Invalid = 0,
    ChestSilver = 1,
    ChestWooden = 2,
    CurrencySoft = 3,
    CurrencyPremium = 4,
    CardsCommon = 5,
    CardsRare = 6,
    CardsEpic = 7,
    LootDrop1 = 8,
    LootDrop2 = 9,
    LootDrop3 = 10
}

/// <summary>
/// GeneralFailure is 0, so a zero-initialized status reads as a failure and not as Pending.
/// </summary>
public enum ExternalOfferStatus
{
    GeneralFailure = 0,
    Pending = 1,
    ReadyToConsume = 2,
    Consumed = 3,
    Cancelled = 4,
    FailedToAward = 5,
    FailedToLoad = 6
}

public enum ExternalOfferType
{
    Invalid = 0,
    OfferWall = 1,
    Video = 2
}

/// <summary>
/// The leading underscore is required because a C# identifier cannot start with a digit.
/// </summary>
public enum FadedBackgroundType
{
    None = 0,
    _2D = 1,
    _3D = 2,
    Tutorial = 3
}

/// <summary>
/// Invalid is -1, so default(FeatureInfoType) is AdvisorSelection.
/// </summary>
public enum FeatureInfoType
{
    Invalid = -1,
    AdvisorSelection = 0,
    AdvisorPassiveBonus = 1,
    AdvisorVerbose = 2,
    Prestige = 3,
    IAP = 4,
    GoldEmpire = 5
}

/// <summary>
/// A default instance has ArenaID 0, GameMode Classic (because Classic is 0), both bools false and
/// both strings null. An Invalid mode therefore has to be set explicitly.
/// </summary>
public struct FindBattleSettings
{
    public int ArenaID;
    public GameMode GameMode;
    public bool IsTraining;
    public string MatchToken;
    public bool DebugForceAI;
    public string DebugForceHand;
}

public enum FlinchAnimType
{
    Normal = 0,
    Enrage = 1
}

public enum FlyoffDepth
{
    World = 0,
    Screens = 1,
    Popups = 2
}

public enum ForcedMoveType
{
    Invalid = 0,
    CardPlay = 1,
    Emote = 2,
    EndTurn = 3,
    ManaCoin = 4,
    Mulligan = 5,
    UnitAttack = 6,
    UnitInfo = 7,
    UnitMove = 8,
    UnitSelect = 9
}

/// <summary>
/// Invalid is -1, so a zero-initialized GameMode reads as Classic.
/// </summary>
public enum GameMode
{
    Invalid = -1,
    Classic = 0,
    QuickPlay = 1
}

/// <summary>
/// ClassicOnly is 0 and is the default. The two BothActive members differ only by the Swapped
/// suffix.
/// </summary>
public enum GameModeVariant
{
    ClassicOnly = 0,
    BothActive = 1,
    BothActiveSwapped = 2,
    QuickPlayOnly = 3
}

/// <summary>
/// Values start at 1, so default(IAPConsumeStatus) is an unnamed 0.
/// </summary>
public enum IAPConsumeStatus
{
    Error = 1,
    Bad = 2,
    AlreadyConsumed = 3,
    Consumed = 4
}

public interface ICardVisualManager
{
    void spawn_visuals(CardActionPlay play_action, List<IntVector2> targets);
}

/// <summary>
/// The property needs both a getter and a setter, so outside code can assign an implementer's
/// ResourceID.
/// </summary>
public interface IPoolResource
{
    ResourceID ResourceID { get; set; }

    void return_to_pool();
}

public interface IQuickScrollable
{
    bool IsVisible { get; }
}

public interface IScreenClassReference
{
    bool IsActive { get; }

    Type ScreenType { get; }

    /// <summary>
    /// The @ prefix allows the contextual keyword get to be used as a method name. Callers still
    /// write it as get().
    /// </summary>
    ScreenBase @get();

    bool is_reference(ScreenBase screen);

    void show();
}

/// <summary>
/// The event passes the manager itself together with a bool, so one handler can be attached to
/// several managers and still tell which one raised it. The interface itself imposes no order on
/// load, setup and shutdown.
/// </summary>
public interface IServerDataManager
{
    event Action<IServerDataManager, bool> on_loaded_event;

    bool IsReadyToLoad { get; }

    bool IsSetup { get; }

    void load();

    void setup();

    void shutdown();
}

/// <summary>
/// SortType names the property to sort on: DisplayName and ObjectName match properties here by
/// name, while Weight matches SortWeight.
/// </summary>
public interface ISortable
{
    string DisplayName { get; }

    string ObjectName { get; }

    int SortWeight { get; }
}

public interface ISoundItem
{
    UnityEngine.AudioClip AudioClipToPlay { get; }

    UnityEngine.AudioClip AudioClip { get; }

    float DelayBetweenPlays { get; }

    /// <summary>
    /// LastPlayTime is the only member with a setter, so code that plays the sound can record when
    /// it played. Every other member is read-only.
    /// </summary>
    float LastPlayTime { get; set; }

    bool PauseWithWorld { get; }

    float PitchAdjustmentMax { get; }

    float Volume { get; }
}

/// <summary>
/// Handlers receive a UnityEngine.Transform with each resize notification.
/// </summary>
public interface ITriggerResize
{
    event Action<UnityEngine.Transform> on_resize_event;
}

/// <summary>
/// Weight is read-only, so implementers decide how it is computed.
/// </summary>
public interface IWeightedObject
{
    int Weight { get; }
}

public enum IdleAnimType
{
    Normal = 0,
    Variation = 1,
    PreAttack = 2
}

/// <summary>
/// Each in-progress state is one below its result: Accepting 1 and Accepted 2, Rejecting 3 and
/// Rejected 4.
/// </summary>
public enum InboxInviteStatus
{
    Pending = 0,
    Accepting = 1,
    Accepted = 2,
    Rejecting = 3,
    Rejected = 4
}

public enum InboxMessageType
{
    Invalid = 0,
    ClanInvite = 1,
    ClanJoinRequestRejected = 2,
    ClanMemberKicked = 3,
    ClanMessage = 4,
    DeveloperMessage = 5
}

/// <summary>
/// Values rise from None 0 to Release 4 in declared order.
/// </summary>
public enum InputState
{
    None = 0,
    NewTouch = 1,
    Hold = 2,
    Drag = 3,
    Release = 4
}

public enum InventorySortMethod
{
    Mana = 0,
    Arena = 1,
    Rarity = 2
}

/// <summary>
/// Values run from 0 to 12 with no gaps. Several operations come as a trio of in-progress, success
/// and failure members, for example RenewingToken 1, RenewedToken 2 and RenewTokenFailed 3.
/// </summary>
public enum LoginStatus
{
    Uninitialized = 0,
    RenewingToken = 1,
    RenewedToken = 2,
    RenewTokenFailed = 3,
    CreatingAccount = 4,
    CreateAccountFailed = 5,
    LoggingIn = 6,
    LoggedIn = 7,
    LoginFailed = 8,
    InitializedData = 9,
    InitializeDataFailed = 10,
    LoggingOut = 11,
    LoggedOut = 12
}

/// <summary>
/// From ActiveNormal on, each Glow variant is its base plus one. A base with the low bit set gives
/// its glow form: ActiveBonus 4 | 1 = 5, ActiveBonusGlow.
/// </summary>
public enum ManaStatus
{
    Locked = 0,
    Inactive = 1,
    ActiveNormal = 2,
    ActiveNormalGlow = 3,
    ActiveBonus = 4,
    ActiveBonusGlow = 5,
    ActiveBonusNotEnoughMana = 6,
    ActiveBonusNotEnoughManaGlow = 7
}

/// <summary>
/// Cancelled is 0, so a zero-initialized result reads as Cancelled and not as Error.
/// </summary>
public enum MatchMakingResult
{
    Cancelled = 0,
    Error = 1,
    FriendlyBattleCreatorNotOnline = 2,
    FriendlyBattleCanceled = 3,
    FriendlyBattleStatusNotWaiting = 4,
    NoOpponent = 5,
    Success = 6
}

/// <summary>
/// The transitional members FadingIn, FadingOut, Ducking and Lifting are separate from the steady
/// states. TransitionMusicType names the actions with its own unrelated numbers.
/// </summary>
public enum MusicState
{
    Stopped = 0,
    Playing = 1,
    Paused = 2,
    FadingIn = 3,
    FadingOut = 4,
    Ducking = 5,
    Ducked = 6,
    Lifting = 7
}

/// <summary>
/// Values fall into bands: shop entries 0 to 4 (1 has no name), Achievements 10, card entries 50 to
/// 52 and Inbox 60. Invalid is -1, so default(NoticeType) is ShopCards.
/// </summary>
public enum NoticeType
{
    Invalid = -1,
    ShopCards = 0,
    ShopVideo = 2,
    ShopOfferWall = 3,
    ShopPack = 4,
    Achievements = 10,
    CardUpgradeCollection = 50,
    CardUpgradeDeck = 51,
    CardNew = 52,
    Inbox = 60
}

/// <summary>
/// Lapsed values step by 10 from 0 to 50. The chest, request, offer and event members step by
/// hundreds from 100 to 800. UnitTest sits apart at 9999.
/// </summary>
public enum NotificationType
{
    Invalid = -1,
    PlayerLapsed00 = 0,
    PlayerLapsed01 = 10,
    PlayerLapsed02 = 20,
    PlayerLapsed03 = 30,
    PlayerLapsed04 = 40,
    PlayerLapsed05 = 50,
    NoChestUnlocking = 100,
    ChestUnlocked = 200,
    ChestUnlockedLapsed00 = 300,
    ChestUnlockedLapsed01 = 310,
    QuestChestAvailable = 400,
    FreeChestAvailable = 401,
    CardRequestAvailable = 500,
    CardRequestLapsed = 600,
    ShopVideoOfferReady = 700,
    ShopOfferWallEventStarted = 800,
    UnitTest = 9999
}

/// <summary>
/// Invalid is -1, so a zero-initialized objective reads as UnitKills.
/// </summary>
public enum ObjectiveType
{
    Invalid = -1,
    UnitKills = 0,
    TowerDamage = 1,
    BattlesWon = 2,
    UnitDamage = 3,
    UnitSpawns = 4,
    ManaSpent = 5,
    BattlesCompleted = 6
}

/// <summary>
/// OfferWallShopPosition and PackShopPosition have the same members with the same values, so a cast
/// through int maps one to the other by name.
/// </summary>
public enum OfferWallShopPosition
{
    Top = 0,
    BelowCards = 1,
    BelowChests = 2,
    BelowCurrencyPremium = 3,
    BelowCurrencySoft = 4,
    Bottom = 5
}

public enum PackAssetType
{
    Original = 0,
    Dragons = 1,
    SupportUs = 2,
    SupportUsDragons = 3
}

public enum PackContentType
{
    Invalid = 0,
    Card = 1,
    Chest = 2,
    CurrencyPremium = 3,
    CurrencySoft = 4
}

public enum PackShopPosition
{
    Top = 0,
    BelowCards = 1,
    BelowChests = 2,
    BelowCurrencyPremium = 3,
    BelowCurrencySoft = 4,
    Bottom = 5
}

/// <summary>
/// A default instance has Variant ClassicOnly and both modes set to Classic, because each of those
/// members is 0.
/// </summary>
public struct ParsedGameModeVariantData
{
    public GameModeVariant Variant;
    public GameMode ModePrimary;
    public GameMode ModeSecondary;
}

public enum PathType
{
    Bezier = 0,
    Linear = 1,
    LinearUniform = 2
}

public enum PendingItemType
{
    Invalid = 0,
    Chest = 1,
    Currency = 2
}

/// <summary>
/// Values run from 0 to 94 with no gaps, so (int)phase can index an array of length 95.
/// </summary>
public enum PhaseType
{
    PlayerAuthorize = 0,
    PlayerBattleConnect = 1,
    PlayerSocketConnect = 2,
    PlayerReady = 3,
    BattleInit = 4,
    BattleBegin = 5,
    BattleEnd = 6,
    BattleResign = 7,
    CardPlay = 8,
    PlayerManaCoinUse = 9,
    RoundBegin = 10,
    RoundEnd = 11,
    TurnBegin = 12,
    TurnEnd = 13,
    TurnTimeout = 14,
    CardPlayUnit = 15,
    CardPlaySpell = 16,
    CardPlayTower = 17,
    TowerAbilityStart = 18,
    TowerAbilityEnd = 19,
    SpellStart = 20,
    SpellEnd = 21,
    MulliganStart = 22,
    Mulligan = 23,
    MulliganEnd = 24,
    MulliganTimeout = 25,
    CombatBegin = 26,
    ArenaCombat = 27,
    Targeted = 28,
    AttackStart = 29,
    Attack = 30,
    AttackDone = 31,
    UnitMoveAttack = 32,
    CombatEnd = 33,
    LootDrop = 34,
    UnitMoveStart = 35,
    UnitMove = 36,
    UnitMoveDone = 37,
    TileOnEnter = 38,
    TileOnExit = 39,
    ApplyEffectStart = 40,
    ApplyEffect = 41,
    ApplyEffectDone = 42,
    /// <summary>
    /// Triples are not always ordered Start, action, Done. UnitBattlecry 44 comes before
    /// UnitBattlecryStart 45, while DamageStart 49 comes before Damage 50. Range checks cannot
    /// assume that Start is the lowest value of its triple.
    /// </summary>
    UnitAssault = 43,
    UnitBattlecry = 44,
    UnitBattlecryStart = 45,
    UnitBattlecryDone = 46,
    UnitConfuse = 47,
    UnitCriticalStrike = 48,
    DamageStart = 49,
    Damage = 50,
    DamageDone = 51,
    UnitDeathStart = 52,
    UnitDeath = 53,
    UnitDeathDone = 54,
    UnitDeathrattleStart = 55,
    UnitDeathrattle = 56,
    UnitDeathrattleDone = 57,
    UnitDisarm = 58,
    UnitDOT = 59,
    UnitEmerge = 60,
    UnitEnrage = 61,
    UnitFlyingStart = 62,
    UnitFlyingDone = 63,
    UnitFreeze = 64,
    UnitHaste = 65,
    UnitHealStart = 66,
    UnitHeal = 67,
    UnitHealPost = 68,
    PlayerHoard = 69,
    UnitHOT = 70,
    UnitInspire = 71,
    UnitInvisibleSpawn = 72,
    UnitInvisibleDeath = 73,
    UnitLifelink = 74,
    PlayerManaGain = 75,
    UnitModifyPropertyStart = 76,
    UnitModifyProperty = 77,
    UnitModifyPropertyDone = 78,
    UnitPierce = 79,
    UnitPushback = 80,
    UnitReflect = 81,
    UnitSerialDamageStart = 82,
    UnitSerialDamage = 83,
    UnitSerialDamageDone = 84,
    UnitSiege = 85,
    UnitSpawnStart = 86,
    UnitSpawn = 87,
    UnitSpawnDone = 88,
    UnitSplashStart = 89,
    UnitSplash = 90,
    UnitSplashDone = 91,
    UnitTaunt = 92,
    UnitWarcry = 93,
    UnitWildfire = 94
}

/// <summary>
/// None is 0, so a zero-initialized error reads as no error.
/// </summary>
public enum PlayerActionError
{
    None = 0,
    Invalid = 1,
    TowerAlreadyUsed = 2,
    AttackFoiledByTaunt = 3,
    EmoteLimitReached = 4,
    InsufficientMana = 5,
    InvalidTarget = 6,
    InvalidTile = 7,
    NotPlayerTurn = 8,
    NoValidTarget = 9,
    NoActionsRemaining = 10,
    OutOfRange = 11,
    Frozen = 12,
    NotInHand = 13,
    InvalidCardPlay = 14,
    InvalidUnitPlay = 15
}

/// <summary>
/// The names run alphabetically with values 0 to 25. Each member is identified by its number, not
/// by its position in the list.
/// </summary>
public enum PlayerResourceSource
{
    Invalid = -1,
    Achievement = 0,
    AdOfferWall = 1,
    AdVideo = 2,
    Battle = 3,
    CardDonation = 4,
    CardMaxLevelConversion = 5,
    CardPurchase = 6,
    CardUpgrade = 7,
    Chest = 8,
    ClanCreation = 9,
    CurrencyExchange = 10,
    DebugMenu = 11,
    Facebook = 12,
    IAP = 13,
    IAPEntitlement = 14,
    IAPSubscription = 15,
    LevelUp = 16,
    NotEnoughCurrency = 17,
    Notifications = 18,
    Pack = 19,
    ProductInterstitial = 20,
    ProductShop = 21,
    PushNotifications = 22,
    Quest = 23,
    Setup = 24,
    Tutorial = 25
}

/// <summary>
/// No member is 0, so default(PlayerResourceType) is unnamed. The values 1, 2, 9, 10 and 100 are
/// not contiguous.
/// </summary>
public enum PlayerResourceType
{
    Invalid = -1,
    CurrencyPremium = 1,
    CurrencySoft = 2,
    XP = 9,
    Trophy = 10,
    Card = 100
}

/// <summary>
/// A default instance has null strings, null OnConfirm and OnDecline callbacks, the 0 member of
/// ButtonSpriteType for both sprites, and Source Untracked.
/// </summary>
public struct PopupConfirmationSettings
{
    public string Title;
    public string Message;
    public string TextConfirm;
    public string TextDecline;
    public ButtonSpriteType SpriteConfirm;
    public ButtonSpriteType SpriteDecline;
    public Action OnConfirm;
    public Action OnDecline;
    public UIShowSource Source;
}

public enum PopupRateUsSource
{
    BattleWinStreak = 0,
    BattleNewArena = 1,
    CardEpicEarned = 2,
    CardLegendaryEarned = 3,
    ChestMythicOpened = 4,
    ChestDiamondOpened = 5,
    IAP = 6
}

public enum PriceStatus
{
    Invalid = -1,
    Affordable = 0,
    NotAffordable = 1
}

/// <summary>
/// Each value is a position, not the amount in the name: (int)PriceTier.Five is 2 and
/// (int)PriceTier.Hundred is 7.
/// </summary>
public enum PriceTier
{
    One = 0,
    Two = 1,
    Five = 2,
    Ten = 3,
    Twenty = 4,
    TwentyFive = 5,
    Fifty = 6,
    Hundred = 7
}

/// <summary>
/// No member is 0, so default(ProductSource) is unnamed.
/// </summary>
public enum ProductSource
{
    Invalid = -1,
    IAP = 1,
    Interstitial = 2,
    Shop = 3,
    Pack = 4
}

/// <summary>
/// Misc is 50, so only -1, 0 and 50 are named.
/// </summary>
public enum ProductSpendingType
{
    Invalid = -1,
    Shop = 0,
    Misc = 50
}

public enum PushNotificationType
{
    Invalid = -1,
    ChurnSocial = 0,
    ChurnStandard = 1,
    EventCTA = 2,
    EventStart = 3,
    EventWarning = 4,
    VersionUpdate = 5
}

/// <summary>
/// Values run from 0 to 130 with no gaps, so (int)action can index an array of length 131. The
/// names are not in strict alphabetical order: ArenasGetArenasInfo 4 comes before
/// ActivityGetBattleHistory 5.
/// </summary>
public enum RESTfulActionType
{
    AccountGetCountries = 0,
    AccountInitGameData = 1,
    AchievementsClaimAchievement = 2,
    AchievementsGetAchievementsGrouped = 3,
    ArenasGetArenasInfo = 4,
    ActivityGetBattleHistory = 5,
    BattlesAwardPlayerTutorialEnd = 6,
    BattleGetStatus = 7,
    CardsDeckActivate = 8,
    CardsDeckGetList = 9,
    CardsDeckLoad = 10,
    CardsDeckSave = 11,
    CardsGetAllCards = 12,
    CardsGetInventory = 13,
    CardsUpgrade = 14,
    ChestAwardItems = 15,
    ChestGetAllChests = 16,
    ChestGetChestInfo = 17,
    ChestGetPendingChests = 18,
    ChestStartChestTimer = 19,
    ChestUnlockChest = 20,
    ClansBattleCancelBattle = 21,
    ClansBattleCreateBattle = 22,
    ClansBattleListBattles = 23,
    ClansBattleJoinBattle = 24,
    ClansBattlePostResults = 25,
    ClansClaimDonations = 26,
    ClansDonateCards = 27,
    ClansGetCardRequests = 28,
    ClansGetClan = 29,
    ClansGetLatestMessages = 30,
    ClansGetMessages = 31,
    ClansGetClanProfile = 32,
    ClansGetPlayerClan = 33,
    ClansPostMessage = 34,
    ClansRecommendedClans = 35,
    ClansRequestCard = 36,
    ClansSearchClan = 37,
    ClansManagementCreateClan = 38,
    ClansManagementEditClan = 39,
    ClansManagementJoinClan = 40,
    ClansManagementLeaderMessage = 41,
    ClansManagementLeaveClan = 42,
    ClansMembershipAcceptInvite = 43,
    ClansMembershipCancelInvite = 44,
    ClansMembershipDemotePlayer = 45,
    ClansMembershipInvitePlayer = 46,
    ClansMembershipKickPlayer = 47,
    ClansMembershipPromotePlayer = 48,
    ClansMembershipRejectInvite = 49,
    ClansMembershipRequestJoin = 50,
    CurrencyConsumePending = 51,
    CurrencyExchange = 52,
    CurrencyGetAll = 53,
    CurrencyGetPending = 54,
    DebugABGetABVariables = 55,
    DebugAchievementsProgressAchievement = 56,
    DebugAchievementsResetAchievement = 57,
    DebugBattlesReset = 58,
    DebugBattleStatChange = 59,
    DebugBattleStatReset = 60,
    DebugCardsAwardCards = 61,
    DebugCardsGetAllCards = 62,
    DebugCardsUpgradeCards = 63,
    DebugChestAwardChest = 64,
    DebugChestOpenAllChests = 65,
    DebugChestResetQuestCount = 66,
    DebugChestSetQuestType = 67,
    DebugChestSetTimer = 68,
    DebugChestSetWinCount = 69,
    DebugClansClearCardRequestTimer = 70,
    DebugClansClearKickPlayerTimer = 71,
    DebugClansClearLeaderMessageTimer = 72,
    DebugClansClearPlayerBanList = 73,
    DebugClansDummyMembers = 74,
    DebugCurrencyAwardCurrency = 75,
    DebugExperienceAwardExperience = 76,
    DebugExternalOffersResetAllRewards = 77,
    DebugExternalOffersResetChestVideos = 78,
    DebugExternalOffersResetShopOfferwall = 79,
    DebugExternalOffersResetShopVideos = 80,
    DebugExternalOffersSetLastResetTime = 81,
    DebugExternalOffersSetOfferForAutoAward = 82,
    DebugExternalOffersSetOfferwallDateTime = 83,
    DebugExternalOffersSetStatusConsumable = 84,
    DebugExternalOffersRerollShopVideoReward = 85,
    DebugExternalOffersRerollWelcomeBackVideoReward = 86,
    DebugLootDropSetDailyLimit = 87,
    DebugLootDropDoLootDrop = 88,
    DebugLootDropClearNotification = 89,
    DebugNpgpReset = 90,
    DebugPlayerDataPurgeData = 91,
    DebugPlayerDataResetLevel = 92,
    DebugTrophiesAwardTrophies = 93,
    DebugQuestsComplete = 94,
    DebugSessionHandlingExpire = 95,
    DebugShopCardWeights = 96,
    DebugShopClearShopOfferCooldown = 97,
    DebugShopForceRefresh = 98,
    DebugShopForceRandomOfferRefresh = 99,
    DebugShopGetShopOfferCooldown = 100,
    DebugShopSetExpirationTimer = 101,
    ExternalOffersAddReward = 102,
    ExternalOffersCancelRewards = 103,
    ExternalOffersConsumeRewards = 104,
    ExternalOffersGetRewards = 105,
    FtueCheck = 106,
    FtueCompleted = 107,
    FtueGetNpgp = 108,
    FtueToggle = 109,
    LeaderboardsGetList = 110,
    MatchMakingCancel = 111,
    MatchMakingPoll = 112,
    MatchMakingRequest = 113,
    MatchMakingRequestNewServer = 114,
    MessagingGetMessages = 115,
    MessagingCheckUnreadMessages = 116,
    MessagingDeleteMessage = 117,
    NotificationsGetNotifications = 118,
    PlayerSettingsSetData = 119,
    PlayerSettingsRetrieveData = 120,
    ProfileGetLevel = 121,
    ProfileGetProfile = 122,
    ProfileLevelUp = 123,
    ProfileNameChange = 124,
    RanksGetPlayerRanking = 125,
    ShopActivateOffersTimer = 126,
    ShopBuyItem = 127,
    ShopConsumeIAP = 128,
    ShopSetCardsFlipped = 129,
    ShopInfo = 130
}

/// <summary>
/// Each member is a distinct power of two, so several can be combined: Chests | Shop gives 1026. To
/// test membership, check whether (value &amp; flag) != 0. HasFlag(None) is true for every value.
/// </summary>
[Flags]
public enum RESTfulNotificationTypes
{
    None = 0,
    Achievements = 1,
    Chests = 2,
    ClanBattles = 4,
    ClanDonations = 8,
    ClanMessages = 16,
    ClanRequests = 32,
    ClanStanding = 64,
    DeveloperMessages = 128,
    ExternalRewards = 256,
    InboxMessages = 512,
    Shop = 1024
}

public enum SaveKeyType
{
    Other = 0,
    BitArray = 1,
    Vector3 = 2,
    Transform = 3,
    Position = 4,
    Rotation = 5,
    Scale = 6
}

public enum SecondaryBattleModeLockType
{
    None = 0,
    Level = 1,
    Wins = 2
}

public enum SerialType
{
    None = 0,
    Delay = 1,
    Duration = 2,
    Wildfire = 3
}

/// <summary>
/// A combined value collects every gate that applies. None (0) means no gate is set. For example,
/// LevelTooLow | NoVideoCached gives 18, and ToString on it lists both names separated by a comma.
/// </summary>
[Flags]
public enum ShowVideoChestTimerReductionGates
{
    None = 0,
    TimerReductionInactive = 1,
    LevelTooLow = 2,
    TutorialChest = 4,
    MultiplayerLocked = 8,
    NoVideoCached = 16,
    DailyLimitReached = 32,
    MaxReductionsReached = 64,
    NoUnlocksInProgress = 128,
    PendingReduction = 256,
    ServerCannotReduce = 512
}

public enum SocketErrorType
{
    None = 0,
    GameError = 1,
    ServiceUnavailable = 2,
    SocketError = 3
}

/// <summary>
/// None is 0, so a zero-initialized SortType reads as no sorting.
/// </summary>
public enum SortType
{
    None = 0,
    DisplayName = 1,
    ObjectName = 2,
    Weight = 3
}

/// <summary>
/// Values are grouped: buttons 0 to 30, UI 50 to 53, events 100, currency 200 to 212 and loot 300.
/// Invalid is -1, so default(SoundType) is ButtonAccept00.
/// </summary>
public enum SoundType
{
    Invalid = -1,
    ButtonAccept00 = 0,
    ButtonAccept01 = 1,
    ButtonAccept02 = 2,
    ButtonAccept03 = 3,
    ButtonDismiss00 = 10,
    ButtonUnavailable = 20,
    ButtonPowerUpToggle = 30,
    UIBuzzer = 50,
    UIRewardCrateOpen = 51,
    UITap = 52,
    UIToastSlide = 53,
    EventCurrencyPremium00 = 100,
    CurrencyPremiumFlyoff = 200,
    CurrencyPremiumPurchase = 201,
    CurrencyPremiumSpend = 202,
    CurrencySoftFlyoffLanding = 210,
    CurrencySoftFlyoff = 211,
    CurrencySoftFlyoffChimes = 212,
    LootCurrencyPremium00 = 300
}

/// <summary>
/// Body parts are banded by hundreds (eyes 100 to 102, arms 200, legs 300, tail 400, wink 500 to
/// 502, talk 600 to 604). The plain mouth members sit at 1 and 2.
/// </summary>
public enum SpriteSwapType
{
    Invalid = 0,
    MouthOpen = 1,
    MouthClose = 2,
    EyesOpen = 100,
    EyesPartial = 101,
    EyesClosed = 102,
    Arms = 200,
    Legs = 300,
    Tail = 400,
    EyeWinkOpen = 500,
    EyeWinkPartial = 501,
    EyeWinkClosed = 502,
    MouthTalkAH = 600,
    MouthTalkEEE = 601,
    MouthTalkFFF = 602,
    MouthTalkOH = 603,
    MouthTalkUH = 604
}

public enum StatusEffectType
{
    Invalid = 0,
    AttackBuff = 1,
    Confuse = 2,
    Disarm = 3,
    Freeze = 4,
    Haste = 5,
    Shield = 6
}

/// <summary>
/// The opponent and self groups run in parallel, eight apart: OpponentTroop 1 and SelfTroop 9,
/// OpponentAllAny 8 and SelfAllAny 16. The towers are at 17 and 18, Spawn is 23, the All members
/// are 24 to 26 and Performer is 27, while 19 to 22 have no name. Declaration order does not match
/// numeric order, and Enum.GetValues sorts by unsigned value, so Invalid (-1) comes last.
/// </summary>
public enum TargetType
{
    Invalid = -1,
    None = 0,
    Spawn = 23,
    Performer = 27,
    AllTroops = 24,
    AllTowers = 25,
    AllAny = 26,
    OpponentTower = 17,
    OpponentTroop = 1,
    OpponentAny = 2,
    OpponentMultiTroops = 3,
    OpponentMultiAny = 4,
    OpponentRandomTroops = 5,
    OpponentRandomAny = 6,
    OpponentAllTroops = 7,
    OpponentAllAny = 8,
    SelfTower = 18,
    SelfTroop = 9,
    SelfAny = 10,
    SelfMultiTroops = 11,
    SelfMultiAny = 12,
    SelfRandomTroops = 13,
    SelfRandomAny = 14,
    SelfAllTroops = 15,
    SelfAllAny = 16
}

/// <summary>
/// Every member has the same number as the TargetType member with the matching name, so a cast
/// through int maps between the two enums, for example SELF_ANY 10 and SelfAny 10.
/// </summary>
public enum TargetTypeServer
{
    INVALID = -1,
    NONE = 0,
    SPAWN = 23,
    PERFORMER = 27,
    ALL_TROOPS = 24,
    ALL_TOWERS = 25,
    ALL_ANY = 26,
    OPPONENT_TOWER = 17,
    OPPONENT_TROOP = 1,
    OPPONENT_ANY = 2,
    OPPONENT_MULTI_TROOPS = 3,
    OPPONENT_MULTI_ANY = 4,
    OPPONENT_RANDOM_TROOPS = 5,
    OPPONENT_RANDOM_ANY = 6,
    OPPONENT_ALL_TROOPS = 7,
    OPPONENT_ALL_ANY = 8,
    SELF_TOWER = 18,
    SELF_TROOP = 9,
    SELF_ANY = 10,
    SELF_MULTI_TROOPS = 11,
    SELF_MULTI_ANY = 12,
    SELF_RANDOM_TROOPS = 13,
    SELF_RANDOM_ANY = 14,
    SELF_ALL_TROOPS = 15,
    SELF_ALL_ANY = 16
}

public enum TooltipPlacement
{
    Custom = 0,
    ManaCoin = 1,
    TowerCard = 2,
    WidgetHand = 3,
    WidgetMana = 4,
    WidgetRoundCounter = 5
}

/// <summary>
/// Members come in pairs by side: Down 0 and 1, Left 2 and 3, Right 4 and 5, Up 6 and 7. Value / 2
/// gives the side index, and value % 2 chooses between the two members of a pair.
/// </summary>
public enum TooltipType
{
    DownLeft = 0,
    DownRight = 1,
    LeftBottom = 2,
    LeftTop = 3,
    RightBottom = 4,
    RightTop = 5,
    UpLeft = 6,
    UpRight = 7
}

/// <summary>
/// Numbers here do not match MusicState. For example, Duck is 1 here, while Ducking is 5 in
/// MusicState.
/// </summary>
public enum TransitionMusicType
{
    None = 0,
    Duck = 1,
    Lift = 2,
    Pause = 3,
    Stop = 4
}

public enum TutorialCharacterPosition
{
    Bottom = 0,
    Right = 1,
    Left = 2
}

public enum TutorialCharacterTextPosition
{
    Left = 0,
    Top = 1,
    OK = 2
}

/// <summary>
/// None is 0, so a zero-initialized variant reads as None.
/// </summary>
public enum TutorialCharacterVariant
{
    None = 0,
    Normal = 1,
    Crazed = 2,
    AweInspired = 3
}

public enum TutorialEventActionType
{
    Idle = 0,
    CardOrUnitAction = 1,
    CardPlay = 2,
    ManaCoin = 3,
    TurnBegin = 4,
    TurnEnd = 5,
    UnitAction = 6,
    UnitAttack = 7,
    UnitMove = 8
}

public enum TutorialEventDisplayLimit
{
    Once = 0,
    OncePerTurn = 1,
    Unlimited = 2
}

public enum TutorialEventSelectionType
{
    Any = 0,
    None = 1,
    Card = 2,
    Unit = 3,
    UnitWithAttack = 4,
    UnitWithTowerAttack = 5
}

public enum TutorialIndicatorType
{
    None = 0,
    Arrow = 1,
    ArrowWithTrail = 2
}

public enum TutorialNavigationType
{
    None = 0,
    Shop = 1,
    Cards = 2,
    Home = 3,
    Achievements = 4,
    Leaderboards = 5
}

/// <summary>
/// Invalid is 0, so a zero-initialized prompt reads as Invalid.
/// </summary>
public enum TutorialPromptType
{
    Invalid = 0,
    Select = 1,
    Spawn = 2,
    Move = 3,
    Attack = 4,
    Use = 5,
    Cast = 6,
    TapAndHold = 7
}

public enum TweenReferencePositionType
{
    None = 0,
    FloatingCardBadge = 1,
    Unused00 = 2,
    Unused01 = 3,
    Unused02 = 4,
    Unused03 = 5,
    Unused04 = 6,
    Unused05 = 7
}

/// <summary>
/// Untracked is 0, so any show source left unassigned, including the Source of a default
/// PopupConfirmationSettings, reads as Untracked.
/// </summary>
public enum UIShowSource
{
    Untracked = 0,
    GameNotification = 1,
    HUDTopButtonCurrencyPremium = 2,
    HUDTopButtonCurrencySoft = 3,
    InternalInterstitial = 4,
    PopupProductCouponButton = 5,
    PopupCurrencyPremiumSaleButton = 6,
    PopupNotEnoughCurrencyButtonExchange = 7,
    PopupNotEnoughCurrencyButtonPremium = 8,
    PopupRewardButtonClaim = 9,
    PopupVideoIncentButtonClaim = 10,
    ToastProductCoupon = 11,
    ToastShopOffer = 12,
    ToastShopPackStatus = 13,
    ToastStarterPack = 14
}

public enum UnitAnimStateType
{
    Invalid = 0,
    Attack = 1,
    Battlecry = 2,
    Celebrate = 3,
    Deathrattle = 4,
    Flinch = 5,
    Idle = 6,
    Move = 7,
    Summon = 8,
    Taunt = 9
}

/// <summary>
/// Each member has the same value as the UnitType member with the matching name. UnitType also adds
/// Spawner 5. No member is 0, so default(UnitDamageType) is unnamed.
/// </summary>
public enum UnitDamageType
{
    Invalid = -1,
    All = 1,
    Troop = 2,
    Tower = 3,
    Aerial = 4
}

/// <summary>
/// No member is 0, so a zero-initialized UnitType is an unnamed value and not Invalid.
/// </summary>
public enum UnitType
{
    Invalid = -1,
    All = 1,
    Troop = 2,
    Tower = 3,
    Aerial = 4,
    Spawner = 5
}
