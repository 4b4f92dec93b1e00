/*
 * Displays one ranked chest slot as empty, locked, unlocking with a countdown and expedite option,
 * or open. Taps go either to the chest popup or straight to opening the chest. populate stores the
 * chest and calls refresh, which sets the displays, keeps or replaces the spawned WidgetChest
 * model, reparents it under the animation for the current state and plays an idle, ready or spawn
 * clip. While the chest is unlocking, timer_coroutine updates the countdown and expedite labels
 * each tick and calls refresh when time runs out. Status events for the held chest trigger refresh
 * again, and OnDisable drops the chest and pools the model.
 */
using UnityEngine;
using System.Collections;


public class WidgetChestSlotRanked : MonoBehaviour
{
    const string LABEL_SPEED_UP = "LABEL_SPEED_UP";
    const string LABEL_OPEN_NOW = "LABEL_OPEN_NOW";

#pragma warning disable CS0649 // Unassigned serialize fields
    [SerializeField]
    Animation m_animation_chest_locked = null;
    [SerializeField]
    Animation m_animation_chest_open = null;
    [SerializeField]
    Animation m_animation_chest_unlocking = null;
    [SerializeField]
    AnimationClip m_animation_clip_chest_idle = null;
    [SerializeField]
    AnimationClip m_animation_clip_chest_ready = null;
    [SerializeField]
    GameObject m_display_empty = null;
    [SerializeField]
    GameObject m_display_locked = null;
    [SerializeField]
    GameObject m_display_open = null;
    [SerializeField]
    GameObject m_display_tap_to_unlock = null;
    [SerializeField]
    GameObject m_display_unlocking = null;
    [SerializeField]
    Transform m_flyoff_destination = null;
    [SerializeField]
    UILabel m_label_speed_up = null;
    [SerializeField]
    UILabel m_label_timer_locked = null;
    [SerializeField]
    UILabel m_label_timer_unlocking = null;
    [SerializeField]
    UILabel[] m_label_unlock_cost = null;
    [SerializeField]
    UISprite m_sprite_video_open_now = null;
    [SerializeField]
    UISprite m_sprite_video_speed_up = null;
    [SerializeField]
    UISprite m_sprite_currency_premium = null;
#pragma warning restore CS0649

    ChestRanked m_chest;
    WidgetChest m_widget_chest;

    /// PROPERTIES ========
    public AnimationClip AnimationClipChestSpawn { get; set; }
    public ChestRanked Chest { get { return m_chest; } }

    public Transform FlyoffDestination
    {
        get
        {
            return m_flyoff_destination;
        }
    }

    /// <summary>
    /// The requester owns the input block and the delayed re-enable.
    /// </summary>
    public static void on_click(MonoBehaviour requester, ChestRanked chest)
    {
        ExternalOfferManager external_offer_manager = MonoBehaviourSingleton<ExternalOfferManager>.Instance;

        bool can_upgrade = !chest.IsExternalOfferPendingUpgrade;
        bool upgrade_video_ready = external_offer_manager.is_video_ready(ExternalOfferItemType.VideoChestUpgrade);

        // The popup opens for a locked chest, or for an upgradable chest that has no pending
        // external upgrade and has an upgrade video ready. Otherwise the chest opens at once; e.g.
        // an unlocked chest with CanUpgrade but no ready video opens directly.
        if (chest.IsLocked || (chest.CanUpgrade && can_upgrade && upgrade_video_ready))
        {
            MonoBehaviourSingleton<PopupManager>.Instance.get<PopupChestRanked>().show(chest);
        }
        else
        {
            // Input stays blocked for 5 seconds so repeated taps cannot open the chest twice.
            MonoBehaviourSingleton<ScreenManager>.Instance.toggle_input_top_screen(requester, false);
            GameHelper.wait_to_call(requester, () =>
            {
                MonoBehaviourSingleton<ScreenManager>.Instance.toggle_input_top_screen(requester, true);
            }, 5f);

            chest.open();
        }
    }

    public void on_click()
    {
        if (m_chest == null) return;

        on_click(this, m_chest);
    }

    public void populate(ChestRanked chest, bool was_pending = false)
    {
        m_chest = chest;
        refresh(was_pending);

        if (m_chest != null && m_chest.IsUnlocking)
        {
            StartCoroutine(timer_coroutine());
        }
    }

    void refresh(bool was_pending = false)
    {
        ChestManager chest_manager = MonoBehaviourSingleton<ChestManager>.Instance;
        // Null when the slot is empty, which also forces any existing model to be pooled below.
        ResourceID chest_resource_id = m_chest != null ? chest_manager.get_chest_resource_id(m_chest.ChestType) : null;

        if (m_widget_chest != null)
        {
            // The existing model is kept only while the chest's resource matches it, and it is
            // replaced when the chest type changes.
            if (chest_resource_id == null || m_widget_chest.ResourceID != chest_resource_id)
            {
                // test reset
                m_animation_chest_locked.gameObject.SetActive(false);
                m_animation_chest_locked.gameObject.SetActive(true);
                m_animation_chest_open.gameObject.SetActive(false);
                m_animation_chest_open.gameObject.SetActive(true);
                m_animation_chest_unlocking.gameObject.SetActive(false);
                m_animation_chest_unlocking.gameObject.SetActive(true);

                m_widget_chest.return_to_pool();
                m_widget_chest = null;
            }
        }

        // Each display depends only on the chest's state. Tap-to-unlock additionally needs a chest
        // that was not just spawned and is not the tutorial chest.
        NGUITools.SetActive(m_display_empty, m_chest == null);
        NGUITools.SetActive(m_display_open, m_chest != null && !m_chest.IsLocked);
        NGUITools.SetActive(m_display_unlocking, m_chest != null && m_chest.IsUnlocking);
        NGUITools.SetActive(m_display_locked, m_chest != null && m_chest.IsLocked && !m_chest.IsUnlocking);
        NGUITools.SetActive(m_display_tap_to_unlock, m_chest != null && m_chest.IsLocked && !was_pending && !m_chest.IsTutorialChest);

        if (m_chest != null && m_chest.IsLocked && !m_chest.IsUnlocking)
        {
            // The locked label shows the full unlock duration, since the countdown applies only
            // while unlocking.
            m_label_timer_locked.text = m_chest.FormattedUnlockDuration;
        }

        // With no chest or no resource, only the displays are updated and no model is placed.
        if (m_chest == null || chest_resource_id == null)
        {
            return;
        }

        Animation anim = null;

        // Unlocking takes precedence over locked, and locked over open, when choosing the host
        // animation.
        if (m_chest.IsUnlocking)
        {
            anim = m_animation_chest_unlocking;
        }
        else if (m_chest.IsLocked)
        {
            anim = m_animation_chest_locked;
        }
        else
        {
            anim = m_animation_chest_open;
        }

        if (m_widget_chest == null)
        {
            m_widget_chest = WidgetChest.create(m_chest.ChestType, anim.transform);
        }
        else
        {
            // A kept model is moved under the new state's animation instead of being recreated.
            UIHelper.reparent(m_widget_chest, anim.transform);
        }

        if (was_pending)
        {
            // A newly arrived chest keeps its model hidden and plays the spawn clip on the next
            // deferred call.
            m_widget_chest.gameObject.SetActive(false);

            GameHelper.wait_to_call(this, () =>
            {
                play_spawn_animation(anim);
            });
        }
        else if (!m_chest.IsLocked)
        {
            GameHelper.wait_to_call(this, () =>
            {
                // An unlocked chest loops the ready clip, while a locked one plays idle.
                anim.Play(m_animation_clip_chest_ready.name);
            });
        }
        else
        {
            GameHelper.wait_to_call(this, () =>
            {
                anim.Play(m_animation_clip_chest_idle.name);
            });
        }
    }

    void play_spawn_animation(Animation anim)
    {
        // The spawn clip is added under its own name so the Animation can play it. The returned
        // duration delays the tap-to-unlock hint until the clip ends, and the tutorial chest never
        // gets the hint.
        anim.AddClip(AnimationClipChestSpawn, AnimationClipChestSpawn.name);

        float clip_duration = UIHelper.play_animation(anim, AnimationClipChestSpawn);

        if (!m_chest.IsTutorialChest)
        {
            GameHelper.wait_to_call(this, () =>
            {
                NGUITools.SetActive(m_display_tap_to_unlock, true);
            }, clip_duration);
        }
    }

    IEnumerator timer_coroutine()
    {
        ChestManager chest_manager = MonoBehaviourSingleton<ChestManager>.Instance;
        // The remaining time is re-read after every tick, so speed-ups applied elsewhere shorten
        // the loop.
        double unlock_seconds_remaining = m_chest.UnlockSecondsRemaining;
        while (unlock_seconds_remaining > 0)
        {
            m_label_timer_unlocking.text = StringDefinitions.build_timer(unlock_seconds_remaining, 2);
            ChestExpediteType expedite = MonoBehaviourSingleton<ExternalOfferManager>.Instance.get_chest_expedite_type(m_chest);

            string speed_up_key;
            string unlock_cost_text;
            // Premium shows open-now with the unlock cost, video speed-up shows speed-up with the
            // timer reduction, and video open-now shows open-now with no cost. Any other type
            // falls back to the premium text.
            switch (expedite)
            {
                case ChestExpediteType.CurrencyPremium:
                    speed_up_key = LABEL_OPEN_NOW;
                    unlock_cost_text = m_chest.UnlockCost.ToString();
                    break;
                case ChestExpediteType.VideoSpeedUp:
                    speed_up_key = LABEL_SPEED_UP;
                    unlock_cost_text = chest_manager.FormattedTimerReductionSeconds;
                    break;
                case ChestExpediteType.VideoOpenNow:
                    speed_up_key = LABEL_OPEN_NOW;
                    unlock_cost_text = string.Empty;
                    break;
                default:
                    speed_up_key = LABEL_OPEN_NOW;
                    unlock_cost_text = m_chest.UnlockCost.ToString();
                    break;
            }
            m_label_speed_up.text = Localization.Get(speed_up_key);
            UIHelper.set_text(m_label_unlock_cost, unlock_cost_text);

            // For a type outside the three known ones, all three sprites are hidden.
            NGUITools.SetActive(m_sprite_currency_premium, expedite == ChestExpediteType.CurrencyPremium);
            NGUITools.SetActive(m_sprite_video_speed_up, expedite == ChestExpediteType.VideoSpeedUp);
            NGUITools.SetActive(m_sprite_video_open_now, expedite == ChestExpediteType.VideoOpenNow);

            yield return UIManager.WAIT_FOR_TIMER;
            unlock_seconds_remaining = m_chest.UnlockSecondsRemaining;
        }

        // When the timer ends, refresh moves the slot to its next state.
        refresh();
    }

    void on_chest_ranked_status_change_listener(ChestRanked chest)
    {
        // Events for other chests are ignored, and so are events that arrive while the slot is
        // inactive.
        if (chest != m_chest || !gameObject.activeInHierarchy)
        {
            return;
        }

        refresh();

        if (chest.IsUnlocking)
        {
            StartCoroutine(timer_coroutine());
        }
    }

    void Awake()
    {
        ChestRanked.on_chest_ranked_status_change_event += on_chest_ranked_status_change_listener;
    }

    void OnDestroy()
    {
        ChestRanked.on_chest_ranked_status_change_event -= on_chest_ranked_status_change_listener;
    }

    void OnDisable()
    {
        // A null chest makes status events ignored until populate assigns one again.
        m_chest = null;

        if (m_widget_chest != null)
        {
            m_widget_chest.return_to_pool();
            m_widget_chest = null;
        }
    }
}
