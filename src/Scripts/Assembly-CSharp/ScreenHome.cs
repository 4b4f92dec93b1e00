/*
 * Runs the home screen: the one or two battle buttons, the ranked chest slots, the player name and
 * clan, and an arena preview. Battle requests go through a chain of checks before matchmaking
 * starts. Each on_show_start refreshes buttons and labels and calls update_rewards, which fills
 * the chest slots and starts pending_rewards_coroutine. That coroutine spawns queued ranked chests
 * one at a time, then hands over to pending_loot_coroutine to fly off pending currency and cards.
 * Events registered in add_listeners feed back into these refreshes, mostly only while the screen
 * IsShowing. Awake must run first, because it builds the slot array and the cached yield
 * instructions that the coroutines reuse.
 */
using System;
using System.Collections;
using System.Linq;
using System.Text.RegularExpressions;
using UnityEngine;

public class ScreenHome : ScreenBase
{
    /// <summary>
    /// Holds one set of spawn clips per slot layout. update_rewards picks the definition whose clip
    /// count equals the current number of ranked chest slots and gives clip i to slot i.
    /// </summary>
    [Serializable]
    private class ChestRankedAnimationDefinition
    {
        [SerializeField]
        public AnimationClip[] m_animation_clips_spawn;
    }

    /// <summary>
    /// Seconds of input idle time that battle_button_idle_coroutine waits for before it points the
    /// tutorial arrow at the primary battle button.
    /// </summary>
    private const float BATTLE_BUTTON_ARROW_IDLE_DURATION = 10f;

    /// <summary>
    /// Serves as two limits. The idle arrow starts only while fewer than this many ranked battles
    /// have been played. Both on_show_start and on_find_match_click also compare the non-tower card
    /// inventory count against it.
    /// </summary>
    private const int BATTLE_BUTTON_ARROW_MAX_RANKED_BATTLES = 10;

    /// <summary>
    /// find_battle saves the next debug match token under this key, and on_show_start loads it back
    /// into the input field.
    /// </summary>
    private const string MATCH_TOKEN_SAVE_KEY = "ScreenHome::MatchToken";

    /// <summary>
    /// Stored in player settings, so the unlock effect is remembered for the player rather than for
    /// each show of the screen.
    /// </summary>
    private const string PLAYER_SETTINGS_KEY_HAS_SHOWN_SECONDARY_BATTLE_MODE_UNLOCKED_EFFECT = "ScreenHome::HasShownSecondaryBattleModeUnlockedEffect";

    private const string SHOULD_SHOW_DEBUG_DISPLAY_SAVE_KEY = "ScreenHome::ShouldShowDebugDisplay";

    /// <summary>
    /// Seconds of unscaled time with no screen transition before the unlock particles play. The
    /// wait starts again whenever a transition is running.
    /// </summary>
    private const float WAIT_SHOW_SECONDARY_BATTLE_MODE_UNLOCKED_EFFECT = 0.5f;

    [SerializeField]
    private Transform m_arena_anchor;

    [SerializeField]
    private Transform m_battle_button_flyoff_anchor;

    [SerializeField]
    private UIButton m_button_arena;

    [SerializeField]
    private UIButton m_button_battle_secondary;

    [SerializeField]
    private UIButton m_button_battle_secondary_locked;

    /// <summary>
    /// Passed to TutorialManager.show_arrow to place the idle arrow relative to the primary battle
    /// button.
    /// </summary>
    [SerializeField]
    private Vector2 m_battle_button_arrow_offset = default(Vector2);

    [SerializeField]
    private UIToggle m_debug_toggle_match_token;

    [SerializeField]
    private ChestRankedAnimationDefinition[] m_definitions_chest_ranked_animations;

    [SerializeField]
    private GameObject m_display_debug;

    [SerializeField]
    private GameObject m_display_battle_one;

    [SerializeField]
    private GameObject m_display_battle_both;

    [SerializeField]
    private UIGrid m_grid_ranked_chests;

    [SerializeField]
    private UIGrid m_grid_player_buttons;

    [SerializeField]
    private UIInput m_input_force_hand;

    [SerializeField]
    private UIInput m_input_match_token;

    [SerializeField]
    private UILabel[] m_labels_battle_primary;

    [SerializeField]
    private UILabel[] m_labels_battle_secondary;

    [SerializeField]
    private UILabel m_label_clan_name;

    [SerializeField]
    private UILabel m_label_player_name;

    [SerializeField]
    private GameObject[] m_multiplayer_locked_content;

    [SerializeField]
    private GameObject[] m_multiplayer_content;

    [SerializeField]
    private Transform m_reward_flyoff_source;

    [SerializeField]
    private UISprite m_sprite_clan_emblem;

    [SerializeField]
    private Transform m_transform_battle_button_group;

    [SerializeField]
    private Transform m_transform_battle_button_primary_one;

    [SerializeField]
    private Transform m_transform_battle_button_primary_both;

    [SerializeField]
    private Transform m_transform_ranked_chests;

    [SerializeField]
    private TweenScale m_tween_scale_trophy_count;

    [SerializeField]
    private WidgetChestSlotQuest m_widget_chest_slot_quest;

    [SerializeField]
    private WidgetTutorialProgress m_widget_tutorial_progress;

    /// <summary>
    /// Converted to a WaitForSeconds in Awake, so changing it after Awake has no effect on the
    /// spawn spacing.
    /// </summary>
    [SerializeField]
    private float m_ranked_chest_spawn_interval = 0.5f;

    /// <summary>
    /// Also cached in Awake. It applies only when pending_rewards_coroutine actually spawned at
    /// least one chest.
    /// </summary>
    [SerializeField]
    private float m_rewards_chest_to_loot_delay = 0.4f;

    /// <summary>
    /// Gap in seconds added between consecutive loot flyoffs in pending_loot_coroutine.
    /// </summary>
    [SerializeField]
    private float m_rewards_loot_flyoff_delay = 1f;

    /// <summary>
    /// Timeout started while waiting for a possible chest upgrade video. It is cancelled when the
    /// chest reports its timer skipped.
    /// </summary>
    private Coroutine m_chest_timer_skip_waiting_timeout;

    /// <summary>
    /// Non-null while a spawn run is active. update_rewards and the pending-chest listener check it
    /// so they don't start a second run. The coroutine itself and OnDisable set it back to null.
    /// </summary>
    private Coroutine m_coroutine_pending_rewards;

    /// <summary>
    /// Non-null while a loot flyoff run is active. pending_rewards_coroutine starts a new run only
    /// when this is null.
    /// </summary>
    private Coroutine m_coroutine_pending_loot;

    /// <summary>
    /// Reset in on_show_start and set once the unlock effect is started, so the effect check in
    /// refresh_secondary_battle_button_unlock_state runs at most once per show.
    /// </summary>
    private bool m_has_tried_to_show_secondary_battle_mode_unlocked_effect_since_screen_show;

    /// <summary>
    /// Found once in Awake under the secondary battle button, including inactive children.
    /// </summary>
    private ParticleSystem m_particle_system_secondary_battle_mode_unlocked;

    /// <summary>
    /// Static, so it can be set while no home screen is active. The value is applied at the next
    /// on_show_start through refresh_buttons.
    /// </summary>
    private static bool s_should_show_multiplayer_content = false;

    private WidgetChestSlotRanked[] m_ranked_chest_slots;

    private YieldInstruction m_yield_ranked_chest_spawn_interval;

    private YieldInstruction m_yield_rewards_chest_to_loot_delay;

    /// <summary>
    /// The arena preview currently under m_arena_anchor. It is returned to its pool before being
    /// replaced and in OnDisable.
    /// </summary>
    private WidgetArenaPreview m_widget_arena_preview;

    public bool HasTriedToShowSecondaryBattleModeUnlockedEffectSinceScreenShow
    {
        get
        {
            return m_has_tried_to_show_secondary_battle_mode_unlocked_effect_since_screen_show;
        }
        set
        {
            m_has_tried_to_show_secondary_battle_mode_unlocked_effect_since_screen_show = value;
        }
    }

    public static bool HasShownSecondaryBattleModeUnlockedEffect
    {
        get
        {
            return Main.PlayerSettingsManager.get_bool(PLAYER_SETTINGS_KEY_HAS_SHOWN_SECONDARY_BATTLE_MODE_UNLOCKED_EFFECT, false);
        }
        set
        {
            Main.PlayerSettingsManager.set_bool(PLAYER_SETTINGS_KEY_HAS_SHOWN_SECONDARY_BATTLE_MODE_UNLOCKED_EFFECT, value);
        }
    }

    /// <summary>
    /// The getter is true only in debug builds, whatever the saved flag says. The setter saves the
    /// flag and, if the home screen is active, re-applies the debug display through the getter, so
    /// a non-debug build keeps it hidden.
    /// </summary>
    public static bool ShouldShowDisplayDebug
    {
        get
        {
            return Debug.isDebugBuild && SaveSystem.get_bool(SHOULD_SHOW_DEBUG_DISPLAY_SAVE_KEY, false);
        }
        set
        {
            SaveSystem.set_bool(SHOULD_SHOW_DEBUG_DISPLAY_SAVE_KEY, value);
            if (MonoBehaviourSingleton<ScreenManager>.Instance.is_active<ScreenHome>())
            {
                NGUITools.SetActive(MonoBehaviourSingleton<ScreenManager>.Instance.get<ScreenHome>().m_display_debug, ShouldShowDisplayDebug);
            }
        }
    }

    /// <summary>
    /// Setting this re-runs refresh_buttons right away when the home screen is active. Otherwise
    /// the new value shows at the next show.
    /// </summary>
    public static bool ShouldShowMultiplayerContent
    {
        get
        {
            return s_should_show_multiplayer_content;
        }
        set
        {
            s_should_show_multiplayer_content = value;
            ScreenManager screen_manager = MonoBehaviourSingleton<ScreenManager>.Instance;
            if (screen_manager.is_active<ScreenHome>())
            {
                screen_manager.get<ScreenHome>().refresh_buttons();
            }
        }
    }

    public WidgetChestSlotRanked[] RankedChestSlots
    {
        get
        {
            return m_ranked_chest_slots;
        }
    }

    /// <summary>
    /// Picks the button the tutorial arrow targets. The single-button layout's button is used
    /// before TutorialUnlockedMultiplayer is completed, and for any variant other than BothActive
    /// and BothActiveSwapped. Those two variants use the primary button of the two-button layout.
    /// </summary>
    public Transform get_transform_battle_button_primary()
    {
        Transform result;
        if (MonoBehaviourSingleton<TutorialManager>.Instance.has_completed_tutorial<TutorialUnlockedMultiplayer>())
        {
            switch (Main.BattleManager.GameModeVariant)
            {
                default:
                    result = m_transform_battle_button_primary_one;
                    break;
                case GameModeVariant.ClassicOnly:
                case GameModeVariant.QuickPlayOnly:
                    result = m_transform_battle_button_primary_one;
                    break;
                case GameModeVariant.BothActive:
                case GameModeVariant.BothActiveSwapped:
                    result = m_transform_battle_button_primary_both;
                    break;
            }
        }
        else
        {
            result = m_transform_battle_button_primary_one;
        }
        return result;
    }

    /// <summary>
    /// Uses the same variant rules as get_transform_battle_button_primary, but returns the
    /// container holding the battle buttons instead of the button itself.
    /// </summary>
    public Transform get_transform_battle_button_container()
    {
        Transform result;
        if (MonoBehaviourSingleton<TutorialManager>.Instance.has_completed_tutorial<TutorialUnlockedMultiplayer>())
        {
            switch (Main.BattleManager.GameModeVariant)
            {
                default:
                    result = m_display_battle_one.transform;
                    break;
                case GameModeVariant.ClassicOnly:
                case GameModeVariant.QuickPlayOnly:
                    result = m_display_battle_one.transform;
                    break;
                case GameModeVariant.BothActive:
                case GameModeVariant.BothActiveSwapped:
                    result = m_transform_battle_button_group;
                    break;
            }
        }
        else
        {
            result = m_display_battle_one.transform;
        }
        return result;
    }

    /// <summary>
    /// Back opens the quit confirmation when input is enabled. It returns false in every case,
    /// whether or not the popup was shown.
    /// </summary>
    public override bool navigate_backwards()
    {
        if (!base.InputDisabled)
        {
            MonoBehaviourSingleton<PopupManager>.Instance.get<PopupQuitGame>().show(UIShowSource.Untracked);
        }
        return false;
    }

    public void on_activity_log_click()
    {
        MonoBehaviourSingleton<ScreenManager>.Instance.get<ScreenActivityLog>().show_battles();
    }

    public void on_arena_click()
    {
        MonoBehaviourSingleton<ScreenManager>.Instance.get<ScreenArenas>().show(UIShowSource.Untracked);
    }

    public void on_battle_info_click()
    {
        MonoBehaviourSingleton<PopupManager>.Instance.get<PopupGameModeRules>().show(UIShowSource.Untracked);
    }

    public void on_find_match_primary_click()
    {
        on_find_match_click(Main.BattleManager.GameModePrimary);
    }

    /// <summary>
    /// Only the None lock type starts matchmaking. The Wins and Level locks show an error flyoff at
    /// the battle button with the required win count or level from ABVariables.
    /// </summary>
    public void on_find_match_secondary_click()
    {
        switch (Main.BattleManager.get_secondary_battle_mode_lock_type())
        {
            case SecondaryBattleModeLockType.None:
                on_find_match_click(Main.BattleManager.GameModeSecondary);
                break;
            case SecondaryBattleModeLockType.Wins:
                show_error_flyoff(Localization.Format("PHRASE_MUST_EARN_RANKED_WINS_TO_UNLOCK", ABVariables.BATTLES_SECOND_MODE_UNLOCK_WINS.Value), m_battle_button_flyoff_anchor, default(Vector3));
                break;
            case SecondaryBattleModeLockType.Level:
                show_error_flyoff(Localization.Format("PHRASE_MUST_REACH_PLAYER_LEVEL_TO_UNLOCK", ABVariables.BATTLES_SECOND_MODE_UNLOCK_LEVEL.Value), m_battle_button_flyoff_anchor, default(Vector3));
                break;
        }
    }

    /// <summary>
    /// The checks run in order, and the first match wins. Before multiplayer is unlocked, full
    /// ranked chest slots block the battle. After unlock, fewer than 10 non-tower cards asks the
    /// player to open chests. Full slots with the warning enabled show PopupChestSlotsFull. Ready
    /// upgrades show PopupUpgradesReady, whose battle click returns through
    /// on_popup_upgrades_ready_battle_clicked_listener. Otherwise the battle starts at once.
    /// Example: unlocked with 7 cards gives the DESCRIPTION_OPEN_CHESTS flyoff.
    /// </summary>
    private void on_find_match_click(GameMode game_mode)
    {
        bool has_unlocked_multiplayer = MonoBehaviourSingleton<TutorialManager>.Instance.has_completed_tutorial<TutorialUnlockedMultiplayer>();
        if (!has_unlocked_multiplayer && MonoBehaviourSingleton<ChestManager>.Instance.IsRankedChestSlotsFull)
        {
            show_error_flyoff(Localization.Get("TUTORIAL_DESCRIPTION_CHEST_SLOTS_FULL"), m_battle_button_flyoff_anchor, default(Vector3));
        }
        else if (has_unlocked_multiplayer && Main.CardManager.InventoryCountNonTower < BATTLE_BUTTON_ARROW_MAX_RANKED_BATTLES)
        {
            show_error_flyoff(Localization.Get("DESCRIPTION_OPEN_CHESTS"), m_battle_button_flyoff_anchor, default(Vector3));
        }
        else if (has_unlocked_multiplayer && MonoBehaviourSingleton<ChestManager>.Instance.IsRankedChestSlotsFull && PopupChestSlotsFull.ShouldShowChestSlotsFullWarning)
        {
            Action find_battle_action;
            // The popup takes a parameterless Action, so the mode is mapped to a wrapper method.
            // Any mode other than QuickPlay falls back to Classic.
            switch (game_mode)
            {
                default:
                    find_battle_action = find_battle_classic;
                    break;
                case GameMode.Classic:
                    find_battle_action = find_battle_classic;
                    break;
                case GameMode.QuickPlay:
                    find_battle_action = find_battle_quick_play;
                    break;
            }
            // Matchmaking starts only if the player confirms in the popup; the null argument
            // leaves its other button without a callback.
            MonoBehaviourSingleton<PopupManager>.Instance.get<PopupChestSlotsFull>().show(Localization.Get("PHRASE_CHEST_SLOTS_FULL"), Localization.Get("DESCRIPTION_CHEST_SLOTS_FULL"), find_battle_action, null, UIShowSource.Untracked);
        }
        else if (has_unlocked_multiplayer && PopupUpgradesReady.can_show())
        {
            MonoBehaviourSingleton<PopupManager>.Instance.get<PopupUpgradesReady>().show(game_mode);
        }
        else
        {
            find_battle(game_mode);
        }
    }

    private void find_battle_classic()
    {
        find_battle(GameMode.Classic);
    }

    private void find_battle_quick_play()
    {
        find_battle(GameMode.QuickPlay);
    }

    public void on_training_click()
    {
        MonoBehaviourSingleton<ScreenManager>.Instance.get<ScreenTrainingMatches>().show(UIShowSource.Untracked);
    }

    public void on_trophy_count_click()
    {
        // Toggles the trophy count panel off and on. When it turns on, the scale tween is rewound
        // and played so it animates every time.
        bool should_show = !m_tween_scale_trophy_count.gameObject.activeInHierarchy;
        NGUITools.SetActive(m_tween_scale_trophy_count, should_show);
        if (should_show)
        {
            m_tween_scale_trophy_count.ResetToBeginning();
            m_tween_scale_trophy_count.PlayForward();
        }
    }

    public void on_leaderboards_click()
    {
        MonoBehaviourSingleton<ScreenManager>.Instance.get<ScreenLeaderboards>().show(UIShowSource.Untracked);
    }

    public void on_player_profile_click()
    {
        PlayerProfile localProfile = Main.PlayerProfileManager.LocalProfile;
        // Unread inbox messages take precedence: the profile popup opens on the inbox instead of
        // the local profile.
        if (MonoBehaviourSingleton<InboxManager>.Instance.UnreadMessageCount > 0)
        {
            MonoBehaviourSingleton<PopupManager>.Instance.get<PopupPlayerProfile>().show_inbox();
        }
        else
        {
            MonoBehaviourSingleton<PopupManager>.Instance.get<PopupPlayerProfile>().show(localProfile);
        }
    }

    public void on_achievements_click()
    {
        MonoBehaviourSingleton<ScreenManager>.Instance.get<ScreenAchievements>().show(UIShowSource.Untracked);
    }

    /// <summary>
    /// Every subscription here has a matching removal in remove_listeners. A new event must be
    /// added to both, or its handler stays attached to this screen after removal.
    /// </summary>
    protected override void add_listeners()
    {
        base.add_listeners();
        ChestBase.on_chest_open_event += on_chest_open_listener;
        ChestManager.on_pending_ranked_chest_added_event += on_pending_ranked_chest_added_listener;
        ChestManager.on_ranked_chest_change_event += on_ranked_chest_change_listener;
        ChestRanked.on_chest_ranked_status_change_event += on_chest_ranked_status_change_listener;
        ClanManager.on_clan_kicked_event += on_clan_kicked_listener;
        ClanManager.on_clan_left_event += on_clan_left_listener;
        ExternalOfferManager.on_external_offers_add_ended_event += on_external_offers_add_ended_listener;
        ExternalOfferManager.on_external_offers_add_started_event += on_external_offers_add_started_listener;
        ExternalOfferManager.on_external_offers_show_video_ended_event += on_external_offers_show_video_ended_listener;
        ExternalOfferManager.on_external_offers_show_video_started_event += on_external_offers_show_video_started_listener;
        ExternalOfferManager.on_external_offers_s2s_ended_event += on_external_offers_s2s_ended_listener;
        Main.PlayerProfileManager.on_display_name_set_event += on_display_name_set_listener;
        Main.PlayerProfileManager.on_player_profile_refreshed_event += on_get_profile_callback;
        PopupUpgradesReady.on_popup_upgrades_ready_battle_clicked_event += on_popup_upgrades_ready_battle_clicked_listener;
        ScreenBase.on_screen_show_event += on_screen_show_listener;
        TutorialBase.on_tutorial_dismiss_event += on_tutorial_dismiss_listener;
    }

    protected override void remove_listeners()
    {
        base.remove_listeners();
        ChestBase.on_chest_open_event -= on_chest_open_listener;
        ChestManager.on_pending_ranked_chest_added_event -= on_pending_ranked_chest_added_listener;
        ChestManager.on_ranked_chest_change_event -= on_ranked_chest_change_listener;
        ChestRanked.on_chest_ranked_status_change_event -= on_chest_ranked_status_change_listener;
        ClanManager.on_clan_kicked_event -= on_clan_kicked_listener;
        ClanManager.on_clan_left_event -= on_clan_left_listener;
        ExternalOfferManager.on_external_offers_add_ended_event -= on_external_offers_add_ended_listener;
        ExternalOfferManager.on_external_offers_add_started_event -= on_external_offers_add_started_listener;
        ExternalOfferManager.on_external_offers_show_video_ended_event -= on_external_offers_show_video_ended_listener;
        ExternalOfferManager.on_external_offers_show_video_started_event -= on_external_offers_show_video_started_listener;
        ExternalOfferManager.on_external_offers_s2s_ended_event -= on_external_offers_s2s_ended_listener;
        Main.PlayerProfileManager.on_display_name_set_event -= on_display_name_set_listener;
        Main.PlayerProfileManager.on_player_profile_refreshed_event -= on_get_profile_callback;
        PopupUpgradesReady.on_popup_upgrades_ready_battle_clicked_event -= on_popup_upgrades_ready_battle_clicked_listener;
        ScreenBase.on_screen_show_event -= on_screen_show_listener;
        TutorialBase.on_tutorial_dismiss_event -= on_tutorial_dismiss_listener;
    }

    /// <summary>
    /// Waits until no screen transition has run for the wait period, measured in unscaled time,
    /// then plays the unlock particles only if their object is still active. on_popup_show_listener
    /// deactivates that object, so a popup shown during the wait cancels the effect. Example: a
    /// transition ends at t=3.0, and the particles play at about t=3.5.
    /// </summary>
    private IEnumerator try_show_secondary_battle_mode_unlocked_effect_coroutine()
    {
        ScreenManager screen_manager = MonoBehaviourSingleton<ScreenManager>.Instance;
        float wait_end = Time.unscaledTime + WAIT_SHOW_SECONDARY_BATTLE_MODE_UNLOCKED_EFFECT;
        while (true)
        {
            if (screen_manager.IsTransitioning)
            {
                wait_end = Time.unscaledTime + WAIT_SHOW_SECONDARY_BATTLE_MODE_UNLOCKED_EFFECT;
                yield return null;
            }
            else
            {
                if (Time.unscaledTime < wait_end)
                {
                    yield return null;
                    continue;
                }
                break;
            }
        }
        if (m_particle_system_secondary_battle_mode_unlocked.gameObject.activeInHierarchy)
        {
            m_particle_system_secondary_battle_mode_unlocked.Play();
            // Marked as shown only when the particles actually played, so a cancelled attempt can
            // be retried on a later show.
            HasShownSecondaryBattleModeUnlockedEffect = true;
        }
    }

    protected override void on_show_start()
    {
        base.on_show_start();
        // Cleared before refresh_buttons so that the unlock effect check inside it can run again
        // for this show.
        m_has_tried_to_show_secondary_battle_mode_unlocked_effect_since_screen_show = false;
        refresh_buttons();
        // The tutorial progress widget is refreshed only while multiplayer content is hidden.
        if (!ShouldShowMultiplayerContent && m_widget_tutorial_progress != null)
        {
            m_widget_tutorial_progress.refresh();
        }
        update_rewards();
        if (MonoBehaviourSingleton<TutorialManager>.Instance.has_completed_tutorial<TutorialDisplayName>())
        {
            m_label_player_name.text = Main.PlayerProfileManager.LocalProfile.PlayerName;
        }
        else
        {
            m_label_player_name.text = Localization.Get("LABEL_ANONYMOUS");
        }
        refresh_clan();
        NGUITools.SetActive(m_display_debug, ShouldShowDisplayDebug);
        NGUITools.SetActive(m_tween_scale_trophy_count, false);
        // Restores the last saved debug match token, or an empty field if none was saved.
        m_input_match_token.value = SaveSystem.get_string(MATCH_TOKEN_SAVE_KEY, string.Empty);
        // The preview shows the arena last seen on ScreenArenas. With no matching arena or no
        // preview resource, the method returns here and also skips the battle-button arrow setup
        // below.
        Arena arena = MonoBehaviourSingleton<ArenaManager>.Instance.Arenas.FirstOrDefault((Arena x) => x.ID == ScreenArenas.ArenaIdLastSeen);
        if (arena == null)
        {
            return;
        }
        ResourceID resource_id = ResourceRecords.Instance.get_resource_id(arena.ArenaPreviewResourcePath);
        if (resource_id == null)
        {
            return;
        }
        // The old preview goes back to the pool first, so only one instance sits under the anchor.
        pool_arena_preview();
        m_widget_arena_preview = ResourceManager.create<WidgetArenaPreview>(resource_id, m_arena_anchor, true);
        m_widget_arena_preview.gameObject.SetActive(true);
        // Slot 1 of the arena button's colorTargets holds the preview texture so that it tints
        // with the button. The array grows to two entries if needed, and pool_arena_preview clears
        // the slot again.
        if (this.m_button_arena.colorTargets.Length < 2)
        {
            System.Array.Resize(ref this.m_button_arena.colorTargets, 2);
        }
        this.m_button_arena.colorTargets[1] = this.m_widget_arena_preview.PreviewTexture.gameObject;
        // The idle arrow starts only when the contextual UX variable is on, at least two battle
        // tutorials are completed, and fewer than 10 ranked battles have been played. After
        // multiplayer unlock, the player must also hold at least 10 non-tower cards.
        if (!ABVariables.TUTORIAL_BATTLE_BUTTON_CONTEXTUAL_UX_ACTIVE.Value)
        {
            return;
        }
        if (MonoBehaviourSingleton<TutorialManager>.Instance.get_num_completed_battle_tutorials() < 2)
        {
            return;
        }
        if (Main.PlayerRankingManager.BattlesPlayed >= BATTLE_BUTTON_ARROW_MAX_RANKED_BATTLES)
        {
            return;
        }
        if (MonoBehaviourSingleton<TutorialManager>.Instance.has_completed_tutorial<TutorialUnlockedMultiplayer>() && Main.CardManager.InventoryCountNonTower < BATTLE_BUTTON_ARROW_MAX_RANKED_BATTLES)
        {
            return;
        }
        StartCoroutine(battle_button_idle_coroutine());
    }

    protected override void on_dismiss_start()
    {
        // Completes the dismiss directly through on_dismiss_complete, then removes any tutorial
        // arrow still pointing into this screen.
        on_dismiss_complete();
        MonoBehaviourSingleton<TutorialManager>.Instance.dismiss_arrow();
    }

    private void on_chest_ranked_status_change_listener(ChestRanked chest)
    {
        // Starting a premium unlock on an upgradable chest, with a ready upgrade video, blocks
        // input while waiting. A 5 second timeout releases it with false. A later timer-skip
        // status cancels that timeout and releases it with true.
        if (base.IsShowing)
        {
            ExternalOfferManager external_offer_manager = MonoBehaviourSingleton<ExternalOfferManager>.Instance;
            bool has_chest_upgrade_videos = external_offer_manager.NumVideosAvailableChestUpgrade > 0;
            bool is_chest_upgrade_video_ready = external_offer_manager.is_video_ready(ExternalOfferItemType.VideoChestUpgrade);
            if (chest.IsUnlockingWithPremium && chest.CanUpgrade && has_chest_upgrade_videos && is_chest_upgrade_video_ready)
            {
                start_waiting_for_response();
                m_chest_timer_skip_waiting_timeout = GameHelper.wait_to_call(this, delegate
                {
                    stop_waiting_for_response(false);
                }, 5f);
            }
            else if (chest.IsTimerSkipped)
            {
                if (m_chest_timer_skip_waiting_timeout != null)
                {
                    StopCoroutine(m_chest_timer_skip_waiting_timeout);
                    m_chest_timer_skip_waiting_timeout = null;
                }
                stop_waiting_for_response(true);
            }
        }
    }

    private void on_chest_open_listener(ChestBase chest, ChestRewardData reward)
    {
        // Opening a chest ends any wait on this screen as a success.
        if (base.IsShowing)
        {
            stop_waiting_for_response(true);
        }
    }

    protected override void on_popup_show_listener(PopupBase popup)
    {
        // Hides the unlock particles while a popup is shown, which also stops a pending unlock
        // coroutine from playing them.
        if (this.IsShowing)
        {
            this.m_particle_system_secondary_battle_mode_unlocked.gameObject.SetActive(false);
            base.on_popup_show_listener(popup);
            MonoBehaviourSingleton<TutorialManager>.Instance.dismiss_arrow();
        }
    }

    protected override void on_popup_dismiss_listener(PopupBase popup)
    {
        if (this.IsShowing)
        {
            base.on_popup_dismiss_listener(popup);
            // A popup being open is one reason the arena change check skips, so the check runs
            // again once a popup closes.
            this.try_show_arena_change(null);
            MonoBehaviourSingleton<TutorialManager>.Instance.dismiss_arrow();
        }
    }

    private void on_popup_upgrades_ready_battle_clicked_listener(GameMode game_mode)
    {
        if (IsShowing)
        {
            find_battle(game_mode);
        }
    }

    private void on_screen_show_listener(ScreenBase screen)
    {
        // Only this screen's own show triggers the arena change check.
        if (screen == this)
        {
            try_show_arena_change(null);
        }
    }

    private void on_tutorial_dismiss_listener(TutorialBase tutorial)
    {
        if (this.IsShowing)
        {
            this.try_show_arena_change(null);
        }
    }

    private void on_get_profile_callback(PlayerProfile profile)
    {
        if (this.IsShowing)
        {
            // A refreshed profile can change both the secondary mode unlock condition and the
            // player's arena, so both are re-checked.
            this.refresh_secondary_battle_button_unlock_state();
            this.try_show_arena_change(profile);
        }
    }

    private void try_show_arena_change(PlayerProfile profile = null)
    {
        // Falls back to the local profile. With neither profile, nothing happens.
        profile = profile ?? Main.PlayerProfileManager.LocalProfile;
        if (profile == null)
        {
            return;
        }
        this.try_show_arena_change(profile.ArenaID);
    }

    /// <summary>
    /// Opens ScreenArenas animating from the last seen arena to the new one only while this screen
    /// shows with no transition, multiplayer unlocked, and no popup or tutorial active. Example:
    /// last seen 3 and profile arena 4 gives show(3, 4); equal IDs do nothing.
    /// </summary>
    private void try_show_arena_change(int arena_id_to)
    {
        bool isNotShowing = !this.IsShowing;
        bool isTransitioning = MonoBehaviourSingleton<ScreenManager>.Instance.IsTransitioning;
        bool is_multiplayer_locked = !MonoBehaviourSingleton<TutorialManager>.Instance.has_completed_tutorial<TutorialUnlockedMultiplayer>();
        bool isPopupActive = MonoBehaviourSingleton<PopupManager>.Instance.is_any_active(false, null);
        bool isTutorialActive = MonoBehaviourSingleton<TutorialManager>.Instance.is_any_active();
        if (isNotShowing || isTransitioning || is_multiplayer_locked || isPopupActive || isTutorialActive)
        {
            return;
        }
        int arenaIdLastSeen = ScreenArenas.ArenaIdLastSeen;
        if (arenaIdLastSeen != arena_id_to)
        {
            MonoBehaviourSingleton<ScreenManager>.Instance.get<ScreenArenas>().show(arenaIdLastSeen, arena_id_to);
        }
    }

    /// <summary>
    /// Returns the preview to its pool and clears the colorTargets slot that on_show_start filled,
    /// so the button no longer tints the pooled object.
    /// </summary>
    private void pool_arena_preview()
    {
        if (m_widget_arena_preview != null)
        {
            m_widget_arena_preview.return_to_pool();
            m_widget_arena_preview = null;
            if (this.m_button_arena.colorTargets.Length == 2)
            {
                this.m_button_arena.colorTargets[1] = null;
            }
        }
    }

    public override void refresh()
    {
        // Only the quest chest slot is refreshed here; the ranked slots update through
        // update_rewards.
        if (base.IsShowing)
        {
            m_widget_chest_slot_quest.refresh();
        }
    }

    private void refresh_clan()
    {
        // Shows the clan only after ClanManager is set up. Otherwise the name is blank and the
        // emblem uses a fallback sprite name.
        if (MonoBehaviourSingleton<ClanManager>.Instance.IsSetup && MonoBehaviourSingleton<ClanManager>.Instance.CurrentClan != null)
        {
            m_label_clan_name.text = MonoBehaviourSingleton<ClanManager>.Instance.CurrentClan.ClanName;
            m_sprite_clan_emblem.spriteName = MonoBehaviourSingleton<ClanManager>.Instance.CurrentClan.ClanEmblem.ID;
        }
        else
        {
            m_label_clan_name.text = string.Empty;
            m_sprite_clan_emblem.spriteName = "IconClanSymbol000";
        }
    }

    /// <summary>
    /// Shows either the live secondary button or its locked copy. At most once per show, it turns
    /// the unlock particles on and starts the delayed play when a secondary mode exists, its
    /// condition is met and the effect was never shown. When that check fails, it turns the
    /// particle object off.
    /// </summary>
    private void refresh_secondary_battle_button_unlock_state()
    {
        BattleManager battleManager = Main.BattleManager;
        bool has_met_unlock_condition = battleManager.has_met_secondary_battle_mode_unlock_condition();
        NGUITools.SetActive(m_button_battle_secondary, has_met_unlock_condition);
        NGUITools.SetActive(m_button_battle_secondary_locked, !has_met_unlock_condition);
        if (!m_has_tried_to_show_secondary_battle_mode_unlocked_effect_since_screen_show)
        {
            bool has_secondary_mode = battleManager.has_secondary_battle_mode();
            bool has_not_shown_effect = !HasShownSecondaryBattleModeUnlockedEffect;
            bool should_show_effect = has_secondary_mode && has_met_unlock_condition && has_not_shown_effect;
            m_particle_system_secondary_battle_mode_unlocked.gameObject.SetActive(should_show_effect);
            if (should_show_effect)
            {
                m_has_tried_to_show_secondary_battle_mode_unlocked_effect_since_screen_show = true;
                StartCoroutine(try_show_secondary_battle_mode_unlocked_effect_coroutine());
            }
        }
    }

    /// <summary>
    /// Both battle buttons appear only when multiplayer content is on and a secondary mode exists.
    /// The player button grid is flagged to lay itself out again because its children may have
    /// changed visibility.
    /// </summary>
    public void refresh_buttons()
    {
        bool has_secondary_mode = Main.BattleManager.has_secondary_battle_mode();
        bool show_both_battle_buttons = ShouldShowMultiplayerContent && has_secondary_mode;
        NGUITools.SetActive(m_display_battle_one, !show_both_battle_buttons);
        NGUITools.SetActive(m_display_battle_both, show_both_battle_buttons);
        refresh_secondary_battle_button_unlock_state();
        NGUITools.SetActive(m_multiplayer_content, ShouldShowMultiplayerContent);
        NGUITools.SetActive(m_multiplayer_locked_content, !ShouldShowMultiplayerContent);
        m_grid_player_buttons.repositionNow = true;
    }

    private void find_battle(GameMode game_mode)
    {
        // A stored match token means a match is still open, so the rejoin popup is raised instead
        // of searching for a new match.
        if (!string.IsNullOrEmpty(Main.BattleManager.MatchToken))
        {
            PopupRejoinGame.Pending = true;
            PopupRejoinGame.show_if_pending();
            return;
        }
        this.dismiss();
        // In debug builds with the toggle on, the typed token is trimmed and lower-cased. In every
        // other case the token and forced hand fall back to null.
        string match_token = Debug.isDebugBuild && this.m_debug_toggle_match_token.value ? this.m_input_match_token.value.Trim().ToLower() : null;
        string debugForceHand = Debug.isDebugBuild ? this.m_input_force_hand.value : null;
        FindBattleSettings default_find_battle_settings = Main.BattleManager.get_default_find_battle_settings();
        default_find_battle_settings.GameMode = game_mode;
        default_find_battle_settings.MatchToken = match_token;
        default_find_battle_settings.DebugForceHand = debugForceHand;
        Main.BattleManager.find_battle("BattleButton", default_find_battle_settings);
        // After use, a trailing number in the token is incremented for next time. For example,
        // room7 is saved as room8 and a009 as a10, because the digits are parsed as an int. A
        // token without trailing digits, or with too many to parse, is saved unchanged.
        if (Debug.isDebugBuild && this.m_debug_toggle_match_token.value)
        {
            Match match = new Regex("(\\d+)$").Match(match_token);
            int token_number = 0;
            if (match.Success && int.TryParse(match.Value, out token_number))
            {
                token_number++;
                match_token = match_token.Substring(0, match.Index) + token_number;
            }
            SaveSystem.set_string(MATCH_TOKEN_SAVE_KEY, match_token);
            Main.save(false);
        }
    }

    /// <summary>
    /// Shows as many slots as ChestManager reports and fills each with its non-pending chest,
    /// leaving queued chests for pending_rewards_coroutine to spawn with animation. Example: 4
    /// slots and a definition with 4 clips give clip i to slot i. With no matching definition, the
    /// slots keep their current clips.
    /// </summary>
    private void update_rewards()
    {
        int numRankedChestSlots = MonoBehaviourSingleton<ChestManager>.Instance.NumRankedChestSlots;
        ChestRankedAnimationDefinition chestRankedAnimationDefinition = System.Array.Find<ChestRankedAnimationDefinition>(m_definitions_chest_ranked_animations, (ChestRankedAnimationDefinition x) => x.m_animation_clips_spawn.Length == numRankedChestSlots);

        for (int i = 0; i < m_ranked_chest_slots.Length; i++)
        {
            WidgetChestSlotRanked widgetChestSlotRanked = m_ranked_chest_slots[i];
            bool is_slot_active = i < numRankedChestSlots;
            NGUITools.SetActive(widgetChestSlotRanked, is_slot_active);
            if (is_slot_active && chestRankedAnimationDefinition != null)
            {
                widgetChestSlotRanked.AnimationClipChestSpawn = chestRankedAnimationDefinition.m_animation_clips_spawn[i];
            }
            widgetChestSlotRanked.populate(MonoBehaviourSingleton<ChestManager>.Instance.get_non_pending_ranked_chest_at_slot(i));
        }
        // The grid is repositioned only when the slot array covers every child of the chest grid.
        if (m_ranked_chest_slots.Length == m_transform_ranked_chests.childCount)
        {
            m_grid_ranked_chests.Reposition();
        }
        // Starts the spawn run only if none is already active.
        if (m_coroutine_pending_rewards == null)
        {
            m_coroutine_pending_rewards = base.StartCoroutine(pending_rewards_coroutine());
        }
    }

    /// <summary>
    /// Dequeues pending ranked chests one by one, populating each slot with the spawn flag and
    /// waiting the spawn interval between them. Invalid slot indexes are skipped without any wait.
    /// At the end it starts the loot run, waiting the chest-to-loot delay first only if a chest was
    /// spawned.
    /// </summary>
    private IEnumerator pending_rewards_coroutine()
    {
        bool spawned_chest = false;
        while (MonoBehaviourSingleton<ChestManager>.Instance.NumPendingRankedChests > 0)
        {
            int slot_index = MonoBehaviourSingleton<ChestManager>.Instance.dequeue_pending_chest_and_get_slot();
            if (!ListExtensions.is_index_valid(m_ranked_chest_slots, slot_index))
            {
                continue;
            }
            WidgetChestSlotRanked widgetChestSlotRanked = m_ranked_chest_slots[slot_index];
            ChestRanked chest = MonoBehaviourSingleton<ChestManager>.Instance.RankedChests[slot_index];
            widgetChestSlotRanked.populate(chest, true);
            spawned_chest = true;
            yield return m_yield_ranked_chest_spawn_interval;
        }
        if (!ShouldShowMultiplayerContent && m_widget_tutorial_progress != null)
        {
            m_widget_tutorial_progress.refresh();
        }
        // Cleared before the optional delay, so a pending chest event during the delay can start a
        // fresh run.
        m_coroutine_pending_rewards = null;
        if (m_coroutine_pending_loot == null)
        {
            if (spawned_chest)
            {
                yield return m_yield_rewards_chest_to_loot_delay;
            }
            m_coroutine_pending_loot = base.StartCoroutine(pending_loot_coroutine());
        }
    }

    private IEnumerator pending_loot_coroutine()
    {
        // Waits for screen transitions to end, plus one frame, before taking the loot totals.
        yield return new WaitWhile(() => MonoBehaviourSingleton<ScreenManager>.Instance.IsTransitioning);
        yield return null;
        int premium_currency = MonoBehaviourSingleton<LootDropManager>.Instance.PendingCurrencyPremium;
        int soft_currency = MonoBehaviourSingleton<LootDropManager>.Instance.PendingCurrencySoft;
        int cards = MonoBehaviourSingleton<LootDropManager>.Instance.PendingCards;
        // Totals are zeroed once read, so each amount flies off only once.
        MonoBehaviourSingleton<LootDropManager>.Instance.PendingCurrencyPremium = 0;
        MonoBehaviourSingleton<LootDropManager>.Instance.PendingCurrencySoft = 0;
        MonoBehaviourSingleton<LootDropManager>.Instance.PendingCards = 0;
        // Flyoffs are staggered by m_rewards_loot_flyoff_delay in the order soft, premium, cards.
        // Example: 50 soft, no premium and 3 cards with the default delay give soft at 0 s and
        // cards at 1 s.
        float delay = 0f;
        if (soft_currency > 0)
        {
            UIManager.HUDTop.get_widget(PlayerResourceType.CurrencySoft, true).force_show_flyoff(soft_currency, m_reward_flyoff_source, delay);
            delay += m_rewards_loot_flyoff_delay;
        }
        if (premium_currency > 0)
        {
            UIManager.HUDTop.get_widget(PlayerResourceType.CurrencyPremium, true).force_show_flyoff(premium_currency, m_reward_flyoff_source, delay);
            delay += m_rewards_loot_flyoff_delay;
        }
        if (cards > 0)
        {
            Choreography.Options options = default(Choreography.Options);
            options.BezierOptions.Start = m_reward_flyoff_source;
            options.BezierOptions.End = UIManager.HUDBottom.ButtonCardsFlyoffTarget;
            // show_flyoffs returns the delay at which the +N text should appear, so the text
            // follows the card flyoffs.
            float startDelay = MonoBehaviourSingleton<FlyoffManager>.Instance.show_flyoffs<FlyoffPopupCardLootDrop>(options, cards, delay);
            // The options are reused for the text flyoff, so they are reset first.
            options.reset();
            options.ChoreographyOrigin = UIManager.HUDBottom.ButtonCardsFlyoffTarget;
            options.Text = "+" + cards;
            options.ShowDelay = startDelay;
            MonoBehaviourSingleton<FlyoffManager>.Instance.show_flyoff<FlyoffTextUpPlayerResource>(options);
        }
        m_coroutine_pending_loot = null;
    }

    /// <summary>
    /// Loops while the coroutine runs. It waits for TutorialLaunchBattle01 when that tutorial's
    /// prerequisites are met and it isn't completed, then waits for 10 s of idle input. If input is
    /// enabled and no popup or tutorial is active, it shows the arrow and waits until the arrow is
    /// gone. Each blocked case yields one frame and starts the loop over.
    /// </summary>
    private IEnumerator battle_button_idle_coroutine()
    {
        // The target button is chosen once, when the coroutine starts.
        Transform battle_button_transform = get_transform_battle_button_primary();
        while (true)
        {
            while (!MonoBehaviourSingleton<TutorialManager>.Instance.has_completed_tutorial<TutorialLaunchBattle01>() && TutorialLaunchBattle01.are_prereqs_met())
            {
                yield return null;
            }
            while (MonoBehaviourSingleton<InputHandler>.Instance.IdleTime < BATTLE_BUTTON_ARROW_IDLE_DURATION)
            {
                yield return null;
            }
            if (InputDisabled)
            {
                yield return null;
            }
            else if (MonoBehaviourSingleton<PopupManager>.Instance.is_any_active())
            {
                yield return null;
            }
            else if (MonoBehaviourSingleton<TutorialManager>.Instance.is_any_active())
            {
                yield return null;
            }
            else
            {
                MonoBehaviourSingleton<TutorialManager>.Instance.show_arrow(TransformPanel, battle_button_transform, null, this.m_battle_button_arrow_offset);
                while (MonoBehaviourSingleton<TutorialManager>.Instance.IsArrowShowing)
                {
                    yield return null;
                }
            }
        }
    }

    private void on_clan_kicked_listener(Clan clan)
    {
        if (IsShowing)
        {
            refresh_clan();
        }
    }

    private void on_clan_left_listener(bool success)
    {
        if (IsShowing)
        {
            refresh_clan();
        }
    }

    private void on_display_name_set_listener(RESTfulServerCallBase.ErrorCode error_code, string error_message)
    {
        if (IsShowing)
        {
            m_label_player_name.text = Main.PlayerProfileManager.LocalProfile.PlayerName;
        }
    }

    private void on_external_offers_add_ended_listener(bool success)
    {
        // Only failures end the wait here. A successful add is resolved by the s2s ended event,
        // which ends the wait with its own result.
        if (IsShowing && !success)
        {
            stop_waiting_for_response(success);
        }
    }

    private void on_external_offers_add_started_listener()
    {
        // Starts waiting only if not already waiting, so overlapping start events don't restart
        // it.
        if (IsShowing && !IsWaitingForResponse)
        {
            start_waiting_for_response();
        }
    }

    private void on_external_offers_show_video_ended_listener(bool success)
    {
        // As with adds, only a failed video ends the wait here; success is left to the s2s ended
        // event.
        if (IsShowing && !success)
        {
            stop_waiting_for_response(success);
        }
    }

    private void on_external_offers_show_video_started_listener()
    {
        if (IsShowing && !IsWaitingForResponse)
        {
            start_waiting_for_response();
        }
    }

    private void on_external_offers_s2s_ended_listener(ExternalOfferBase offer, bool success)
    {
        if (IsShowing)
        {
            stop_waiting_for_response(success);
        }
    }

    private void on_pending_ranked_chest_added_listener(ChestRanked chest)
    {
        // Starts the spawn run if none is active. A run in progress picks up the new chest through
        // its queue loop.
        if (IsShowing && m_coroutine_pending_rewards == null)
        {
            m_coroutine_pending_rewards = StartCoroutine(pending_rewards_coroutine());
        }
    }

    private void on_ranked_chest_change_listener()
    {
        if (IsShowing)
        {
            // Any ranked chest change re-reads all slots through update_rewards.
            update_rewards();
        }
    }

    public override void localize_strings()
    {
        base.localize_strings();
        // The secondary labels always show the opposite of the primary mode. Any other primary
        // mode leaves both label sets unchanged.
        switch (Main.BattleManager.GameModePrimary)
        {
            case GameMode.Classic:
                UIHelper.set_text(m_labels_battle_primary, Localization.Get("LABEL_CLASSIC"));
                UIHelper.set_text(m_labels_battle_secondary, Localization.Get("LABEL_QUICK_PLAY"));
                break;
            case GameMode.QuickPlay:
                UIHelper.set_text(m_labels_battle_primary, Localization.Get("LABEL_QUICK_PLAY"));
                UIHelper.set_text(m_labels_battle_secondary, Localization.Get("LABEL_CLASSIC"));
                break;
        }
    }

    private void OnDisable()
    {
        // The wait is released, the coroutine handles are cleared so the next show can start fresh
        // runs, and the preview goes back to the pool.
        stop_waiting_for_response(false);
        m_coroutine_pending_rewards = null;
        m_coroutine_pending_loot = null;
        pool_arena_preview();
    }

    /// <summary>
    /// Collects the ranked slot widgets in sorted order from the grid's direct children and
    /// replaces m_transform_ranked_chests with the grid's own transform. It also finds the unlock
    /// particles, even if inactive, and caches the two WaitForSeconds so the coroutines reuse them.
    /// </summary>
    protected override void Awake()
    {
        base.Awake();
        m_ranked_chest_slots = GameHelper.get_sorted_components_in_direct_children<WidgetChestSlotRanked>(m_grid_ranked_chests);
        m_transform_ranked_chests = m_grid_ranked_chests.transform;
        m_particle_system_secondary_battle_mode_unlocked = m_button_battle_secondary.GetComponentInChildren<ParticleSystem>(true);
        m_yield_ranked_chest_spawn_interval = new WaitForSeconds(m_ranked_chest_spawn_interval);
        m_yield_rewards_chest_to_loot_delay = new WaitForSeconds(m_rewards_chest_to_loot_delay);
    }
}
