/*
 * Shows the free-chest slot: which slot icons are filled, a countdown to the next free chest, and
 * an external-rewards badge. Tapping opens a free chest. Awake caches the renderers of the first
 * slot and subscribes to ChestManager and ExternalOfferManager events. OnEnable and both listeners
 * call refresh, which rebuilds every display from ChestManager state and restarts the countdown
 * while a free chest is still pending. The countdown calls refresh again when it ends, so the slot
 * updates itself without further events.
 */
using System.Collections;
using UnityEngine;


public class WidgetChestSlotFree : MonoBehaviour
{
    /// <summary>
    /// Per-slot pair of displays; slot i shows its available display while i is below the free
    /// chest count.
    /// </summary>
    [System.Serializable]
    class Slot
    {
#pragma warning disable CS0649 // Unassigned serialize fields
        [SerializeField]
        internal GameObject m_display_available = null;
        [SerializeField]
        internal GameObject m_display_unavailable = null;
#pragma warning restore CS0649
    }

#pragma warning disable CS0649 // Unassigned serialize fields
    [SerializeField]
    GameObject m_display_available = null;
    [SerializeField]
    GameObject m_display_unavailable = null;
    [SerializeField]
    GameObject m_display_external_rewards = null;
    [SerializeField]
    GameObject m_display_external_rewards_info = null;
    [SerializeField]
    GameObject[] m_display_external_rewards_ready = null;
    [SerializeField]
    GameObject[] m_display_external_rewards_pending = null;
    [SerializeField]
    Transform m_flyoff_origin = null;
    [SerializeField]
    UILabel m_label_timer = null;
    [SerializeField]
    Material m_material_chest = null;
    [SerializeField]
    Material m_material_chest_plus = null;
    [SerializeField]
    Material m_material_chest_shine = null;
    [SerializeField]
    Material m_material_chest_plus_shine = null;
    [SerializeField]
    Slot[] m_slots = null;
#pragma warning restore CS0649

    /// <summary>
    /// Collected once in Awake, including inactive children; refresh swaps their shared materials
    /// between the plain and plus variants.
    /// </summary>
    MeshRenderer[] m_slot_0_mesh_renderers;

    UIBase m_ui_parent;
    /// <summary>
    /// Finds the nearest UIBase ancestor on first use and caches it; error flyoffs are shown under
    /// it.
    /// </summary>
    UIBase UIParent
    {
        get
        {
            if (m_ui_parent == null)
            {
                m_ui_parent = GetComponentInParent<UIBase>();
            }
            return m_ui_parent;
        }
    }

    public void on_click()
    {
        if (MonoBehaviourSingleton<ChestManager>.Instance.NumFreeChests > 0)
        {
            // Input on the top screen is blocked and re-enabled after 5 seconds whatever the open
            // does, so further taps cannot start another open meanwhile.
            MonoBehaviourSingleton<ScreenManager>.Instance.toggle_input_top_screen(this, false);
            GameHelper.wait_to_call(this, () =>
            {
                MonoBehaviourSingleton<ScreenManager>.Instance.toggle_input_top_screen(this, true);
            }, 5f);

            MonoBehaviourSingleton<ChestManager>.Instance.FreeChests.first().open();
        }
        else
        {
            // FreeChestDuration is divided by 3600 and rounded up, e.g. 5400 gives 1.5, shown as 2
            // hours.
            int hours = Mathf.CeilToInt((float)(MonoBehaviourSingleton<ChestManager>.Instance.FreeChestDuration / (60f * 60f)));
            UIBase.show_error_flyoff(UIParent, Localization.Format("DESCRIPTION_CHEST_FREE_UNAVAILABLE", hours), m_flyoff_origin);
        }
    }

    public void on_external_rewards_info_click()
    {
        // Toggles the info panel; its tweens play only when it has just become visible.
        NGUITools.SetActive(m_display_external_rewards_info, !m_display_external_rewards_info.activeSelf);

        if (m_display_external_rewards_info.activeSelf)
        {
            UIHelper.play_tweens(m_display_external_rewards_info);
        }
    }

    void refresh()
    {
        int num_free_chests = MonoBehaviourSingleton<ChestManager>.Instance.NumFreeChests;
        bool display_available = num_free_chests > 0;

        NGUITools.SetActive(m_display_available, display_available);
        NGUITools.SetActive(m_display_unavailable, num_free_chests == 0);

        // Stopping all coroutines first keeps a single timer running when refresh is called
        // repeatedly.
        if (MonoBehaviourSingleton<ChestManager>.Instance.NextFreeChestSecondsRemaining > 0f)
        {
            StopAllCoroutines();
            StartCoroutine(timer_coroutine());
        }

        for (int i = 0; i < m_slots.Length; ++i)
        {
            // E.g. with 2 free chests and 3 slots, slots 0 and 1 show available and slot 2
            // unavailable.
            NGUITools.SetActive(m_slots[i].m_display_unavailable, i >= num_free_chests);
            NGUITools.SetActive(m_slots[i].m_display_available, i < num_free_chests);
        }

        // The badge needs the A/B flag plus either a pending chest upgrade or delta rewards; ready
        // is shown over pending when both hold.
        NGUITools.SetActive(m_display_external_rewards, ABVariables.VIDEO_AWARD_CONFIRMATION_REQUIRED.Value && (MonoBehaviourSingleton<ExternalOfferManager>.Instance.HasPendingChestUpgrade || MonoBehaviourSingleton<ChestManager>.Instance.HasDeltaRewards));
        NGUITools.SetActive(m_display_external_rewards_ready, MonoBehaviourSingleton<ChestManager>.Instance.HasDeltaRewards);
        NGUITools.SetActive(m_display_external_rewards_pending, !MonoBehaviourSingleton<ChestManager>.Instance.HasDeltaRewards && MonoBehaviourSingleton<ExternalOfferManager>.Instance.HasPendingChestUpgrade);

        // With delta rewards and at least one free chest, slot 0's plain and shine materials
        // become their plus variants; otherwise the plus variants revert. Materials matching none
        // of the four are left alone, and comparing sharedMaterial creates no instances.
        if (num_free_chests >= 1 && MonoBehaviourSingleton<ChestManager>.Instance.HasDeltaRewards)
        {
            for (int i = 0; i < m_slot_0_mesh_renderers.Length; ++i)
            {
                if (m_slot_0_mesh_renderers[i].sharedMaterial == m_material_chest)
                {
                    m_slot_0_mesh_renderers[i].sharedMaterial = m_material_chest_plus;
                }
                else if (m_slot_0_mesh_renderers[i].sharedMaterial == m_material_chest_shine)
                {
                    m_slot_0_mesh_renderers[i].sharedMaterial = m_material_chest_plus_shine;
                }
            }
        }
        else
        {
            for (int i = 0; i < m_slot_0_mesh_renderers.Length; ++i)
            {
                if (m_slot_0_mesh_renderers[i].sharedMaterial == m_material_chest_plus)
                {
                    m_slot_0_mesh_renderers[i].sharedMaterial = m_material_chest;
                }
                else if (m_slot_0_mesh_renderers[i].sharedMaterial == m_material_chest_plus_shine)
                {
                    m_slot_0_mesh_renderers[i].sharedMaterial = m_material_chest_shine;
                }
            }
        }
    }

    IEnumerator timer_coroutine()
    {
        // The loop count comes from a local copy reduced by 0.5 per tick, e.g. 10 seconds gives 20
        // ticks, while the label reads the live remaining time on each tick.
        float seconds = MonoBehaviourSingleton<ChestManager>.Instance.NextFreeChestSecondsRemaining;
        while (seconds > 0f)
        {
            // The label is written only once server data is loaded and no free chest is available.
            if (Main.IsServerDataLoaded && MonoBehaviourSingleton<ChestManager>.Instance.NumFreeChests == 0)
            {
                m_label_timer.text = StringDefinitions.build_timer(MonoBehaviourSingleton<ChestManager>.Instance.NextFreeChestSecondsRemaining, 2);
            }

            yield return UIManager.WAIT_FOR_TIMER;
            seconds -= 0.5f;
        }

        // Re-evaluates the displays and starts a new timer if another free chest is still pending.
        refresh();
    }

    void on_free_chest_change_listener()
    {
        // Events are ignored while inactive because OnEnable refreshes when the widget returns.
        if (!gameObject.activeInHierarchy)
        {
            return;
        }

        refresh();
    }

    void on_external_offers_updated_listener()
    {
        if (!gameObject.activeInHierarchy)
        {
            return;
        }

        refresh();
    }

    void OnEnable()
    {
        refresh();
    }

    void OnDestroy()
    {
        // The events are static, so unsubscribing stops them from calling into a destroyed widget.
        ChestManager.on_free_chest_change_event -= on_free_chest_change_listener;
        ExternalOfferManager.on_external_offers_updated_event -= on_external_offers_updated_listener;
    }

    void Awake()
    {
        // Requires m_slots to hold at least one entry with an available display.
        m_slot_0_mesh_renderers = m_slots[0].m_display_available.GetComponentsInChildren<MeshRenderer>(true);

        ChestManager.on_free_chest_change_event += on_free_chest_change_listener;
        ExternalOfferManager.on_external_offers_updated_event += on_external_offers_updated_listener;
    }
}
