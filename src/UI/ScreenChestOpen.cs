/*
 * Runs a chest-opening reward screen as a tap-driven state machine. Each tap reads the chest
 * Animator's current state and either speeds that state up or jumps it ahead, revealing rewards
 * one at a time and ending with a recap grid. Reward data comes either straight through
 * show(ChestRewardData) or later through the ChestBase open event. populate_rewards turns that
 * data into a sorted list of WidgetChestReward entries and seeds running display balances for both
 * currencies. The public receiver methods, which can be invoked by name, spawn, flip and reveal
 * card widgets, drive the progress bars and play sounds, effects and shakes. handle_input is the
 * single entry for taps, the back action, background clicks and the auto-open timer, and
 * m_current_reward_index, m_last_trigger and m_time_scale are the state these paths share.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

/// <summary>
/// Every tap is gated by m_is_animation_skip_enabled. Within one animator state the first tap only
/// raises the speed and a second tap skips, which is why m_time_scale doubles as a tap counter.
/// </summary>
public class ScreenChestOpen : ScreenBase
{
    /// <summary>
    /// Fraction of a clip's normalized time that a skip jumps to. Events between the current time
    /// and this point are fired by hand so a skip loses none of them.
    /// </summary>
    [SerializeField] private float m_animation_skip_time = 0.85f;
    /// <summary>
    /// Total scaled seconds after show before tap_here_coroutine calls handle_input on its own.
    /// With 10 here and a hint delay of 5, the hint appears after 5 seconds and the automatic tap
    /// comes 5 seconds after that.
    /// </summary>
    [SerializeField] private float m_auto_open_delay = 10.0f;
    /// <summary>
    /// Speed given to the Animator and every cached legacy AnimationState on a first tap. It also
    /// scales wait_for_seconds_coroutine and the video count-up.
    /// </summary>
    [SerializeField] private float m_fast_forward_speed = 3.0f;
    /// <summary>
    /// Local scale given to each card widget when it is placed under the intro, outro or recap
    /// anchors.
    /// </summary>
    [SerializeField] private Vector3 m_card_scale = MathHelper.VECTOR3_ZERO;
    [SerializeField] private float m_recap_card_reveal_delay = 0.1f;
    [SerializeField] private float m_recap_skip_input_block_duration = 0.2f;
    /// <summary>
    /// Scaled seconds between the chest going empty and the recap title appearing.
    /// </summary>
    [SerializeField] private float m_recap_delay = 1.0f;
    [SerializeField] private float m_tap_here_delay = 5.0f;
    /// <summary>
    /// Scaled seconds the quantity label takes to count from the amount without video up to the
    /// full amount.
    /// </summary>
    [SerializeField] private float m_video_reward_count_duration = 1.0f;

    [SerializeField] private Transform m_anchor_card_intro;
    [SerializeField] private Transform m_anchor_card_outro;
    [SerializeField] private Transform m_anchor_chest;
    [SerializeField] private Behaviour[] m_behaviours_upgrades_ready_ux;
    /// <summary>
    /// The card bar shows the inventory count against the upgrade requirement. The currency bar
    /// shows the running display balance with int.MaxValue as its maximum, so it never reads as
    /// full.
    /// </summary>
    [SerializeField] private WidgetProgressBar m_progress_bar_cards;
    [SerializeField] private WidgetProgressBar m_progress_bar_currency;
    [Header("Card Effects")]
    [SerializeField] private CardEffect[] m_card_effects;
    [SerializeField] private CardPlaySound[] m_card_play_sound;
    [Header("Chest Effects")]
    [SerializeField] ChestPlaySound[] m_chest_play_sound_open;
    [SerializeField] ChestPlaySound[] m_chest_play_sound_reveal;
    [SerializeField] ChestCameraShakeDefinition[] m_chest_camera_shake_reveal;
    [Header("Labels")]
    [SerializeField] private UILabel m_label_level;
    [SerializeField] private UILabel m_label_upgrade_available;
    [SerializeField] private UILabel m_label_name;
    [SerializeField] private UILabel m_label_new;
    [SerializeField] private UILabel m_label_card_overflow_currency_soft;
    [SerializeField] private UILabel m_label_quantity;
    [SerializeField] private UILabel m_label_type;
    [SerializeField] private UILabel m_label_unlocked;
    [SerializeField] private UILabel m_label_cards_rewards_remaining;
    /// <summary>
    /// Shown only while the card bar is full and the card is not at max level.
    /// </summary>
    [SerializeField] private GameObject[] m_max_progress_display_on_upgrade_available;
    [SerializeField] private GameObject[] m_object_card_overflow_currency_soft;
    [SerializeField] private GameObject m_object_video_reward;
    [SerializeField] private GameObject[] m_objects_enable_on_reveal_new_card_ux_active;
    [SerializeField] private GameObject[] m_objects_enable_on_reveal_new_card_ux_inactive;
    [SerializeField] private GameObject[] m_objects_enable_on_reveal_upgrade_available_ux_active;
    [SerializeField] private GameObject[] m_objects_enable_on_reveal_upgrade_available_ux_inactive;
    /// <summary>
    /// These objects move between TWEEN_POSITION_DROP_BEGIN and TWEEN_POSITION_DROP_END. The
    /// fade-in sets tween alpha between 0 and 1.
    /// </summary>
    [SerializeField] private GameObject[] m_objects_max_progress_drop_in;
    [SerializeField] private GameObject[] m_objects_max_progress_fade_in;
    [SerializeField] private GameObject[] m_objects_reveal_progress_drop_in;
    [SerializeField] private GameObject[] m_objects_reveal_progress_fade_in;
    [SerializeField] private ParticleSystem[] m_particle_systems_reveal_progress_play;
    [SerializeField] private UITweener[] m_tweens_card_upgrade_available;
    /// <summary>
    /// Each child is one recap slot. Child 0 is the card anchor, child 1 holds a UILabel for the
    /// quantity, and the slot itself carries the Animation that recap_card plays.
    /// </summary>
    [SerializeField] private Transform m_recap_grid;
    [SerializeField] private Transform m_recap_label;
    [SerializeField] private GameObject m_tap_here_parent;
    [Header("Sprites")]
    [SerializeField] private UISprite m_sprite_card_icon;
    [SerializeField] private UISprite m_sprite_currency_premium;
    [SerializeField] private UISprite m_sprite_currency_soft;

    /// <summary>
    /// Drop-in objects tween to this local position when shown and back to
    /// TWEEN_POSITION_DROP_BEGIN when hidden.
    /// </summary>
    private static readonly Vector3 TWEEN_POSITION_DROP_END = new Vector3(0.0f, -186.7f, 0.0f);
    private static readonly Vector3 TWEEN_POSITION_DROP_BEGIN = new Vector3(0.0f, -92.7f, 0.0f);
    private const string FORMAT_CARD_QUANTITY = "x{0}";
    private const string FORMAT_CURRENCY_QUANTITY = "+{0}";
    /// <summary>
    /// Currency weights are negative, so the ascending sort places both currencies ahead of every
    /// card with a positive weight, soft currency first.
    /// </summary>
    private const int SORT_WEIGHT_CURRENCY_PREMIUM = -1;
    private const int SORT_WEIGHT_CURRENCY_SOFT = -2;
    /// <summary>
    /// A card's weight is its quantity times the multiplier for its rarity; see get_sort_weight.
    /// </summary>
    private const int SORT_WEIGHT_MULTIPLIER_COMMON = 1;
    private const int SORT_WEIGHT_MULTIPLIER_EPIC = 1000;
    private const int SORT_WEIGHT_MULTIPLIER_RARE = 10;
    private const int SORT_WEIGHT_MULTIPLIER_LEGENDARY = 1000000;
    /// <summary>
    /// Animator integer that set_next_card sets to the coming reward's CardRarity cast to int, or
    /// to Invalid for currency.
    /// </summary>
    private const string PARAMETER_CARD_RARITY = "card_rarity";
    /// <summary>
    /// Animator trigger names passed to set_trigger.
    /// </summary>
    private const string TRIGGER_CHEST_OPEN = "chest_open";
    private const string TRIGGER_SPAWN_LAST = "spawn_last";
    private const string TRIGGER_SPAWN_NEXT = "spawn_next";
    private const string TRIGGER_CHEST_EMPTY = "chest_empty";
    /// <summary>
    /// Animator state short-name hashes that handle_input matches against
    /// AnimatorStateInfo.shortNameHash to choose how a tap is handled.
    /// </summary>
    private const int CHEST_HASH_CHEST_SPAWN = 1515208430;
    private const int CHEST_HASH_CLOSED_IDLE = -1735706937;
    private const int CHEST_HASH_CHEST_OPEN = 1078132821;
    private const int CHEST_HASH_OPENED_IDLE = -577541374;
    private const int CHEST_HASH_SPAWN_CARD_LEGENDARY = 11515204;
    private const int CHEST_HASH_SPAWN_CARD_EPIC = 648214361;
    private const int CHEST_HASH_SPAWN_CARD_DEFAULT = -299465402;
    private const int CHEST_HASH_SPAWN_CARD_LAST_LEGENDARY = -1603815385;
    private const int CHEST_HASH_SPAWN_CARD_LAST_EPIC = 1761806217;
    private const int CHEST_HASH_SPAWN_CARD_LAST_DEFAULT = -691879174;
    private const int CHEST_HASH_OPENED_IDLE_LAST = -1855283454;
    private const int CHEST_HASH_CHEST_EMPTY = -1566978867;
    private const int CHEST_HASH_EMPTY_IDLE = 855380467;
    /// <summary>
    /// Tween durations: TWEEN_DURATION_IN for drop-ins, TWEEN_DURATION_OUT between cards and
    /// TWEEN_DURATION_OUT_LAST after the last card.
    /// </summary>
    private const float TWEEN_DURATION_IN = 0.292f;
    private const float TWEEN_DURATION_OUT = 0.125f;
    private const float TWEEN_DURATION_OUT_LAST = 0.25f;

    /// <summary>
    /// Raised with the reward data each time data reaches the screen, on either show path.
    /// </summary>
    public static event Action<ChestRewardData> on_screen_chest_open_event = null;
    /// <summary>
    /// Static, so it outlives a screen instance and backs HasCachedData. While it is null the chest
    /// has not reported rewards, and a tap in the closed states starts waiting for a response.
    /// </summary>
    private static ChestRewardData s_chest_reward_data = null;
    /// <summary>
    /// Chest type used to create the chest widget and to pick chest sounds and camera shakes.
    /// </summary>
    private static ChestType s_chest_type = ChestType.Invalid;

    /// <summary>
    /// Legacy AnimationStates cached in Awake so set_time_scale can change their speed along with
    /// the Animator's.
    /// </summary>
    private AnimationState[] m_animation_states;
    private Animator m_animator;
    private Coroutine m_coroutine_tap_here;
    private WidgetChestReward m_current_reward_widget;
    /// <summary>
    /// handle_input does nothing while this is false. The block and allow receivers toggle it, and
    /// handle_input_recap clears it briefly after skipping the recap.
    /// </summary>
    private bool m_is_animation_skip_enabled = true;
    /// <summary>
    /// set_next_card reads the reward at this index and then increments it. After a reward becomes
    /// current, the index already points at the reward after it.
    /// </summary>
    private int m_current_reward_index;
    private int m_display_currency_premium;
    private int m_display_currency_soft;
    /// <summary>
    /// Used by set_trigger to refuse repeats. on_show_start resets it to null.
    /// </summary>
    private string m_last_trigger;
    private Coroutine m_recap_coroutine;
    private List<WidgetChestReward> m_reward_widgets = new List<WidgetChestReward>();
    /// <summary>
    /// Stays false from set_next_card until on_card_spawn_receiver runs, so a tap in the opened
    /// idle state before the card has appeared is ignored.
    /// </summary>
    private bool m_has_current_reward_spawned = true;
    /// <summary>
    /// The card shown for the current reward. set_next_card moves it to the outro anchor and into
    /// m_widget_card_outro.
    /// </summary>
    private WidgetCardBase m_widget_card_intro;
    private WidgetCardBase m_widget_card_outro;
    private WidgetChest m_widget_chest;
    /// <summary>
    /// Exactly 1 tells the handlers that this tap is the first in its state, so they speed up
    /// instead of skipping.
    /// </summary>
    private float m_time_scale = 1.0f;

    /// <summary>
    /// Effect and sound category of a reward. Currency rewards and unlisted rarities use Default.
    /// </summary>
    private enum CardEffectType
    {
        Default = 0,
        Common = 1,
        Epic = 2,
        Rare = 3,
        Legendary = 4
    }

    /// <summary>
    /// Calls to this method only take effect when UNITY_EDITOR is defined.
    /// </summary>
    [System.Diagnostics.Conditional("UNITY_EDITOR")]
    public void editor_validate()
    {

    }

    /// <summary>
    /// One entry per reward in m_reward_widgets. Currency entries have no CardInventory, which is
    /// how the reveal and recap code tell the two kinds apart.
    /// </summary>
    private class WidgetChestReward
    {
        public CardDefinitionBase Definition = null;
        public CardInventory CardInventory = null;
        public WidgetCardBase WidgetCard = null;
        /// <summary>
        /// Includes AmountEarnedFromVideo. The reveal labels first show the difference, and the
        /// video count-up adds the rest.
        /// </summary>
        public int AmountEarned = 0;
        public int AmountEarnedFromVideo = 0;
        /// <summary>
        /// Cards actually added to the inventory, AmountAfter minus AmountBefore. Subtracting it
        /// from the inventory count gives the card bar's starting value.
        /// </summary>
        public int AmountReceived = 0;
        /// <summary>
        /// Soft currency this card reward gave. It is subtracted from the display balance and added
        /// back by the flyoffs.
        /// </summary>
        public int OverflowCurrencySoft = 0;
        public int SortWeight = 0;
    }

    /// <summary>
    /// Pairs an effect category with a particle system; play_card_effect plays the first match.
    /// </summary>
    [Serializable]
    private class CardEffect
    {
        public CardEffectType m_type;
        public ParticleSystem m_effect;
    }

    /// <summary>
    /// Pairs an effect category with sounds; the card reveal sound uses the first match.
    /// </summary>
    [Serializable]
    private class CardPlaySound
    {
        public CardEffectType m_type;
        public PlaySoundData[] m_play_sound_data;
    }

    /// <summary>
    /// Pairs a chest type with sounds; the open and reveal receivers use the first entry for
    /// s_chest_type.
    /// </summary>
    [Serializable]
    class ChestPlaySound
    {
        public ChestType m_type = ChestType.Invalid;
        public PlaySoundData[] m_play_sound_data;
    }

    /// <summary>
    /// Camera shake settings keyed by chest type; the first entry for s_chest_type is used.
    /// </summary>
    [Serializable]
    public class ChestCameraShakeDefinition : CameraShakeDefinition
    {
        public ChestType m_type = ChestType.Invalid;
    }

    /// <summary>
    /// True from the moment reward data is stored until show(ChestType) clears it. Because the
    /// field is static, it reflects the last data set on any instance.
    /// </summary>
    public static bool HasCachedData
    {
        get
        {
            return s_chest_reward_data != null;
        }
    }

    /// <summary>
    /// The back action is handled exactly like a tap.
    /// </summary>
    public override bool navigate_backwards()
    {
        handle_input();
        return false;
    }

    /// <summary>
    /// Clears cached rewards and subscribes to the chest open event, so the screen can start before
    /// the rewards are known.
    /// </summary>
    public void show(ChestType chest_type)
    {
        ChestBase.on_chest_open_event += on_chest_open_listener;
        s_chest_type = chest_type;
        s_chest_reward_data = null;
        base.show();
    }

    /// <summary>
    /// One-shot listener that unsubscribes first, so later chest openings never reach this screen.
    /// If a tap arrived earlier and the screen is waiting, it ends the wait and replays that tap,
    /// which now finds data and opens the chest.
    /// </summary>
    private void on_chest_open_listener(ChestBase chest, ChestRewardData reward_data)
    {
        ChestBase.on_chest_open_event -= on_chest_open_listener;
        s_chest_reward_data = reward_data;
        populate_rewards(reward_data);

        if (this.IsWaitingForResponse)
        {
            stop_waiting_for_response(true);
            handle_input();
        }

        if (on_screen_chest_open_event != null)
        {
            on_screen_chest_open_event.Invoke(reward_data);
        }
    }

    /// <summary>
    /// Used when the rewards are already known. The data is stored before base.show, so
    /// HasCachedData and a tap in the closed states both see it.
    /// </summary>
    public void show(ChestRewardData data)
    {
        s_chest_type = data.ChestType;
        s_chest_reward_data = data;
        base.show();
        populate_rewards(data);

        if (on_screen_chest_open_event != null)
        {
            on_screen_chest_open_event.Invoke(data);
        }
    }

    public void on_background_click()
    {
        handle_input();
    }

    /// <summary>
    /// Sends the events a skip would jump over. play_time is the clip length times the normalized
    /// time. Events from play_time up to m_animation_skip_time of the length are sent, but only
    /// those whose function is send_message, by passing their string parameter to SendMessage. For
    /// a 2 second clip at normalized time 0.3 with skip time 0.85, events between 0.6 and 1.7
    /// seconds fire.
    /// </summary>
    private void trigger_skipped_animation_events(AnimatorClipInfo clip, AnimatorStateInfo state)
    {
        float clip_length = clip.clip.length;
        float play_time = clip_length * state.normalizedTime;
        for (int i = 0; i < clip.clip.events.Length; i++)
        {
            AnimationEvent animation_event = clip.clip.events[i];
            if (animation_event.time < play_time)
            {
                continue;
            }

            // Events past the jump target are left alone; they play normally once the animator
            // resumes from there.
            if (animation_event.time > clip_length * m_animation_skip_time)
            {
                continue;
            }

            if (animation_event.functionName != "send_message")
            {
                continue;
            }

            gameObject.SendMessage(animation_event.stringParameter);
        }
    }

    /// <summary>
    /// Opens the chest on the first tap after rewards are known. chest_open may not repeat, so
    /// further taps in the closed states do nothing. On success the hint and its timer stop, the
    /// first reward becomes current and the state jumps to m_animation_skip_time. It always returns
    /// false, so the speed returns to normal.
    /// </summary>
    private bool handle_input_intro(AnimatorClipInfo clip, AnimatorStateInfo state)
    {
        trigger_skipped_animation_events(clip, state);

        // open the chest
        if (set_trigger(TRIGGER_CHEST_OPEN, false))
        {
            m_tap_here_parent.SetActive(false);
            if (m_coroutine_tap_here != null)
            {
                StopCoroutine(m_coroutine_tap_here);
                m_coroutine_tap_here = null;
            }

            set_next_card();

            // move the animation forward and update so we don't see non-skipped animation events
            m_animator.Play(state.shortNameHash, 0, m_animation_skip_time);
            m_animator.Update(0.0f);
        }

        return false;
    }

    /// <summary>
    /// Two-tap skip for the card spawn states. A tap past m_animation_skip_time does nothing and
    /// the speed resets. The first earlier tap returns true, so handle_input speeds up. A second
    /// tap while sped up fires the skipped events and moves on as the matching idle handler would,
    /// with the last-card states going to the empty chest.
    /// </summary>
    private bool handle_input_spawn_card(AnimatorClipInfo clip, AnimatorStateInfo state, bool is_empty)
    {
        if (state.normalizedTime >= m_animation_skip_time)
        {
            return false;
        }

        bool is_doubling_time_scale = (m_time_scale == 1.0f);
        if (is_doubling_time_scale)
        {
            return true;
        }

        trigger_skipped_animation_events(clip, state);

        if (is_empty)
        {
            return handle_input_opened_idle_last(state);
        }
        else
        {
            return handle_input_opened_idle(state);
        }
    }

    /// <summary>
    /// Advances to the next reward. is_last_card is true when the index already points at the final
    /// reward. With three rewards, the intro leaves the index at 1, the first tap here sends
    /// spawn_next and moves to 2, and the next sends spawn_last and moves to 3. Duplicates are
    /// allowed because consecutive cards reuse the same trigger.
    /// </summary>
    private bool handle_input_opened_idle(AnimatorStateInfo state)
    {
        // if the card has not spawned, the overall widget chest reward list is empty. Player skipped too fast.
        if (!m_has_current_reward_spawned)
        {
            return false;
        }

        bool is_last_card = m_current_reward_index >= (m_reward_widgets.Count - 1);
        string card_trigger = is_last_card ? TRIGGER_SPAWN_LAST : TRIGGER_SPAWN_NEXT;
        if (set_trigger(card_trigger, true))
        {
            // The jump runs only when the trigger was accepted, so a tap the animator has not
            // consumed yet cannot advance the reward twice.
            m_animator.Play(state.shortNameHash, 0, m_animation_skip_time);
            m_animator.Update(0.0f);
            set_next_card();
        }

        return false;
    }

    /// <summary>
    /// Ends the card reveal. On the first accepted chest_empty it starts the recap, jumps the
    /// state, finishes both progress bars and fades the indicators out over
    /// TWEEN_DURATION_OUT_LAST.
    /// </summary>
    private bool handle_input_opened_idle_last(AnimatorStateInfo state)
    {
        if (set_trigger(TRIGGER_CHEST_EMPTY))
        {
            chest_recap_sequence();

            // move the animation forward and update so we don't see non-skipped animation events
            m_animator.Play(state.shortNameHash, 0, m_animation_skip_time);
            m_animator.Update(0.0f);

            m_progress_bar_cards.skip_progress();
            m_progress_bar_currency.skip_progress();
            // Zero-duration drop-ins put the indicators at their end positions, because
            // tween_display_out_last only fades them and leaves positions alone.
            tween_reveal_progress_in(0.0f);
            tween_max_progress_in(0.0f);
            tween_display_out_last(TWEEN_DURATION_OUT_LAST);
        }

        return false;
    }

    /// <summary>
    /// While the recap runs, the first tap only speeds it up. A second tap stops the coroutine,
    /// shows every slot at once and blocks input for m_recap_skip_input_block_duration, so a tap
    /// within that window cannot reach the dismiss branch.
    /// </summary>
    private bool handle_input_recap()
    {
        // if we're done with the recap...
        if (m_recap_coroutine == null)
        {
            // A null handle means the recap has finished, so this tap closes the screen.
            dismiss();
            return false;
        }

        // fade the UI out at the same time as the chest animation fades it in
        tween_display_out_last(0.0f);

        bool is_doubling_time_scale = (m_time_scale == 1.0f);
        if (is_doubling_time_scale)
        {
            return true;
        }

        StopCoroutine(m_recap_coroutine);
        m_recap_coroutine = null;

        // instantly complete the recap
        skip_chest_recap_sequence();

        // block and re-allow animation skips
        m_is_animation_skip_enabled = false;
        GameHelper.wait_to_call(this, delegate()
        {
            m_is_animation_skip_enabled = true;
        }, m_recap_skip_input_block_duration);

        return false;
    }

    /// <summary>
    /// Ignores input while skips are blocked, during an animator transition (more than one current
    /// clip) or when there is no clip. The state hash picks a handler whose bool result sets the
    /// speed: true gives m_fast_forward_speed, while false and any unlisted state give 1.
    /// </summary>
    public void handle_input()
    {
        // don't handle input if we're supposed to block input
        if (!m_is_animation_skip_enabled)
        {
            return;
        }

        // get the animation data statistics
        AnimatorClipInfo[] clips = m_animator.GetCurrentAnimatorClipInfo(0);
        AnimatorStateInfo state = m_animator.GetCurrentAnimatorStateInfo(0);
        // Ignoring taps while two clips blend keeps every jump working on a single, settled state.
        bool is_swapping_states = clips.Length > 1;
        if (is_swapping_states)
        {
            return;
        }
        bool has_clip_count = clips.Length > 0;
        if (!has_clip_count)
        {
            return;
        }

        // handle the current card animation state
        bool is_doubling_time_scale = false;
        AnimatorClipInfo clip = clips[0];
        switch(state.shortNameHash)
        {
            case CHEST_HASH_CLOSED_IDLE:
            case CHEST_HASH_CHEST_SPAWN:
                // Without reward data nothing can open yet. The tap starts one wait and hides the
                // hint, and on_chest_open_listener replays the tap later. Returning here leaves
                // the speed unchanged.
                if (s_chest_reward_data == null)
                {
                    if (!this.IsWaitingForResponse)
                    {
                        this.start_waiting_for_response();
                        if (m_coroutine_tap_here != null)
                        {
                            StopCoroutine(m_coroutine_tap_here);
                            m_coroutine_tap_here = null;
                            m_tap_here_parent.SetActive(false);
                        }
                    }

                    return;
                }

                is_doubling_time_scale = handle_input_intro(clip, state);
            break;

            case CHEST_HASH_SPAWN_CARD_DEFAULT:
            case CHEST_HASH_SPAWN_CARD_EPIC:
            // The chest open state shares the non-last spawn path, so its first tap speeds it up
            // and a second one moves to the next card.
            case CHEST_HASH_CHEST_OPEN:
            case CHEST_HASH_SPAWN_CARD_LEGENDARY:
                is_doubling_time_scale = handle_input_spawn_card(clip, state, false);
            break;

            case CHEST_HASH_SPAWN_CARD_LAST_DEFAULT:
            case CHEST_HASH_SPAWN_CARD_LAST_EPIC:
            case CHEST_HASH_SPAWN_CARD_LAST_LEGENDARY:
                is_doubling_time_scale = handle_input_spawn_card(clip, state, true);
            break;

            case CHEST_HASH_OPENED_IDLE:
                is_doubling_time_scale = handle_input_opened_idle(state);
            break;

            case CHEST_HASH_OPENED_IDLE_LAST:
                is_doubling_time_scale = handle_input_opened_idle_last(state);
            break;

            case CHEST_HASH_CHEST_EMPTY:
            case CHEST_HASH_EMPTY_IDLE:
                is_doubling_time_scale = handle_input_recap();
            break;
        }

        set_time_scale(is_doubling_time_scale ? m_fast_forward_speed : 1.0f);
    }

    /// <summary>
    /// Sets an animator trigger at most once per pending use. It refuses while the animator still
    /// holds the trigger and, unless allow_duplicates is set, when the trigger equals the last one
    /// set. Callers use the returned value to jump and advance only once.
    /// </summary>
    private bool set_trigger(string trigger, bool allow_duplicates = false)
    {
        if (!allow_duplicates &&
            trigger == m_last_trigger)
        {
            return false;
        }

        if (m_animator.GetBool(trigger))
        {
            return false;
        }

        m_last_trigger = trigger;
        m_animator.SetTrigger(trigger);
        return true;
    }

    /// <summary>
    /// Reopens the gate checked at the top of handle_input.
    /// </summary>
    public void on_allow_animation_skip_receiver()
    {
        m_is_animation_skip_enabled = true;
    }

    /// <summary>
    /// Closes that gate, so taps are dropped until it reopens.
    /// </summary>
    public void on_block_animation_skip_receiver()
    {
        m_is_animation_skip_enabled = false;
    }

    /// <summary>
    /// Plays the reveal sounds of the first entry whose type equals s_chest_type. With no match,
    /// nothing plays.
    /// </summary>
    public void on_play_sound_chest_reveal_receiver()
    {
        ChestPlaySound play_sound = m_chest_play_sound_reveal.FirstOrDefault(x => x.m_type == s_chest_type);
        if (play_sound != null)
        {
            SoundManager.Instance.play_sound(play_sound.m_play_sound_data);
        }
    }

    /// <summary>
    /// Same lookup as the reveal sound, over the open sounds.
    /// </summary>
    public void on_play_sound_chest_open_receiver()
    {
        ChestPlaySound play_sound = m_chest_play_sound_open.FirstOrDefault(x => x.m_type == s_chest_type);
        if (play_sound != null)
        {
            SoundManager.Instance.play_sound(play_sound.m_play_sound_data);
        }
    }

    /// <summary>
    /// Picks the card reveal sound by the current reward's effect category; currency rewards use
    /// Default.
    /// </summary>
    public void on_play_sound_card_reveal_receiver()
    {
        if (m_current_reward_widget == null)
        {
            return;
        }

        CardEffectType effect_type = get_card_effect_type(m_current_reward_widget.Definition);

        CardPlaySound play_sound = m_card_play_sound.FirstOrDefault(x => x.m_type == effect_type);
        if (play_sound != null)
        {
            SoundManager.Instance.play_sound(play_sound.m_play_sound_data);
        }
    }

    /// <summary>
    /// Shakes the camera with the first definition for s_chest_type. With no match, there is no
    /// shake.
    /// </summary>
    public void on_shake_screen_chest_reveal_receiver()
    {
        ChestCameraShakeDefinition shake_definition = m_chest_camera_shake_reveal.FirstOrDefault(x => x.m_type == s_chest_type);
        if (shake_definition != null)
        {
            CameraShaker.Instance.shake(shake_definition);
        }
    }

    public void on_card_swap_receiver()
    {

    }

    /// <summary>
    /// Creates the card widget for the current reward under the intro anchor. It returns early if
    /// an intro card already exists; set_next_card clears that, so each reward gets one widget.
    /// Because the index has already advanced, get_next_reward gives the reward after the current
    /// one. Its rarity sets the chest glow, and the remaining label shows count minus index, for
    /// example 2 while the first of three rewards is shown.
    /// </summary>
    public void on_card_spawn_receiver()
    {
        if (m_widget_card_intro != null)
        {
            return;
        }

        m_has_current_reward_spawned = true;

        WidgetChestReward reward = get_next_reward();
        CardRarity rarity = (reward != null && reward.CardInventory != null) ? reward.CardInventory.Card.Rarity : CardRarity.Invalid;
        m_label_cards_rewards_remaining.text = (m_reward_widgets.Count - m_current_reward_index).ToString();
        if (reward != null)
        {
            m_widget_chest.set_glow(rarity);
        }

        if (m_current_reward_widget != null)
        {
            if (m_current_reward_widget.CardInventory != null)
            {
                // Card rewards get an external widget with the mana cost hidden until reveal_card
                // turns it on. Currency rewards get a plain widget from their definition.
                WidgetCardExternalBase external_card = WidgetCardExternalBase.create(m_current_reward_widget.CardInventory.Card, m_anchor_card_intro, false, false);
                external_card.set_mana_cost_display_active(false);
                m_widget_card_intro = external_card;
            }
            else
            {
                m_widget_card_intro = WidgetCardBase.create(m_current_reward_widget.Definition, m_anchor_card_intro, false, false);
            }
            m_widget_card_intro.ColliderEnabled = false;
            m_widget_card_intro.LocalPosition = MathHelper.VECTOR3_ZERO;
            m_widget_card_intro.LocalScale = m_card_scale;
            // Stored on the entry so on_dismiss_start can return it to the pool and recap_card can
            // reparent it.
            m_current_reward_widget.WidgetCard = m_widget_card_intro;
        }
    }

    /// <summary>
    /// Turns the current reward face up. Only the bar matching the widget type is shown, the
    /// matching reveal overload fills the labels and the rarity effect plays. The video badge stays
    /// hidden until on_video_reward_shown_receiver.
    /// </summary>
    public void on_card_flip_receiver()
    {
        if (m_current_reward_widget == null)
        {
            return;
        }

        WidgetCardExternalBase widget_card_external = m_current_reward_widget.WidgetCard as WidgetCardExternalBase;
        WidgetCardCurrency widget_card_currency = m_current_reward_widget.WidgetCard as WidgetCardCurrency;
        m_progress_bar_cards.gameObject.SetActive(widget_card_external != null);
        m_progress_bar_currency.gameObject.SetActive(widget_card_currency != null);
        if (widget_card_external != null)
        {
            reveal_card(widget_card_external);
        }

        if (widget_card_currency != null)
        {
            reveal_card(widget_card_currency);
        }

        play_card_effect(m_current_reward_widget.Definition);

        NGUITools.SetActive(m_object_video_reward, false);
    }

    /// <summary>
    /// Fills the labels and the card bar for a card reward. The bar starts at the inventory count
    /// minus what this chest added, clamped at 0. For example, with count 12, 5 received and
    /// requirement 10, it starts at 7 of 10, and on_card_count_progress_reveal_receiver later
    /// raises it to 12.
    /// </summary>
    public void reveal_card(WidgetCardExternalBase card)
    {
        card.set_mana_cost_display_active(true);
        m_label_name.text = card.CardReference.DisplayName;
        m_label_level.text = StringDefinitions.build_card_level(card.CardReference, Localization.Get("LABEL_MAX_LEVEL"));
        // The video portion is left out here; the video count-up adds it.
        m_label_quantity.text = string.Format(FORMAT_CARD_QUANTITY, m_current_reward_widget.AmountEarned - m_current_reward_widget.AmountEarnedFromVideo);
        m_label_type.text = StringDefinitions.DISPLAY_NAMES_CARD_RARITY[card.CardReference.Rarity];
        CardHelper.Instance.set_color(card.CardReference.Rarity, m_label_type);

        int overflow_currency_soft = m_current_reward_widget.OverflowCurrencySoft;
        CardInventory card_inventory = m_current_reward_widget.CardInventory;
        int amount_minus_given = Math.Max(0, card_inventory.Count - m_current_reward_widget.AmountReceived);
        m_progress_bar_cards.populate(amount_minus_given, card_inventory.UpgradeRequirement, "{0} / " + card_inventory.UpgradeRequirement);
        update_card_progress_visuals(m_current_reward_widget, amount_minus_given >= card_inventory.UpgradeRequirement);

        // Upgrade hints show only for a card that can upgrade, is not new and gave no soft
        // currency overflow.
        bool can_show_progress_flyoffs = card_inventory.CanUpgrade && !card_inventory.IsNew && overflow_currency_soft < 1;
        if (ABVariables.TUTORIAL_UPGRADES_READY_UX_ACTIVE.Value)
        {
            NGUITools.SetActive(m_objects_enable_on_reveal_upgrade_available_ux_active, can_show_progress_flyoffs);
        }
        else
        {
            // In this UX the overflow flyoffs start at reveal. In the active UX,
            // update_card_progress_visuals starts them once the bar is full.
            NGUITools.SetActive(m_objects_enable_on_reveal_upgrade_available_ux_inactive, can_show_progress_flyoffs);

            spawn_overflow_currency_soft_flyoffs(overflow_currency_soft);
        }

        NGUITools.SetActive(m_object_card_overflow_currency_soft, overflow_currency_soft > 0);
        if (ABVariables.TUTORIAL_NEW_CARD_UX_ACTIVE.Value)
        {
            NGUITools.SetActive(m_objects_enable_on_reveal_new_card_ux_active, card_inventory.IsNew && overflow_currency_soft < 1);
        }
        else
        {
            NGUITools.SetActive(m_objects_enable_on_reveal_new_card_ux_inactive, card_inventory.IsNew && overflow_currency_soft < 1);
        }

        // Cleared after the new-card flags above are read, so the inventory no longer reports this
        // card as new.
        card_inventory.IsNew = false;
    }

    /// <summary>
    /// The bar starts at the running display balance with nothing added. populate_rewards lowered
    /// that balance by what this chest gives, so the bar shows the amount before the chest.
    /// </summary>
    public void reveal_card(WidgetCardCurrency card)
    {
        m_label_name.text = StringDefinitions.build_plurality(card.PlayerResourceType, m_current_reward_widget.AmountEarned);
        m_label_level.text = Localization.Format("PHRASE_YOUR", StringDefinitions.build_plurality(card.PlayerResourceType));
        m_label_quantity.text = string.Format(FORMAT_CURRENCY_QUANTITY, m_current_reward_widget.AmountEarned - m_current_reward_widget.AmountEarnedFromVideo);
        m_label_type.text = Localization.Get("LABEL_RESOURCE_CARD");
        CardHelper.Instance.set_color(CardRarity.Invalid, m_label_type);
        m_sprite_currency_premium.gameObject.SetActive(card.PlayerResourceType == PlayerResourceType.CurrencyPremium);
        m_sprite_currency_soft.gameObject.SetActive(card.PlayerResourceType == PlayerResourceType.CurrencySoft);
        m_progress_bar_currency.populate(add_display_currency(card.PlayerResourceType), int.MaxValue);
    }

    /// <summary>
    /// Hides the previous card once the new one is shown. The card is only deactivated, so
    /// recap_card can later reparent it and turn it back on.
    /// </summary>
    public void on_card_shown_receiver()
    {
        if (m_widget_card_outro != null)
        {
            NGUITools.SetActive(m_widget_card_outro, false);
        }
    }

    /// <summary>
    /// Starts the count-up. It drops in the indicators, then moves the card bar from its start to
    /// the full inventory count. For currency it instead adds the earned amount to the display
    /// balance and moves that bar to the result, for example from 380 plus 120 to 500.
    /// </summary>
    public void on_card_count_progress_reveal_receiver()
    {
        if (m_current_reward_widget == null)
        {
            return;
        }

        tween_reveal_progress_in();
        if (!ABVariables.TUTORIAL_UPGRADES_READY_UX_ACTIVE.Value)
        {
            tween_max_progress_in();
        }

        WidgetCardExternalBase widget_external_card = m_current_reward_widget.WidgetCard as WidgetCardExternalBase;
        if (widget_external_card != null)
        {
            CardInventory card_inventory = m_current_reward_widget.CardInventory;
            int amount_minus_given = Math.Max(0, card_inventory.Count - m_current_reward_widget.AmountReceived);
            // If card is max level or can level up make the up arrow spawn after the progress bar counts up to max.
            if (card_inventory.CanUpgrade || card_inventory.IsMaxLevel)
            {
                // Do not set callback if the bar is filled because it won't call back
                // Pressing cards too fast won't call back.
                if (amount_minus_given < card_inventory.UpgradeRequirement)
                {
                    // Switches the visuals to the filled look when the bar reaches the
                    // requirement.
                    m_progress_bar_cards.request_callback(card_inventory.UpgradeRequirement, delegate()
                    {
                        update_card_progress_visuals(m_current_reward_widget, true);
                    });
                }
            }

            // The bar animates from its starting value to the full count, which may pass the
            // requirement.
            m_progress_bar_cards.set_value(card_inventory.Count);
        }

        WidgetCardCurrency widget_card_currency = m_current_reward_widget.WidgetCard as WidgetCardCurrency;
        if (widget_card_currency != null)
        {
            m_progress_bar_currency.set_value(add_display_currency(widget_card_currency.PlayerResourceType, m_current_reward_widget.AmountEarned));
        }
    }

    public void on_video_reward_shown_receiver()
    {
        StartCoroutine(on_video_reward_shown_receiver_coroutine());
    }

    /// <summary>
    /// Counts the quantity label from AmountEarned minus the video amount up to AmountEarned over
    /// m_video_reward_count_duration scaled seconds, truncating each step, then writes the exact
    /// final value. With 30 earned, 10 from video and 1 second, the label runs from 20 through 29
    /// and ends at 30. With no video amount, the badge is hidden and the label is left alone.
    /// </summary>
    private IEnumerator on_video_reward_shown_receiver_coroutine()
    {
        if (m_current_reward_widget == null)
        {
            yield break;
        }

        WidgetCardExternalBase widget_card_external = m_current_reward_widget.WidgetCard as WidgetCardExternalBase;
        NGUITools.SetActive(m_object_video_reward, m_current_reward_widget.AmountEarnedFromVideo > 0);
        if (m_current_reward_widget.AmountEarnedFromVideo > 0)
        {
            string format = widget_card_external != null ? FORMAT_CARD_QUANTITY : FORMAT_CURRENCY_QUANTITY;

            float ratio = 0f;
            float time = 0f;
            float start = m_current_reward_widget.AmountEarned - m_current_reward_widget.AmountEarnedFromVideo;
            float end = m_current_reward_widget.AmountEarned;
            while (ratio < 1f)
            {
                m_label_quantity.text = string.Format(format, (int)Mathf.Lerp(start, end, ratio));

                time += Time.deltaTime * m_time_scale;
                ratio = time / m_video_reward_count_duration;
                yield return null;
            }

            m_label_quantity.text = string.Format(format, m_current_reward_widget.AmountEarned);
        }
    }

    /// <summary>
    /// Acts only when the HUD has a soft currency widget: it restores that widget's parent and then
    /// dismisses the HUD top.
    /// </summary>
    private void hide_hud_top_currency_soft()
    {
        WidgetPlayerResource widget_player_resource = UIManager.HUDTop.get_widget(PlayerResourceType.CurrencySoft);
        if (widget_player_resource != null)
        {
            widget_player_resource.restore_parent();
            UIManager.HUDTop.dismiss();
        }
    }

    /// <summary>
    /// Picks one of three looks. Max level uses the max sprites and, when filled, a 1 of 1 bar with
    /// the max text. Filled plays the upgrade-ready tweens and sprites. Otherwise the normal look
    /// is used. In the active upgrade UX, filling also drops in the max-progress objects and spawns
    /// overflow flyoffs.
    /// </summary>
    private void update_card_progress_visuals(WidgetChestReward reward_widget, bool is_filled)
    {
        CardInventory card_inventory = reward_widget.CardInventory;
        CardHelper card_helper = CardHelper.Instance;
        if (card_inventory.IsMaxLevel)
        {
            NGUITools.reset_tweens(m_tweens_card_upgrade_available);
            m_sprite_card_icon.spriteName = card_helper.SpriteNameCardCountIconMaxLevel;
            m_progress_bar_cards.set_sprite_fill(card_helper.SpriteNameCardCountProgressBarMaxLevel);
            if (is_filled)
            {
                m_progress_bar_cards.populate(1, 1, Localization.Get("LABEL_MAX"));
            }
        }
        else if (is_filled)
        {
            NGUITools.play_tweens(m_tweens_card_upgrade_available, true, true);
            m_sprite_card_icon.spriteName = card_helper.SpriteNameCardCountIconUpgradeReady;
            m_progress_bar_cards.set_sprite_fill(card_helper.SpriteNameCardCountProgressBarUpgradeReady);
        }
        else
        {
            NGUITools.reset_tweens(m_tweens_card_upgrade_available);
            m_sprite_card_icon.spriteName = card_helper.SpriteNameCardCountIconNormal;
            m_progress_bar_cards.set_sprite_fill(card_helper.SpriteNameCardCountProgressBarNormal);
        }

        if (ABVariables.TUTORIAL_UPGRADES_READY_UX_ACTIVE.Value &&
            is_filled)
        {
            tween_max_progress_in();
            spawn_overflow_currency_soft_flyoffs(reward_widget.OverflowCurrencySoft);
        }

        NGUITools.SetActive(m_max_progress_display_on_upgrade_available, is_filled && !card_inventory.IsMaxLevel);
    }

    /// <summary>
    /// Runs only for positive overflow. It shows the soft currency HUD, stops its auto-dismiss and
    /// shows the display balance without the overflow. Flyoffs spawn once the HUD has finished
    /// showing, or at once if it already has.
    /// </summary>
    private void spawn_overflow_currency_soft_flyoffs(int overflow_currency_soft)
    {
        if (overflow_currency_soft > 0)
        {
            m_label_card_overflow_currency_soft.text = string.Format(FORMAT_CURRENCY_QUANTITY, overflow_currency_soft);

            UIManager.HUDTop.show(PlayerResourceType.CurrencySoft);
            UIManager.HUDTop.clear_dismiss_timer();
            WidgetPlayerResource widget_player_resource = UIManager.HUDTop.get_widget(PlayerResourceType.CurrencySoft);
            widget_player_resource.update_display(add_display_currency(PlayerResourceType.CurrencySoft), true);

            // spawn flyoffs as soon as currency soft becomes visible
            float seconds_until_complete = UIManager.HUDTop.get_seconds_until_show_complete();
            if (seconds_until_complete > 0.0f)
            {
                GameHelper.wait_to_call(this, () => spawn_overflow_currency_soft_flyoffs(widget_player_resource, overflow_currency_soft), seconds_until_complete);
            }
            else
            {
                spawn_overflow_currency_soft_flyoffs(widget_player_resource, overflow_currency_soft);
            }
        }
    }

    /// <summary>
    /// Flyoffs start at the overflow label, and the overflow is then added to the soft balance the
    /// HUD shows.
    /// </summary>
    private void spawn_overflow_currency_soft_flyoffs(WidgetPlayerResource widget_player_resource, int overflow_currency_soft)
    {
        Transform transform = m_label_card_overflow_currency_soft.transform;
        FlyoffManager.Instance.show_popup_resource_flyoffs(this, PlayerResourceType.CurrencySoft, overflow_currency_soft, 0.0f, transform);
        widget_player_resource.update_display(add_display_currency(PlayerResourceType.CurrencySoft, overflow_currency_soft), false);
    }

    /// <summary>
    /// Adds amount before returning, so a zero amount only reads the running balance. Types other
    /// than the two currencies return 0 and change nothing.
    /// </summary>
    private int add_display_currency(PlayerResourceType resource_type, int amount = 0)
    {
        switch (resource_type)
        {
            case PlayerResourceType.CurrencySoft:
                m_display_currency_soft += amount;
                return m_display_currency_soft;

            case PlayerResourceType.CurrencyPremium:
                m_display_currency_premium += amount;
                return m_display_currency_premium;

            default:
                return 0;
        }
    }

    /// <summary>
    /// Resets the view for a new chest. It creates the chest widget, shows the animator and sets
    /// label text and colour from the UX flags. It also hides all reveal objects and recap slots,
    /// tweens the indicators out at once, restarts the hint timer, clears the last trigger so
    /// chest_open can fire again and resets the speed.
    /// </summary>
    protected override void on_show_start()
    {
        bool is_upgrade_ready_ux_active = ABVariables.TUTORIAL_UPGRADES_READY_UX_ACTIVE.Value;
        bool is_new_card_ux_active = ABVariables.TUTORIAL_NEW_CARD_UX_ACTIVE.Value;

        NGUITools.SetActive(m_recap_label, false);
        populate_chest(s_chest_type);
        m_animator.gameObject.SetActive(true);

        // m_label_upgrade_available is a static, non-animated label that displays the same state as m_label_new
        if (is_upgrade_ready_ux_active)
        {
            m_label_upgrade_available.text = Localization.Get("PHRASE_UPGRADE_READY");
        }
        else
        {
            m_label_upgrade_available.text = Localization.Get("PHRASE_UPGRADE_AVAILABLE");
        }
        if (is_new_card_ux_active)
        {
            m_label_unlocked.color = m_label_new.color;
        }
        else
        {
            m_label_unlocked.color = Color.white;
        }

        NGUITools.SetActive(m_objects_enable_on_reveal_new_card_ux_active, false);
        NGUITools.SetActive(m_objects_enable_on_reveal_new_card_ux_inactive, false);
        NGUITools.SetActive(m_objects_enable_on_reveal_upgrade_available_ux_active, false);
        NGUITools.SetActive(m_objects_enable_on_reveal_upgrade_available_ux_inactive, false);
        NGUITools.SetActive(m_object_card_overflow_currency_soft, false);
        NGUITools.SetActive(m_object_video_reward, false);

        tween_display_out(0.0f);
        m_tap_here_parent.SetActive(false);
        m_coroutine_tap_here = StartCoroutine(tap_here_coroutine());

        m_last_trigger = null;
        set_time_scale(1.0f);

        for (int i = 0; i < m_behaviours_upgrades_ready_ux.Length; ++i)
        {
            m_behaviours_upgrades_ready_ux[i].enabled = is_upgrade_ready_ux_active;
        }

        // deactivate all recap labels
        for (int i = 0; i < m_recap_grid.childCount; i++)
        {
            Transform recap = m_recap_grid.GetChild(i);
            NGUITools.SetActive(recap, false);
        }

        base.on_show_start();
    }

    /// <summary>
    /// Returns every reward's card widget and the chest widget to their pools, hides the animator
    /// and stops the recap.
    /// </summary>
    protected override void on_dismiss_start()
    {
        for (int i = 0; i < m_reward_widgets.Count; ++i)
        {
            if (m_reward_widgets[i].WidgetCard != null)
            {
                m_reward_widgets[i].WidgetCard.return_to_pool();
            }
        }

        m_widget_card_intro = null;
        m_widget_card_outro = null;
        m_widget_chest.return_to_pool();
        m_widget_chest = null;
        m_animator.gameObject.SetActive(false);
        if (m_recap_coroutine != null)
        {
            StopCoroutine(m_recap_coroutine);
            m_recap_coroutine = null;
        }

        base.on_dismiss_start();
    }

    /// <summary>
    /// Both lookups include inactive children. The animator stays hidden until on_show_start. Every
    /// AnimationState of every legacy Animation below this object is cached once here, so states
    /// added later are not sped up.
    /// </summary>
    protected override void Awake()
    {
        m_animator = GetComponentInChildren<Animator>(true);
        m_animator.gameObject.SetActive(false);

        Animation[] animation_components = GetComponentsInChildren<Animation>(true);
        List<AnimationState> animation_states_list = new List<AnimationState>(animation_components.Length);
        for (int i = 0; i < animation_components.Length; ++i)
        {
            foreach (AnimationState state in animation_components[i])
            {
                animation_states_list.Add(state);
            }
        }
        m_animation_states = animation_states_list.ToArray();
        base.Awake();
    }

    /// <summary>
    /// One speed goes to the Animator and to all cached AnimationStates. It is also stored for the
    /// scaled waits.
    /// </summary>
    private void set_time_scale(float time_scale)
    {
        m_time_scale = time_scale;
        m_animator.speed = time_scale;
        for (int i = 0; i < m_animation_states.Length; ++i)
        {
            m_animation_states[i].speed = time_scale;
        }
    }

    /// <summary>
    /// Counts scaled time, so speed shortens the wait: 1 second at speed 3 ends after about a third
    /// of a second. Zero or a negative value finishes without yielding.
    /// </summary>
    private IEnumerator wait_for_seconds_coroutine(float seconds)
    {
        while (0.0f < seconds)
        {
            yield return null;
            seconds -= Time.deltaTime * m_time_scale;
        }
    }

    /// <summary>
    /// Returns null once the index has run past the end of the list.
    /// </summary>
    private WidgetChestReward get_next_reward()
    {
        return m_reward_widgets.is_index_valid(m_current_reward_index) ? m_reward_widgets[m_current_reward_index] : null;
    }

    /// <summary>
    /// Makes the reward at the index current and advances the index. It sets the rarity parameter
    /// for the animator, moves the shown card to the outro anchor and finishes and tweens out the
    /// indicators. It then marks the new reward as not yet spawned and stops the card effects.
    /// </summary>
    private void set_next_card()
    {
        // try to get the next reward
        m_current_reward_widget = get_next_reward();

        // if there's no more rewards, or the next has no currency soft overflow, hide the hud top currency soft
        if (m_current_reward_widget == null || m_current_reward_widget.OverflowCurrencySoft < 1)
        {
            hide_hud_top_currency_soft();
        }

        // Currency and a null reward both send Invalid.
        CardRarity next_card_rarity = (m_current_reward_widget != null && m_current_reward_widget.CardInventory != null) ? m_current_reward_widget.CardInventory.Card.Rarity : CardRarity.Invalid;
        m_animator.SetInteger(PARAMETER_CARD_RARITY, (int)next_card_rarity);

        // Null before the first card, so the intro tap skips this block.
        if (m_widget_card_intro != null)
        {
            UIHelper.reparent(m_widget_card_intro, m_anchor_card_outro, false);
            m_widget_card_intro.LocalPosition = MathHelper.VECTOR3_ZERO;
            m_widget_card_intro.LocalScale = m_card_scale;
            m_widget_card_outro = m_widget_card_intro;
            m_widget_card_intro = null;
            m_progress_bar_cards.skip_progress();
            m_progress_bar_currency.skip_progress();
            tween_reveal_progress_in(0.0f);
            tween_max_progress_in(0.0f);
            tween_display_out(TWEEN_DURATION_OUT);
        }

        // Now points at the reward after the current one, which on_card_spawn_receiver and
        // handle_input_opened_idle depend on.
        ++m_current_reward_index;
        m_has_current_reward_spawned = false;

        stop_card_effects();
    }

    /// <summary>
    /// A zero duration snaps the objects into place.
    /// </summary>
    private void tween_max_progress_in(float duration = TWEEN_DURATION_IN)
    {
        for (int i = 0; i < m_objects_max_progress_drop_in.Length; ++i)
        {
            TweenPosition.Begin(m_objects_max_progress_drop_in[i], duration, TWEEN_POSITION_DROP_END);
        }

        for (int i = 0; i < m_objects_max_progress_fade_in.Length; ++i)
        {
            TweenAlpha.Begin(m_objects_max_progress_fade_in[i], duration, 1.0f, 0.0f);
        }
    }

    /// <summary>
    /// Also starts the reveal particles.
    /// </summary>
    private void tween_reveal_progress_in(float duration = TWEEN_DURATION_IN)
    {
        for (int i = 0; i < m_objects_reveal_progress_drop_in.Length; ++i)
        {
            TweenPosition.Begin(m_objects_reveal_progress_drop_in[i], duration, TWEEN_POSITION_DROP_END);
        }

        for (int i = 0; i < m_objects_reveal_progress_fade_in.Length; ++i)
        {
            TweenAlpha.Begin(m_objects_reveal_progress_fade_in[i], duration, 1.0f, 0.0f);
        }

        UIHelper.play_particles(m_particle_systems_reveal_progress_play);
    }

    /// <summary>
    /// Undoes both drop-ins: positions go back to the begin point, alpha to 0 and the particles
    /// stop.
    /// </summary>
    private void tween_display_out(float duration = TWEEN_DURATION_OUT)
    {
        for (int i = 0; i < m_objects_max_progress_drop_in.Length; ++i)
        {
            TweenPosition.Begin(m_objects_max_progress_drop_in[i], duration, TWEEN_POSITION_DROP_BEGIN);
        }

        for (int i = 0; i < m_objects_max_progress_fade_in.Length; ++i)
        {
            TweenAlpha.Begin(m_objects_max_progress_fade_in[i], duration, 0.0f, 0.0f);
        }

        for (int i = 0; i < m_objects_reveal_progress_drop_in.Length; ++i)
        {
            TweenPosition.Begin(m_objects_reveal_progress_drop_in[i], duration, TWEEN_POSITION_DROP_BEGIN);
        }

        for (int i = 0; i < m_objects_reveal_progress_fade_in.Length; ++i)
        {
            TweenAlpha.Begin(m_objects_reveal_progress_fade_in[i], duration, 0.0f, 0.0f);
        }

        UIHelper.stop_particles(m_particle_systems_reveal_progress_play, false);
    }

    private void tween_display_out_last(float duration = TWEEN_DURATION_OUT_LAST)
    {
        // max progress only contains alphas that are undone by the [reveal card] state, and position tweens that are undone by both [reveal card done] and the last state
        for (int i = 0; i < m_objects_max_progress_fade_in.Length; ++i)
        {
            TweenAlpha.Begin(m_objects_max_progress_fade_in[i], duration, 0.0f, 0.0f);
        }

        // revealed progress contains first position tweens that drop the indicators into position, then alpha fades
        for (int i = 0; i < m_objects_reveal_progress_fade_in.Length; ++i)
        {
            TweenAlpha.Begin(m_objects_reveal_progress_fade_in[i], duration, 0.0f, 0.0f);
        }

        UIHelper.stop_particles(m_particle_systems_reveal_progress_play, false);
    }

    /// <summary>
    /// The handle is kept so handle_input_recap can tell a running recap from a finished one.
    /// </summary>
    private void chest_recap_sequence()
    {
        hide_hud_top_currency_soft();
        m_recap_coroutine = StartCoroutine(chest_recap_sequence_coroutine());
    }

    private IEnumerator chest_recap_sequence_coroutine()
    {
        yield return wait_for_seconds_coroutine(m_recap_delay);

        // activate the recap title
        NGUITools.SetActive(m_recap_label, true);

        // reveal the rewards one by one
        Animation last_recap_animation = null;
        // Each slot starts m_recap_card_reveal_delay scaled seconds after the previous one.
        for (int i = 0; i < m_reward_widgets.Count; i++)
        {
            last_recap_animation = recap_card(i, false);
            yield return wait_for_seconds_coroutine(m_recap_card_reveal_delay);
        }

        // complete
        while (last_recap_animation != null &&
               last_recap_animation.isPlaying)
        {
            yield return null;
        }

        // Clearing the handle makes the next tap dismiss the screen.
        m_recap_coroutine = null;
    }

    /// <summary>
    /// Shows every slot at once; with skip set, recap_card jumps each animation to its end.
    /// </summary>
    private void skip_chest_recap_sequence()
    {
        // activate the recap title
        NGUITools.SetActive(m_recap_label, true);

        // reveal all rewards
        for (int i = 0; i < m_reward_widgets.Count; i++)
        {
            recap_card(i, true);
        }     
    }

    /// <summary>
    /// Places reward number index into slot number index and plays that slot's animation. It
    /// returns null when there is no reward or no slot, so rewards beyond the grid's child count
    /// are never shown. With skip, the animation time jumps to its length and the quantity appears
    /// at once; otherwise the label stays empty until the animation ends.
    /// </summary>
    private Animation recap_card(int index, bool skip)
    {
        if (!m_reward_widgets.is_index_valid(index))
        {
            return null;
        }

        if (index >= m_recap_grid.childCount)
        {
            return null;
        }

        // setup recap UX, fit quantity to label if possible
        Transform recap_transform = m_recap_grid.GetChild(index);
        // Reparenting moves the card widget out of the outro anchor, and it is shown again even if
        // on_card_shown_receiver hid it.
        Transform anchor = recap_transform.GetChild(0);
        UILabel quantity_label = recap_transform.GetChild(1).GetComponent<UILabel>();
        WidgetCardBase card = m_reward_widgets[index].WidgetCard;
        UIHelper.reparent(card, anchor, false);
        card.LocalRotation = MathHelper.QUATERNION_IDENTITY;
        card.LocalPosition = MathHelper.VECTOR3_ZERO;
        card.LocalScale = m_card_scale;
        NGUITools.SetActive(card, true);

        // play the recap animation, skipping if wanted
        Animation recap_animation = recap_transform.GetComponent<Animation>();
        // Looks up the state of the slot's default clip so a skip can set its time.
        AnimationState recap_animation_state = recap_animation[recap_animation.clip.name];
        recap_animation.Play();

        // Card rewards show as xN and currency rewards as +N.
        string format_string = m_reward_widgets[index].CardInventory != null ? FORMAT_CARD_QUANTITY : FORMAT_CURRENCY_QUANTITY;
        string quantity_text = string.Format(format_string, m_reward_widgets[index].AmountEarned);

        // skip out the start delay so the am't earned shows up immediately on skip
        if (skip)
        {
            recap_animation_state.time = recap_animation_state.length;
            quantity_label.text = quantity_text;
        }
        else
        {
            quantity_label.text = string.Empty; // delay showing the amount earned so recap cards screen feels like they're all spawning
            StartCoroutine(reveal_amount_earned_coroutine(quantity_label, quantity_text, recap_animation));
        }

        return recap_animation;
    }

    /// <summary>
    /// Polls each frame until the animation stops, then writes the text.
    /// </summary>
    private IEnumerator reveal_amount_earned_coroutine(UILabel label, string label_text, Animation animation)
    {
        while (animation.isPlaying)
        {
            yield return null;
        }

        label.text = label_text;
    }

    /// <summary>
    /// Both waits are scaled. If m_auto_open_delay does not exceed m_tap_here_delay, the second
    /// wait ends at once.
    /// </summary>
    private IEnumerator tap_here_coroutine()
    {
        yield return wait_for_seconds_coroutine(m_tap_here_delay);

        m_tap_here_parent.SetActive(true);

        yield return wait_for_seconds_coroutine(m_auto_open_delay - m_tap_here_delay);
        handle_input();
        m_recap_coroutine = null;
    }

    /// <summary>
    /// Only external card definitions map to a rarity category; other definitions return Default.
    /// </summary>
    private CardEffectType get_card_effect_type(CardDefinitionBase definition)
    {
        CardEffectType type = CardEffectType.Default;
        CardDefinitionExternalBase external_card = definition as CardDefinitionExternalBase;
        if (external_card != null)
        {
            switch (external_card.Rarity)
            {
                case CardRarity.Common:
                    type = CardEffectType.Common;
                break;

                case CardRarity.Rare:
                    type = CardEffectType.Rare;
                break;

                case CardRarity.Epic:
                    type = CardEffectType.Epic;
                break;

                case CardRarity.Legendary:
                    type = CardEffectType.Legendary;
                break;

                default:
                    type = CardEffectType.Default;
                break;
            }
        }

        return type;
    }

    /// <summary>
    /// The weight is quantity times the rarity multiplier. For example, 3 rare weigh 30, 50 common
    /// weigh 50 and 1 epic weighs 1000, so ascending order shows the rare, the common and then the
    /// epic. Unlisted rarities weigh 0.
    /// </summary>
    private int get_sort_weight(CardRarity rarity, int quantity)
    {
        switch (rarity)
        {
            case CardRarity.Common:
                return quantity;

            case CardRarity.Rare:
                return quantity * SORT_WEIGHT_MULTIPLIER_RARE;

            case CardRarity.Epic:
                return quantity * SORT_WEIGHT_MULTIPLIER_EPIC;

            case CardRarity.Legendary:
                return quantity * SORT_WEIGHT_MULTIPLIER_LEGENDARY;

            default:
                return 0;
        }
    }

    /// <summary>
    /// Only the first effect of the matching category plays; with no match, nothing plays.
    /// </summary>
    private void play_card_effect(CardDefinitionBase definition)
    {
        CardEffectType effect_type = get_card_effect_type(definition);
        for (int i = 0; i < m_card_effects.Length; i++)
        {
            CardEffect card_effect = m_card_effects[i];
            if (card_effect.m_type == effect_type)
            {
                card_effect.m_effect.Play();
                return;
            }
        }
    }

    /// <summary>
    /// Stops every card effect together with its child systems, so the previous card's effect is
    /// off before the next one plays.
    /// </summary>
    private void stop_card_effects()
    {
        for (int i = 0; i < m_card_effects.Length; i++)
        {
            m_card_effects[i].m_effect.Stop(true);
        }
    }

    /// <summary>
    /// on_dismiss_start returns this widget to the pool.
    /// </summary>
    private void populate_chest(ChestType chest_type)
    {
        m_widget_chest = WidgetChest.create(chest_type, m_anchor_chest);
    }

    /// <summary>
    /// Rebuilds the reward list. It resets the playback state and reads the current balances, and
    /// null data leaves the list empty. Each balance is then lowered by everything the reveal will
    /// add back, so the count-ups finish at the real balance.
    /// </summary>
    private void populate_rewards(ChestRewardData data)
    {
        m_current_reward_widget = null;
        m_current_reward_index = 0;
        m_has_current_reward_spawned = true;
        m_display_currency_soft = MonoBehaviourSingleton<PlayerResourceManager>.Instance.get_amount(PlayerResourceType.CurrencySoft);
        m_display_currency_premium = MonoBehaviourSingleton<PlayerResourceManager>.Instance.get_amount(PlayerResourceType.CurrencyPremium);

        m_reward_widgets.Clear();

        if (data == null)
        {
            return;
        }

        // if we earned soft currency, prep it for showing proper animations when we open the chest
        if (data.CurrencySoft > 0)
        {
            // For example, with a balance of 500 and 120 earned, the display starts at 380.
            WidgetChestReward widget_reward = new WidgetChestReward();
            widget_reward.Definition = MonoBehaviourSingleton<CardManagerPrefabReferences>.Instance.CurrencySoft;
            widget_reward.AmountEarned = data.CurrencySoft;
            widget_reward.AmountEarnedFromVideo = data.CurrencySoftFromVideo;
            m_display_currency_soft -= widget_reward.AmountEarned;
            widget_reward.SortWeight = SORT_WEIGHT_CURRENCY_SOFT;
            m_reward_widgets.Add(widget_reward);
        }

        // if we earned premium currency, prep it for showing proper animations when we open the chest
        if (data.CurrencyPremium > 0)
        {
            WidgetChestReward widget_reward = new WidgetChestReward();
            widget_reward.Definition = MonoBehaviourSingleton<CardManagerPrefabReferences>.Instance.CurrencyPremium;
            widget_reward.AmountEarned = data.CurrencyPremium;
            widget_reward.AmountEarnedFromVideo = data.CurrencyPremiumFromVideo;
            m_display_currency_premium -= widget_reward.AmountEarned;
            widget_reward.SortWeight = SORT_WEIGHT_CURRENCY_PREMIUM;
            m_reward_widgets.Add(widget_reward);
        }

        // for every card the chest reward list added to player's inventory, add it to the current rewards
        for (int i = 0; i < data.CardRewards.Count; ++i)
        {
            WidgetChestReward widget_reward = new WidgetChestReward();
            widget_reward.CardInventory = data.CardRewards[i].Inventory;
            widget_reward.Definition = widget_reward.CardInventory.Card.CardDefinition;
            // This can be less than Amount when part of the reward became soft currency overflow
            // instead of cards.
            widget_reward.AmountReceived = data.CardRewards[i].AmountAfter - data.CardRewards[i].AmountBefore;
            widget_reward.AmountEarned = data.CardRewards[i].Amount;
            widget_reward.AmountEarnedFromVideo = data.CardRewards[i].AmountFromVideo;
            widget_reward.SortWeight = get_sort_weight(widget_reward.CardInventory.Card.Rarity, widget_reward.AmountEarned);
            widget_reward.OverflowCurrencySoft = data.CardRewards[i].OverflowCurrencySoft;
            // Overflow is taken off too, because the flyoffs add it back.
            m_display_currency_soft -= widget_reward.OverflowCurrencySoft;
            m_reward_widgets.Add(widget_reward);
        }

        // sort the rewards by the highest value
        m_reward_widgets.Sort(delegate(WidgetChestReward x, WidgetChestReward y)
        {
            // Ascending order puts the lowest weight first, so currencies lead and the
            // highest-weight card comes last. List.Sort is not stable, so rewards with equal
            // weights can appear in any order.
            return x.SortWeight.CompareTo(y.SortWeight);
        });

        // deactivate all rewards initially, active only those we need
        for (int i = 0; i < m_recap_grid.childCount; i++)
        {
            Transform recap = m_recap_grid.GetChild(i);
            // Slots beyond the reward count are hidden.
            NGUITools.SetActive(recap, i < m_reward_widgets.Count);

            // reset all labels too
            UILabel label = recap.GetChild(1).GetComponent<UILabel>();
            // Clearing the labels lets recap_card write each quantity fresh.
            if (label != null)
            {
                label.text = string.Empty;
            }
        }

        // Asks the UIGrid to lay out only the active slots again.
        UIGrid grid = m_recap_grid.GetComponent<UIGrid>();
        if (grid != null)
        {
            grid.repositionNow = true;
        }
    }
}
