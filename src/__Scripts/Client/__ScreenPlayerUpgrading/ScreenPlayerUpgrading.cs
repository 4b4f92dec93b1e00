using System.Collections;
using UnityEngine;

/// A screen displayed when the player levels up.
public class ScreenPlayerUpgrading : ScreenBase
{
    [SerializeField] private Animation m_animation;
    [SerializeField] private UIButton m_button_close;
    [SerializeField] private UIGrid m_grid_stats;
    [SerializeField] private GameObject m_group_unlocked;
    [SerializeField] private GameObject m_group_mana_coin_health_bonus;
    [SerializeField] private UILabel m_label_level_up;
    [SerializeField] private UILabel m_label_mana_coin_health_bonus;
    [SerializeField] private UILabel m_label_mana_coin_health_bonus_increase;
    [SerializeField] private UILabel m_label_player_level;
    [SerializeField] private UILabel m_label_tower_health;
    [SerializeField] private UILabel m_label_tower_health_increase;
    [SerializeField] private UILabel m_label_towers_upgraded;
    [SerializeField] private UILabel m_label_unlocked;
    [SerializeField] private ParticleSystem m_particle_system_card;
    [SerializeField] private float m_tower_health_count_duration;
    [SerializeField] private TweenController m_tween_controller_health;
    [SerializeField] private TweenController m_tween_controller_mana_coin_health_bonus;
    [SerializeField] private float m_animation_unskippable_time = 0.5f;
    [SerializeField] private float m_animation_skip_time = 2.1f;
    [SerializeField] private float m_health_count_up_delay = 0.5f;

    private const string DESCRIPTION_CLANS_UNLOCKED = "DESCRIPTION_CLANS_UNLOCKED";
    private const string LABEL_QUICK_PLAY_MODE_UNLOCKED = "LABEL_QUICK_PLAY_MODE_UNLOCKED";
    private const string LABEL_CLASSIC_PLAY_MODE_UNLOCKED = "LABEL_CLASSIC_PLAY_MODE_UNLOCKED";

    private static PlayerUpgradingData s_data;
    private static float s_deferred_show_time = 0;
    private static bool s_pending;
    private bool m_is_animation_skipping;

    //
    // Properties
    //

    public static bool HasCachedData
    {
        get
        {
            return s_data != null;
        }
    }

    //
    // Static Methods
    //
    public static void cancel_show()
    {
        s_data = null;
        s_pending = false;
        ScreenBase.on_screen_show_event -= on_screen_show_listener;
    }

    public static void try_show(PlayerUpgradingData data)
    {
        s_data = data;

        if (s_pending)
        {
            return;
        }

        s_pending = true;

        if (Main.IsServerDataLoaded && !MonoBehaviourSingleton<ScreenManager>.Instance.IsTransitioning && MonoBehaviourSingleton<ScreenManager>.Instance.IsAnyMainScreenShowing)
        {
            try_deferred_show();
        }
        else
        {
            ScreenBase.on_screen_show_event += on_screen_show_listener;
        }
    }

    public static void defer_show_relative(float time_relative)
    {
        defer_show_absolute(Time.time + time_relative);
    }

    public static void defer_show_absolute(float time_absolute)
    {
        s_deferred_show_time = Mathf.Max(s_deferred_show_time, time_absolute);
    }

    private static void on_screen_show_listener(ScreenBase screen)
    {
        if (Main.IsServerDataLoaded && MonoBehaviourSingleton<ScreenManager>.Instance.IsAnyMainScreenShowing)
        {
            ScreenBase.on_screen_show_event -= on_screen_show_listener;
            try_deferred_show();
        }
    }

    // Show deferred if available.
    private static void try_deferred_show()
    {
        if (s_data == null || !s_pending)
        {
            return;
        }

        float delta_time = s_deferred_show_time - Time.time;

        if (delta_time > 0)
        {
            GameHelper.wait_to_call(MonoBehaviourSingleton<ScreenManager>.Instance, try_deferred_show, delta_time);
        }
        else if (MonoBehaviourSingleton<ScreenManager>.Instance.IsTransitioning || !MonoBehaviourSingleton<ScreenManager>.Instance.IsAnyMainScreenShowing)
        {
            ScreenBase.on_screen_show_event += on_screen_show_listener;
        }
        else
        {
            MonoBehaviourSingleton<ScreenManager>.Instance.get<ScreenPlayerUpgrading>().show();
        }
    }

    //
    // Event Listeners
    //
    public void on_background_click()
    {
        if (m_is_animation_skipping)
        {
            return;
        }

        float clip_length = m_animation.clip.length;

        foreach (AnimationState animation_state in m_animation)
        {
            if (!MathHelper.within(animation_state.time, m_animation_unskippable_time, m_animation_skip_time))
            {
                break;
            }

            m_is_animation_skipping = true;

            // Send any events found in between
            float original_time = clip_length * animation_state.normalizedTime;

            for (int i = 0; i < m_animation.clip.events.Length; i++)
            {
                AnimationEvent animation_event = m_animation.clip.events[i];

                if (animation_event.time < original_time)
                {
                    continue;
                }

                if (animation_event.time > m_animation_skip_time)
                {
                    continue;
                }

                gameObject.SendMessage(animation_event.stringParameter);
            }

            animation_state.time = m_animation_skip_time;
            break;
        }
    }

    public void on_close_button_click()
    {
        dismiss();
    }

    public void on_xp_bar_count_animation_event()
    {
    }

    public void on_xp_progress_bar_updated()
    {
        m_label_player_level.text = s_data.PlayerLevelNew.ToString();
    }

    public void on_display_health_animation_event()
    {
        StartCoroutine(display_health_coroutine(s_data));
    }

    //
    // Inherited Methods
    //
    protected override void on_show_start()
    {
        base.on_show_start();

        s_pending = false;

        int old_level = s_data.PlayerLevelOld;
        int new_level = s_data.PlayerLevelNew;

        bool has_unlocked_quick_battle_mode;
        BattleManager battle_manager = Main.BattleManager;
        string battle_mode_string;

        switch (battle_manager.GameModeVariant)
        {
            case GameModeVariant.ClassicOnly:
                has_unlocked_quick_battle_mode = true;
                battle_mode_string = string.Empty;
                break;
            case GameModeVariant.BothActive:
                has_unlocked_quick_battle_mode = true;
                battle_mode_string = LABEL_QUICK_PLAY_MODE_UNLOCKED;
                break;
            case GameModeVariant.BothActiveSwapped:
                has_unlocked_quick_battle_mode = battle_manager.has_met_secondary_battle_mode_unlock_condition_at_level(new_level);
                battle_mode_string = LABEL_CLASSIC_PLAY_MODE_UNLOCKED;
                break;
            case GameModeVariant.QuickPlayOnly:
                has_unlocked_quick_battle_mode = false;
                battle_mode_string = string.Empty;
                break;
            default:
                has_unlocked_quick_battle_mode = true;
                battle_mode_string = string.Empty;
                break;
        }

        int clans_unlock_level = ABVariables.CLANS_UNLOCK_LEVEL.Value;
        bool has_unlocked_clans = old_level < clans_unlock_level && clans_unlock_level <= new_level;
        bool has_unlocked_battle_mode = !string.IsNullOrEmpty(battle_mode_string);

        bool has_unlocked_secondary_battle_mode = battle_manager.has_met_secondary_battle_mode_unlock_condition_by_level_up(old_level, new_level);

        bool has_unlocked_quick_battle_mode_and_met_unlock_condition = has_unlocked_battle_mode &&
                                                                       has_unlocked_secondary_battle_mode;

        // Unlocked
        if (has_unlocked_clans && has_unlocked_quick_battle_mode_and_met_unlock_condition)
        {
            m_label_unlocked.text = Localization.Get(DESCRIPTION_CLANS_UNLOCKED) + "\n\n" + Localization.Get(battle_mode_string);
        }
        else if (has_unlocked_clans)
        {
            m_label_unlocked.text = Localization.Get(DESCRIPTION_CLANS_UNLOCKED);
        }
        else if (has_unlocked_quick_battle_mode_and_met_unlock_condition)
        {
            m_label_unlocked.text = Localization.Get(battle_mode_string);
        }

        // MCH
        NGUITools.SetActive(m_group_mana_coin_health_bonus, s_data.ManaCoinHealthBonusNew != s_data.ManaCoinHealthBonusOld && has_unlocked_quick_battle_mode);

        // Unlocked Block
        NGUITools.SetActive(m_group_unlocked, has_unlocked_clans || has_unlocked_quick_battle_mode_and_met_unlock_condition);
        m_grid_stats.repositionNow = true;

        m_tween_controller_health.reset();
        m_tween_controller_mana_coin_health_bonus.reset();

        m_label_level_up.text = Localization.Get("LABEL_LEVEL_UP");
        m_label_towers_upgraded.text = Localization.Get("LABEL_TOWERS_UPGRADED");
        m_label_player_level.text = old_level.ToString();
        m_is_animation_skipping = false;
        m_button_close.IsAvailable = false;

        UIHelper.reset(m_animation);
        m_animation.Play();
    }

    protected override void on_dismiss_start()
    {
        MonoBehaviourSingleton<PlayerResourceManager>.Instance.complete_level_up();
        base.on_dismiss_start();
    }

    private IEnumerator display_health_coroutine(PlayerUpgradingData data)
    {
        int delta_tower_health = data.TowerHealthNew - data.TowerHealthOld;
        m_label_tower_health.text = data.TowerHealthOld.ToString();
        m_label_tower_health_increase.text = "+" + delta_tower_health.ToString();

        int delta_mana_coin_health_bonus = data.ManaCoinHealthBonusNew - data.ManaCoinHealthBonusOld;
        m_label_mana_coin_health_bonus.text = data.ManaCoinHealthBonusOld.ToString();
        m_label_mana_coin_health_bonus_increase.text = "+" + delta_mana_coin_health_bonus.ToString();

        m_particle_system_card.Play();
        float duration = m_tween_controller_health.play() - m_tower_health_count_duration + m_health_count_up_delay;

        if (delta_mana_coin_health_bonus != 0)
        {
            m_tween_controller_mana_coin_health_bonus.play();
        }

        float time_start = Time.time;

        while (Time.time - time_start < duration && !m_is_animation_skipping)
        {
            yield return null;
        }

        float t = 0;
        float start_time = Time.time;
        float count_tower_health = data.TowerHealthOld;
        float count_mana_coin_health_bonus = data.ManaCoinHealthBonusOld;

        while (t < 1 && !m_is_animation_skipping)
        {
            t = Mathf.Clamp01((Time.time - start_time) / m_tower_health_count_duration);
            count_tower_health = Mathf.Lerp(data.TowerHealthOld, data.TowerHealthNew, t);
            count_mana_coin_health_bonus = Mathf.Lerp(data.ManaCoinHealthBonusOld, data.ManaCoinHealthBonusNew, t);
            m_label_tower_health.text = Mathf.FloorToInt(count_tower_health).ToString();
            m_label_mana_coin_health_bonus.text = Mathf.FloorToInt(count_mana_coin_health_bonus).ToString();
            yield return new WaitForFixedUpdate();
        }

        m_tween_controller_health.reset(true);
        m_tween_controller_mana_coin_health_bonus.reset(delta_mana_coin_health_bonus != 0);
        m_label_tower_health.text = data.TowerHealthNew.ToString();
        m_label_mana_coin_health_bonus.text = data.ManaCoinHealthBonusNew.ToString();
        m_button_close.IsAvailable = true;
    }
}
