/*
 * Runs the battle screen. It turns board touches and card presses into selecting cards and units,
 * previewing, moving, attacking and playing cards on the Battle object, and shows battle events as
 * banners, timers, sounds, emotes and unit info widgets. Board input comes through InputHandler
 * state changes, which on_input_changed_listener maps to a tile and sends to the press, hold, drag
 * and release handlers; card widgets raise their own press and drag events. These handlers share
 * the selection state (SelectedCard, SelectedUnit, m_selected_tile, m_preview_id), which turn end,
 * battle over and dismissal clear. Effects such as hover previews, long presses, banners and enemy
 * card displays run as coroutines whose handles are kept so they can be stopped or waited on.
 */
using UnityEngine;

using System.Collections;
using System.Collections.Generic;

/// <summary></summary>
public class ScreenBattle : ScreenWorldBase
{
    #region Animator Data

    /// <summary>
    /// Positions in the order the turn banner's Animation enumerates its states. Awake takes
    /// position 0 as the normal banner clip and position 1 as the long clip, so reordering the
    /// clips on the banner objects swaps which one each property returns.
    /// </summary>
    const int ANIMATION_CLIP_INDEX_TURN_BANNER_NORMAL = 0;
    const int ANIMATION_CLIP_INDEX_TURN_BANNER_LONG = 1;

    /// <summary>
    /// Seconds before the end of the local banner clip at which the mana gem flyoff starts.
    /// show_turn_coroutine subtracts it from the clip length: a 2 s clip with 0.5 here starts the
    /// flyoff after 1.5 s. A value larger than the clip gives a negative delay, and the flyoff
    /// coroutine then waits only its single mandatory frame.
    /// </summary>
    [SerializeField] float m_mana_flyoff_seconds_before_banner_end;

    #endregion

    /// <summary>
    /// Card ID compared with the damage performer's CardID in on_battle_event_damage; a match in
    /// TutorialBattle01 triggers the camera shake once per showing of the screen.
    /// </summary>
    const string TUTORIAL_DAMAGE_SHAKE_CARD_ID = "U1001";
    /// <summary>
    /// Idle seconds before the think emote may show again. Card plays, queued unit actions, mana
    /// coin use and the end of each turn banner push m_time_next_emote_think this far ahead.
    /// </summary>
    const float EMOTE_THINK_IDLE_DURATION = 30f;

    /// <summary>
    /// Parent for cards created by debug_select_card; on_show_start activates it only in debug
    /// builds.
    /// </summary>
    [SerializeField] Transform m_debug_card_parent;
    [SerializeField] GameObject m_display_disconnected;
    [SerializeField] GameObject m_display_end_turn_arrow;
    [SerializeField] GameObject m_display_end_turn_available;
    [SerializeField] GameObject m_display_end_turn_enemy_turn;
    [SerializeField] GameObject m_display_end_turn_ready;
    [SerializeField] GameObject m_display_end_turn_unavailable;
    [SerializeField] GameObject m_display_enemy_turn;
    [SerializeField] GameObject m_display_exit;
    [SerializeField] GameObject m_display_header;
    [SerializeField] GameObject m_display_local_emote;
    [SerializeField] GameObject m_display_local_turn;
    [SerializeField] GameObject m_display_opponent_disconnect;
    [SerializeField] GameObject m_display_opponent_reconnect;
    [SerializeField] GameObject m_display_round;
    [SerializeField] GameObject m_display_skip;
    [SerializeField] GameObject m_display_surrender;
    [SerializeField] GameObject m_display_timer;
    [SerializeField] GameObject m_display_turn_time_low;
    [SerializeField] WidgetEmoteSlot m_emote_slot_enemy;
    [SerializeField] WidgetEmoteSlot m_emote_slot_local;
    [SerializeField] Transform m_enemy_played_card_anchor;
    [SerializeField] Transform m_enemy_played_card_parent;
    [SerializeField] UIGrid m_grid_status_effects;
    [SerializeField] UIGrid m_grid_abilities;
    /// <summary>
    /// Objects kept hidden while the mulligan is up. on_show_start hides them, and the turn banner,
    /// the mulligan time-out coroutine or the time-out listener turn them back on.
    /// </summary>
    [SerializeField] GameObject[] m_hide_from_mulligan_objects;
    [SerializeField] UILabel m_label_round;
    /// <summary>
    /// Every label in this array gets the same round-and-mana text at the start of each turn.
    /// </summary>
    [SerializeField] UILabel[] m_labels_turn_and_mana_counter;
    [SerializeField] WidgetMulligan m_mulligan;
    [SerializeField] Transform m_object_card_drag;
    [SerializeField] PlayMusicData m_play_music_battle;

    [Header("Play Sound Data")]
    [SerializeField] PlaySoundData m_play_sound_cheer_awww;
    [SerializeField] PlaySoundData m_play_sound_cheer_big;
    [SerializeField] PlaySoundData m_play_sound_cheer_boo;
    [SerializeField] PlaySoundData m_play_sound_cheer_gasp;
    [SerializeField] PlaySoundData m_play_sound_cheer_small;
    [SerializeField] PlaySoundData m_play_sound_card_deselect;
    [SerializeField] PlaySoundData m_play_sound_card_play_error;
    [SerializeField] PlaySoundData m_play_sound_card_played;
    [SerializeField] PlaySoundData m_play_sound_card_select;
    [SerializeField] PlaySoundData m_play_sound_end_turn;
    [SerializeField] PlaySoundData m_play_sound_timed_out;
    [SerializeField] PlaySoundData m_play_sound_one_turn_left;
    [SerializeField] PlaySoundData m_play_sound_local_turn;
    [SerializeField] PlaySoundData m_play_sound_battle_begin;
    [SerializeField] PlaySoundData m_play_sound_mana_coin_played;
    [SerializeField] PlaySoundData m_play_sound_timer_low;
    [SerializeField] PlaySoundData m_play_sound_timer_low_interval;

    [Header("Outro Show Data")]
    [SerializeField] float m_outro_delay;

    [SerializeField] ParticleSystem m_particle_system_card_play;
    [SerializeField] WidgetHand m_player_hand;
    /// <summary>
    /// Remaining seconds at or below which on_timer_changed shows the critical state. It is only
    /// checked once the low threshold has been reached, so it has an effect only when it is at or
    /// below m_turn_time_threshold_low.
    /// </summary>
    [SerializeField] float m_turn_time_threshold_critical;
    /// <summary>
    /// Remaining seconds at or below which the low-time warning shows. With low 10 and critical 5,
    /// a timer of 7 shows low only, and a timer of 4 shows both.
    /// </summary>
    [SerializeField] float m_turn_time_threshold_low;
    [SerializeField] CameraShakeDefinition m_tutorial_damage_shake_definition;

    [Header("Tweener References")]
    [SerializeField] UITweener[] m_tweens_outro;
    [SerializeField] UITweener[] m_tweens_turn_time_critical;
    [SerializeField] UITweener[] m_tweens_turn_time_critical_looping;
    [SerializeField] UITweener[] m_tweens_turn_time_low;
    [SerializeField] UITweener[] m_tweens_turn_time_low_looping;

    [SerializeField] Transform m_unit_card_anchor;
    [SerializeField] Transform m_widget_card_name_parent;
    [SerializeField] Transform m_widget_parent;
    [SerializeField] Transform m_widget_preview_parent;

    [Header("Widget Color Tween")]
    [SerializeField] UIWidgetColor m_widget_color_end_turn;
    [SerializeField] UIWidgetColor m_widgets_color_header;
    [SerializeField] UIWidgetColor m_widget_color_mana_counter;
    [SerializeField] UIWidgetColor m_widget_color_round_counter;

    Animation m_animation_enemy_turn;
    Animation m_animation_local_turn;

    AnimationClip m_animation_clip_enemy_turn;
    AnimationClip m_animation_clip_enemy_turn_long;
    AnimationClip m_animation_clip_local_turn;
    AnimationClip m_animation_clip_local_turn_long;

    Battle m_battle;
    Coroutine m_coroutine_board_hover;
    Coroutine m_coroutine_end_turn_arrow;
    Coroutine m_coroutine_unit_long_press;
    Coroutine m_coroutine_mulligan_time_out;

    [Header("Combat Response Sound Data")]
    [SerializeField] float m_cheer_big_damage_threshold = 0.3f;
    [SerializeField] int m_cheer_big_local_mana_spawn_threshold = 5;
    [SerializeField] int m_cheer_big_enemy_mana_kill_threshold = 5;
    [SerializeField] int m_cheer_boo_local_mana_kill_threshold = 3;
    [SerializeField] int m_cheer_gasp_enemy_mana_spawn_threshold = 5;
    [SerializeField] float m_cheer_gasp_local_damage_threshold = 0.2f;
    [SerializeField] float m_cheer_small_damage_threshold = 0.1f;
    [SerializeField] int m_cheer_small_enemy_mana_kill_threshold = 4;
    /// <summary>
    /// Seconds between a mana coin being shown and its heal effect, one value for each side; the
    /// local delay runs through wait_to_call and the enemy delay inside
    /// show_played_mana_coin_coroutine.
    /// </summary>
    [SerializeField] float m_delay_mana_coin_effect_enemy = 2f;
    [SerializeField] float m_delay_mana_coin_effect_local = 2f;
    [SerializeField] float m_emote_show_duration = 0.5f;

    /// <summary>
    /// Times the end-turn-early confirmation is offered before on_end_turn_click stops asking. The
    /// count it is compared with persists through PlayerSettingsManager, so the limit holds across
    /// battles.
    /// </summary>
    [SerializeField] int m_end_turn_early_popup_limit = 10;
    /// <summary>
    /// World distance from the selected tile's centre within which pointer movement keeps that tile
    /// while a preview is up. It is compared as a squared distance in is_in_extended_preview_range.
    /// </summary>
    [SerializeField] float m_extended_preview_range = 1.0f;
    /// <summary>
    /// Minimum seconds an enemy's played card or mana coin stays expanded; the battle's
    /// MinCardShowDuration is used when it is larger.
    /// </summary>
    [SerializeField] float m_played_card_show_duration = 0.5f;
    /// <summary>
    /// Debug flow for moving an enemy unit: debug_select_opponent_unit sets SelectUnit, select_unit
    /// moves to SelectTile when an enemy unit is chosen (or back to None otherwise), and a
    /// successful release in handle_board_release_unit returns it to None.
    /// </summary>
    DebugMoveOpponentUnitState m_debug_move_opponent_unit_state;
    /// <summary>
    /// When set, the debug-selected card is played and previewed on the opponent's behalf.
    /// </summary>
    bool m_debug_play_opponent_card;
    WidgetCardExternalBase m_debug_selected_card;
    /// <summary>
    /// Set by select_card together with m_selected_card_this_frame and read and reset in Update. At
    /// most one select or deselect sound plays per frame, and when both happen in the same frame
    /// neither plays.
    /// </summary>
    bool m_deselected_card_this_frame;
    UITweener[] m_display_local_turn_tweens;
    UITweener[] m_display_enemy_turn_tweens;
    bool m_has_shown_tutorial_damage_shake;
    /// <summary>
    /// Tile waiting for a preview from board_hover_coroutine. It is cleared when the pointer moves
    /// to a different tile, and on drags when no preview is active.
    /// </summary>
    IntVector2 m_hovered_tile;
    bool m_is_dragging_card;
    /// <summary>
    /// True only while a scripted TutorialBattle01 runs and its EndTurn forced move has not
    /// appeared yet. While true, the end-turn states and the round display stay hidden.
    /// </summary>
    bool m_is_end_turn_hidden;
    /// <summary>
    /// Set by lock_preview. While true, clear_preview and on_battle_preview_listener leave the
    /// current preview in place, and a board release keeps m_selected_tile so unlock_preview can
    /// replay it.
    /// </summary>
    bool m_is_preview_locked;
    bool m_is_turn_time_critical;
    bool m_is_turn_time_low;
    /// <summary>
    /// While true, dismiss_unit_card leaves the expanded unit card on screen.
    /// </summary>
    bool m_is_unit_card_locked;
    UILabel m_label_turn_enemy;
    UILabel m_label_turn_local;
    /// <summary>
    /// Enemy card or mana coin currently expanded. The showing coroutines wait until it is null
    /// before creating the next one, so these displays play one after another.
    /// </summary>
    WidgetCardBase m_played_card;
    /// <summary>
    /// ID of the preview the battle last announced. clear_preview acts only when given this same
    /// ID, which lets delayed clears of an older preview do nothing.
    /// </summary>
    string m_preview_id;
    WaitForSeconds m_preview_request_delay;
    /// <summary>
    /// Tile of the last accepted board release. Together with m_time_next_allowed_input it rejects
    /// a second release on the same tile within BOARD_INPUT_DELAY, and board_hover_coroutine does
    /// not preview this tile again.
    /// </summary>
    IntVector2 m_previous_target_tile;
    const float PREVIEW_CLEAR_DELAY = 0.25f;
    Transform m_transform_round;
    Transform m_transform_turn_enemy;
    Transform m_transform_turn_local;
    Transform m_transform_widget_mana;
    bool m_selected_card_this_frame;
    /// <summary>
    /// Board tile under the pointer for the current touch, or null when off the board. It is kept
    /// past a release while a locked preview or unit card is shown, so the unlock methods can
    /// replay that release.
    /// </summary>
    IntVector2 m_selected_tile;
    WidgetCardBase m_selected_unit_card;
    /// <summary>
    /// Transform the expanded unit card shrinks back towards when dismissed.
    /// </summary>
    Transform m_selected_unit_card_shrink_target;

    /// <summary>
    /// Scale a card returns to when it shrinks, used for played cards, unit cards and long-pressed
    /// hand cards.
    /// </summary>
    [SerializeField] Vector3 m_scale_card = new Vector3(0.37f, 0.37f, 1f);
    [SerializeField] Vector3 m_scale_card_expanded_info = Vector3.one;
    /// <summary>
    /// Real-time seconds during which a repeated release on the same tile is ignored.
    /// </summary>
    const float BOARD_INPUT_DELAY = 1.0f;

    /// <summary>Used for battle logic.</summary>
    public WidgetCardBase SelectedCard { get; private set; }
    /// <summary>
    /// Board unit currently selected. select_unit is the only place that changes it apart from
    /// on_dismiss_start.
    /// </summary>
    public WorldObjectUnit SelectedUnit { get; private set; }

    /// <summary>
    /// Real time at which the current card was selected, or 0 when none. A board release within
    /// UIManager.LongPressDelay of it is ignored, and any drag resets it to 0.
    /// </summary>
    float m_time_card_selected;
    /// <summary>
    /// Real time before which a release on m_previous_target_tile is rejected; select_card and
    /// select_unit reset it to 0.
    /// </summary>
    float m_time_next_allowed_input;
    /// <summary>
    /// Time.time after which the think emote may show; float.MaxValue turns it off until the next
    /// turn banner finishes.
    /// </summary>
    float m_time_next_emote_think;

    // Tweens to play grid transform position tweens
    UITweener m_tween_grid_abilities;
    /// <summary>
    /// Each grid's own UITweener: played forward when the unit card's info boxes appear and in
    /// reverse when the card is dismissed.
    /// </summary>
    UITweener m_tween_grid_status_effects;

    /// <summary>
    /// Tweens found on the opponent disconnect and reconnect notices in Awake; the last one to
    /// finish sets how long each notice stays.
    /// </summary>
    UITweener[] m_tweens_opponent_disconnect;
    UITweener[] m_tweens_opponent_reconnect;
    /// <summary>
    /// Built once in Awake from m_outro_delay, so later changes to that field do not affect the
    /// outro wait.
    /// </summary>
    WaitForSeconds m_wait_outro_delay;
    /// <summary>
    /// Whether the current touch began over UI. It is fixed at NewTouch and kept for the whole
    /// touch, then cleared on Release.
    /// </summary>
    bool m_was_ui_input;
    WidgetCardName m_widget_card_name_selected;
    /// <summary>
    /// Preview widgets keyed by unit InstanceID, one per unit for the active preview; clear_preview
    /// returns them all to the pool.
    /// </summary>
    Dictionary<int, WidgetBoardPreview> m_widgets_preview = new Dictionary<int, WidgetBoardPreview>(35);
    /// <summary>
    /// Info widget for each spawned unit keyed by InstanceID. Widgets are created by show_unit_info
    /// and removed when the unit begins to die, on debug clearing and on dismissal.
    /// </summary>
    Dictionary<int, WidgetBoardUnitInfo> m_widgets_unit_info = new Dictionary<int, WidgetBoardUnitInfo>(35);
    /// <summary>
    /// Child widgets cached in Awake; their count caps how many abilities and status effects the
    /// unit card's info boxes can show.
    /// </summary>
    WidgetCardAbility[] m_widgets_card_ability;
    WidgetStatusEffect[] m_widgets_status_effect;

    /// <summary></summary>
    public WidgetBattlePlayerMana WidgetMana { get; private set; }
    /// <summary></summary>
    public bool ShouldShowLongTurnBanner { get { return m_battle is BattleTutorial; } }
    /// <summary>
    /// Uses the long banner clip in tutorial battles and the normal clip otherwise; either may be
    /// null if Awake found fewer clips on the banner.
    /// </summary>
    public AnimationClip AnimationClipEnemyTurn { get { return ShouldShowLongTurnBanner ? m_animation_clip_enemy_turn_long : m_animation_clip_enemy_turn; } }
    public AnimationClip AnimationClipLocalTurn { get { return ShouldShowLongTurnBanner ? m_animation_clip_local_turn_long : m_animation_clip_local_turn; } }
    /// <summary>
    /// Static events raised from this screen for other listeners; each raise checks for null
    /// subscribers first.
    /// </summary>
    public static event System.Action<WidgetCardBase> on_card_deselect_event;
    public static event System.Action<WidgetCardBase, IntVector2> on_card_drag_event;
    public static event System.Action<WidgetCardBase> on_card_select_event;
    public static event System.Action<BattlePlayer, string> on_emote_shown_event;
    public static event System.Action on_round_counter_click_event;
    public static event System.Action<WorldObjectUnit, IntVector2> on_unit_board_release_event;
    public static event System.Action<WidgetCardBase> on_unit_card_dismiss_event;
    public static event System.Action<WidgetCardBase> on_unit_card_show_event;
    public static event System.Action on_unit_deselect_event;
    public static event System.Action<WorldObjectUnit, IntVector2> on_unit_drag_event;
    public static event System.Action<WorldObjectUnit> on_unit_select_event;
    /// <summary>
    /// Shared ten-second wait that every end-turn arrow coroutine yields on.
    /// </summary>
    static readonly WaitForSeconds END_TURN_ARROW_WAIT = new WaitForSeconds(10f);
    /// <summary>
    /// Label color for the last and second-to-last turn banners.
    /// </summary>
    static readonly Color YELLOW = new Color(252f / 255f, 229f / 255f, 110f / 255f);
    /// <summary>
    /// Starts from PopupConfirmation.DEFAULT_SETTINGS. localize_strings fills in its texts, Awake
    /// its button sprites, and on_exit_click sets its decline callback each time it opens.
    /// </summary>
    static PopupConfirmationSettings POPUP_SETTINGS_EXIT = PopupConfirmation.DEFAULT_SETTINGS;

    /// <summary>How many times a player has seen the end turn early popup.</summary>
    public int EndTurnEarlyPopupCount
    {
        // Read from PlayerSettingsManager with a default of 0; Awake first copies the stored value
        // from the local save.
        get { return Main.PlayerSettingsManager.get_int(END_TURN_EARLY_POPUP_COUNT_SAVE_KEY, 0); }
        private set { Main.PlayerSettingsManager.set_int(END_TURN_EARLY_POPUP_COUNT_SAVE_KEY, value); }
    }
    const string END_TURN_EARLY_POPUP_COUNT_SAVE_KEY = "ScreenBattle::EndTurnEarlyPopupCount";

    /// <summary></summary>
    public bool IsBoardInputDisabled
    {
        // With input enabled the board is open. With input disabled and no forced move it is
        // closed. With a forced move the board stays open unless that move is an Emote, EndTurn or
        // Mulligan, so tutorial steps that point at the board still get touches.
        get
        {
            if (InputDisabled == false)
            {
                return false;
            }

            if (m_battle.ForcedMove == null)
            {
                return true;
            }

            switch (m_battle.ForcedMove.MoveType)
            {
                case ForcedMoveType.Emote:
                case ForcedMoveType.EndTurn:
                case ForcedMoveType.Mulligan: return true;

                default: return false;
            }
        }
    }

    /// <summary></summary>
    public bool IsCardInputDisabled
    {
        // Same pattern as the board check, but with input disabled only CardPlay and ManaCoin
        // forced moves keep card input open.
        get
        {
            if (InputDisabled == false)
            {
                return false;
            }

            if (m_battle.ForcedMove == null)
            {
                return true;
            }

            switch (m_battle.ForcedMove.MoveType)
            {
                case ForcedMoveType.CardPlay:
                case ForcedMoveType.ManaCoin: return false;

                default: return true;
            }
        }
    }

    /// <summary></summary>
    public bool IsDraggingCard { get { return m_is_dragging_card; } }
    /// <summary></summary>
    public WidgetMulligan Mulligan { get { return m_mulligan; } }
    /// <summary></summary>
    public WidgetHand PlayerHand { get { return m_player_hand; } }
    /// <summary></summary>
    public Transform TransformEndTurnReady { get { return m_display_end_turn_ready.transform; } }
    /// <summary></summary>
    public Transform TransformRound { get { return m_transform_round; } }

    /// <summary>restarts if failed to play TutorialBattleIntro</summary>
    static void restart_battle_tutorial_01()
    {
        // Retry callback for the first battle tutorial's connection error popup. It does nothing
        // while the no-internet popup is up; otherwise it resets TutorialBattleIntro progress and
        // shows the training intro screen.
        if (MonoBehaviourSingleton<PopupManager>.Instance.is_active<PopupNoInternet>() == true)
        {
            return;
        }
        MonoBehaviourSingleton<TutorialManager>.Instance.reset_tutorial<TutorialBattleIntro>();
        MonoBehaviourSingleton<ScreenManager>.Instance.get<ScreenTrainingIntro>().show();
    }

    /// <summary></summary>
    public override void localize_strings()
    {
        base.localize_strings();

        // The confirm button is labelled Cancel and the decline button Exit, so exiting means
        // declining, which on_exit_click ties to resigning the battle.
        POPUP_SETTINGS_EXIT.Title = Localization.Get("TITLE_ARE_YOU_SURE");
        POPUP_SETTINGS_EXIT.Message = Localization.Get("DESCRIPTION_EXIT_MATCH");
        POPUP_SETTINGS_EXIT.TextConfirm = Localization.Get("LABEL_CANCEL");
        POPUP_SETTINGS_EXIT.TextDecline = Localization.Get("LABEL_EXIT");
    }

    /// <summary></summary>
    public override bool navigate_backwards()
    {
        // Returns false on every path, so this screen always takes the back event itself. With no
        // battle, the null-conditional yields null, which does not equal false, so the check
        // passes.
        if (m_battle?.AllowResign == false)  // Battle hasn't started yet
        {
            return false;
        }

        if (NGUITools.GetActive(m_mulligan))
        {
            return false;   // Eat event going back. Shouldn't be able to back out of this while the mulligan's up.
        }

        // The base result is used only as permission; when it agrees, the surrender popup opens
        // instead of leaving.
        if (base.navigate_backwards())
        {
            MonoBehaviourSingleton<PopupManager>.Instance.get<PopupSurrender>().show();
        }

        return false;
    }

    /// <summary></summary>
    [System.Diagnostics.Conditional("DEBUG"), System.Diagnostics.Conditional("UNITY_EDITOR")]
    public void debug_select_card(bool is_opponent, CardReferenceBase card)
    {
        // Calls to this method compile only in DEBUG or editor builds. It does nothing without a
        // card or outside the local player's turn.
        if (card == null || !m_battle.IsLocalPlayerTurn)
        {
            return;
        }

        // Only one debug card exists at a time; the earlier one goes back to its pool before the
        // next is created.
        if (m_debug_selected_card != null)
        {
            m_debug_selected_card.return_to_pool();
        }

        m_debug_selected_card = WidgetCardExternalBase.create(card, m_debug_card_parent);
        m_debug_play_opponent_card = is_opponent;

        if (m_debug_selected_card != null)
        {
            // Selection still passes through is_selection_allowed, so a forced move can refuse the
            // debug card while it stays created.
            select_card(m_debug_selected_card);
        }
    }

    /// <summary></summary>
    [System.Diagnostics.Conditional("DEBUG"), System.Diagnostics.Conditional("UNITY_EDITOR")]
    public void debug_select_opponent_unit()
    {
        if (!m_battle.IsLocalPlayerTurn)
        {
            return;
        }

        // Clearing the selection first means the next unit chosen goes through select_unit's debug
        // branch, which moves the state to SelectTile if that unit is an enemy.
        select_unit(null);
        m_debug_move_opponent_unit_state = DebugMoveOpponentUnitState.SelectUnit;
    }

    /// <summary></summary>
    public void darken_ui(
        bool darken,
        bool end_turn = false,
        bool hand = false,
        bool tower_card = false,
        bool header = false,
        bool mana_coin = false,
        bool mana_counter = false,
        bool round_counter = false,
        bool unit_widgets = false)
    {
        // If no area flag is given, every area is tweened; otherwise only the flagged ones are.
        // For example, darken_ui(true, hand: true) darkens just the hand cards.
        bool ignore_param = !(end_turn || hand || tower_card || header || mana_coin || mana_counter || round_counter || unit_widgets);
        // header references both top banner and currency display
        if (ignore_param || end_turn)
        {
            if (m_widget_color_end_turn != null)
                m_widget_color_end_turn.play_tween(darken);
        }
        if (ignore_param || header)
        {
            if (m_widgets_color_header != null)
                m_widgets_color_header.play_tween(darken);
        }
        if (ignore_param || mana_counter)
        {
            if (m_widget_color_mana_counter != null)
                m_widget_color_mana_counter.play_tween(darken);
        }
        if (ignore_param || round_counter)
        {
            if (m_widget_color_round_counter != null)
                m_widget_color_round_counter.play_tween(darken);
        }
        if (ignore_param || hand)
            PlayerHand.darken_cards(darken);
        if (ignore_param || tower_card)
            PlayerHand.darken_tower(darken);
        if (ignore_param || mana_coin)
            PlayerHand.darken_mana_card(darken);
        if (ignore_param || unit_widgets)
            foreach (KeyValuePair<int, WidgetBoardUnitInfo> pair in m_widgets_unit_info)
                pair.Value.darken(darken);
    }

    /// <summary></summary>
    public void dismiss_unit_card()
    {
        // Has no effect while the card is locked. The card shrinks back to its unit and returns to
        // its pool when the shrink completes; the fields are cleared at once so a new card can be
        // shown right away.
        if (m_selected_unit_card != null && m_is_unit_card_locked == false)
        {
            WidgetCardBase card = m_selected_unit_card;
            m_selected_unit_card.shrink(
                m_scale_card,
                m_selected_unit_card_shrink_target,
                CardExpandSource.LongPressUnit,
                x => x.return_to_pool());
            m_selected_unit_card = null;
            m_selected_unit_card_shrink_target = null;

            if (m_grid_abilities.gameObject.activeSelf)
            {
                // The grid is switched off only after its reverse tween's remaining time, so the
                // closing tween stays visible.
                float remaining = UIHelper.play_tween(m_tween_grid_abilities, false);
                GameHelper.wait_to_call(this, () => NGUITools.SetActive(m_grid_abilities, false), remaining);
            }

            if (m_grid_status_effects.gameObject.activeSelf)
            {
                float remaining = UIHelper.play_tween(m_tween_grid_status_effects, false);
                GameHelper.wait_to_call(this, () => NGUITools.SetActive(m_grid_status_effects, false), remaining);
            }

            // Listeners receive the card reference captured before the fields were cleared.
            if (on_unit_card_dismiss_event != null)
                on_unit_card_dismiss_event(card);
        }
    }

    /// <summary></summary>
    public WidgetBoardUnitInfo get_widget_unit_info(UnitBase unit)
    {
        // Returns null for a null unit or for a unit that has no widget yet.
        if (unit == null)
        {
            return null;
        }

        WidgetBoardUnitInfo info = null;
        if (m_widgets_unit_info.TryGetValue(unit.InstanceID, out info))
        {
            return info;
        }

        return null;
    }

    /// <summary></summary>
    public void lock_unit_card() { m_is_unit_card_locked = true; }
    /// <summary>
    /// Does nothing if the card was not locked. It re-enables the input that a release disabled
    /// while the card was locked.
    /// </summary>
    public void unlock_unit_card()
    {
        if (m_is_unit_card_locked == false)
        {
            return;
        }

        enable_input(this);
        m_is_unit_card_locked = false;

        // When the card is already gone and no long press is pending, the release held back during
        // the lock is replayed on m_selected_tile.
        if (m_selected_unit_card == null && m_coroutine_unit_long_press == null)
        {
            // Test if the player is still touching the board
            cancel_unit_long_press();
            handle_board_release(m_selected_tile);
        }
    }

    /// <summary></summary>
    public void lock_preview() { m_is_preview_locked = true; }
    /// <summary>
    /// Unlike unlock_unit_card, this clears the lock and re-enables input even if no lock was set.
    /// </summary>
    public void unlock_preview()
    {
        m_is_preview_locked = false;
        enable_input(this);

        // When a preview ID is still set and no hover request is pending, the preview is cleared
        // and the held-back release is replayed on m_selected_tile.
        if (string.IsNullOrEmpty(m_preview_id) == false && m_coroutine_board_hover == null)
        {
            // Test if the player is still touching the board
            clear_preview(m_preview_id);
            handle_board_release(m_selected_tile);
        }
    }

    /// <summary></summary>
    public void on_emote_click()
    {
        // Any card and unit selection is cleared first. After 30 emotes sent in this battle an
        // error is shown instead; otherwise the emote popup toggles open or closed.
        select_card(null);
        select_unit(null);
        if (m_battle.NumEmotesSent >= 30)
        {
            show_error_message(PlayerActionError.EmoteLimitReached);
            return;
        }

        PopupBattleEmotes popup_emotes = MonoBehaviourSingleton<PopupManager>.Instance.get<PopupBattleEmotes>();
        if (popup_emotes.IsShowing == true)
        {
            popup_emotes.dismiss();
        }
        else
        {
            popup_emotes.show(m_battle);
        }
    }

    /// <summary></summary>
    public void on_end_turn_click()
    {
        // The confirmation only appears outside tutorials, with no forced move, while the local
        // player still has actions, and while the stored count is below the limit. The count rises
        // before the popup shows, so declined prompts count too: with a limit of 10, the eleventh
        // early end turn happens without asking.
        bool will_popup = m_battle is BattleTutorial == false && m_battle.HasForcedMove == false;
        if (m_battle.local_player_has_remaining_actions() &&
            will_popup &&
            EndTurnEarlyPopupCount < m_end_turn_early_popup_limit)
        {
            EndTurnEarlyPopupCount++;

            string title = Localization.Get("TITLE_END_TURN");
            string message = Localization.Get("DESCRIPTION_CONFIRM_END_TURN");
            string confirm = Localization.Get("LABEL_END_TURN");
            string decline = Localization.Get("LABEL_KEEP_PLAYING");

            MonoBehaviourSingleton<PopupManager>.Instance.get<PopupConfirmation>().show(title, message, confirm, decline, end_turn);
        }
        else
        {
            end_turn();
        }
    }

    /// <summary></summary>
    public void on_round_counter_click()
    {
        if (on_round_counter_click_event != null)
        {
            on_round_counter_click_event();
        }
    }

    /// <summary></summary>
    public void on_exit_click()
    {
        // Declining the popup resigns the battle through BattleManager.
        POPUP_SETTINGS_EXIT.OnDecline = Main.BattleManager.resign_battle;
        MonoBehaviourSingleton<PopupManager>.Instance.get<PopupConfirmation>().show(POPUP_SETTINGS_EXIT);
    }

    /// <summary></summary>
    public void on_skip_click()
    {
        // With no battle the null-conditional gives null, which is not true, so no popup opens.
        if (m_battle?.AllowSkip == true)
        {
            MonoBehaviourSingleton<PopupManager>.Instance.get<PopupSkipTutorial>().show();
        }
    }

    /// <summary></summary>
    public void on_surrender_click()
    {
        // Here a null battle gives null, which does not equal false, so the surrender popup still
        // opens.
        if (m_battle?.AllowResign != false)
        {
            MonoBehaviourSingleton<PopupManager>.Instance.get<PopupSurrender>().show();
        }
    }

    /// <summary></summary>
    public void show(Battle battle)
    {
        // The battle is stored before the null check, so passing null clears the reference and
        // leaves the screen hidden.
        m_battle = battle;

        if (m_battle == null)
        {
            return;
        }

        show();
    }

    /// <summary></summary>
    public void show_end_turn_arrow()
    {
        NGUITools.SetActive(m_display_end_turn_arrow, true);
    }

    /// <summary></summary>
    public void dismiss_end_turn_arrow()
    {
        NGUITools.SetActive(m_display_end_turn_arrow, false);
    }

    /// <summary></summary>
    protected override void Awake()
    {
        base.Awake();

        // Loads the persisted end-turn-early prompt count into the player settings before anything
        // reads it.
        Main.PlayerSettingsManager.copy_from_local_save<int>(END_TURN_EARLY_POPUP_COUNT_SAVE_KEY, false);
        POPUP_SETTINGS_EXIT.SpriteConfirm = ButtonSpriteType.Red;
        POPUP_SETTINGS_EXIT.SpriteDecline = ButtonSpriteType.Yellow;

        // Components on the serialized objects are cached once here; the turn banners, grids and
        // notices are expected to carry them.
        m_transform_round = m_label_round.transform;
        WidgetMana = GetComponentInChildren<WidgetBattlePlayerMana>(true);
        m_transform_widget_mana = WidgetMana.transform;

        m_display_enemy_turn_tweens = m_display_enemy_turn.GetComponents<UITweener>();
        m_display_local_turn_tweens = m_display_local_turn.GetComponents<UITweener>();
        m_label_turn_enemy = m_display_enemy_turn.GetComponent<UILabel>();
        m_label_turn_local = m_display_local_turn.GetComponent<UILabel>();
        m_transform_turn_enemy = m_display_enemy_turn.transform;
        m_transform_turn_local = m_display_local_turn.transform;
        m_tweens_opponent_disconnect = m_display_opponent_disconnect.GetComponents<UITweener>();
        m_tweens_opponent_reconnect = m_display_opponent_reconnect.GetComponents<UITweener>();
        m_tween_grid_abilities = m_grid_abilities.GetComponent<UITweener>();
        m_tween_grid_status_effects = m_grid_status_effects.GetComponent<UITweener>();
        m_widgets_card_ability = m_grid_abilities.GetComponentsInChildren<WidgetCardAbility>();
        m_widgets_status_effect = m_grid_status_effects.GetComponentsInChildren<WidgetStatusEffect>();
        // The outro wait object is built once, so m_outro_delay is read only at Awake.
        m_wait_outro_delay = new WaitForSeconds(m_outro_delay);

        m_animation_local_turn = m_display_local_turn.GetComponentInChildren<Animation>();
        // Enumerating an Animation visits its AnimationStates in order; the first clip becomes the
        // normal banner and the second the long one, and any further clips are ignored.
        int clip_index = 0;
        foreach (AnimationState state in m_animation_local_turn)
        {
            switch (clip_index)
            {
                case ANIMATION_CLIP_INDEX_TURN_BANNER_NORMAL: m_animation_clip_local_turn = state.clip; break;
                case ANIMATION_CLIP_INDEX_TURN_BANNER_LONG: m_animation_clip_local_turn_long = state.clip; break;
            }
            clip_index++;
        }

        // Same clip selection for the enemy banner.
        m_animation_enemy_turn = m_display_enemy_turn.GetComponentInChildren<Animation>();
        clip_index = 0;
        foreach (AnimationState state in m_animation_enemy_turn)
        {
            switch (clip_index)
            {
                case ANIMATION_CLIP_INDEX_TURN_BANNER_NORMAL: m_animation_clip_enemy_turn = state.clip; break;
                case ANIMATION_CLIP_INDEX_TURN_BANNER_LONG: m_animation_clip_enemy_turn_long = state.clip; break;
            }
            clip_index++;
        }
    }

    /// <summary></summary>
    protected override void Update()
    {
        base.Update();

        // A sound plays only when exactly one of the two flags was set during the frame; both are
        // reset every frame either way.
        if (m_selected_card_this_frame != m_deselected_card_this_frame)
        {
            if (m_selected_card_this_frame)
            {
                MonoBehaviourSingleton<SoundManager>.Instance.play_sound(m_play_sound_card_select, 1f);
            }
            else
            {
                MonoBehaviourSingleton<SoundManager>.Instance.play_sound(m_play_sound_card_deselect, 1f);
            }
        }

        m_selected_card_this_frame = m_deselected_card_this_frame = false;
    }

    /// <summary></summary>
    protected override void fetch_seconds()
    {
        // Feeds the base timer the battle's remaining turn seconds; with no battle m_seconds keeps
        // its last value.
        if (m_battle != null)
        {
            m_seconds = m_battle.TurnSecondsRemaining;
        }
    }

    /// <summary></summary>
    protected override void on_show_start()
    {
        base.on_show_start();

        // The device is kept awake for the whole battle; on_dismiss_start restores the system
        // setting.
        Screen.sleepTimeout = SleepTimeout.NeverSleep;
        WidgetMana.IsLocked = false;
        m_was_ui_input = false;
        // The think emote stays off until the first turn banner finishes and sets a real time.
        m_time_next_emote_think = float.MaxValue;
        // The preview request delay is read from ABVariables each time the screen opens.
        m_preview_request_delay = new WaitForSeconds(ABVariables.BATTLES_PREVIEW_DELAY.Value);

        m_debug_move_opponent_unit_state = DebugMoveOpponentUnitState.None;
        show_turn_time_low_warning(false);

        // Only scripted TutorialBattle01 hides the end-turn controls; other scripted tutorials
        // still hide the regular UI through show_regular_ui.
        m_is_end_turn_hidden = BattleTutorial.is_battle_tutorial<TutorialBattle01>(m_battle) && BattleTutorial.is_battle_tutorial_scripted(m_battle);
        bool show_regular_ui = BattleTutorial.is_battle_tutorial_scripted(m_battle) == false;
        bool allow_exit = m_battle.AllowExit;
        bool allow_skip = m_battle.AllowSkip;

        NGUITools.SetActive(m_debug_card_parent, Debug.isDebugBuild);
        NGUITools.SetActive(m_display_enemy_turn, false);
        NGUITools.SetActive(m_display_local_emote, show_regular_ui);
        NGUITools.SetActive(m_display_timer, show_regular_ui && m_battle.ShowTurnTimer);
        NGUITools.SetActive(m_display_round, false);
        NGUITools.SetActive(m_display_header, false);
        NGUITools.SetActive(m_display_local_turn, false);
        NGUITools.SetActive(m_display_opponent_disconnect, false);
        NGUITools.SetActive(m_display_opponent_reconnect, false);
        // Surrender appears only when neither exit nor skip is offered and the battle allows
        // resigning.
        NGUITools.SetActive(m_display_surrender, allow_exit == false && allow_skip == false && m_battle.AllowResign);
        NGUITools.SetActive(m_display_exit, allow_exit);
        NGUITools.SetActive(m_display_skip, allow_skip);

        NGUITools.SetActive(m_grid_abilities, false);
        NGUITools.SetActive(m_grid_status_effects, false);

        UIHelper.reset_tweens(m_tweens_outro, false);
        m_player_hand.setup();
        m_player_hand.show_tower_card(false);

        for (int i = 0; i < m_hide_from_mulligan_objects.Length; ++i)
        {
            m_hide_from_mulligan_objects[i].SetActive(false);
        }

        if (m_widget_color_end_turn != null)
            m_widget_color_end_turn.reset_tween();
        if (m_widgets_color_header != null)
            m_widgets_color_header.reset_tween();
        if (m_widget_color_mana_counter != null)
            m_widget_color_mana_counter.reset_tween();
        if (m_widget_color_round_counter != null)
            m_widget_color_round_counter.reset_tween();

        // Before round zero this hides all four end-turn states, since refresh_end_turn_button
        // returns early for BattleState below RoundZero.
        refresh_end_turn_button();

        // Builds info widgets for units already on the board, as after a reconnect.
        foreach (KeyValuePair<int, UnitBase> spawned_unit in m_battle.UnitManager.SpawnedUnits)
        {
            show_unit_info(spawned_unit.Value);
        }

        // set_is_dragging_card ignores a value that equals the current one, so this detaches the
        // drag object only if a drag was still flagged.
        set_is_dragging_card(false, null);
        show_turn_time_low_warning(false);

        // Start the battle after the mulligan (if there is one).  On reconnect, it should be already started.
        if (m_battle.ShowTurnTimer)
        {
            start_timer();
        }
        else
        {
            NGUITools.SetActive(m_display_timer, false);
        }

        if (m_battle.IsReconnectedBattle)
        {
            MonoBehaviourSingleton<SoundManager>.Instance.play_music(m_play_music_battle);
        }

        // player_ready is scheduled through wait_to_call with zero delay rather than called
        // directly, after all of the set-up above.
        GameHelper.wait_to_call(this, m_battle.player_ready, 0f);
    }

    /// <summary></summary>
    protected override void on_dismiss_start()
    {
        // Clears battle references, selection, pooled cards, previews and unit widgets so the next
        // show starts from an empty state.
        base.on_dismiss_start();

        Screen.sleepTimeout = SleepTimeout.SystemSetting;

        m_battle = null;
        m_coroutine_board_hover = null;
        m_coroutine_end_turn_arrow = null;
        m_coroutine_unit_long_press = null;
        SelectedUnit = null;
        m_hovered_tile = null;
        m_selected_tile = null;
        m_previous_target_tile = null;
        m_has_shown_tutorial_damage_shake = false;

        if (m_debug_selected_card != null)
        {
            m_debug_selected_card.return_to_pool();
            m_debug_selected_card = null;
        }

        if (m_selected_unit_card)
        {
            m_selected_unit_card.return_to_pool();
            m_selected_unit_card = null;
            m_selected_unit_card_shrink_target = null;
        }

        if (m_played_card)
        {
            m_played_card.return_to_pool();
            m_played_card = null;
        }

        m_player_hand.clear();
        m_player_hand.shutdown();

        m_is_preview_locked = false;
        // The lock is lifted first because clear_preview does nothing while locked.
        clear_preview(m_preview_id);

        foreach (KeyValuePair<int, WidgetBoardUnitInfo> pair in m_widgets_unit_info)
        {
            pair.Value.return_to_pool();
        }

        m_widgets_unit_info.Clear();

        m_emote_slot_enemy.populate(null);
        m_emote_slot_local.populate(null);
    }

    /// <summary></summary>
    protected override void on_timer_changed()
    {
        // At or below the low threshold the warning shows, and at or below the critical threshold
        // the critical state too. Above it, the think emote may show once its idle time has
        // passed, no mulligan or forced move is active, and the chosen slot is not already
        // showing.
        bool show_low = m_seconds <= m_turn_time_threshold_low;
        if (show_low)
        {
            bool show_critical = m_seconds <= m_turn_time_threshold_critical;
            show_turn_time_low_warning(show_low, show_critical);
        }
        else
        {
            if (m_time_next_emote_think > Time.time)
                return;
            if (NGUITools.GetActive(m_mulligan) == true)
                return;
            if (m_battle.HasForcedMove)
                return;

            // The slot follows the active player: when the enemy is active the enemy slot shows
            // the think emote, otherwise the local slot.
            bool local_player_turn = m_battle.PlayerActive.BattlePlayerType == BattlePlayerType.Enemy;
            WidgetEmoteSlot slot = local_player_turn ? m_emote_slot_enemy : m_emote_slot_local;
            if (slot.IsShowing)
                return;

            EmoteImage emote = MonoBehaviourSingleton<EmoteManager>.Instance.EmoteThink;
            slot.show(emote, m_emote_show_duration);

            // Re-arms the idle timer so the think emote shows at most once per
            // EMOTE_THINK_IDLE_DURATION.
            m_time_next_emote_think = Time.time + EMOTE_THINK_IDLE_DURATION;
            if (on_emote_shown_event != null)
            {
                on_emote_shown_event(m_battle.PlayerActive, emote.ID);
            }
        }
    }

    /// <summary></summary>
    protected override void add_listeners()
    {
        // Subscribes to static events on other classes; remove_listeners must remove the same set,
        // or a dismissed screen would keep receiving them.
        base.add_listeners();

        Battle.on_battle_card_play_event += on_battle_card_play_listener;
        Battle.on_battle_card_play_error_event += on_battle_card_play_error_listener;
        Battle.on_battle_connect_event += on_battle_connect_listener;
        Battle.on_battle_debug_clearing_all_units_event += on_battle_debug_clearing_all_units_listener;
        Battle.on_battle_debug_set_round_event += on_battle_debug_set_round_listener;
        Battle.on_battle_emote_event += on_battle_emote_listener;
        Battle.on_battle_opponent_reconnect_event += on_battle_opponent_reconnect_listener;
        Battle.on_battle_player_ready_event += on_battle_player_ready_listener;
        Battle.on_battle_preview_event += on_battle_preview_listener;
        Battle.on_battle_round_begin_event += on_battle_round_begin_listener;
        Battle.on_battle_turn_begin_event += on_battle_turn_begin_listener;
        Battle.on_battle_turn_beginning_event += on_battle_turn_beginning_listener;
        Battle.on_battle_turn_end_event += on_battle_turn_end_listener;
        Battle.on_battle_turn_end_pause_event += on_battle_turn_end_pause_listener;
        Battle.on_battle_over_event += on_battle_over_listener;
        Battle.on_battle_quit_event += on_battle_quit_listener;
        Battle.on_battle_mulligan_phase_begin_event += on_battle_mulligan_phase_begin_listener;
        Battle.on_battle_mulligan_phase_complete_event += on_battle_mulligan_phase_complete_listener;
        Battle.on_battle_mulligan_phase_time_out_event += on_battle_mulligan_phase_time_out_listener;
        Battle.on_battle_server_unavailable_event += on_battle_server_unavailable_listener;
        Battle.on_battle_unit_attack_error_event += on_battle_unit_attack_error_listener;
        Battle.on_battle_unit_move_error_event += on_battle_unit_move_error_listener;
        BattlePlayer.on_battle_player_mana_changed_event += on_battle_player_mana_changed_listener;
        BattlePlayer.on_battle_player_mana_coin_used_event += on_battle_player_mana_coin_used_listener;
        BattleEventBase.on_battle_event_preview_event += on_battle_event_preview_listener;
        BattleTutorial.on_battle_tutorial_force_move_event += on_battle_tutorial_force_move_listener;
        CardActionPlay.on_card_play_begin_event += on_card_play_begin_listener;
        InputHandler.on_input_changed_event += on_input_changed_listener;
        UnitActionBase.on_unit_action_begin_event += on_unit_action_begin_listener;
        UnitActionBase.on_unit_action_queue_event += on_unit_action_queue_listener;
        UnitBase.on_unit_spawn_event += on_unit_spawn_listener;
        WidgetCardBase.on_card_drag_event += on_card_drag_listener;
        WidgetCardBase.on_card_drag_release_event += on_card_drag_release_listener;
        WidgetCardBase.on_card_play_action_response_event += on_card_play_action_response_event;
        WidgetCardBase.on_card_press_long_event += on_card_press_long_listener;
        WidgetCardBase.on_card_press_event += on_card_press_listener;
        WidgetMulligan.on_mulligan_dismiss_event += on_mulligan_dismiss_listener;
        WidgetMulligan.on_mulligan_timer_critical_event += on_mulligan_timer_critical_listener;
    }
    /// <summary></summary>
    protected override void remove_listeners()
    {
        // Mirrors add_listeners one for one.
        base.remove_listeners();

        Battle.on_battle_card_play_event -= on_battle_card_play_listener;
        Battle.on_battle_card_play_error_event -= on_battle_card_play_error_listener;
        Battle.on_battle_connect_event -= on_battle_connect_listener;
        Battle.on_battle_debug_clearing_all_units_event -= on_battle_debug_clearing_all_units_listener;
        Battle.on_battle_debug_set_round_event -= on_battle_debug_set_round_listener;
        Battle.on_battle_emote_event -= on_battle_emote_listener;
        Battle.on_battle_opponent_reconnect_event -= on_battle_opponent_reconnect_listener;
        Battle.on_battle_player_ready_event -= on_battle_player_ready_listener;
        Battle.on_battle_preview_event -= on_battle_preview_listener;
        Battle.on_battle_round_begin_event -= on_battle_round_begin_listener;
        Battle.on_battle_turn_begin_event -= on_battle_turn_begin_listener;
        Battle.on_battle_turn_beginning_event -= on_battle_turn_beginning_listener;
        Battle.on_battle_turn_end_pause_event -= on_battle_turn_end_pause_listener;
        Battle.on_battle_turn_end_event -= on_battle_turn_end_listener;
        Battle.on_battle_over_event -= on_battle_over_listener;
        Battle.on_battle_quit_event -= on_battle_quit_listener;
        Battle.on_battle_mulligan_phase_begin_event -= on_battle_mulligan_phase_begin_listener;
        Battle.on_battle_mulligan_phase_complete_event -= on_battle_mulligan_phase_complete_listener;
        Battle.on_battle_mulligan_phase_time_out_event -= on_battle_mulligan_phase_time_out_listener;
        Battle.on_battle_server_unavailable_event -= on_battle_server_unavailable_listener;
        Battle.on_battle_unit_attack_error_event -= on_battle_unit_attack_error_listener;
        Battle.on_battle_unit_move_error_event -= on_battle_unit_move_error_listener;
        BattlePlayer.on_battle_player_mana_changed_event -= on_battle_player_mana_changed_listener;
        BattlePlayer.on_battle_player_mana_coin_used_event -= on_battle_player_mana_coin_used_listener;
        BattleEventBase.on_battle_event_preview_event -= on_battle_event_preview_listener;
        BattleTutorial.on_battle_tutorial_force_move_event -= on_battle_tutorial_force_move_listener;
        CardActionPlay.on_card_play_begin_event -= on_card_play_begin_listener;
        InputHandler.on_input_changed_event -= on_input_changed_listener;
        UnitActionBase.on_unit_action_begin_event -= on_unit_action_begin_listener;
        UnitActionBase.on_unit_action_queue_event -= on_unit_action_queue_listener;
        UnitBase.on_unit_spawn_event -= on_unit_spawn_listener;
        WidgetCardBase.on_card_drag_event -= on_card_drag_listener;
        WidgetCardBase.on_card_drag_release_event -= on_card_drag_release_listener;
        WidgetCardBase.on_card_play_action_response_event -= on_card_play_action_response_event;
        WidgetCardBase.on_card_press_long_event -= on_card_press_long_listener;
        WidgetCardBase.on_card_press_event -= on_card_press_listener;
        WidgetMulligan.on_mulligan_dismiss_event -= on_mulligan_dismiss_listener;
        WidgetMulligan.on_mulligan_timer_critical_event -= on_mulligan_timer_critical_listener;
    }

    /// <summary></summary>
    void cancel_board_hover(bool instant)
    {
        // Stops a pending hover request and tells the battle to cancel any preview in progress.
        // Unless the preview is locked, it is cleared now or after PREVIEW_CLEAR_DELAY.
        if (m_coroutine_board_hover != null)
        {
            StopCoroutine(m_coroutine_board_hover);
            m_coroutine_board_hover = null;
        }

        m_battle.cancel_preview();

        if (m_is_preview_locked == false)
        {
            if (instant)
            {
                clear_preview(m_preview_id);
            }
            else
            {
                // The delayed clear captures the current ID, so if a newer preview has been
                // announced by then, clear_preview sees a different ID and leaves it alone.
                string preview_id = m_preview_id;
                GameHelper.wait_to_call(
                    this,
                    () => clear_preview(preview_id),
                    PREVIEW_CLEAR_DELAY);
            }
        }
    }

    /// <summary></summary>
    void cancel_unit_long_press()
    {
        // Stops a pending long press. A unit card is dismissed only while it is still expanding,
        // so a fully shown card stays until release.
        if (m_coroutine_unit_long_press != null)
        {
            StopCoroutine(m_coroutine_unit_long_press);
            m_coroutine_unit_long_press = null;
        }

        if (m_selected_unit_card != null && m_selected_unit_card.IsExpanding)
        {
            dismiss_unit_card();
        }
    }

    /// <summary></summary>
    void clear_preview(string preview_id)
    {
        // Skipped while locked or when the ID is not the current one. A null ID matches a null
        // m_preview_id, so clear_preview(null) with nothing set still clears board and world
        // previews and any preview widgets.
        if (m_is_preview_locked || m_preview_id != preview_id)
        {
            return;
        }

        m_preview_id = null;
        MonoBehaviourSingleton<BoardManager>.Instance.clear_preview();
        MonoBehaviourSingleton<WorldObjectManager>.Instance.clear_preview();

        foreach (KeyValuePair<int, WidgetBoardPreview> pair in m_widgets_preview)
        {
            pair.Value.return_to_pool();
        }

        m_widgets_preview.Clear();
    }

    /// <summary></summary>
    void end_turn()
    {
        // The end-turn sound plays even with no battle. The timer stops only when the battle
        // reports the turn is over.
        MonoBehaviourSingleton<SoundManager>.Instance.play_sound(m_play_sound_end_turn, 1f);
        if (m_battle != null)
        {
            bool turn_over = m_battle.end_turn();
            if (turn_over)
            {
                stop_timer();
            }

            refresh_end_turn_button();
        }
    }

    /// <summary></summary>
    void handle_board_drag(IntVector2 board_position)
    {
        // Any drag cancels the hover preview with a delay and cancels the long press; the drag
        // event is raised only when something is selected.
        cancel_board_hover(false);
        cancel_unit_long_press();

        if (SelectedCard == null && SelectedUnit == null)
        {
            return;
        }

        on_board_press_or_drag(board_position);
    }

    /// <summary></summary>
    void handle_board_press(IntVector2 board_position)
    {
        // A press cancels the hover preview at once and closes any unit card before the early
        // exits below.
        cancel_board_hover(true);
        cancel_unit_long_press();
        dismiss_unit_card();

        if (m_battle == null || m_battle.BattleState == BattleState.Quitting || board_position == null)
        {
            return;
        }

        // A hover preview starts when a card is selected or the selected unit is pressed on
        // another tile. Unit handling runs when no card is selected or the selected unit itself is
        // pressed, so with a unit selected and no card, pressing another tile does both.
        if (SelectedCard != null ||
            (SelectedUnit != null && SelectedUnit.BoardPosition != board_position))
        {
            m_hovered_tile = board_position;
            m_coroutine_board_hover = StartCoroutine(board_hover_coroutine());
        }
        if (SelectedCard == null || (SelectedUnit != null && SelectedUnit.BoardPosition == board_position))
        {
            handle_board_press_unit(board_position);
        }

        on_board_press_or_drag(board_position);
    }

    /// <summary></summary>
    void handle_board_press_unit(IntVector2 board_position)
    {
        // An empty tile does nothing here.
        UnitBase unit = m_battle.UnitManager.get_unit(board_position);

        if (unit == null)
        {
            return;
        }

        ForcedMove forced_move = m_battle.ForcedMove;

        // A forced UnitInfo move limits presses to its own unit's tile.
        if (m_battle.HasForcedMove &&
            forced_move.MoveType == ForcedMoveType.UnitInfo &&
            forced_move.Unit != null &&
            forced_move.Unit.BoardPosition != board_position)
        {
            return;
        }

        BattlePlayerType my_owner_type;
        BattlePlayerType opponent_owner_type;
        // In debug opponent mode the owner roles are swapped, so the enemy unit acts as the
        // player's own.
        if (m_debug_move_opponent_unit_state == DebugMoveOpponentUnitState.SelectTile)
        {
            my_owner_type = BattlePlayerType.Enemy;
            opponent_owner_type = BattlePlayerType.Local;
        }
        else
        {
            my_owner_type = BattlePlayerType.Local;
            opponent_owner_type = BattlePlayerType.Enemy;
        }

        // Pressing an opposing unit while one of your own is selected keeps the selection; the
        // attack is decided on release.
        if (SelectedUnit != null && SelectedUnit.OwnerType == my_owner_type && unit.Owner != null && unit.Owner.BattlePlayerType == opponent_owner_type)
        {
            return;
        }

        WorldObjectUnit world_object_unit = MonoBehaviourSingleton<WorldObjectManager>.Instance.get_world_object(unit);
        // Pressing the selected unit again deselects it. A long press is started on the pressed
        // unit either way, so holding shows its card.
        select_unit(world_object_unit != SelectedUnit ? world_object_unit : null);
        if (world_object_unit != null)
        {
            m_coroutine_unit_long_press = StartCoroutine(unit_long_press_coroutine(world_object_unit));
        }
    }

    /// <summary></summary>
    void handle_board_release(IntVector2 board_position)
    {
        // On release, flickering board objects stop, the hover preview clears at once and any long
        // press ends before the selection is acted on.
        MonoBehaviourSingleton<BoardManager>.Instance.stop_flicker_objects();

        cancel_board_hover(true);
        cancel_unit_long_press();

        // Show card
        if (m_selected_unit_card != null)
        {
            dismiss_unit_card();
            return;
        }

        // Release outside the board
        if (board_position == null)
        {
            if (SelectedUnit != null)
            {
                select_unit(null);
            }

            if (SelectedCard != null)
            {
                select_card(null);
            }

            return;
        }

        // While a locked preview is shown, the release is not acted on.
        if (string.IsNullOrEmpty(m_preview_id) == false && m_is_preview_locked)
        {
            return;
        }

        IntVector2 unit_old_position = SelectedUnit != null ? SelectedUnit.BoardPosition : null;

        // Release after selecting a card
        if (SelectedCard != null)
        {
            if (unit_old_position == board_position)
            {
                return;
            }

            handle_board_release_card(board_position);
        }
        // Release after selecting a unit
        else if (SelectedUnit != null)
        {
            handle_board_release_unit(board_position);
        }

        // Releases on the forced move's target do not arm the guard. Otherwise, a release on tile
        // A at t=100 sets the next allowed time to 101, so another release on A at t=100.5 is
        // rejected, while one on tile B is handled. The time is only moved forward once it has
        // passed, so rejected repeats do not extend it.
        if (m_battle.HasForcedMove == false || m_battle.ForcedMove.Target != board_position)
        {
            m_previous_target_tile = board_position;
            if (m_time_next_allowed_input < Time.realtimeSinceStartup)
            {
                m_time_next_allowed_input = Time.realtimeSinceStartup + BOARD_INPUT_DELAY;
            }
        }
    }

    /// <summary></summary>
    PlayerActionError handle_board_release_card(IntVector2 board_position)
    {
        // Rejects a repeat release on the same tile within the input delay; a card already being
        // played is not played again.
        if (m_previous_target_tile == board_position &&
            Time.realtimeSinceStartup < m_time_next_allowed_input)
        {
            return PlayerActionError.Invalid;
        }

        PlayerActionError error = PlayerActionError.Invalid;

        if (SelectedCard.IsPlaying == false)
        {
            error = SelectedCard.play_card(board_position, SelectedCard == m_debug_selected_card, m_debug_play_opponent_card);
            // On success the selected card name widget is closed at once; the card is deselected
            // whatever the result.
            if (error == PlayerActionError.None && m_widget_card_name_selected != null)
            {
                m_widget_card_name_selected.dismiss(instant: true);
                m_widget_card_name_selected = null;
            }

            select_card(null);
        }

        return error;
    }

    /// <summary></summary>
    PlayerActionError handle_board_release_unit(IntVector2 board_position)
    {
        // Moves or attacks with the selected unit on release. The release event is raised before
        // the checks, so listeners see rejected releases too.
        bool debug_opponent_unit = m_debug_move_opponent_unit_state == DebugMoveOpponentUnitState.SelectTile;

        BattlePlayerType my_owner_type;
        BattlePlayerType opponent_owner_type;
        if (debug_opponent_unit)
        {
            my_owner_type = BattlePlayerType.Enemy;
            opponent_owner_type = BattlePlayerType.Local;
        }
        else
        {
            my_owner_type = BattlePlayerType.Local;
            opponent_owner_type = BattlePlayerType.Enemy;
        }

        if (on_unit_board_release_event != null)
        {
            on_unit_board_release_event(SelectedUnit, board_position);
        }

        if (m_previous_target_tile == board_position &&
            Time.realtimeSinceStartup < m_time_next_allowed_input)
        {
            return PlayerActionError.Invalid;
        }

        if (m_battle == null || SelectedUnit == null || SelectedUnit.OwnerType != my_owner_type)
        {
            return PlayerActionError.Invalid;
        }

        PlayerActionError error = PlayerActionError.Invalid;
        UnitBase target_unit = m_battle.UnitManager.get_unit(board_position);
        // An empty tile or a tile holding a unit with no HP left is a move target; an opposing
        // unit is an attack target. Releasing on a living unit of your own leaves the result
        // Invalid and does nothing.
        if (target_unit == null || target_unit.CurrentHP <= 0)
        {
            error = m_battle.move_unit(SelectedUnit.Unit, board_position, preview: false, debug_opponent: debug_opponent_unit);
            // Moving to an invalid tile also drops the unit selection.
            if (error == PlayerActionError.InvalidTile)
            {
                select_unit(null);
            }
        }
        else if (target_unit.Owner.BattlePlayerType == opponent_owner_type)
        {
            error = m_battle.attack_unit(SelectedUnit.Unit, target_unit, false);
        }

        // A successful debug move or attack ends debug opponent mode.
        if (debug_opponent_unit && error == PlayerActionError.None)
        {
            m_debug_move_opponent_unit_state = DebugMoveOpponentUnitState.None;
        }

        return error;
    }

    /// <summary></summary>
    bool is_in_extended_preview_range(Vector2 screen_position)
    {
        // Applies only while a tile is selected and a preview exists. If the screen point does not
        // hit the board's world plane, the method returns false. Squared distances are compared:
        // with a range of 1.0, a pointer 0.8 units from the tile centre keeps the tile.
        if (m_selected_tile != null && m_preview_id != null)
        {
            Vector3? mouse_position = MonoBehaviourSingleton<BoardManager>.Instance.screen_to_world(screen_position);
            if (mouse_position.HasValue)
            {
                Vector3 tile_position = MonoBehaviourSingleton<BoardManager>.Instance.board_to_world(m_selected_tile, 0f);
                if (Vector3.SqrMagnitude(tile_position - mouse_position.Value) <= m_extended_preview_range * m_extended_preview_range)
                {
                    return true;
                }
            }
        }

        return false;
    }

    /// <summary></summary>
    bool is_local_tower_unit(WorldObjectUnit unit)
    {
        // True only for the local player's tower unit.
        return unit != null && unit.Unit.UnitType == UnitType.Tower && unit.OwnerType == BattlePlayerType.Local;
    }

    /// <summary></summary>
    bool is_tower_card(WidgetCardBase card)
    {
        return card != null && card is WidgetCardTower;
    }

    /// <summary></summary>
    void on_board_press_or_drag(IntVector2 board_position)
    {
        // A selected unit takes priority: with both a unit and a card selected, only the unit drag
        // event is raised. board_position is null when the pointer has left the board.
        if (SelectedUnit != null)
        {
            if (on_unit_drag_event != null)
            {
                on_unit_drag_event(SelectedUnit, board_position);
            }
        }
        else if (SelectedCard != null)
        {
            if (on_card_drag_event != null)
            {
                on_card_drag_event(SelectedCard, board_position);
            }
        }
    }

    /// <summary>Refresh the button model.</summary>
    void refresh_end_turn_button()
    {
        // Every refresh hides the arrow and stops its pending coroutine; it is restarted below
        // only when the ready state is shown.
        NGUITools.SetActive(m_display_end_turn_arrow, false);
        if (m_coroutine_end_turn_arrow != null)
        {
            StopCoroutine(m_coroutine_end_turn_arrow);
            m_coroutine_end_turn_arrow = null;
        }

        // The hidden state lifts the first time the tutorial forces an EndTurn move, which also
        // reveals the round display.
        if (m_is_end_turn_hidden)
        {
            if (m_battle.HasForcedMove &&
                m_battle.ForcedMove.MoveType == ForcedMoveType.EndTurn)
            {
                NGUITools.SetActive(m_display_round, true);
                m_is_end_turn_hidden = false;
            }
        }

        // Before round zero, or while hidden, no end-turn state is shown.
        if (m_battle.BattleState < BattleState.RoundZero || m_is_end_turn_hidden)
        {
            NGUITools.SetActive(m_display_end_turn_available, false);
            NGUITools.SetActive(m_display_end_turn_enemy_turn, false);
            NGUITools.SetActive(m_display_end_turn_ready, false);
            NGUITools.SetActive(m_display_end_turn_unavailable, false);
            return;
        }

        // The enemy turn shows the enemy state. A local turn that is over shows unavailable. A
        // local turn still running shows available when show_arrow is true and ready otherwise.
        // With a forced move, show_arrow is true unless that move is EndTurn; without one, it is
        // true while the local player has actions left.
        bool is_enemy_turn = m_battle.PlayerActive.BattlePlayerType == BattlePlayerType.Enemy;
        bool is_turn_over = m_battle.IsTurnOver;
        bool show_arrow = false;
        if (m_battle.HasForcedMove)
        {
            show_arrow = m_battle.ForcedMove.MoveType != ForcedMoveType.EndTurn;
        }
        else if (is_enemy_turn == false && is_turn_over == false)
        {
            show_arrow = m_battle.local_player_has_remaining_actions();
        }

        NGUITools.SetActive(m_display_end_turn_available, is_enemy_turn == false && is_turn_over == false && show_arrow);
        NGUITools.SetActive(m_display_end_turn_enemy_turn, is_enemy_turn);
        NGUITools.SetActive(m_display_end_turn_ready, is_enemy_turn == false && is_turn_over == false && show_arrow == false);
        NGUITools.SetActive(m_display_end_turn_unavailable, is_enemy_turn == false && is_turn_over);

        BattleTutorial tutorial_battle = m_battle as BattleTutorial;
        // The ten-second arrow reminder is scheduled only for the ready state, and not in scripted
        // tutorials.
        if (m_display_end_turn_ready.activeSelf)
        {
            if (tutorial_battle == null || tutorial_battle.TutorialMode != BattleTutorialMode.Scripted)
            {
                m_coroutine_end_turn_arrow = StartCoroutine(show_end_turn_arrow_coroutine());
            }
        }
    }

    /// <summary></summary>
    bool is_selection_allowed(WidgetCardBase card)
    {
        // A tower card is refused while it is hidden from the hand. With no forced move anything
        // else is allowed. A ManaCoin move allows only mana coin cards. A CardPlay move allows
        // only the forced card, or a non-external card when the move names no card. Every other
        // forced move refuses cards.
        if (card is WidgetCardTower && PlayerHand.IsTowerCardVisible == false)
        {
            return false;
        }
        if (m_battle.HasForcedMove == false)
        {
            return true;
        }
        if (m_battle.ForcedMove.MoveType == ForcedMoveType.ManaCoin)
        {
            return card is WidgetCardManaCoin;
        }
        if (m_battle.ForcedMove.MoveType != ForcedMoveType.CardPlay)
        {
            return false;
        }

        CardReferenceBase forced_card = m_battle.ForcedMove.Card;

        WidgetCardExternalBase external_card = card as WidgetCardExternalBase;
        if (external_card == null)
        {
            return forced_card == null;
        }

        return forced_card == external_card.CardReference;
    }

    /// <summary></summary>
    bool is_selection_allowed(WorldObjectUnit unit, bool ignore_forced_move = false)
    {
        // Tower units are refused while the tower card is hidden, even when forced moves are
        // ignored. Under a forced move, UnitInfo and Emote refuse all selections, and deselecting
        // with null is allowed only when the forced move names no unit.
        if (unit != null && unit.Unit.UnitType == UnitType.Tower && PlayerHand.IsTowerCardVisible == false)
        {
            return false;
        }
        if (m_battle.HasForcedMove == false || ignore_forced_move)
        {
            return true;
        }

        ForcedMove forced_move = m_battle.ForcedMove;

        if (forced_move.MoveType == ForcedMoveType.UnitInfo || forced_move.MoveType == ForcedMoveType.Emote)
        {
            return false;
        }

        UnitBase forced_unit = forced_move.Unit;

        if (unit == null)
        {
            return forced_unit == null;
        }

        return forced_unit == unit.Unit;
    }

    /// <summary></summary>
    void select_card(WidgetCardBase card)
    {
        // Passing null always clears the selection; a non-null card must pass
        // is_selection_allowed. Passing the card that is already selected deselects it, because
        // the new-card branch requires a different card.
        if (card != null)
        {
            if (is_selection_allowed(card) == false)
            {
                return;
            }
        }

        // Any change of selection resets the repeat-release guard.
        m_previous_target_tile = null;
        m_time_next_allowed_input = 0f;

        WidgetCardBase old_card = SelectedCard;

        if (SelectedCard != null)
        {
            SelectedCard = null;
            m_battle.SelectedCard = null;
            m_time_card_selected = 0f;

            if (m_widget_card_name_selected != null)
            {
                m_widget_card_name_selected.dismiss();
                m_widget_card_name_selected = null;
            }

            if (m_debug_selected_card != null && old_card == m_debug_selected_card)
            {
                m_debug_selected_card.return_to_pool();
                m_debug_selected_card = null;
            }

            // Dropping the tower card also drops the local tower unit, skipping the forced-move
            // check.
            if (is_tower_card(old_card) && is_local_tower_unit(SelectedUnit))
            {
                select_unit(null, true);
            }

            // A card that is not being played goes back to its place in the hand.
            if (old_card.IsPlaying == false)
            {
                m_player_hand.reset_position(old_card);
            }

            if (on_card_deselect_event != null)
            {
                on_card_deselect_event(old_card);
            }
        }
        if (card != null && card != old_card)
        {
            m_selected_card_this_frame = true;
            // Selecting the tower card while the local tower is not selected selects the tower
            // unit instead. select_unit then selects m_player_hand.TowerCard itself (SelectedCard
            // is null at that point), so this call returns to avoid selecting a second time.
            if (is_tower_card(card) == false)
            {
                select_unit(null, true);
            }
            else if (is_local_tower_unit(SelectedUnit) == false)
            {
                select_unit(MonoBehaviourSingleton<WorldObjectManager>.Instance.get_tower(BattlePlayerType.Local), true);
                return; // Re-selecting a card that just deselected its own unit can cause weird logic about what becomes selected
            }
            SelectedCard = card;
            m_time_card_selected = Time.realtimeSinceStartup;

            // Only external cards set the battle's selected card reference and get a name widget.
            if (card is WidgetCardExternalBase)
            {
                WidgetCardExternalBase external_card = card as WidgetCardExternalBase;
                m_battle.SelectedCard = external_card.CardReference;

                m_widget_card_name_selected = UIPrefabReferences.instantiate<WidgetCardName>(m_widget_card_name_parent);
                if (m_widget_card_name_selected != null)
                {
                    m_widget_card_name_selected.show(external_card);
                }
            }

            m_player_hand.reset_to_selected_position(SelectedCard);

            if (on_card_select_event != null)
            {
                on_card_select_event(SelectedCard);
            }
        }
        else if (old_card != null)
        {
            m_deselected_card_this_frame = true;
        }
    }

    /// <summary></summary>
    void select_unit(WorldObjectUnit unit, bool ignore_forced_move = false)
    {
        // Selecting the current unit again, including null when nothing is selected, does nothing.
        if (SelectedUnit == unit)
        {
            return;
        }

        if (is_selection_allowed(unit, ignore_forced_move) == false)
        {
            return;
        }

        WorldObjectUnit old_unit = SelectedUnit;
        SelectedUnit = unit;

        // While debug opponent mode is active, choosing an enemy unit moves it to SelectTile and
        // any other choice ends it.
        if (m_debug_move_opponent_unit_state != DebugMoveOpponentUnitState.None)
        {
            bool debug_opponent_unit = unit != null && unit.OwnerType == BattlePlayerType.Enemy;
            m_debug_move_opponent_unit_state = debug_opponent_unit ? DebugMoveOpponentUnitState.SelectTile : DebugMoveOpponentUnitState.None;
        }

        m_previous_target_tile = null;
        m_time_next_allowed_input = 0f;

        if (old_unit != null)
        {
            old_unit.select(false);
        }

        if (unit != null)
        {
            m_battle.SelectedUnit = unit.Unit;
            unit.select(true);

            // Selecting a local unit should deselect your tower card
            bool card_error_already_shown = is_tower_card(SelectedCard);
            if (is_local_tower_unit(unit) == false)
            {
                select_card(null);
            }
            else if (card_error_already_shown == false)
            {
                select_card(m_player_hand.TowerCard);
            }

            // Only one message shows. For towers, or when the tower card was selected, it is
            // TowerAlreadyUsed if the owner can no longer play the tower card; otherwise frozen
            // units are reported before units with no actions left.
            card_error_already_shown = card_error_already_shown || unit.Unit.UnitType == UnitType.Tower;
            if (card_error_already_shown)
            {
                if (unit.Unit.Owner.CanPlayTowerCard == false)
                {
                    show_error_message(PlayerActionError.TowerAlreadyUsed, SelectedUnit.BoardPosition);
                }
            }
            else if (SelectedUnit.Unit.IsFrozen)
            {
                show_error_message(PlayerActionError.Frozen, SelectedUnit.BoardPosition);
            }
            else if (SelectedUnit.Unit.has_remaining_actions() == false)
            {
                show_error_message(PlayerActionError.NoActionsRemaining, SelectedUnit.BoardPosition);
            }



            if (on_unit_select_event != null)
            {
                on_unit_select_event(unit);
            }
        }
        else
        {
            // Deselecting clears the battle's unit, and leaving the local tower also drops the
            // tower card.
            m_battle.SelectedUnit = null;

            // Deselecting a tower should deselect the tower card
            if (is_local_tower_unit(old_unit) && is_tower_card(SelectedCard))
            {
                select_card(null);
            }

            if (on_unit_deselect_event != null)
            {
                on_unit_deselect_event();
            }
        }
    }

    /// <summary>Attach or detach the card drag object.</summary>
    public void set_is_dragging_card(bool value, WidgetCardBase card)
    {
        // Setting the same value again does nothing. Starting a drag parents the drag object to
        // the card; ending one moves it back under the preview parent.
        if (m_is_dragging_card == value)
        {
            return;
        }

        m_is_dragging_card = value;
        if (value)
        {
            attach_card_drag_object(card);
        }
        else
        {
            detatch_card_drag_object();
        }
    }

    /// <summary></summary>
    void show_error_message(PlayerActionError error, IntVector2 board_position = null)
    {
        // None and Invalid show no message. The flyoff sits at the tile's screen offset from
        // m_widget_parent; without a tile transform it appears at that parent's origin.
        if (error == PlayerActionError.None || error == PlayerActionError.Invalid)
        {
            return;
        }

        Vector3 local_position = Vector3.zero;

        Transform board_transform = MonoBehaviourSingleton<BoardManager>.Instance.get_tile_transform(board_position);
        if (board_transform != null)
        {
            local_position = GameHelperTacticz.screen_position(board_transform) - GameHelperTacticz.screen_position(m_widget_parent);
        }

        this.show_error_flyoff<FlyoffScreenTextUp>(StringDefinitions.ERRORS_PLAYER_ACTION[error], m_widget_parent, local_position);
    }

    /// <summary></summary>
    IEnumerator show_end_turn_arrow_coroutine()
    {
        // After ten seconds the arrow shows only if it is still the local turn and that turn is
        // not over; the handle is cleared either way.
        yield return END_TURN_ARROW_WAIT;

        bool is_enemy_turn = m_battle.PlayerActive.BattlePlayerType == BattlePlayerType.Enemy;
        bool is_turn_over = m_battle.IsTurnOver;
        if (is_enemy_turn || is_turn_over)
        {
            m_coroutine_end_turn_arrow = null;
            yield break;
        }

        show_end_turn_arrow();
        m_coroutine_end_turn_arrow = null;
    }

    /// <summary></summary>
    IEnumerator show_outro_coroutine(BattlePlayer winner)
    {
        // The outro screen starts loading before the tweens so it loads during them. The coroutine
        // then waits for the last outro tween, the outro delay and the load, shows the outro and
        // dismisses this screen.
        AsyncResult<ScreenBattleOutro> async_screen_battle_outro = MonoBehaviourSingleton<ScreenManager>.Instance.get_async<ScreenBattleOutro>();

        UITweener final_tween = UIHelper.play_tweens(m_tweens_outro, true);
        if (final_tween != null)
        {
            yield return new WaitForSeconds(final_tween.delay + final_tween.duration);
        }

        yield return m_wait_outro_delay;
        yield return async_screen_battle_outro;

        async_screen_battle_outro.Asset.show(m_battle, winner);
        dismiss();
    }

    /// <summary></summary>
    IEnumerator show_played_card_coroutine(CardActionPlay card)
    {
        // Shows an enemy's played card, then resolves the play. Displays queue through
        // m_played_card. If the card widget cannot be created, the play resolves at once so the
        // battle continues.
        if (m_battle == null || card == null)
        {
            // Removal during TowerDestroyed can wipe all player cards causing
            // Battle error / null errors
            yield break;
        }

        if (m_played_card != null)
        {
            yield return new WaitUntil(() => m_played_card == null);
        }

        if (m_battle == null)
        {
            // For if we're reconnecting to tutorial during the previous wait
            yield break;
        }

        m_played_card = WidgetCardExternalBase.create(card.CardReference, m_enemy_played_card_parent);
        if (m_played_card == null)
        {
            card.resolve();
            yield break;
        }

        m_played_card.ColliderEnabled = false;
        m_played_card.Position = m_enemy_played_card_parent.position;
        m_played_card.expand(m_scale_card_expanded_info, m_enemy_played_card_anchor, CardExpandSource.CardPlay);

        // With a battle minimum of 0.8 s and 0.5 s here, the card stays for 0.8 s.
        float show_duration = Mathf.Max(m_battle.MinCardShowDuration, m_played_card_show_duration);
        yield return new WaitForSeconds(show_duration);

        if (m_battle == null)
        {
            // Success during play wait
            yield break;
        }

        // The card shrinks towards the tile it was played on and returns to its pool when done.
        // Tutorials wait for the shrink before resolving; otherwise the play resolves as soon as
        // the shrink starts.
        Coroutine shrink_coroutine = m_played_card.shrink(
            m_scale_card,
            MonoBehaviourSingleton<BoardManager>.Instance.get_tile_transform(card.Position),
            CardExpandSource.CardPlay,
            x => x.return_to_pool());

        if (m_battle is BattleTutorial)
        {
            yield return shrink_coroutine;
        }

        m_played_card = null;

        card.resolve();
    }

    /// <summary></summary>
    IEnumerator show_played_mana_coin_coroutine(BattleEventManaCoin mana_coin_action)
    {
        // Enemy mana coin display. It waits for any earlier played card, shows a coin built from
        // the heal amount, shrinks it back, then after the enemy delay runs the heal effect.
        if (m_played_card != null)
        {
            yield return new WaitUntil(() => m_played_card == null);
        }

        m_played_card = WidgetCardManaCoin.create(mana_coin_action.HealAction.HealAmount, m_enemy_played_card_parent);
        if (m_played_card == null)
        {
            yield break;
        }
        // The definition is taken now because m_played_card is cleared before the effect runs.
        CardDefinitionBase mana_card = m_played_card.CardDefinition;

        m_played_card.Position = m_enemy_played_card_parent.position;
        m_played_card.expand(m_scale_card_expanded_info, m_enemy_played_card_anchor, CardExpandSource.CardPlay);

        float show_duration = Mathf.Max(m_battle.MinCardShowDuration, m_played_card_show_duration);
        yield return new WaitForSeconds(show_duration);

        Coroutine shrink_coroutine = m_played_card.shrink(m_scale_card, m_enemy_played_card_parent, CardExpandSource.CardPlay, x => x.return_to_pool());

        if (m_battle is BattleTutorial)
        {
            yield return shrink_coroutine;
        }

        m_played_card = null;

        yield return new WaitForSeconds(m_delay_mana_coin_effect_enemy);
        show_mana_coin_heal_effect(mana_card, BattlePlayerType.Enemy, mana_coin_action);
    }

    /// <summary></summary>
    void show_preview_widget(UnitBase unit_preview, UnitActionBase unit_action)
    {
        // Creates one widget per unit InstanceID for the current preview and refreshes it for
        // every further action. The live unit with the same InstanceID is looked up and passed
        // along with the preview unit. clear_preview frees the widgets.
        if (unit_preview == null)
        {
            return;
        }

        UnitBase unit = m_battle.UnitManager.get_unit(unit_preview.InstanceID);
        WidgetBoardPreview widget_preview = null;
        if (m_widgets_preview.TryGetValue(unit_preview.InstanceID, out widget_preview) == false)
        {
            widget_preview = UIPrefabReferences.instantiate<WidgetBoardPreview>(m_widget_preview_parent);

            widget_preview.populate(unit_preview, unit);
            m_widgets_preview[unit_preview.InstanceID] = widget_preview;
        }

        widget_preview.refresh(unit_action);
    }

    /// <summary></summary>
    void show_unit_card(WorldObjectUnit world_object_unit)
    {
        // Any earlier unit card closes first. Towers show no card in the first two tower
        // tutorials.
        dismiss_unit_card();

        bool is_playing_tower_tutorial = BattleTutorial.is_battle_tutorial<TutorialBattle01>(m_battle) || BattleTutorial.is_battle_tutorial<TutorialBattle02>(m_battle);
        if (world_object_unit.Unit.UnitType == UnitType.Tower && is_playing_tower_tutorial)
        {
            return; // Showing this card is a little over-explained, and we've already explained the tower
        }

        CardReferenceBase card_reference = Main.CardManager.get_card_reference(world_object_unit.Unit.CardID, world_object_unit.Unit.Level);
        m_selected_unit_card = WidgetCardExternalBase.create(card_reference, m_unit_card_anchor);
        m_selected_unit_card_shrink_target = world_object_unit.Transform;

        if (m_selected_unit_card == null)
        {
            return;
        }

        UnitBase unit = world_object_unit.Unit;

        m_selected_unit_card.ColliderEnabled = false;
        m_selected_unit_card.Position = world_object_unit.ScreenPosition;
        // The info boxes appear only once the expand finishes, through the callback.
        m_selected_unit_card.expand(m_scale_card_expanded_info, m_unit_card_anchor, CardExpandSource.LongPressUnit,
            x => show_unit_card_info_boxes(unit));

        if (on_unit_card_show_event != null)
        {
            on_unit_card_show_event(m_selected_unit_card);
        }
    }

    /// <summary></summary>
    void show_unit_card_info_boxes(UnitBase unit)
    {
        // A null unit hides both grids.
        if (unit == null)
        {
            NGUITools.SetActive(m_grid_abilities, false);
            NGUITools.SetActive(m_grid_status_effects, false);
            return;
        }

        CardDefinitionExternalBase definition = Main.CardManager.get_definition_external(unit.CardID);

        // Display abilities
        CardAbilityType[] abilities = (definition == null) ?
            CardAssetInfo.EMPTY_CARD_ABILITY_TYPE_ARRAY :
            definition.AssetInfo.DisplayAbilities;

        // Abilities are capped at the widget count: with 5 widgets and 3 abilities, three are
        // filled and widgets 3 and 4 are switched off.
        int length = Mathf.Min(m_widgets_card_ability.Length, abilities.Length);
        if (length > 0)
        {
            NGUITools.SetActive(m_grid_abilities, true);

            // Populate with defined data
            for (int i = 0; i < length; i++)
            {
                m_widgets_card_ability[i].populate(abilities[i]);
            }

            // Disable remaining
            for (int i = abilities.Length; i < m_widgets_card_ability.Length; i++)
            {
                NGUITools.SetActive(m_widgets_card_ability[i], false);
            }

            m_grid_abilities.Reposition();
            UIHelper.play_tween(m_tween_grid_abilities, true);
        }
        else
        {
            NGUITools.SetActive(m_grid_abilities, false);
        }

        if (unit.StatusEffects.Count > 0)
        {
            NGUITools.SetActive(m_grid_status_effects, true);

            // Every status widget is filled; positions past the unit's effect list get
            // StatusEffectType.Invalid.
            for (int i = 0; i < m_widgets_status_effect.Length; ++i)
            {
                StatusEffectType status_effect = unit.StatusEffects.is_index_valid(i) ? unit.StatusEffects[i] : StatusEffectType.Invalid;
                WidgetStatusEffect widget_status_effect = m_widgets_status_effect[i];

                widget_status_effect.populate(status_effect);
            }

            m_grid_status_effects.Reposition();

            UIHelper.play_tween(m_tween_grid_status_effects, true);
        }
        else
        {
            NGUITools.SetActive(m_grid_status_effects, false);
        }
    }

    /// <summary></summary>
    void show_unit_info(UnitBase unit)
    {
        // An existing widget for the unit's InstanceID is reused and repopulated. A new one uses
        // the tower prefab for its owner's side, or the plain unit prefab for non-towers.
        WidgetBoardUnitInfo info;
        if (m_widgets_unit_info.ContainsKey(unit.InstanceID))
        {
            info = m_widgets_unit_info[unit.InstanceID];
        }
        else
        {
            if (unit.UnitType != UnitType.Tower)
            {
                info = UIPrefabReferences.instantiate<WidgetBoardUnitInfo>(m_widget_parent);
            }
            else if (unit.Owner.BattlePlayerType == BattlePlayerType.Local)
            {
                info = UIPrefabReferences.instantiate<WidgetBoardTowerLocalInfo>(m_widget_parent);
            }
            else
            {
                info = UIPrefabReferences.instantiate<WidgetBoardTowerEnemyInfo>(m_widget_parent);
            }

            m_widgets_unit_info[unit.InstanceID] = info;
        }

        info.populate(unit);
    }

    /// <summary></summary>
    IEnumerator board_hover_coroutine()
    {
        // If already on the tile we pressed, wait for a drag event
        if (m_hovered_tile == null || m_hovered_tile == m_previous_target_tile)
        {
            // Pressing the tile already released on does not request a preview; the handle is
            // cleared so Hold can start another.
            m_coroutine_board_hover = null;
            yield break;
        }

        // After the preview delay, the tile is checked again because the pointer may have moved or
        // the tile may have been released.
        yield return m_preview_request_delay;

        if (m_hovered_tile == null || m_hovered_tile == m_previous_target_tile)
        {
            m_coroutine_board_hover = null;
            yield break;
        }

        // A card asks for a play preview. A unit previews a move onto an empty or dead tile, or an
        // attack on an enemy; its own living units give no preview.
        if (SelectedCard != null)
        {
            SelectedCard.preview_play_card(m_hovered_tile, SelectedCard == m_debug_selected_card, m_debug_play_opponent_card);
        }
        else if (SelectedUnit != null)
        {
            UnitBase unit = m_battle.UnitManager.get_unit(m_hovered_tile);
            if (unit == null || unit.CurrentHP <= 0)
            {
                m_battle.move_unit(SelectedUnit.Unit, m_hovered_tile, preview: true);
            }
            else if (unit.Owner.BattlePlayerType == BattlePlayerType.Enemy)
            {
                m_battle.attack_unit(SelectedUnit.Unit, unit, true);
            }
        }

        m_coroutine_board_hover = null;
    }

    /// <summary></summary>
    IEnumerator unit_long_press_coroutine(WorldObjectUnit unit)
    {
        // Holding on a unit for UIManager.LongPressDelay shows its card. Releases, drags and
        // presses stop this through cancel_unit_long_press.
        if (unit == null || IsBoardInputDisabled)
        {
            m_coroutine_unit_long_press = null;
            yield break;
        }

        // Wait for delay after a long press
        yield return new WaitForSeconds(UIManager.LongPressDelay);

        show_unit_card(unit);
        m_coroutine_unit_long_press = null;
    }

    /// <summary></summary>
    void on_battle_card_play_listener(Battle battle, CardActionPlay play_action)
    {
        if (IsShowing == false)
        {
            return;
        }

        // After a card play, the idle timer resets, the selection clears and the end-turn states
        // update.
        m_time_next_emote_think = Time.time + EMOTE_THINK_IDLE_DURATION;
        select_card(null);
        refresh_end_turn_button();
    }

    /// <summary></summary>
    void on_battle_card_play_error_listener(CardReferenceBase card, IntVector2 board_position, PlayerActionError error)
    {
        if (IsShowing == false)
        {
            return;
        }

        // A failed play deselects the card; any error other than None also plays the error sound
        // and a flyoff at the tile.
        select_card(null);

        if (error != PlayerActionError.None)
        {
            MonoBehaviourSingleton<SoundManager>.Instance.play_sound(m_play_sound_card_play_error, 1f);
            show_error_message(error, board_position);
        }
    }

    /// <summary></summary>
    void on_battle_connect_listener(Battle battle)
    {
        if (IsShowing == false)
        {
            return;
        }

        // On reconnect, the disconnected notice hides, the timer shows again if used, and info
        // widgets are created for units that lack one.
        NGUITools.SetActive(m_display_disconnected, false);
        NGUITools.SetActive(m_display_timer, m_battle.ShowTurnTimer);

        // For re-joining a game, create unit info boxes
        foreach (KeyValuePair<int, UnitBase> spawned_unit in battle.UnitManager.SpawnedUnits)
        {
            if (m_widgets_unit_info.ContainsKey(spawned_unit.Key) == false)
            {
                show_unit_info(spawned_unit.Value);
            }
        }
    }

    /// <summary></summary>
    void on_battle_debug_clearing_all_units_listener(Battle battle)
    {
        if (IsShowing == false)
        {
            return;
        }

        // Clears the selection without the forced-move check, then frees every non-tower unit
        // widget.
        select_unit(null, true);

        // IDs are gathered first because removing entries from a Dictionary while enumerating it
        // throws.
        List<int> removed_units = new List<int>(m_widgets_unit_info.Count);
        foreach (KeyValuePair<int, WidgetBoardUnitInfo> pair in m_widgets_unit_info)
        {
            if (pair.Value is WidgetBoardTowerLocalInfo || pair.Value is WidgetBoardTowerEnemyInfo)
            {
                // Keep towers instead of returning/destroying them
                continue;
            }

            removed_units.Add(pair.Key);
        }

        for (int i = 0; i < removed_units.Count; i++)
        {
            int id = removed_units[i];
            m_widgets_unit_info[id].return_to_pool();
            m_widgets_unit_info.Remove(id);
        }
    }

    /// <summary></summary>
    void on_battle_debug_set_round_listener(Battle battle)
    {
        if (IsShowing == false)
        {
            return;
        }

        // Round is shown plus one, so round 0 reads as round 1.
        m_label_round.text = Localization.Format("PHRASE_ROUND_COUNT", m_battle.Round + 1);
    }

    /// <summary></summary>
    void on_battle_player_ready_listener()
    {
        // When a mulligan is shown, the hand is filled by on_mulligan_dismiss_listener instead.
        if (IsShowing == false || m_battle.ShouldShowMulligan)
        {
            return;
        }

        m_player_hand.populate(m_battle);

        BattlePlayer local_player = m_battle.get_player(BattlePlayerType.Local);
        BattleTutorial tutorial_battle = m_battle as BattleTutorial;
        // The tower card shows when the battle starts with it, when the tutorial has revealed it,
        // or when the local player can no longer play it.
        if (m_battle.StartWithTowerCard ||
            (tutorial_battle != null && tutorial_battle.has_shown_tutorial_event("REVEAL_TOWER")) ||
            (local_player != null && local_player.CanPlayTowerCard == false))
        {
            m_player_hand.show_tower_card(true);
        }
    }

    /// <summary></summary>
    void on_battle_preview_listener(string preview_id)
    {
        // Ignored while locked. Any earlier preview is cleared before the new ID is stored.
        if (!IsShowing || m_is_preview_locked)
        {
            return;
        }
        if (m_preview_id != null)
        {
            clear_preview(m_preview_id);
        }
        m_preview_id = preview_id;
    }

    /// <summary></summary>
    void on_battle_round_begin_listener(Battle battle)
    {
        if (IsShowing == false)
        {
            return;
        }

        m_label_round.text = Localization.Format("PHRASE_ROUND_COUNT", m_battle.Round + 1);
    }

    /// <summary></summary>
    void on_battle_turn_beginning_listener(Battle battle)
    {
        if (IsShowing)
        {
            // The mana widget stays locked from turn beginning until show_turn_coroutine unlocks
            // it, at once or after the mana flyoff.
            WidgetMana.IsLocked = true;
        }
    }

    /// <summary></summary>
    void on_battle_turn_begin_listener(Battle battle, BattleEventTurnBegin turn_begin_event)
    {
        // The GameObject must be active for StartCoroutine to run the banner.
        if (gameObject.activeInHierarchy == false)
        {
            return;
        }

        // Reset mulligan waiting state in case player's turn.
        if (m_coroutine_mulligan_time_out == null)  // Only if we aren't playing out the "time's up!" drama for a mulligan
        {
            // The waiting flag is cleared only when no mulligan time-out sequence is running,
            // since that sequence is still on screen.
            m_mulligan.IsWaitingForOpponent = false;
        }

        if (m_battle.ShowTurnTimer)
        {
            start_timer();
        }
        else
        {
            NGUITools.SetActive(m_display_timer, false);
        }

        // The banner runs as a coroutine and the low-time warning resets for the new turn.
        StartCoroutine(show_turn_coroutine(battle, turn_begin_event));
        show_turn_time_low_warning(false);
    }

    /// <summary></summary>
    void on_battle_tutorial_force_move_listener(ForcedMove forced_move, TutorialIndicatorType indicator_type)
    {
        if (IsShowing)
        {
            refresh_end_turn_button();
        }
    }

    /// <summary></summary>
    IEnumerator show_turn_coroutine(Battle battle, BattleEventTurnBegin turn_begin_event)
    {
        // Don't show turn start message over the mulligan
        while (NGUITools.GetActive(m_mulligan))
        {
            // Waits frame by frame while the mulligan is still up.
            yield return null;
        }

        bool is_enemy_turn = m_battle.PlayerActive.BattlePlayerType == BattlePlayerType.Enemy;
        // With RoundMax 10 and Round 9, one turn remains: both banners read the last-turn text in
        // yellow and the one-turn-left sound plays.
        int turns_remaining = battle.RoundMax - battle.Round;
        // Maximum mana for this round, shown in the counter and used to decide the flyoff.
        int mana_max = battle.PlayerActive.get_mana_for_round_zero_indexed(battle.Round);
        int mana_current = battle.PlayerActive.ManaCurrent;
        int mana_bonus = battle.PlayerActive.ManaBonus;

        UIHelper.set_text(
            m_labels_turn_and_mana_counter,
            Localization.Format("LABEL_TURN_AND_MANA_COUNTER", battle.Round + 1, mana_max));

        NGUITools.SetActive(m_display_enemy_turn, is_enemy_turn);
        NGUITools.SetActive(m_display_local_turn, is_enemy_turn == false);
        switch (turns_remaining)
        {
            case 1: // last turn
                m_label_turn_local.text = Localization.Get("LABEL_LAST_TURN");
                m_label_turn_enemy.text = Localization.Get("LABEL_LAST_TURN");
                m_label_turn_local.color = YELLOW;
                m_label_turn_enemy.color = YELLOW;
                break;

            case 2: // second to last turn
                m_label_turn_local.text = Localization.Get("LABEL_TWO_TURNS_LEFT");
                m_label_turn_enemy.text = Localization.Get("LABEL_TWO_TURNS_LEFT");
                m_label_turn_local.color = YELLOW;
                m_label_turn_enemy.color = YELLOW;
                break;

            default:
                m_label_turn_local.text = Localization.Get("LABEL_YOUR_TURN_CAPS");
                m_label_turn_enemy.text = Localization.Get("LABEL_ENEMY_TURN_CAPS");
                m_label_turn_local.color = Color.white;
                m_label_turn_enemy.color = Color.white;
                break;
        }

        NGUITools.SetActive(m_display_turn_time_low, false);
        NGUITools.SetActive(m_display_disconnected, false);
        NGUITools.SetActive(m_display_round, m_is_end_turn_hidden == false);
        NGUITools.SetActive(m_display_header, true);

        if (is_enemy_turn == true)
        {
            MonoBehaviourSingleton<SoundManager>.Instance.play_sound(m_play_sound_end_turn, 1f);
        }
        else
        {
            MonoBehaviourSingleton<SoundManager>.Instance.play_sound(m_play_sound_local_turn, 1f);
        }

        if (turns_remaining == 1)
        {
            MonoBehaviourSingleton<SoundManager>.Instance.play_sound(m_play_sound_one_turn_left, 1f);
        }

        for (int i = 0; i < m_hide_from_mulligan_objects.Length; ++i)
        {
            m_hide_from_mulligan_objects[i].SetActive(true);
        }

        // The banner lasts as long as the later of its last tween and its clip. A tween with delay
        // 0.2 and duration 1.0 ends at 1.2 s, so a 1.5 s clip sets the wait to 1.5 s.
        UITweener final_tween = null;
        Animation animation;
        AnimationClip animation_clip;
        Transform transform;
        if (is_enemy_turn)
        {
            animation = m_animation_enemy_turn;
            animation_clip = AnimationClipEnemyTurn;
            final_tween = UIHelper.play_tweens(m_display_enemy_turn_tweens, true);
            transform = m_transform_turn_enemy;
        }
        else
        {
            animation = m_animation_local_turn;
            animation_clip = AnimationClipLocalTurn;
            final_tween = UIHelper.play_tweens(m_display_local_turn_tweens, true);
            transform = m_transform_turn_local;
        }

        float wait = 0f;
        float animation_length = 0f;
        if (final_tween != null)
        {
            wait = final_tween.delay + final_tween.duration;
        }
        if (animation != null && animation_clip != null)
        {
            animation.Play(animation_clip.name);
            animation_length = animation_clip.length;
            wait = Mathf.Max(wait, animation_length);
        }

        // Unscaled time keeps the banner's length independent of Time.timeScale.
        float wait_end = Time.unscaledTime + wait;
        // The mana gem flyoff plays only on a local turn at full mana with no bonus; otherwise the
        // widget unlocks and refreshes at once with a delta of 0.
        if (!is_enemy_turn && mana_max == mana_current && mana_bonus == 0)
        {
            float delay = animation_length - m_mana_flyoff_seconds_before_banner_end;
            StartCoroutine(mana_gem_flyoff_coroutine(delay, transform, mana_max));
        }
        else
        {
            WidgetMana.IsLocked = false;
            if (m_battle != null)
                WidgetMana.refresh(m_battle.PlayerActive, 0);
        }

        do
        {
            yield return null;
        } while (Time.unscaledTime < wait_end);

        // The battle may have ended during the banner.
        if (m_battle == null) // Battle ended during banner number flyoff
        {
            yield break;
        }
        NGUITools.SetActive(m_display_enemy_turn, false);
        NGUITools.SetActive(m_display_local_turn, false);
        refresh_end_turn_button();

        // Player can act while waiting for a reconnect.
        if (m_battle.IsOpponentConnected == false && is_enemy_turn == true)
        {
            NGUITools.SetActive(m_display_opponent_disconnect, true);

            final_tween = UIHelper.play_tweens(m_tweens_opponent_disconnect, true);
            if (final_tween != null)
            {
                yield return new WaitForSeconds(final_tween.delay + final_tween.duration);
            }

            NGUITools.SetActive(m_display_opponent_disconnect, false);
        }

        // This is when the player is fully ready to start being controlled, so do other one-time effects that reset each turn
        m_time_next_emote_think = Time.time + EMOTE_THINK_IDLE_DURATION;
        if (turn_begin_event != null)
            turn_begin_event.complete();
    }

    /// <summary></summary>
    void show_turn_time_low_warning(bool show_low, bool show_critical = false)
    {
        // Looping tweens and the low sound play on every call with show_low, so once per timer
        // update in the low range. The one-shot tweens play forward or in reverse only when the
        // state changes, and the interval sound plays only on entering the critical state.
        NGUITools.SetActive(m_display_turn_time_low, show_low);

        if (show_low)
        {
            UIHelper.play_tweens(m_tweens_turn_time_low_looping, true);
            MonoBehaviourSingleton<SoundManager>.Instance.play_sound(m_play_sound_timer_low, 1f);
        }
        if (m_is_turn_time_low != show_low)
        {
            UIHelper.play_tweens(m_tweens_turn_time_low, show_low, false);
        }
        if (show_critical)
        {
            UIHelper.play_tweens(m_tweens_turn_time_critical_looping, true);
        }
        if (m_is_turn_time_critical != show_critical)
        {
            UIHelper.play_tweens(m_tweens_turn_time_critical, show_critical, false);
            if (show_critical)
            {
                MonoBehaviourSingleton<SoundManager>.Instance.play_sound(m_play_sound_timer_low_interval, 1f);
            }
        }

        m_is_turn_time_low = show_low;
        m_is_turn_time_critical = show_critical;
    }

    /// <summary></summary>
    void on_battle_turn_end_pause_listener(Battle battle)
    {
        if (IsShowing)
        {
            // A turn-end pause stops the turn timer.
            stop_timer();
        }
    }

    /// <summary></summary>
    void on_battle_turn_end_listener(Battle battle, bool is_timeout, int local_mana_remaining)
    {
        if (IsShowing == false)
        {
            return;
        }

        // At turn end the think emote turns off, any unit card closes, the preview is unlocked and
        // cleared, both selections clear without the forced-move check, and any open confirmation
        // popup, such as the end-turn-early prompt, is closed.
        m_time_next_emote_think = float.MaxValue;
        dismiss_unit_card();

        m_is_preview_locked = false;
        if (m_preview_id != null)
        {
            clear_preview(m_preview_id);
        }

        select_card(null);
        select_unit(null, true);
        refresh_end_turn_button();

        MonoBehaviourSingleton<PopupManager>.Instance.dismiss_if_active<PopupConfirmation>();

        if (is_timeout)
        {
            MonoBehaviourSingleton<SoundManager>.Instance.play_sound(m_play_sound_timed_out, 1f);
        }
    }

    /// <summary></summary>
    void on_battle_over_listener(Battle battle, BattlePlayer winner, bool is_exiting)
    {
        if (IsShowing == false)
        {
            return;
        }

        // Input is disabled before teardown so no touch acts on the ending battle.
        disable_input(this);

        if (m_debug_selected_card != null)
        {
            m_debug_selected_card.return_to_pool();
            m_debug_selected_card = null;
        }

        m_is_preview_locked = false;
        if (m_preview_id != null)
        {
            clear_preview(m_preview_id);
        }

        select_card(null);
        select_unit(null, true);
        dismiss_unit_card();
        set_is_dragging_card(false, null);
        m_mulligan.dismiss();
        show_turn_time_low_warning(false);

        // Exiting goes straight to the home screen; otherwise the outro coroutine shows the
        // result.
        if (is_exiting)
        {
            MonoBehaviourSingleton<ScreenManager>.Instance.get<ScreenHome>().show();
            dismiss();
        }
        else
        {
            StartCoroutine(show_outro_coroutine(winner));
        }
    }

    /// <summary></summary>
    void on_battle_quit_listener(Battle battle, BattleQuitSource source)
    {
        if (IsShowing == false)
        {
            return;
        }

        // The screen is dismissed first. For TutorialBattle01, going offline gives no further
        // action here. A quit from any source other than Dismiss, TutorialSkip or BattleEnded
        // shows a retry popup and skips the home screen.
        dismiss();

        if (BattleTutorial.is_battle_tutorial<TutorialBattle01>(battle))
        {
            if (NetworkStateManager.isConnected == false)
            {
                return;
            }
            if (source != BattleQuitSource.Dismiss &&
                source != BattleQuitSource.TutorialSkip &&
                source != BattleQuitSource.BattleEnded)
            {
                MonoBehaviourSingleton<PopupManager>.Instance.get<PopupGenericMessage>().show(
                    Localization.Get("TITLE_ERROR"),
                    Localization.Get("ERROR_BATTLE_TUTORIAL_CONNECTION"),
                    Localization.Get("LABEL_RETRY"),
                    restart_battle_tutorial_01);
                return;
            }
        }

        // Errors and debug disconnects mark a rejoin as pending before the home screen shows.
        if (source == BattleQuitSource.BattleError || source == BattleQuitSource.DebugDisconnect)
        {
            PopupRejoinGame.Pending = true;
        }

        MonoBehaviourSingleton<ScreenManager>.Instance.get<ScreenHome>().show();
    }

    /// <summary></summary>
    void on_card_play_begin_listener(CardActionPlay card)
    {
        if (IsShowing == false)
        {
            return;
        }

        // Local player doesn't need to flicker their card play
        if (m_battle.IsLocalPlayerTurn)
        {
            card.resolve();
        }
        else
        {
            StartCoroutine(show_played_card_coroutine(card));
        }
    }

    /// <summary>Place the player's card on the cursor position.</summary>
    void attach_card_drag_object(Vector3 screen_position)
    {
        // Called with ScreenToWorldPoint results, so the position set here is a world position.
        m_object_card_drag.localRotation = Quaternion.identity;
        m_object_card_drag.localScale = Vector3.one;
        m_object_card_drag.position = screen_position;
    }

    /// <summary>Place the player's card on a card.</summary>
    void attach_card_drag_object(WidgetCardBase card)
    {
        // The drag object is parented to the card with its local transform reset.
        UIHelper.reparent(m_object_card_drag, card.Transform, false);
        m_object_card_drag.localPosition = Vector3.zero;
        m_object_card_drag.localRotation = Quaternion.identity;
        m_object_card_drag.localScale = Vector3.one;
    }

    /// <summary></summary>
    void detatch_card_drag_object()
    {
        // Moves the drag object back under the preview parent.
        UIHelper.reparent(m_object_card_drag, m_widget_preview_parent);
    }

    /// <summary></summary>
    void on_card_drag_listener(WidgetCardBase card)
    {
        // Dragging a card selects it if needed and attaches the drag object.
        if (IsShowing == false || IsCardInputDisabled || NGUITools.GetActive(m_mulligan))
        {
            return;
        }

        if (SelectedCard != card)
        {
            select_card(card);
        }

        set_is_dragging_card(true, card);
    }

    /// <summary></summary>
    void on_card_drag_release_listener(WidgetCardBase card)
    {
        if (IsShowing == false || IsCardInputDisabled || NGUITools.GetActive(m_mulligan))
        {
            return;
        }

        // A card that is not being played detaches the drag object now. A card being played keeps
        // it attached until the play response and loses its name widget. The card is deselected in
        // both cases.
        if (card.IsPlaying == false)
        {
            set_is_dragging_card(false, card);
        }
        else if (m_widget_card_name_selected != null)
        {
            m_widget_card_name_selected.dismiss(instant: true);
            m_widget_card_name_selected = null;
        }

        select_card(null);
    }

    /// <summary></summary>
    void on_card_play_action_response_event(WidgetCardBase card, PlayerActionError error)
    {
        if (IsShowing == false)
        {
            return;
        }

        // The played sound plays for every response. On success the drag object moves to the last
        // pointer position if no drag was active, and the particles play; the drag object is then
        // detached.
        MonoBehaviourSingleton<SoundManager>.Instance.play_sound(m_play_sound_card_played, 1f);

        if (error == PlayerActionError.None)
        {
            if (m_is_dragging_card == false)
            {
                attach_card_drag_object(UIManager.Camera2D.ScreenToWorldPoint(UICamera.lastEventPosition));
            }

            m_particle_system_card_play.Play(true);
        }

        set_is_dragging_card(false, card);
    }

    /// <summary></summary>
    void on_card_press_long_listener(WidgetCardBase card)
    {
        // Uses InputDisabled directly, so forced card moves do not allow long presses.
        if (IsShowing == false || InputDisabled || NGUITools.GetActive(m_mulligan))
        {
            return;
        }

        if (SelectedCard != card)
        {
            select_card(card);
        }

        // The expand size should not change when the card resting state changes, so adjust by that resting state (if applicable)
        Vector3 adjusted_scale;
        WidgetHand.CardAnchor anchor = m_player_hand.get_card_anchor(card.CardDefinition);
        if (anchor != null)
            adjusted_scale = new Vector3(m_scale_card_expanded_info.x / anchor.RestingScale.x, m_scale_card_expanded_info.y / anchor.RestingScale.y, m_scale_card_expanded_info.z / anchor.RestingScale.z);
        else
            adjusted_scale = m_scale_card_expanded_info;
        card.expand(adjusted_scale, m_unit_card_anchor, CardExpandSource.LongPressCard);

        if (m_widget_card_name_selected != null)
        {
            m_widget_card_name_selected.dismiss(instant: false);
            m_widget_card_name_selected = null;
        }
    }

    /// <summary></summary>
    void on_card_press_listener(WidgetCardBase card, bool is_pressed)
    {
        if (IsShowing == false || IsCardInputDisabled || NGUITools.GetActive(m_mulligan))
        {
            return;
        }

        // On release, an expanded card shrinks and is deselected and then selected again if
        // allowed, since a direct select of the same card would only toggle it off; otherwise it
        // goes back to the hand. A plain tap toggles selection unless the card is being played.
        if (is_pressed == false)
        {
            if (card.IsExpanded)
            {
                card.shrink(m_scale_card, CardExpandSource.LongPressCard, null);
                select_card(null);

                if (is_selection_allowed(card))
                {
                    select_card(card);
                }
                else
                {
                    m_player_hand.reset_position(card);
                }
            }
            else if (card.IsPlaying == false)
            {
                select_card(card);
            }
        }
    }

    /// <summary></summary>
    void on_input_changed_listener(InputState previous, InputState current)
    {
        if (IsShowing == false)
        {
            return;
        }

        // Whether the touch is over UI is fixed at NewTouch and kept until Release.
        bool ui_input;
        switch (current)
        {
            case InputState.NewTouch:
                m_was_ui_input = UICamera.isOverUI;
                ui_input = m_was_ui_input;
                break;

            case InputState.Release:
                ui_input = m_was_ui_input;
                m_was_ui_input = false;
                break;

            default:
                ui_input = m_was_ui_input;
                break;
        }

        bool is_showing_unit_card = m_is_unit_card_locked && m_selected_unit_card != null;
        bool is_showing_preview = m_is_preview_locked && string.IsNullOrEmpty(m_preview_id) == false;

        // If we're not showing, input is disabled or mulligan, or we touched the UI
        if (IsShowing == false ||
            IsBoardInputDisabled ||
            NGUITools.GetActive(m_mulligan) ||
            (ui_input && IsDraggingCard == false))
        {
            cancel_board_hover(instant: true);
            m_hovered_tile = null;
            if (!is_showing_preview)
            {
                if (current == InputState.Drag && m_selected_tile != null)
                {
                    on_board_press_or_drag(null);
                }
                m_selected_tile = null;
            }
            return;
        }

        // If selecting a card, allow for the "expanded info" input
        if (current == InputState.Release &&
            Time.realtimeSinceStartup < m_time_card_selected + UIManager.LongPressDelay)
        {
            cancel_unit_long_press();
            cancel_board_hover(instant: true);
            return;
        }

        Vector2 screen_mouse_position = UICamera.lastEventPosition;
        IntVector2 selected_tile_previous = m_selected_tile;

        // Inside the extended preview range the tile stays the same.
        if (is_in_extended_preview_range(screen_mouse_position) == false)
        {
            m_selected_tile = MonoBehaviourSingleton<BoardManager>.Instance.screen_to_board(screen_mouse_position);
        }
        if (m_selected_tile != selected_tile_previous)
        {
            m_hovered_tile = null;
        }

        switch (current)
        {
            case InputState.NewTouch:
                handle_board_press(m_selected_tile);
                break;

            case InputState.Release:
                handle_board_release(m_selected_tile);
                // With a locked preview or unit card, the release disables input and keeps
                // m_selected_tile for the unlock methods to replay.
                if (is_showing_preview || is_showing_unit_card)
                {
                    // For long-pressed units and clickables, don't release
                    // their demand to hold my press.
                    disable_input(this);
                }
                else
                {
                    m_selected_tile = null;
                }
                break;

            // Holding starts one hover preview for the tile the touch is on.
            case InputState.Hold:
                if (m_hovered_tile == null)
                {
                    m_hovered_tile = m_selected_tile;
                    if (m_coroutine_board_hover == null)
                    {
                        m_coroutine_board_hover = StartCoroutine(board_hover_coroutine());
                    }
                }
                break;

            case InputState.Drag:
                // Dragging cancels the release block that follows a card selection.
                m_time_card_selected = 0f;

                if (m_preview_id == null)
                {
                    // Don't drag onto the hovered tile if nothing was going to happen there.
                    m_hovered_tile = null;
                }

                // Only update if the tile position has changed
                if (m_selected_tile != selected_tile_previous)
                {
                    // Board drag handling runs only when the tile changes.
                    handle_board_drag(m_selected_tile);
                }
                break;
        }
    }

    /// <summary></summary>
    void on_mulligan_dismiss_listener(List<WidgetCardExternalBase> cards, WidgetCardBase card_mana_coin)
    {
        if (IsShowing == false)
        {
            return;
        }

        // Fills the hand from the mulligan result, shows the tower card if the battle starts with
        // it, and plays the battle start sound.
        m_player_hand.populate(cards, card_mana_coin, m_battle.get_player(BattlePlayerType.Local));
        if (m_battle.StartWithTowerCard)
        {
            m_player_hand.show_tower_card(true);
        }

        MonoBehaviourSingleton<SoundManager>.Instance.play_sound(m_play_sound_battle_begin, 1f);
    }

    /// <summary></summary>
    void on_mulligan_timer_critical_listener()
    {
        if (IsShowing == true)
        {
            // The critical mulligan timer turns on both the low and critical warnings.
            show_turn_time_low_warning(true, true);
        }
    }

    /// <summary></summary>
    void on_unit_action_begin_listener(UnitActionBase action)
    {
        if (IsShowing == false)
        {
            return;
        }

        // An enemy action by the selected unit clears the selection; the action is then passed to
        // its handler by type.
        if (SelectedUnit != null && action.Unit == SelectedUnit.Unit && action.Unit.Owner.BattlePlayerType == BattlePlayerType.Enemy)
        {
            select_unit(null, true);
        }

        if (action is BattleEventDamage)
        {
            on_battle_event_damage(action as BattleEventDamage);
        }
        else if (action is UnitActionDie)
        {
            on_unit_begin_die(action as UnitActionDie);
        }
        else if (action is UnitActionSpawn)
        {
            on_unit_begin_spawn(action as UnitActionSpawn);
        }
        else if (action is UnitActionTaunt)
        {
            on_unit_begin_taunt(action as UnitActionTaunt);
        }
    }

    /// <summary></summary>
    void play_sound(UnitActionBase action)
    {
        // Note: Most of these cheers are relative to the unit's perspective.  A boo
        // when the player does do something bad (e.g. local unit die).  However, awww
        // is used when the opponent does something stupid as well as when a local unit
        // dies (felt appropriate since shoot yourself in the foot.

        CardDefinitionUnit unit = Main.CardManager.get_definition_external(action.Unit.CardID) as CardDefinitionUnit;

        // Big cheers for dead towers and kills (especially important kills)

        // Play Cheers for Unit Death
        if (action is UnitActionDie)
        {
            // Crowd reactions for an action. Enemy deaths: a tower or cost at least 5 gives a big
            // cheer, cost at least 4 a small one. Local deaths: a tower gives awww, cost at least
            // 3 a boo, anything else awww. With the defaults, a cost-4 enemy kill gives a small
            // cheer.
            if (action.Unit.Owner.BattlePlayerType == BattlePlayerType.Enemy)
            {
                // BIG cheer for tower death, or unit death above certain mana cost
                if (action.Unit.UnitType == UnitType.Tower)
                {
                    MonoBehaviourSingleton<SoundManager>.Instance.play_sound(m_play_sound_cheer_big, 1f);
                }
                else if (unit.ManaCost >= m_cheer_big_enemy_mana_kill_threshold)
                {
                    MonoBehaviourSingleton<SoundManager>.Instance.play_sound(m_play_sound_cheer_big, 1f);
                }
                // Small cheer for lower mana kill
                else if (unit.ManaCost >= m_cheer_small_enemy_mana_kill_threshold)
                {
                    MonoBehaviourSingleton<SoundManager>.Instance.play_sound(m_play_sound_cheer_small, 1f);
                }
            }
            // Boo for local tower death or unit death above certain mana cost
            else
            {
                if (action.Unit.UnitType == UnitType.Tower)
                {
                    MonoBehaviourSingleton<SoundManager>.Instance.play_sound(m_play_sound_cheer_awww, 1f);
                }
                else if (unit.ManaCost >= m_cheer_boo_local_mana_kill_threshold)
                {
                    MonoBehaviourSingleton<SoundManager>.Instance.play_sound(m_play_sound_cheer_boo, 1f);
                }
                else
                {
                    MonoBehaviourSingleton<SoundManager>.Instance.play_sound(m_play_sound_cheer_awww, 1f);
                }
            }
        }

        // Play Cheers for Unit Spawn
        if (action is UnitActionSpawn)
        {
            // If local unit was spawned above certain mana cost, play "big" cheering sound
            if (action.Unit.Owner.BattlePlayerType == BattlePlayerType.Local)
            {
                // A local spawn costing at least 5 gets a big cheer; an enemy spawn costing at
                // least 5 gets a gasp.
                if (unit.ManaCost >= m_cheer_big_local_mana_spawn_threshold)
                {
                    MonoBehaviourSingleton<SoundManager>.Instance.play_sound(m_play_sound_cheer_big, 1f);
                }
            }
            // Enemy unit spawned, play gasp
            else if (unit.ManaCost >= m_cheer_gasp_enemy_mana_spawn_threshold)
            {
                MonoBehaviourSingleton<SoundManager>.Instance.play_sound(m_play_sound_cheer_gasp, 1f);
            }
        }

        // Play Cheers for Unit Damage
        if (action is BattleEventDamage)
        {
            // Only the first matching damage rule plays. Intensity at least 0.3 gives a big cheer
            // and at least 0.1 a small one. Below that, a surviving enemy unit hit gives a small
            // cheer. Otherwise, an enemy performer hitting a tower gives a boo, or pushing a unit
            // from above 0.2 HP to 0.2 or below gives a gasp: for example, dropping from 0.5 to
            // 0.15 with intensity 0.05.
            BattleEventDamage bat = action as BattleEventDamage;
            // big cheer for "big hits" local
            if (bat.DamageIntensity >= m_cheer_big_damage_threshold)
            {
                MonoBehaviourSingleton<SoundManager>.Instance.play_sound(m_play_sound_cheer_big, 1f);
            }
            // small cheer for "small hits" local
            else if (bat.DamageIntensity >= m_cheer_small_damage_threshold)
            {
                MonoBehaviourSingleton<SoundManager>.Instance.play_sound(m_play_sound_cheer_small, 1f);
            }
            // small cheer if enemy unit hits any local
            else if (bat.Unit.Owner.BattlePlayerType == BattlePlayerType.Enemy && bat.Unit.CurrentHP > 0)
            {
                MonoBehaviourSingleton<SoundManager>.Instance.play_sound(m_play_sound_cheer_small, 1f);
            }
            // Player Unit deals damage or makes bank
            else if (bat.PerformerUnit != null && bat.PerformerUnit.Owner.BattlePlayerType == BattlePlayerType.Enemy)
            {
                // If player bank, play boo
                if (action.Unit.UnitType == UnitType.Tower)
                {
                    MonoBehaviourSingleton<SoundManager>.Instance.play_sound(m_play_sound_cheer_boo, 1f);
                }
                // If player unit damages to little, play gasp
                else if (bat.Unit.HpPercentage <= m_cheer_gasp_local_damage_threshold &&
                    bat.HpBeforePercentage > m_cheer_gasp_local_damage_threshold)
                {
                    MonoBehaviourSingleton<SoundManager>.Instance.play_sound(m_play_sound_cheer_gasp, 1f);
                }
            }
        }

        // Play Cheers for Critical Strike
        UnitActionCriticalStrike crit = action as UnitActionCriticalStrike;
        // Enemy critical strikes get a gasp, and failed local ones get an awww.
        if (crit != null)
        {
            // Enemy critical strike, play gasp
            if (crit.Unit.Owner.BattlePlayerType == BattlePlayerType.Enemy)
            {
                MonoBehaviourSingleton<SoundManager>.Instance.play_sound(m_play_sound_cheer_gasp, 1f);
            }
            // Failed local critical strike, play awww
            else if (!crit.Success)
            {
                MonoBehaviourSingleton<SoundManager>.Instance.play_sound(m_play_sound_cheer_awww, 1f);
            }
        }
    }

    /// <summary></summary>
    void on_battle_unit_attack_error_listener(UnitBase attacker, UnitBase target, PlayerActionError error)
    {
        if (IsShowing == false || error == PlayerActionError.None || attacker == null || target == null)
        {
            return;
        }

        // Attacks foiled by taunt are reported at the attacker's tile; other attack errors at the
        // target's tile.
        IntVector2 position = (error == PlayerActionError.AttackFoiledByTaunt) ? attacker.BoardPosition : target.BoardPosition;
        show_error_message(error, position);
    }

    /// <summary></summary>
    void on_battle_unit_move_error_listener(UnitBase unit, IntVector2 board_position, PlayerActionError error)
    {
        // Move errors show at the tile of the attempted move.
        if (IsShowing == false || error == PlayerActionError.None || board_position == null)
        {
            return;
        }

        show_error_message(error, board_position);
    }

    /// <summary></summary>
    void on_unit_action_queue_listener(UnitActionBase action)
    {
        if (IsShowing == false)
        {
            return;
        }

        // A queued action resets the idle timer, and a selected unit with no actions left is
        // deselected. The end-turn states update only on the local turn.
        m_time_next_emote_think = Time.time + EMOTE_THINK_IDLE_DURATION;
        UnitBase unit = action.Unit;

        if ((SelectedUnit != null) && 
            (SelectedUnit.Unit == unit) &&
            (action.Unit.has_remaining_actions() == false))
        {
            select_unit(null, true);
        }

        if (m_battle.IsLocalPlayerTurn == false)
        {
            return;
        }

        refresh_end_turn_button();
    }

    /// <summary>Show tutorial-specific damage shake effect.</summary>
    void on_battle_event_damage(BattleEventDamage action)
    {
        // The shake plays once per showing of the screen, in TutorialBattle01 only. With no
        // performer, the null-conditional gives null, which does not match the card ID.
        if (m_has_shown_tutorial_damage_shake == false &&
            BattleTutorial.is_battle_tutorial<TutorialBattle01>(m_battle) &&
            action.PerformerUnit?.CardID == TUTORIAL_DAMAGE_SHAKE_CARD_ID)
        {
            MonoBehaviourSingleton<CameraShaker>.Instance.shake(m_tutorial_damage_shake_definition);
            m_has_shown_tutorial_damage_shake = true;
        }
    }

    /// <summary>Destroy unit-specific UI elements.</summary>
    void on_unit_begin_die(UnitActionDie action)
    {
        // Deselect the WorldObjectUnit if the WorldObjectUnit in the action is selected.
        if (SelectedUnit != null && SelectedUnit.Unit == action.Unit)
        {
            // A dying unit loses its selection and its info widget is returned to the pool.
            select_unit(null, true);
        }

        WidgetBoardUnitInfo unit_info = null;
        if (m_widgets_unit_info.TryGetValue(action.Unit.InstanceID, out unit_info))
        {
            // Destroy WidgetBoardUnitInfo
            m_widgets_unit_info.Remove(action.Unit.InstanceID);
            unit_info.return_to_pool();
        }
    }

    void on_unit_begin_spawn(UnitActionSpawn action)
    {
        // On the local turn with nothing selected, a newly spawned unit is selected, skipping the
        // forced-move check.
        if (SelectedUnit != null || m_battle.IsLocalPlayerTurn == false)
            return;
        WorldObjectUnit world_object_unit = MonoBehaviourSingleton<WorldObjectManager>.Instance.get_world_object(action.Unit);
        if (world_object_unit == null)
            return;
        select_unit(world_object_unit, true);
    }

    void on_unit_begin_taunt(UnitActionTaunt action)
    {
        // Only taunts triggered by an attack show the foiled message, at the attacker's position.
        if (action.IsTriggeredByAttack)
        {
            show_error_message(PlayerActionError.AttackFoiledByTaunt, action.AttackerPosition);
        }
    }

    /// <summary></summary>
    void on_unit_spawn_listener(UnitBase unit)
    {
        if (IsShowing)
        {
            // Creates or refreshes the spawned unit's info widget.
            show_unit_info(unit);
        }
    }

    /// <summary></summary>
    void on_battle_emote_listener(BattlePlayer player, string emote_id)
    {
        if (IsShowing == false)
        {
            return;
        }

        // The emote shows in its sender's slot, and listeners get the sender and emote ID.
        WidgetEmoteSlot emote_slot = player.BattlePlayerType == BattlePlayerType.Enemy ? m_emote_slot_enemy : m_emote_slot_local;
        EmoteBase emote = MonoBehaviourSingleton<EmoteManager>.Instance.get_emote(emote_id);
        emote_slot.show(emote, m_emote_show_duration);

        if (on_emote_shown_event != null)
        {
            on_emote_shown_event(player, emote.ID);
        }
    }

    /// <summary></summary>
    void on_battle_event_preview_listener(BattleEventBase battle_event)
    {
        if (IsShowing == false)
        {
            return;
        }

        // Only previewable unit actions that have a unit get preview widgets.
        UnitActionBase unit_action = battle_event as UnitActionBase;
        if (unit_action == null)    // Don't show BattleEvents that aren't UnitActions
        {
            return;
        }

        if (!WidgetBoardPreview.is_previewable(unit_action))
        {
            // Don't show preview for certain events which are inappropriate or redundant in certain situations.
            return;
        }

        // Show the preview for the target or performer, whichever is valid
        UnitBase unit = unit_action.Unit;
        if (unit == null)
        {
            return;
        }

        BattleEventTargeted targeted = unit_action as BattleEventTargeted;
        // For probabilistic targets, a widget shows for every spawned unit with the same owner as
        // the action's unit; otherwise only the action's unit gets one.
        if (targeted != null && targeted.IsTargetProbabalistic)
        {
            foreach (KeyValuePair<int, UnitBase> pair in m_battle.UnitManager.SpawnedUnits)
            {
                if (pair.Value.Owner == unit.Owner)
                {
                    show_preview_widget(pair.Value, targeted);
                }
            }
        }
        else
        {
            show_preview_widget(unit, unit_action);
        }
    }

    /// <summary></summary>
    void on_battle_mulligan_phase_begin_listener(double time_out)
    {
        if (IsShowing == false)
        {
            return;
        }

        // Shows the mulligan and passes it the battle's time-out.
        m_mulligan.show(m_battle);
        m_mulligan.set_timeout(time_out);
    }

    /// <summary></summary>
    void on_battle_mulligan_phase_complete_listener(List<string> cards_mulliganed)
    {
        if (IsShowing == false)
        {
            return;
        }

        // Clears the warnings and moves the mulligan cards into the hand.
        show_turn_time_low_warning(false);
        m_mulligan.mulligan_to_hand(false);
    }

    /// <summary></summary>
    void on_battle_mulligan_phase_time_out_listener()
    {
        if (IsShowing == false)
        {
            return;
        }

        // If the mulligan is up, the time-out sequence runs and its handle is kept, which
        // on_battle_turn_begin_listener checks; otherwise the hidden objects reappear at once.
        if (NGUITools.GetActive(m_mulligan))
        {
            m_coroutine_mulligan_time_out = StartCoroutine(mulligan_time_out_coroutine());
        }
        else
        {
            for (int i = 0; i < m_hide_from_mulligan_objects.Length; ++i)
            {
                m_hide_from_mulligan_objects[i].SetActive(true);
            }
        }
    }

    /// <param name="delay">Time delay in real-time seconds.</param>
    /// <param name="mana_amount">Mana gem flyoff count.</param>
    IEnumerator mana_gem_flyoff_coroutine(float delay, Transform origin, int mana_amount)
    {
        // Waits the delay in unscaled time, at least one frame. A gem then flies from the banner
        // to the mana widget; once it lands the widget unlocks, a "+N" flyoff shows at the tooltip
        // anchor (mana 5 shows "+5"), and the widget refreshes with the active player's current
        // mana.
        FlyoffManager flyoff_manager = MonoBehaviourSingleton<FlyoffManager>.Instance;
        float delay_end = Time.unscaledTime + delay;
        do
        {
            yield return null;
        } while (Time.unscaledTime < delay_end);

        Choreography.Options options = flyoff_manager.get_empty_flyoff_options();
        options.ChoreographyOrigin = origin;
        options.BezierOptions.End = m_transform_widget_mana;
        FlyoffScreenManaGem flyoff_mana_gem = MonoBehaviourSingleton<FlyoffManager>.Instance.show_flyoff<FlyoffScreenManaGem>(options);

        do
        {
            yield return null;
        } while (flyoff_mana_gem.Playing);
        WidgetMana.IsLocked = false;

        // The same options object is reset and reused for the second flyoff.
        options.reset();
        options.ChoreographyOrigin = WidgetMana.TooltipAnchor;
        options.Text = "+" + mana_amount.ToString();

        flyoff_manager.show_flyoff<FlyoffScreenMana>(options);

        if (m_battle != null)   // May have ended battle when waiting for animation
        {
            BattlePlayer current_player = m_battle.PlayerActive;
            WidgetMana.refresh(current_player, current_player.ManaCurrent);
        }
    }

    /// <summary></summary>
    IEnumerator mulligan_time_out_coroutine()
    {
        // Waits for the mulligan's time-out animation, then clears the warnings and reveals the
        // hidden objects before signalling its end and clearing the handle.
        yield return m_mulligan.on_time_out_begin();

        show_turn_time_low_warning(false);
        for (int i = 0; i < m_hide_from_mulligan_objects.Length; ++i)
        {
            m_hide_from_mulligan_objects[i].SetActive(true);
        }

        // For timing easily anchored to the mulligan time-out-animation's end.
        m_mulligan.on_time_out_end();
        m_coroutine_mulligan_time_out = null;
    }

    /// <summary></summary>
    void on_battle_opponent_reconnect_listener()
    {
        if (IsShowing == false)
        {
            return;
        }

        // The reconnect notice replaces the disconnect notice and hides after its last tween ends,
        // or after one second if it has no tweens.
        NGUITools.SetActive(m_display_opponent_disconnect, false);
        NGUITools.SetActive(m_display_opponent_reconnect, true);

        UITweener tween = UIHelper.play_tweens(m_tweens_opponent_reconnect, true);
        float delay = (tween != null) ? tween.delay + tween.duration : 1f;
        GameHelper.wait_to_call(this, () => NGUITools.SetActive(m_display_opponent_reconnect, false), delay);
    }

    /// <summary></summary>
    void on_battle_server_unavailable_listener(Battle battle)
    {
        if (IsShowing == false)
        {
            return;
        }

        // Losing the server shows the disconnected notice and hides the timer.
        NGUITools.SetActive(m_display_disconnected, true);
        NGUITools.SetActive(m_display_timer, false);
    }

    /// <summary></summary>
    void on_battle_player_mana_changed_listener(BattlePlayer player, int delta)
    {
        if (IsShowing)
        {
            // Refreshes the mana display with the change for that player.
            WidgetMana.refresh(player, delta);
        }
    }

    /// <summary></summary>
    void on_battle_player_mana_coin_used_listener(BattlePlayer player, BattleEventManaCoin mana_coin_action)
    {
        if (IsShowing == false)
        {
            return;
        }

        // For the local player, particles play at the pointer, the drag ends, the end-turn states
        // update and the heal effect follows after the local delay, using the mana card definition
        // taken now. Enemy coins go through show_played_mana_coin_coroutine.
        m_time_next_emote_think = Time.time + EMOTE_THINK_IDLE_DURATION;
        MonoBehaviourSingleton<SoundManager>.Instance.play_sound(m_play_sound_mana_coin_played, 1f);

        if (player.BattlePlayerType == BattlePlayerType.Local)
        {
            if (m_is_dragging_card == false)
            {
                attach_card_drag_object(UIManager.Camera2D.ScreenToWorldPoint(UICamera.lastEventPosition));
            }

            m_particle_system_card_play.Play(true);
            set_is_dragging_card(false, null);
            refresh_end_turn_button();

            CardDefinitionBase mana_card = PlayerHand.ManaCard.CardDefinition;
            GameHelper.wait_to_call(
                this,
                () => show_mana_coin_heal_effect(mana_card, BattlePlayerType.Local, mana_coin_action),
                m_delay_mana_coin_effect_local);
        }
        else
        {
            StartCoroutine(show_played_mana_coin_coroutine(mana_coin_action));
        }
    }

    /// <summary></summary>
    void show_mana_coin_heal_effect(CardDefinitionBase mana_card, BattlePlayerType player_type, BattleEventManaCoin mana_coin_action)
    {
        // Mark as complete
        mana_coin_action.complete();
        // The mana coin action is marked complete before its visual effect spawns at the heal
        // position.
        MonoBehaviourSingleton<CardVisualsManager>.Instance.spawn_visual_effect(player_type, mana_card.AssetInfo.PlayEffect, mana_coin_action.HealAction.Position);
    }
}
