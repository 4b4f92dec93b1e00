/*
 * Maps each UI class to the ResourceID of the prefab that displays it, using one asset loaded from
 * Resources and used through a lazily created static instance. The designer assigns one serialized
 * ResourceID per prefab slot on the asset. setup() copies those fields into a Type-to-ResourceID
 * dictionary and derives two lookups from it: Type to name, and name back to Type. The three
 * dictionary properties stay null until setup() runs, so callers must call setup() on the instance
 * before reading them or calling validate().
 */
using UnityEngine;
using System;
using System.Collections.Generic;

/// <summary>
/// ScriptableObject, so its field values live in a project asset rather than in a scene, and all
/// code that goes through Instance shares the one loaded copy.
/// </summary>
public class UIPrefabReferencesAsset : ScriptableObject
{
    /// <summary>
    /// Path for Resources.Load, relative to a Resources folder and written without a file
    /// extension, so the asset must be saved as UIPrefabReferencesAsset inside a UI subfolder of
    /// some Resources folder for Instance to find it.
    /// </summary>
    public static readonly string ASSET_FILE_NAME = "UI/UIPrefabReferencesAsset";
    #region Prefab Resource IDs ------------------------------------------------
    #region Serialized Property
    /// <summary>
    /// Every field below is set in the inspector on the asset and read only by setup(), which pairs
    /// each with exactly one UI class. Unity serializes these by field name, so renaming a field
    /// drops the value already stored in the asset unless the old name is kept through
    /// FormerlySerializedAs. Adding a new prefab means adding a field here and a matching map.Add
    /// line in setup(). The order of declaration has no effect on the mapping.
    /// </summary>
    [SerializeField] private ResourceID m_debug_menu;
    [SerializeField] private ResourceID m_flyoff_popup_card;
    [SerializeField] private ResourceID m_flyoff_popup_card_loot_drop;
    [SerializeField] private ResourceID m_flyoff_popup_currency_premium_00;
    [SerializeField] private ResourceID m_flyoff_popup_currency_soft_00;
    [SerializeField] private ResourceID m_flyoff_popup_xp_00;
    [SerializeField] private ResourceID m_flyoff_screen_card_level_experience_00;
    [SerializeField] private ResourceID m_flyoff_screen_mana;
    [SerializeField] private ResourceID m_flyoff_screen_mana_bonus;
    [SerializeField] private ResourceID m_flyoff_screen_mana_gem;
    [SerializeField] private ResourceID m_flyoff_screen_text_critical;
    [SerializeField] private ResourceID m_flyoff_screen_text_damage;
    [SerializeField] private ResourceID m_flyoff_screen_text_down;
    [SerializeField] private ResourceID m_flyoff_screen_text_heal;
    [SerializeField] private ResourceID m_flyoff_screen_text_mulligan_timer;
    [SerializeField] private ResourceID m_flyoff_screen_text_up;
    [SerializeField] private ResourceID m_flyoff_screen_text_up_large;
    [SerializeField] private ResourceID m_flyoff_text_up_card_locked;
    [SerializeField] private ResourceID m_flyoff_text_up_player_resource;
    [SerializeField] private ResourceID m_hud_bottom;
    [SerializeField] private ResourceID m_hud_top;
    [SerializeField] private ResourceID m_popup_arena_info;
    [SerializeField] private ResourceID m_popup_battle_emotes;
    [SerializeField] private ResourceID m_popup_card_info;
    [SerializeField] private ResourceID m_popup_chest_ranked;
    [SerializeField] private ResourceID m_popup_chest_slots_full;
    [SerializeField] private ResourceID m_popup_clan_card_received;
    [SerializeField] private ResourceID m_popup_clan_card_request;
    [SerializeField] private ResourceID m_popup_clan_chat_message;
    [SerializeField] private ResourceID m_popup_clan_emblems;
    [SerializeField] private ResourceID m_popup_clan_info;
    [SerializeField] private ResourceID m_popup_clan_friendly_battle_create;
    [SerializeField] private ResourceID m_popup_clan_friendly_battle_info;
    [SerializeField] private ResourceID m_popup_clan_leader_message;
    [SerializeField] private ResourceID m_popup_clan_post_battle_results;
    [SerializeField] private ResourceID m_popup_clan_region;
    [SerializeField] private ResourceID m_popup_clan_request;
    [SerializeField] private ResourceID m_popup_clan_settings;
    [SerializeField] private ResourceID m_popup_confirmation;
    [SerializeField] private ResourceID m_popup_confirmation_premium;
    [SerializeField] private ResourceID m_popup_display_name;
    [SerializeField] private ResourceID m_popup_game_mode_rules;
    [SerializeField] private ResourceID m_popup_game_social;
    [SerializeField] private ResourceID m_popup_generic_message;
    [SerializeField] private ResourceID m_popup_language_selection;
    [SerializeField] private ResourceID m_popup_no_internet;
    [SerializeField] private ResourceID m_popup_not_enough_currency;
    [SerializeField] private ResourceID m_popup_offer_claim_reward;
    [SerializeField] private ResourceID m_popup_offer_wall;
    [SerializeField] private ResourceID m_popup_offer_wall_event_started;
    [SerializeField] private ResourceID m_popup_offer_wall_load_failed;
    [SerializeField] private ResourceID m_popup_processing;
    [SerializeField] private ResourceID m_popup_player_profile;
    [SerializeField] private ResourceID m_popup_product_card;
    [SerializeField] private ResourceID m_popup_product_chest;
    [SerializeField] private ResourceID m_popup_purchase_failed;
    [SerializeField] private ResourceID m_popup_purchase_successful;
    [SerializeField] private ResourceID m_popup_quit_game;
    [SerializeField] private ResourceID m_popup_rate_us;
    [SerializeField] private ResourceID m_popup_rejoin_game;
    [SerializeField] private ResourceID m_popup_send_feedback;
    [SerializeField] private ResourceID m_popup_skip_tutorial;
    [SerializeField] private ResourceID m_popup_settings;
    [SerializeField] private ResourceID m_popup_social_game_data_protect;
    [SerializeField] private ResourceID m_popup_social_game_load;
    [SerializeField] private ResourceID m_popup_social_link;
    [SerializeField] private ResourceID m_popup_social_load_confirmation;
    [SerializeField] private ResourceID m_popup_social_logout_confirmation;
    [SerializeField] private ResourceID m_popup_surrender;
    [SerializeField] private ResourceID m_popup_text_up_clan_created;
    [SerializeField] private ResourceID m_popup_upgrades_ready;
    [SerializeField] private ResourceID m_popup_video_confirmation_timed_out;
    [SerializeField] private ResourceID m_popup_video_confirmation_timed_out_chest_upgrade;
    [SerializeField] private ResourceID m_popup_video_failed;
    [SerializeField] private ResourceID m_popup_welcome_back_video_offer;
    [SerializeField] private ResourceID m_screen_activity_log;
    [SerializeField] private ResourceID m_screen_arenas;
    [SerializeField] private ResourceID m_screen_achievements;
    [SerializeField] private ResourceID m_screen_battle;
    [SerializeField] private ResourceID m_screen_battle_intro;
    [SerializeField] private ResourceID m_screen_battle_outro;
    [SerializeField] private ResourceID m_screen_card_collection;
    [SerializeField] private ResourceID m_screen_card_upgrading;
    [SerializeField] private ResourceID m_screen_chest_open;
    [SerializeField] private ResourceID m_screen_clans;
    [SerializeField] private ResourceID m_screen_home;
    [SerializeField] private ResourceID m_screen_leaderboards;
    [SerializeField] private ResourceID m_screen_loading;
    [SerializeField] private ResourceID m_screen_match_making_arena;
    [SerializeField] private ResourceID m_screen_match_making_deck;
    [SerializeField] private ResourceID m_screen_player_upgrading;
    [SerializeField] private ResourceID m_screen_replays;
    [SerializeField] private ResourceID m_screen_shop;
    [SerializeField] private ResourceID m_screen_training_intro;
    [SerializeField] private ResourceID m_screen_training_matches;
    [SerializeField] private ResourceID m_toaster;
    [SerializeField] private ResourceID m_tooltip_down_left;
    [SerializeField] private ResourceID m_tooltip_down_right;
    [SerializeField] private ResourceID m_tooltip_left_bottom;
    [SerializeField] private ResourceID m_tooltip_left_top;
    [SerializeField] private ResourceID m_tooltip_right_bottom;
    [SerializeField] private ResourceID m_tooltip_right_top;
    [SerializeField] private ResourceID m_tooltip_up_left;
    [SerializeField] private ResourceID m_tooltip_up_right;
    [SerializeField] private ResourceID m_tutorial_battle_01;
    [SerializeField] private ResourceID m_tutorial_battle_02;
    [SerializeField] private ResourceID m_tutorial_battle_03;
    [SerializeField] private ResourceID m_tutorial_battle_04;
    [SerializeField] private ResourceID m_tutorial_battle_05;
    [SerializeField] private ResourceID m_tutorial_battle_06;
    [SerializeField] private ResourceID m_tutorial_launch_battle_01;
    [SerializeField] private ResourceID m_tutorial_battle_intro;
    /// <summary>
    /// Paired in setup() with TutorialCardLevelUp, whose name does not follow this field's name
    /// exactly, so a search by field name will not find the class.
    /// </summary>
    [SerializeField] private ResourceID m_tutorial_card_level;
    [SerializeField] private ResourceID m_tutorial_display_name;
    [SerializeField] private ResourceID m_tutorial_launch_battle;
    [SerializeField] private ResourceID m_tutorial_permissions;
    [SerializeField] private ResourceID m_tutorial_unlock_chest;
    [SerializeField] private ResourceID m_tutorial_unlocked_multiplayer;
    /// <summary>
    /// Declared among the tutorial entries although its class is a Widget type; setup() maps it to
    /// WidgetTutorialHudBottom.
    /// </summary>
    [SerializeField] private ResourceID m_widget_tutorial_hud_bottom;
    [SerializeField] private ResourceID m_widget_arena;
    [SerializeField] private ResourceID m_widget_arena_chest_detail;
    [SerializeField] private ResourceID m_widget_board_preview;
    [SerializeField] private ResourceID m_widget_board_tile_crosshair_buff;
    [SerializeField] private ResourceID m_widget_board_tile_crosshair_enemy;
    [SerializeField] private ResourceID m_widget_board_tower_enemy_info;
    [SerializeField] private ResourceID m_widget_board_tower_local_info;
    [SerializeField] private ResourceID m_widget_board_unit_info;
    [SerializeField] private ResourceID m_widget_card_name;
    [SerializeField] private ResourceID m_widget_card_request;
    [SerializeField] private ResourceID m_widget_card_request_loader;
    [SerializeField] private ResourceID m_widget_card_slot_coming_soon;
    [SerializeField] private ResourceID m_widget_card_slot_inventory_controller_deck;
    [SerializeField] private ResourceID m_widget_card_slot_inventory_controller_deck_tower;
    [SerializeField] private ResourceID m_widget_card_slot_inventory_controller_inventory;
    [SerializeField] private ResourceID m_widget_card_slot_inventory_controller_replacement_card;
    [SerializeField] private ResourceID m_widget_card_slot_inventory_controller_request;
    [SerializeField] private ResourceID m_widget_card_slot_inventory_controller_shop;
    [SerializeField] private ResourceID m_widget_card_slot_locked;
    [SerializeField] private ResourceID m_widget_card_slot_normal;
    [SerializeField] private ResourceID m_widget_card_slot_tower;
    [SerializeField] private ResourceID m_widget_chat_message_loader;
    [SerializeField] private ResourceID m_widget_clan_chat;
    [SerializeField] private ResourceID m_widget_clan_create;
    [SerializeField] private ResourceID m_widget_clan_member_loader;
    [SerializeField] private ResourceID m_widget_clan_recommendations;
    [SerializeField] private ResourceID m_widget_clan_search;
    [SerializeField] private ResourceID m_widget_clans_locked;
    [SerializeField] private ResourceID m_widget_friendly_battle_loader;
    [SerializeField] private ResourceID m_widget_inbox;
    [SerializeField] private ResourceID m_widget_inbox_message_loader;
    [SerializeField] private ResourceID m_widget_loot_drop_reward;
    [SerializeField] private ResourceID m_widget_loot_drop_reward_cards;
    [SerializeField] private ResourceID m_widget_loot_drop_reward_currency_premium;
    [SerializeField] private ResourceID m_widget_loot_drop_reward_currency_soft;
    [SerializeField] private ResourceID m_widget_mana_status;
    [SerializeField] private ResourceID m_widget_player_profile;
    [SerializeField] private ResourceID m_widget_popup_text_locked;
    [SerializeField] private ResourceID m_widget_scrollable_clan;
    [SerializeField] private ResourceID m_widget_scrollable_clan_member;
    [SerializeField] private ResourceID m_widget_scrollable_tutorial_game;
    [SerializeField] private ResourceID m_widget_shop_row_cards;
    [SerializeField] private ResourceID m_widget_shop_row_cards_video_offer;
    [SerializeField] private ResourceID m_widget_shop_row_chests;
    [SerializeField] private ResourceID m_widget_shop_row_currency_premium;
    [SerializeField] private ResourceID m_widget_shop_row_currency_soft;
    [SerializeField] private ResourceID m_widget_shop_row_pack;
    [SerializeField] private ResourceID m_widget_shop_row_pack_dragons;
    /// <summary>
    /// Declared between the shop rows; setup() keeps the same position, and position does not
    /// affect lookups.
    /// </summary>
    [SerializeField] private ResourceID m_widget_tutorial_arrow;
    [SerializeField] private ResourceID m_widget_shop_row_offer_wall;
    [SerializeField] private ResourceID m_widget_tutorial_character;
    [SerializeField] private ResourceID m_widget_tutorial_prompt;
    [SerializeField] private ResourceID m_widget_tutorial_tower_glow_enemy;
    [SerializeField] private ResourceID m_widget_tutorial_tower_glow_local;
    [SerializeField] private ResourceID m_widget_view_player_info_right;
    [SerializeField] private ResourceID m_widget_view_player_info_top;
    
    #endregion //serialized property
    #endregion //prefab ids
    
    /// <summary>
    /// Cache for Instance, filled on first successful access and reused afterwards.
    /// </summary>
    private static UIPrefabReferencesAsset s_instance = null;
    /// <summary>
    /// Lazy accessor, with no locking, meant to be used from Unity's main thread like other
    /// Resources calls. It does not call setup(), so the dictionaries on the returned object may
    /// still be null.
    /// </summary>
    public static UIPrefabReferencesAsset Instance
    {
        get
        {
            // Unity overloads == for UnityEngine.Object, so this also counts a destroyed asset as
            // null and loads it again.
            if (s_instance == null)
            {
                // The 'as' cast yields null when the path is missing or the asset at it has
                // another type. In that case s_instance stays null, so every later access tries
                // the load again and returns null.
                s_instance = Resources.Load(ASSET_FILE_NAME) as UIPrefabReferencesAsset;
            }

            return s_instance;
        }
    }

    /// <summary>
    /// Built by setup(); keys are the UI classes and values the prefab IDs taken from the
    /// serialized fields. It stays null before setup() runs, and the private setter means only this
    /// class replaces it.
    /// </summary>
    public Dictionary<Type, ResourceID> PrefabMappings { get; private set; }

    /// <summary>
    /// Built by setup() from the keys of PrefabMappings; each value is the key's Type.ToString(),
    /// which is the namespace-qualified class name (just the class name when the class has no
    /// namespace).
    /// </summary>
    public Dictionary<Type, string> PrefabNames { get; private set; }

    /// <summary>
    /// Reverse of PrefabNames, built by DictHelper.transpose at the end of setup(), so a name
    /// string produced by PrefabNames can be turned back into its Type.
    /// </summary>
    public Dictionary<string, Type> PrefabTypes { get; private set; }

    /// <summary>
    /// Conditional on UNITY_EDITOR, so calls to validate() are compiled only where that symbol is
    /// defined, such as in the editor, and vanish from player builds; the method body itself is
    /// still compiled.
    /// </summary>
    [System.Diagnostics.Conditional("UNITY_EDITOR")]
    public void validate()
    {
        // Reads PrefabMappings directly, so setup() must have run first; otherwise the foreach
        // gets null and throws NullReferenceException.
        foreach (System.Collections.Generic.KeyValuePair<System.Type, ResourceID> kvp in PrefabMappings)
        {
            // Type.ToString() includes any namespace, so for a class in a namespace this string
            // contains dots and differs from a bare file name.
            string key_name = kvp.Key.ToString();
            // Resolves the prefab's path through ResourceRecords; this method does nothing more
            // with the ID itself.
            string path = ResourceRecords.Instance.get_path(kvp.Value);
            // IDs with no recorded path, or an empty one, are passed over without any name
            // comparison.
            if (string.IsNullOrEmpty(path))
            {
                continue;
            }
            // Keeps only the last path segment. For "UI/Popups/PopupQuitGame", LastIndexOf('/') is
            // 9, so Substring(10) gives "PopupQuitGame". When there is no slash, LastIndexOf
            // returns -1, the start becomes 0, and the whole path is kept.
            string filename = path.Substring(path.LastIndexOf('/') + 1);
            // string.Equals here is ordinal and case-sensitive, so "popupquitgame" does not equal
            // "PopupQuitGame".
            if (!key_name.Equals(filename))
            {
            }
        }
    }

    /// <summary>
    /// Rebuilds all three dictionaries from the current serialized fields. Calling it again
    /// replaces the old dictionaries with new ones, so references to the previous dictionaries held
    /// elsewhere keep the old contents.
    /// </summary>
    public void setup()
    {
        // Filled in a local first and published only at the end, so if an Add throws,
        // PrefabMappings keeps its earlier value instead of a half-built map.
        Dictionary<Type, ResourceID> map = new Dictionary<Type, ResourceID>();
        // Dictionary.Add throws ArgumentException on a duplicate key, so each UI class may appear
        // only once in this list. Two classes may share the same ResourceID, since values are not
        // checked.
        map.Add(typeof(DebugMenu), m_debug_menu);
        map.Add(typeof(FlyoffPopupCard), m_flyoff_popup_card);
        map.Add(typeof(FlyoffPopupCardLootDrop), m_flyoff_popup_card_loot_drop);
        map.Add(typeof(FlyoffPopupCurrencyPremium00), m_flyoff_popup_currency_premium_00);
        map.Add(typeof(FlyoffPopupCurrencySoft00), m_flyoff_popup_currency_soft_00);
        map.Add(typeof(FlyoffPopupXP00), m_flyoff_popup_xp_00);
        map.Add(typeof(FlyoffScreenCardLevelExperience00), m_flyoff_screen_card_level_experience_00);
        map.Add(typeof(FlyoffScreenMana), m_flyoff_screen_mana);
        map.Add(typeof(FlyoffScreenManaBonus), m_flyoff_screen_mana_bonus);
        map.Add(typeof(FlyoffScreenManaGem), m_flyoff_screen_mana_gem);
        map.Add(typeof(FlyoffScreenTextCritical), m_flyoff_screen_text_critical);
        map.Add(typeof(FlyoffScreenTextDamage), m_flyoff_screen_text_damage);
        map.Add(typeof(FlyoffScreenTextDown), m_flyoff_screen_text_down);
        map.Add(typeof(FlyoffScreenTextHeal), m_flyoff_screen_text_heal);
        map.Add(typeof(FlyoffScreenTextMulliganTimer), m_flyoff_screen_text_mulligan_timer);
        map.Add(typeof(FlyoffScreenTextUp), m_flyoff_screen_text_up);
        map.Add(typeof(FlyoffScreenTextUpLarge), m_flyoff_screen_text_up_large);
        map.Add(typeof(FlyoffTextUpCardLocked), m_flyoff_text_up_card_locked);
        map.Add(typeof(FlyoffTextUpPlayerResource), m_flyoff_text_up_player_resource);
        map.Add(typeof(HUDBottom), m_hud_bottom);
        map.Add(typeof(HUDTop), m_hud_top);
        map.Add(typeof(PopupArenaInfo), m_popup_arena_info);
        map.Add(typeof(PopupBattleEmotes), m_popup_battle_emotes);
        map.Add(typeof(PopupCardInfo), m_popup_card_info);
        map.Add(typeof(PopupChestRanked), m_popup_chest_ranked);
        map.Add(typeof(PopupChestSlotsFull), m_popup_chest_slots_full);
        map.Add(typeof(PopupClanCardRequest), m_popup_clan_card_request);
        map.Add(typeof(PopupClanCardReceived), m_popup_clan_card_received);
        map.Add(typeof(PopupClanChatMessage), m_popup_clan_chat_message);
        map.Add(typeof(PopupClanEmblems), m_popup_clan_emblems);
        map.Add(typeof(PopupClanInfo), m_popup_clan_info);
        map.Add(typeof(PopupClanFriendlyBattleCreate), m_popup_clan_friendly_battle_create);
        map.Add(typeof(PopupClanFriendlyBattleInfo), m_popup_clan_friendly_battle_info);
        map.Add(typeof(PopupClanLeaderMessage), m_popup_clan_leader_message);
        map.Add(typeof(PopupClanPostBattleResults), m_popup_clan_post_battle_results);
        map.Add(typeof(PopupClanRegion), m_popup_clan_region);
        map.Add(typeof(PopupClanRequest), m_popup_clan_request);
        map.Add(typeof(PopupClanSettings), m_popup_clan_settings);
        map.Add(typeof(PopupConfirmation), m_popup_confirmation);
        map.Add(typeof(PopupConfirmationPremium), m_popup_confirmation_premium);
        map.Add(typeof(PopupDisplayName), m_popup_display_name);
        map.Add(typeof(PopupGameModeRules), m_popup_game_mode_rules);
        map.Add(typeof(PopupGameSocial), m_popup_game_social);
        map.Add(typeof(PopupGenericMessage), m_popup_generic_message);
        map.Add(typeof(PopupLanguageSelection), m_popup_language_selection);
        map.Add(typeof(PopupNoInternet), m_popup_no_internet);
        map.Add(typeof(PopupNotEnoughCurrency), m_popup_not_enough_currency);
        map.Add(typeof(PopupOfferClaimReward), m_popup_offer_claim_reward);
        map.Add(typeof(PopupOfferWall), m_popup_offer_wall);
        map.Add(typeof(PopupOfferWallEventStarted), m_popup_offer_wall_event_started);
        map.Add(typeof(PopupOfferWallLoadFailed), m_popup_offer_wall_load_failed);
        map.Add(typeof(PopupPlayerProfile), m_popup_player_profile);
        map.Add(typeof(PopupProcessing), m_popup_processing);
        map.Add(typeof(PopupProductCard), m_popup_product_card);
        map.Add(typeof(PopupProductChest), m_popup_product_chest);
        map.Add(typeof(PopupPurchaseFailed), m_popup_purchase_failed);
        map.Add(typeof(PopupPurchaseSuccessful), m_popup_purchase_successful);
        map.Add(typeof(PopupQuitGame), m_popup_quit_game);
        map.Add(typeof(PopupRateUs), m_popup_rate_us);
        map.Add(typeof(PopupRejoinGame), m_popup_rejoin_game);
        map.Add(typeof(PopupSendFeedback), m_popup_send_feedback);
        map.Add(typeof(PopupSettings), m_popup_settings);
        map.Add(typeof(PopupSocialGameDataProtect), m_popup_social_game_data_protect);
        map.Add(typeof(PopupSocialGameLoad), m_popup_social_game_load);
        map.Add(typeof(PopupSocialLink), m_popup_social_link);
        map.Add(typeof(PopupSocialLoadConfirmation), m_popup_social_load_confirmation);
        map.Add(typeof(PopupSocialLogoutConfirmation), m_popup_social_logout_confirmation);
        map.Add(typeof(PopupSkipTutorial), m_popup_skip_tutorial);
        map.Add(typeof(PopupSurrender), m_popup_surrender);
        map.Add(typeof(PopupTextUpClanCreated), m_popup_text_up_clan_created);
        map.Add(typeof(PopupUpgradesReady), m_popup_upgrades_ready);
        map.Add(typeof(PopupVideoConfirmationTimedOut), m_popup_video_confirmation_timed_out);
        map.Add(typeof(PopupVideoConfirmationTimedOutChestUpgrade), m_popup_video_confirmation_timed_out_chest_upgrade);
        map.Add(typeof(PopupVideoFailed), m_popup_video_failed);
        map.Add(typeof(PopupWelcomeBackVideoOffer), m_popup_welcome_back_video_offer);
        map.Add(typeof(ScreenActivityLog), m_screen_activity_log);
        map.Add(typeof(ScreenArenas), m_screen_arenas);
        map.Add(typeof(ScreenAchievements), m_screen_achievements);
        map.Add(typeof(ScreenBattle), m_screen_battle);
        map.Add(typeof(ScreenBattleIntro), m_screen_battle_intro);
        map.Add(typeof(ScreenBattleOutro), m_screen_battle_outro);
        map.Add(typeof(ScreenCardCollection), m_screen_card_collection);
        map.Add(typeof(ScreenCardUpgrading), m_screen_card_upgrading);
        map.Add(typeof(ScreenChestOpen), m_screen_chest_open);
        map.Add(typeof(ScreenClans), m_screen_clans);
        map.Add(typeof(ScreenHome), m_screen_home);
        map.Add(typeof(ScreenLeaderboards), m_screen_leaderboards);
        map.Add(typeof(ScreenLoading), m_screen_loading);
        map.Add(typeof(ScreenMatchMakingArena), m_screen_match_making_arena);
        map.Add(typeof(ScreenMatchMakingDeck), m_screen_match_making_deck);
        map.Add(typeof(ScreenPlayerUpgrading), m_screen_player_upgrading);
        map.Add(typeof(ScreenReplays), m_screen_replays);
        map.Add(typeof(ScreenShop), m_screen_shop);
        map.Add(typeof(ScreenTrainingIntro), m_screen_training_intro);
        map.Add(typeof(ScreenTrainingMatches), m_screen_training_matches);
        map.Add(typeof(Toaster), m_toaster);
        map.Add(typeof(TooltipDownLeft), m_tooltip_down_left);
        map.Add(typeof(TooltipDownRight), m_tooltip_down_right);
        map.Add(typeof(TooltipLeftBottom), m_tooltip_left_bottom);
        map.Add(typeof(TooltipLeftTop), m_tooltip_left_top);
        map.Add(typeof(TooltipRightBottom), m_tooltip_right_bottom);
        map.Add(typeof(TooltipRightTop), m_tooltip_right_top);
        map.Add(typeof(TooltipUpLeft), m_tooltip_up_left);
        map.Add(typeof(TooltipUpRight), m_tooltip_up_right);
        map.Add(typeof(TutorialBattle01), m_tutorial_battle_01);
        map.Add(typeof(TutorialBattle02), m_tutorial_battle_02);
        map.Add(typeof(TutorialBattle03), m_tutorial_battle_03);
        map.Add(typeof(TutorialBattle04), m_tutorial_battle_04);
        map.Add(typeof(TutorialBattle05), m_tutorial_battle_05);
        map.Add(typeof(TutorialBattle06), m_tutorial_battle_06);
        map.Add(typeof(TutorialBattleIntro), m_tutorial_battle_intro);
        // The class name differs from the field name here (TutorialCardLevelUp against
        // m_tutorial_card_level); the pairing is made only by this line.
        map.Add(typeof(TutorialCardLevelUp), m_tutorial_card_level);
        map.Add(typeof(TutorialDisplayName), m_tutorial_display_name);
        map.Add(typeof(TutorialLaunchBattle), m_tutorial_launch_battle);
        // Listed after TutorialLaunchBattle while its field is declared earlier; insertion order
        // in the dictionary is not relied on anywhere in this class.
        map.Add(typeof(TutorialLaunchBattle01), m_tutorial_launch_battle_01);
        map.Add(typeof(TutorialPermissions), m_tutorial_permissions);
        map.Add(typeof(TutorialUnlockChest), m_tutorial_unlock_chest);
        map.Add(typeof(TutorialUnlockedMultiplayer), m_tutorial_unlocked_multiplayer);
        // Widget entry placed among the tutorial lines, matching where its field is declared; its
        // place in the list does not change the lookup.
        map.Add(typeof(WidgetTutorialHudBottom), m_widget_tutorial_hud_bottom);
        map.Add(typeof(WidgetArena), m_widget_arena);
        map.Add(typeof(WidgetArenaChestDetail), m_widget_arena_chest_detail);
        map.Add(typeof(WidgetBoardPreview), m_widget_board_preview);
        map.Add(typeof(WidgetBoardTileCrosshairBuff), m_widget_board_tile_crosshair_buff);
        map.Add(typeof(WidgetBoardTileCrosshairEnemy), m_widget_board_tile_crosshair_enemy);
        map.Add(typeof(WidgetBoardTowerEnemyInfo), m_widget_board_tower_enemy_info);
        map.Add(typeof(WidgetBoardTowerLocalInfo), m_widget_board_tower_local_info);
        map.Add(typeof(WidgetBoardUnitInfo), m_widget_board_unit_info);
        map.Add(typeof(WidgetCardName), m_widget_card_name);
        map.Add(typeof(WidgetCardRequest), m_widget_card_request);
        map.Add(typeof(WidgetCardRequestLoader), m_widget_card_request_loader);
        map.Add(typeof(WidgetCardSlotComingSoon), m_widget_card_slot_coming_soon);
        map.Add(typeof(WidgetCardSlotInventoryControllerDeck), m_widget_card_slot_inventory_controller_deck);
        map.Add(typeof(WidgetCardSlotInventoryControllerDeckTower), m_widget_card_slot_inventory_controller_deck_tower);
        map.Add(typeof(WidgetCardSlotInventoryControllerInventory), m_widget_card_slot_inventory_controller_inventory);
        map.Add(typeof(WidgetCardSlotInventoryControllerReplacementCard), m_widget_card_slot_inventory_controller_replacement_card);
        map.Add(typeof(WidgetCardSlotInventoryControllerRequest), m_widget_card_slot_inventory_controller_request);
        map.Add(typeof(WidgetCardSlotInventoryControllerShop), m_widget_card_slot_inventory_controller_shop);
        map.Add(typeof(WidgetCardSlotLocked), m_widget_card_slot_locked);
        map.Add(typeof(WidgetCardSlotNormal), m_widget_card_slot_normal);
        map.Add(typeof(WidgetCardSlotTower), m_widget_card_slot_tower);
        map.Add(typeof(WidgetChatMessageLoader), m_widget_chat_message_loader);
        map.Add(typeof(WidgetClanChat), m_widget_clan_chat);
        map.Add(typeof(WidgetClanCreate), m_widget_clan_create);
        map.Add(typeof(WidgetClanMemberLoader), m_widget_clan_member_loader);
        map.Add(typeof(WidgetClanRecommendations), m_widget_clan_recommendations);
        map.Add(typeof(WidgetClanSearch), m_widget_clan_search);
        map.Add(typeof(WidgetClansLocked), m_widget_clans_locked);
        map.Add(typeof(WidgetFriendlyBattleLoader), m_widget_friendly_battle_loader);
        map.Add(typeof(WidgetInbox), m_widget_inbox);
        map.Add(typeof(WidgetInboxMessageLoader), m_widget_inbox_message_loader);
        map.Add(typeof(WidgetLootDropReward), m_widget_loot_drop_reward);
        map.Add(typeof(WidgetLootDropRewardCards), m_widget_loot_drop_reward_cards);
        map.Add(typeof(WidgetLootDropRewardCurrencyPremium), m_widget_loot_drop_reward_currency_premium);
        map.Add(typeof(WidgetLootDropRewardCurrencySoft), m_widget_loot_drop_reward_currency_soft);
        map.Add(typeof(WidgetManaStatus), m_widget_mana_status);
        map.Add(typeof(WidgetPlayerProfile), m_widget_player_profile);
        map.Add(typeof(WidgetPopupTextLocked), m_widget_popup_text_locked);
        map.Add(typeof(WidgetScrollableClan), m_widget_scrollable_clan);
        map.Add(typeof(WidgetScrollableClanMember), m_widget_scrollable_clan_member);
        map.Add(typeof(WidgetScrollableTutorialGame), m_widget_scrollable_tutorial_game);
        map.Add(typeof(WidgetShopRowCards), m_widget_shop_row_cards);
        map.Add(typeof(WidgetShopRowCardsVideoOffer), m_widget_shop_row_cards_video_offer);
        map.Add(typeof(WidgetShopRowChests), m_widget_shop_row_chests);
        map.Add(typeof(WidgetShopRowCurrencyPremium), m_widget_shop_row_currency_premium);
        map.Add(typeof(WidgetShopRowCurrencySoft), m_widget_shop_row_currency_soft);
        map.Add(typeof(WidgetShopRowPack), m_widget_shop_row_pack);
        map.Add(typeof(WidgetShopRowPackDragons), m_widget_shop_row_pack_dragons);
        // Listed among the shop rows, mirroring the field order; moving it changes nothing about
        // the mapping.
        map.Add(typeof(WidgetTutorialArrow), m_widget_tutorial_arrow);
        map.Add(typeof(WidgetShopRowOfferWall), m_widget_shop_row_offer_wall);
        map.Add(typeof(WidgetTutorialCharacter), m_widget_tutorial_character);
        map.Add(typeof(WidgetTutorialPrompt), m_widget_tutorial_prompt);
        map.Add(typeof(WidgetTutorialTowerGlowEnemy), m_widget_tutorial_tower_glow_enemy);
        map.Add(typeof(WidgetTutorialTowerGlowLocal), m_widget_tutorial_tower_glow_local);
        map.Add(typeof(WidgetViewPlayerInfoRight), m_widget_view_player_info_right);
        map.Add(typeof(WidgetViewPlayerInfoTop), m_widget_view_player_info_top);
        // Assigned only after every Add has succeeded, so readers never see a partly filled
        // mapping from this call.
        PrefabMappings = map;

        // Given the mapping's count as initial capacity, since it will hold exactly one entry per
        // mapped class.
        PrefabNames = new Dictionary<Type, string>(PrefabMappings.Count);
        // Derives names from the keys only; the ResourceID values are not used here.
        foreach (KeyValuePair<Type, ResourceID> kvp in PrefabMappings)
        {
            // Indexer assignment rather than Add, though keys cannot repeat here because they come
            // from another dictionary's keys. Example: typeof(PopupQuitGame) with no namespace
            // gives the entry PopupQuitGame -> "PopupQuitGame".
            PrefabNames[kvp.Key] = kvp.Key.ToString();
        }
        // Built last, from the finished PrefabNames, giving the string-to-Type direction declared
        // by PrefabTypes, so a name taken from PrefabNames can be looked up here to get its Type
        // back.
        PrefabTypes = DictHelper.transpose(PrefabNames);
    }
}
