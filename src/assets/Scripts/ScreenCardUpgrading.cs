/*
 * Drives the card upgrade reveal screen: it shows the old card, plays a spending animation sized
 * to the upgrade requirement, drains the card count bar, then counts each stat up to its upgraded
 * value. show_upgrade fills the labels and widgets and starts card_upgrade_coroutine, which runs
 * the glow, the XP flyoff and the per-stat tweens in sequence while the card animation starts
 * after a delay. The upgrade response arrives separately through a static CardInventory event that
 * is subscribed in on_show_start. The screen can only be dismissed once that response is in.
 * Skipping jumps every part of the sequence to its end state and fires the animation events it
 * would have passed.
 */
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using UnityEngine;

/// <summary>
/// At the time of writing. Most of the old logic should have been decoupled. So this was written to manage the request to
/// upgrade separately by awaiting a yield until the upgrade finished.
/// </summary>
public class ScreenCardUpgrading : ScreenBase
{
    /// <summary>
    /// Particle effect selector; Default covers definitions that are not CardDefinitionExternalBase
    /// and rarities without their own case.
    /// </summary>
    private enum CardEffectType
    {
        Default,
        Common,
        Epic,
        Rare,
        Legendary
    }

    /// <summary>
    /// One spent card widget is created per anchor, so the anchor count sets how many copies
    /// appear.
    /// </summary>
    [SerializeField]
    private UnityEngine.Transform[] m_anchors_spent_card;

    [SerializeField]
    private Animation m_animation_card;

    [SerializeField]
    private AnimationClip m_animation_clip_2_cards;

    [SerializeField]
    private AnimationClip m_animation_clip_4_cards;

    [SerializeField]
    private AnimationClip m_animation_clip_7_cards;

    /// <summary>
    /// Animation time that a skip jumps each running clip to; events up to this time are fired
    /// during the skip.
    /// </summary>
    [SerializeField]
    private float m_animation_skip_time = 1.19f;

    /// <summary>
    /// Seconds after show_upgrade before the chosen card clip starts playing.
    /// </summary>
    [SerializeField]
    private float m_card_animation_delay = 2.60f;

    [SerializeField]
    private WidgetProgressBar m_card_count_progress_bar;

    [SerializeField]
    private CardEffect[] m_card_effects;

    [SerializeField]
    private float m_card_upgrade_delay = 0.50f;

    /// <summary>
    /// Searched by rarity of the old card; the first matching entry wins.
    /// </summary>
    [SerializeField]
    private CardPlaySound[] m_card_play_sound_upgrade;

    /// <summary>
    /// Indexed in parallel with m_card_upgrade_data; entries past the end of that list are hidden.
    /// </summary>
    [SerializeField]
    private CardStatData[] m_card_stat_data;

    [SerializeField]
    private UIGrid m_grid_stats;

    [SerializeField]
    private UILabel m_label_level;

    [SerializeField]
    private UILabel m_label_name;

    [SerializeField]
    private string m_progress_bar_icon_sprite_name_max_level = "IconCardCount";

    [SerializeField]
    private string m_progress_bar_icon_sprite_name_upgrade_ready = "Arrow03";

    [SerializeField]
    private float m_progress_bar_sequence_duration = 1.50f;

    [SerializeField]
    private string m_progress_bar_sprite_name_max_level = "Fill04";

    [SerializeField]
    private string m_progress_bar_sprite_name_upgrade_ready = "Fill00";

    [SerializeField]
    private UnityEngine.Transform m_parent_card;

    [SerializeField]
    private float m_reveal_continue_delay = 0.50f;

    [SerializeField]
    private UISprite m_sprite_card_count_icon;

    [SerializeField]
    private UISprite m_sprite_card_count_progress_bar;

    [SerializeField]
    private UISprite m_sprite_stats;

    [SerializeField]
    private UITweener m_tween_reveal_continue;

    /// <summary>
    /// Read once in Awake into a cached WaitForSeconds, so changing it later has no effect on the
    /// cached wait.
    /// </summary>
    [SerializeField]
    private float m_xp_hide_delay = 0.50f;

    private CardReferenceBase m_card_new;

    private CardReferenceBase m_card_old;

    /// <summary>
    /// One entry per upgraded stat, built from the old and new card in show_upgrade.
    /// </summary>
    private List<CardUpgradeData> m_card_upgrade_data;

    /// <summary>
    /// Set when the glow finishes or is skipped; card_glow_coroutine checks it each frame to cut
    /// the glow short.
    /// </summary>
    private bool m_card_upgrade_sequence_has_glowed;

    /// <summary>
    /// Stays false until the stats finish or a skip runs; until then the back button skips instead
    /// of navigating.
    /// </summary>
    private bool m_card_upgrade_sequence_has_shown_stats;

    /// <summary>
    /// Set by the upgrade event or debug_show; gates both back navigation and the continue button.
    /// </summary>
    private bool m_card_upgrade_response_received;

    /// <summary>
    /// Non-null while waiting_for_response_coroutine runs, so repeated continue clicks start only
    /// one wait.
    /// </summary>
    private Coroutine m_coroutine_waiting_for_response;

    private UnityEngine.Color m_default_effect_color_level_label = new UnityEngine.Color();

    private WaitForSeconds m_hide_xp_wait_for_seconds;

    private string m_progress_bar_text_format;

    private WaitForSeconds m_reveal_continue_wait_for_seconds;

    /// <summary>
    /// XP shown in the flyoff; -1 until show_upgrade reads the reward.
    /// </summary>
    private int m_reward_xp = -1;

    /// <summary>
    /// Unscaled time after which the XP widget may hide; 0 means no wait is needed.
    /// </summary>
    private float m_time_xp_hide;

    private WaitUntil m_wait_until_card_upgrade_response_received;

    private WidgetCardBase m_widget_card;

    private List<WidgetCardBase> m_widget_cards_spent = new List<WidgetCardBase>();

    /// <summary>
    /// Back button is basically used as a cancel or skip now. There is only ever one screen to navigate back to,
    /// so we are overriding the flow.
    /// </summary>
    /// <returns></returns>
    public override bool navigate_backwards()
    {
        // Checks run in order: pending input blocks first, then an unfinished sequence is skipped,
        // then a missing response blocks; only after all three does the base navigation run.
        validate_disable_input_requests();

        if (m_disable_input_requests.Count > 0)
        {
            return false;
        }

        if (!m_card_upgrade_sequence_has_shown_stats)
        {
            animation_skip();

            return false;
        }
        else if (!m_card_upgrade_response_received)
        {
            return false;
        }

        return base.navigate_backwards();
    }

    #region Logic Methods

    /// <summary>
    /// With ConditionalAttribute, calls to this method are removed unless DEBUG or UNITY_EDITOR is
    /// defined.
    /// </summary>
    [Conditional("DEBUG"), Conditional("UNITY_EDITOR")]
    public void debug_show(CardInventory card_inventory)
    {
        this.show(card_inventory);
        // No server response arrives here, so the flag is set directly to let the screen be
        // dismissed.
        GameHelper.wait_to_call(this, ()=> { m_card_upgrade_response_received = true; });
    }

    public void show(CardInventory card_inventory)
    {
        this.show(UIShowSource.Untracked);
        this.show_upgrade(card_inventory);
    }

    #endregion

    #region Callbacks

    public void on_background_click()
    {
        this.navigate_backwards();
    }

    /// <summary>
    /// Before the response arrives the continue button is hidden and a wait is started; after it
    /// arrives the screen closes at once.
    /// </summary>
    public void on_continue_click()
    {
        if (!m_card_upgrade_response_received)
        {
            if (m_coroutine_waiting_for_response == null)
            {
                m_coroutine_waiting_for_response = StartCoroutine(this.waiting_for_response_coroutine());
            }
        }
        else
        {
            this.dismiss();
        }
    }

    private IEnumerator waiting_for_response_coroutine()
    {
        // Shows the waiting state until the response flag is set, then clears it and dismisses.
        this.start_waiting_for_response();
        NGUITools.SetActive(m_tween_reveal_continue, false);

        // Waiting with the request to upgrade.
        yield return m_wait_until_card_upgrade_response_received;
        this.stop_waiting_for_response(true);

        m_coroutine_waiting_for_response = null;
        this.dismiss();
    }

    public void on_play_sound_upgrade_receiver()
    {
        // If no entry matches the old card's rarity, no sound plays.
        CardPlaySound card_play_sound = m_card_play_sound_upgrade.FirstOrDefault(x => x.m_rarity == m_card_old.Rarity);
        if (card_play_sound != null)
        {
            MonoBehaviourSingleton<SoundManager>.Instance.play_sound(card_play_sound.m_play_sound_data);
        }
    }

    #endregion

    #region Base

    protected override void on_show_start()
    {
        base.on_show_start();

        // Reset on each show so a response from an earlier showing does not allow dismissal.
        m_card_upgrade_response_received = false;
        m_coroutine_waiting_for_response = null;

        // The listener removes itself when called, so each show receives at most one response.
        CardInventory.on_card_upgrade_finished_event += this.on_card_upgrade_finished_listener;

        NGUITools.SetActive(m_tween_reveal_continue, false);
    }

    protected override void on_dismiss_start()
    {
        // Undoes pause_all_widgets from card_upgrade_coroutine.
        UIManager.HUDTop.unpause_all_widgets();

        if (m_widget_card != null)
        {
            m_widget_card.return_to_pool();
        }

		for (int i = 0; i < m_widget_cards_spent.Count; i++)
		{
			m_widget_cards_spent[i].return_to_pool();
		}
		
		m_widget_cards_spent.Clear();

        // Zeroed so a later hide_xp_widget_coroutine does not wait on a stale time.
        m_time_xp_hide = 0.0f;

        base.on_dismiss_start();
    }

    protected override void Awake()
    {
        base.Awake();

        // Captured before the glow overwrites it, so the label can be restored after the glow or a
        // skip.
        m_default_effect_color_level_label = m_label_level.effectColor;
        m_hide_xp_wait_for_seconds = new WaitForSeconds(m_xp_hide_delay);
        m_reveal_continue_wait_for_seconds = new WaitForSeconds(m_reveal_continue_delay);
        // Reusable yield instructions; the WaitUntil polls the response flag each frame.
        m_wait_until_card_upgrade_response_received = new WaitUntil(() => m_card_upgrade_response_received);
    }

    #endregion

    #region Animation Methods
    /// <summary>
    /// Jumps the sequence to its end state: stops every coroutine on this screen, writes final
    /// levels and stat values, finishes the progress bar and marks both flags done. For each
    /// enabled clip still before m_animation_skip_time it sends the message named by every event
    /// between the current time and that skip time. Example: a clip at 0.4s with events at 0.2, 0.8
    /// and 1.5 sends only the 0.8 event before moving to 1.19.
    /// </summary>
    private void animation_skip()
    {
        this.StopAllCoroutines();
        m_label_level.text = this.build_card_level(m_card_new);

        for (int i = 0; i < m_card_stat_data.Length; i++)
        {
            if (m_card_upgrade_data.is_index_valid(i))
            {
                this.set_labels(i);
                m_card_stat_data[i].m_tween_controller.reset(true);
                // The upgraded value is written directly, replacing the count-up that
                // display_stat_coroutine would have done.
                m_card_stat_data[i].m_label_amount.text = m_card_upgrade_data[i].AmountUpgraded.ToString();
            }
        }

        WidgetPlayerResource widget_xp = UIManager.HUDTop.get_widget(PlayerResourceType.XP);
        if (widget_xp != null)
        {
            // StopAllCoroutines above also stopped any earlier hide coroutine, so it is restarted
            // here.
            StartCoroutine(this.hide_xp_widget_coroutine());
        }

        m_card_count_progress_bar.skip_progress();
        m_card_upgrade_sequence_has_glowed = true;
        m_card_upgrade_sequence_has_shown_stats   = true;

        foreach (AnimationState anim_state in m_animation_card)
        {
			// Disabled clips and clips already past the skip point are left alone, so their events
			// are not sent twice.
			if (!anim_state.enabled) continue;
			if (anim_state.time >= m_animation_skip_time) continue;
			
            float anim_duration = anim_state.length;
            // Current playback position in seconds; events before it have already fired.
            float anim_time_previous = anim_duration * anim_state.normalizedTime;
			for (int i = 0; i < anim_state.clip.events.Length; i++)
			{
				AnimationEvent anim_event = anim_state.clip.events[i];
				
                // Skip previously ran animation events.
				if (anim_event.time < anim_time_previous) continue;

                // Skip future animation events.
                if (anim_event.time > m_animation_skip_time) continue;
				
				this.gameObject.SendMessage(anim_event.stringParameter);
			}

            anim_state.time = m_animation_skip_time;
        }

        this.show_continue_button();
    }

    private void show_continue_button()
    {
        NGUITools.SetActive(m_tween_reveal_continue, true);
        UIHelper.play_tween(m_tween_reveal_continue);
    }

    /// <summary>
    /// Main reveal sequence, run once per show_upgrade.
    /// </summary>
    private IEnumerator card_upgrade_coroutine()
    {
        // Input stays disabled for at least m_card_upgrade_delay seconds and for as long as the
        // HUD is still dismissing; with 0.5 it lasts half a second when no dismiss is pending.
        this.disable_input(this);
        float wait_end = Time.unscaledTime + m_card_upgrade_delay;
        while (Time.unscaledTime < wait_end || UIManager.HUDTop.DismissInProgress)
        {
            yield return null;
        }

        UIManager.HUDTop.show(PlayerResourceType.Invalid, UIShowSource.Untracked);
        UIManager.HUDTop.pause_all_widgets();

        this.enable_input(this);
        // The glow must finish before the XP flyoff and the level change.
        yield return this.card_glow_coroutine();

        UIManager.HUDTop.show_isolated_widget(PlayerResourceType.XP);

        float flyoff_duration = MonoBehaviourSingleton<FlyoffManager>.Instance.show_resource_flyoffs<FlyoffPopupXP00>(
            m_reward_xp,
            0.0f,
            m_widget_card.Transform);

        // Hide time is the flyoff length plus m_xp_hide_delay; with a 1.0s flyoff and 0.5 delay
        // the widget hides no sooner than 1.5s from now.
        m_time_xp_hide = Time.unscaledTime + flyoff_duration + m_xp_hide_delay;
        WidgetPlayerResource widget_xp = UIManager.HUDTop.get_widget(PlayerResourceType.XP);
        if (widget_xp != null)
        {
            StartCoroutine(this.hide_xp_widget_coroutine());
        }

        m_label_level.effectColor = m_default_effect_color_level_label;
        m_label_level.text = this.build_card_level(m_card_new);

        this.play_card_effect(m_card_new.CardDefinition);

        for (int i = 0; i < m_card_stat_data.Length; i++)
        {
            if (m_card_upgrade_data.is_index_valid(i))
            {
                this.set_labels(i);
                // Stats are counted up one at a time; each waits for the previous one to finish.
                yield return this.StartCoroutine(this.display_stat_coroutine(m_card_stat_data[i], m_card_upgrade_data[i]));
            }   
        }

        yield return m_reveal_continue_wait_for_seconds;

        this.show_continue_button();
        // Set only after the continue button shows, so until then the back button still skips.
        m_card_upgrade_sequence_has_shown_stats = true;
    }

    /// <summary>
    /// Over m_progress_bar_sequence_duration the level label's effect color goes from black to
    /// white while the bar drains from full to 0. Example: with 1.5s, after 0.75s t is 0.5 and the
    /// color is mid grey.
    /// </summary>
    private IEnumerator card_glow_coroutine()
    {
        float t = 0.0f;
        float progress_bar_time_start = Time.time;
        m_card_count_progress_bar.set_value(0, null, this.on_card_count_finished);

        while (t < 1.0f)
        {
            // Uses scaled Time.time, unlike the unscaled waits in card_upgrade_coroutine.
            t = Mathf.Min(1.0f, (Time.time - progress_bar_time_start) / m_progress_bar_sequence_duration);
            m_label_level.effectColor = new UnityEngine.Color(t, t, t);
            yield return null;

            // If the flag is set from outside during the glow, the final bar state is applied at
            // once and the glow stops.
            if (m_card_upgrade_sequence_has_glowed)
            {
                on_card_count_finished();
                yield break;
            }
        }

        m_card_upgrade_sequence_has_glowed = true;
    }

    /// <summary>
    /// Hides the XP widget only after three conditions: the hide time has passed, the widget has
    /// stopped updating its display, and a fixed delay has elapsed.
    /// </summary>
    private IEnumerator hide_xp_widget_coroutine()
    {
        WidgetPlayerResource widget_xp = UIManager.HUDTop.get_widget(PlayerResourceType.XP);
        if (widget_xp == null)
        {
            yield break;
        }

        if (Time.unscaledTime < m_time_xp_hide)
        {
            yield return new WaitForSeconds(m_time_xp_hide - Time.unscaledTime);
        }

        while (widget_xp.IsDisplayUpdating)
        {
            yield return null;
        }

        yield return m_hide_xp_wait_for_seconds;

        UIManager.HUDTop.show_isolated_widget(PlayerResourceType.Invalid);
    }

    /// <summary>
    /// Switches the bar to the max level sprites when the new card is at max, then sets the bar to
    /// 0 out of the new card's next requirement.
    /// </summary>
    private void on_card_count_finished()
    {
        m_label_level.effectColor = m_default_effect_color_level_label;

        if (m_card_new.IsMaxLevel)
        {
            m_sprite_card_count_progress_bar.spriteName = m_progress_bar_sprite_name_max_level;
            m_sprite_card_count_icon.spriteName = m_progress_bar_icon_sprite_name_max_level;
        }

        int upgrade_requirement = m_card_new.get_upgrade_requirement();
        m_progress_bar_text_format = "{0}/" + upgrade_requirement.ToString();
        m_card_count_progress_bar.populate(0, upgrade_requirement, m_progress_bar_text_format);
    }

    /// <summary>
    /// Callback for when the response for card upgrading should be received.
    /// </summary>
    private void on_card_upgrade_finished_listener(CardInventory card_inventory, bool success)
    {
        // Unsubscribing first keeps later upgrade events from reaching this screen after its
        // response.
        CardInventory.on_card_upgrade_finished_event -= this.on_card_upgrade_finished_listener;
        m_card_upgrade_response_received = true;
        if (!success)
        {
            // A failed upgrade still sets the flag, so the player can dismiss after seeing the
            // error.
            UIBase.show_error_flyoff(this, Localization.Get("DESCRIPTION_ERROR_OCCURRED_TRY_AGAIN"));
        }
    }

    /// <summary>
    /// Counts the label from Amount to AmountUpgraded one unit per tween step. Controller index 0
    /// and 1 play for the first step, index 1 repeats for each later step, and any indices from 2
    /// onward play once at the end. Example: Amount 10, AmountUpgraded 13 gives three steps showing
    /// 11, 12, 13.
    /// </summary>
    private IEnumerator display_stat_coroutine(CardStatData stat, CardUpgradeData upgrade_data)
    {
        int amount = upgrade_data.Amount;
        int amount_new = upgrade_data.AmountUpgraded;
        int delta = amount_new - amount;
        float duration = 0.0f;
        int num_tweens = Mathf.Abs(delta);
        stat.m_tween_controller.reset(false);

        for (int i = 0; i < num_tweens; i++)
        {
            if (i == 0)
            {
                duration = stat.m_tween_controller.play(0, 1);
            }
            else
            {
                duration = stat.m_tween_controller.play_index(1);
            }

            yield return new WaitForSeconds(duration);
            // delta / num_tweens is the sign of delta, so each step adds 1 or subtracts 1; a delta
            // of 0 skips the loop.
            stat.m_label_amount.text = (amount + (1 + i) * (delta / num_tweens)).ToString();
        }

        int index = 2;
        while (stat.m_tween_controller.is_index_valid(index))
        {
            duration = stat.m_tween_controller.play_index(index++);
            yield return new WaitForSeconds(duration);
        }
    }

    /// <summary>
    /// Maps the definition's rarity to an effect type; non-external definitions fall back to
    /// Default.
    /// </summary>
    private CardEffectType get_card_effect_type(CardDefinitionBase definition)
    {
        CardEffectType type = CardEffectType.Default;
        CardDefinitionExternalBase definition_new = definition as CardDefinitionExternalBase;
        if (definition_new != null)
        {
            switch (definition_new.Rarity)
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
    /// Only the first effect of the matching type plays; if none matches, nothing plays.
    /// </summary>
    private void play_card_effect(CardDefinitionBase definition)
    {
        CardEffectType type = this.get_card_effect_type(definition);
        for (int i = 0; i < m_card_effects.Length; i++)
        {
            CardEffect effect = m_card_effects[i];
            if (effect.m_type == type)
            {
                effect.m_effect.gameObject.SetActive(true);
                effect.m_effect.Play();
                return;
            }
        }
    }

    private void set_labels(int index)
    {
        if (!m_card_upgrade_data.is_index_valid(index))
        {
            return;
        }

        CardStatData stat = m_card_stat_data[index];
        CardUpgradeData upgrade_data = m_card_upgrade_data[index];

        int amount = upgrade_data.Amount;
        int amount_new = upgrade_data.AmountUpgraded;
        int amount_increase = amount_new - amount;

        stat.m_label_amount.text = amount.ToString();
        // Format shows a sign on non-zero values: 3 becomes "+3", -2 stays "-2", 0 shows "0".
        stat.m_label_amount_increase.text = amount_increase.ToString("+#;-#;0");
        stat.m_label_name.text = upgrade_data.AttributeName;

        MonoBehaviourSingleton<CardHelper>.Instance.set_sprite_name(upgrade_data.StatType, stat.m_sprite);
        stat.m_tween_controller.reset(true);
    }

    /// <summary>
    /// Sets up one showing: labels, bar, widgets and stat rows, then starts the reveal coroutine
    /// and schedules the card clip.
    /// </summary>
    private void show_upgrade(CardInventory card_inventory)
    {
        this.enable_input(this);

        NGUITools.SetActive(m_tween_reveal_continue, false);

        m_sprite_card_count_progress_bar.spriteName = m_progress_bar_sprite_name_upgrade_ready;
        m_sprite_card_count_icon.spriteName = m_progress_bar_icon_sprite_name_upgrade_ready;

        m_card_new = card_inventory.UpgradedCard;
        m_card_old = card_inventory.Card;
        int upgrade_requirement = card_inventory.UpgradeRequirement;
        m_reward_xp = card_inventory.Reward.Amount;

        m_progress_bar_text_format = "{0}/" + upgrade_requirement.ToString();
        m_label_name.text = m_card_old.DisplayName;
        m_label_level.text = this.build_card_level(m_card_old);
        // The bar starts full, requirement out of requirement, and the glow drains it.
        m_card_count_progress_bar.populate(upgrade_requirement, upgrade_requirement, m_progress_bar_text_format);

        m_widget_card = WidgetCardExternalBase.create(m_card_old, m_parent_card, false, false);

        m_card_upgrade_data = CardUpgradeData.create(m_card_old, m_card_new);

        if (m_widget_cards_spent.Count > 0)
        {
            for (int i = 0; i < m_widget_cards_spent.Count; ++i)
            {
                m_widget_cards_spent[i].return_to_pool();
            }
        }

        for (int i = 0; i < m_anchors_spent_card.Length; i++)
        {
            WidgetCardBase card_spent = WidgetCardExternalBase.create(m_card_old, m_anchors_spent_card[i], false, false);
            m_widget_cards_spent.Add(card_spent);
        }

        // Requirement picks the clip: 1 or 2 uses the 2-card clip, 3 or 4 the 4-card clip,
        // anything larger the 7-card clip.
        AnimationClip clip = null;
        if (upgrade_requirement <= 2)
        {
            clip = m_animation_clip_2_cards;
        }
        else if (upgrade_requirement <= 4)
        {
            clip = m_animation_clip_4_cards;
        }
        else
        {
            clip = m_animation_clip_7_cards;
        }

        for (int i = 0; i < m_card_stat_data.Length; i++)
        {
            NGUITools.reset_tweens(m_card_stat_data[i].m_tween_controller.GetComponentsInChildren<UITweener>());
            // Rows with no matching upgrade data are hidden, so the grid only lays out the stats
            // that changed.
            m_card_stat_data[i].m_tween_controller.gameObject.SetActive(m_card_upgrade_data.is_index_valid(i));
        }

        // Updating the layout of the stats list to center based on number of stats that exist.
        m_grid_stats.Reposition();
        m_sprite_stats.UpdateAnchors();

        // Effects from the previous showing are turned off before the new one plays.
        this.stop_card_effects();

        m_card_upgrade_sequence_has_glowed      = false;
        m_card_upgrade_sequence_has_shown_stats = false;

        StartCoroutine(this.card_upgrade_coroutine());
        // Card clip starts after m_card_animation_delay, running alongside card_upgrade_coroutine.
        GameHelper.wait_to_call(this, () => m_animation_card.Play(clip.name), m_card_animation_delay);
    }

    #endregion

    private string build_card_level(CardReferenceBase card)
    {
        return StringDefinitions.build_card_level(card, Localization.Get("LABEL_MAX"));
    }

    private void stop_card_effects()
    {
        for (int i = 0; i < m_card_effects.Length; i++)
        {
            m_card_effects[i].m_effect.gameObject.SetActive(false);
        }
    }

    [System.Serializable]
    private class CardEffect
    {
        public CardEffectType m_type;
        public ParticleSystem m_effect;
    }

    [System.Serializable]
    private class CardPlaySound
    {
        public PlaySoundData[] m_play_sound_data;
        public CardRarity m_rarity = CardRarity.Invalid;
    }

    [System.Serializable]
    private class CardStatData
    {
        /// <summary>
        /// Label for the amount from upgrading (this value is incremented to the one being replaced).
        /// </summary>
        public UILabel m_label_amount;

        /// <summary>
        /// Label for the increase.
        /// </summary>
        public UILabel m_label_amount_increase;

        /// <summary>
        /// Label for stat name.
        /// </summary>
        public UILabel m_label_name;

        /// <summary>
        /// Sprite for visual cue over stat type.
        /// </summary>
        public UISprite m_sprite;

        /// <summary>
        /// Tween sequence per stat: 0 intro, 1 per count step, 2 onward played once after the count
        /// finishes.
        /// </summary>
        public TweenController m_tween_controller;
    }
}
