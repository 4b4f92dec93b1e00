/*
 * Shows the quest chest slot as locked with a countdown, in progress with objective widgets, or
 * open, and opens the chest on tap once it is ready. OnEnable and the quest-chest change event
 * pass ChestManager's current QuestChest to populate. With no chest, populate shows the locked
 * state with a countdown; otherwise it calls refresh. refresh sets the displays and spawns a
 * WidgetChest under the animation that matches the state, pooling any previous model first.
 * OnDisable clears the chest and pools the model.
 */
using System.Collections;
using UnityEngine;


public class WidgetChestSlotQuest : MonoBehaviour
{
#pragma warning disable CS0649 // Unassigned serialize fields
    [SerializeField]
    Animation m_animation_chest_open = null;
    [SerializeField]
    Animation m_animation_chest_in_progress = null;
    [SerializeField]
    GameObject m_display_locked = null;
    [SerializeField]
    GameObject m_display_open = null;
    [SerializeField]
    GameObject m_display_progress = null;
    [SerializeField]
    Transform m_flyoff_origin = null;
    [SerializeField]
    UILabel m_label_timer = null;
    [SerializeField]
    WidgetQuestObjective[] m_widgets_quest_objective = null;
#pragma warning restore CS0649

    ChestQuest m_chest;

    UIBase m_ui_parent;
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

    WidgetChest m_widget_chest;

    /// <summary>
    /// With no chest, counts down to midnight; otherwise uses the chest's own unlock time.
    /// </summary>
    double UnlockSecondsRemaining
    {
        get
        {
            return m_chest != null ? m_chest.UnlockSecondsRemaining : Main.SecondsUntilMidnight;
        }
    }

    public void on_click()
    {
        if (m_chest != null && m_chest.IsReadyToOpen)
        {
            // Input is blocked for 5 seconds so a second tap cannot open the chest again.
            MonoBehaviourSingleton<ScreenManager>.Instance.toggle_input_top_screen(this, false);
            GameHelper.wait_to_call(this, () =>
            {
                MonoBehaviourSingleton<ScreenManager>.Instance.toggle_input_top_screen(this, true);
            }, 5f);

            m_chest.open();
        }
        else
        {
            string error = null;

            // Error precedence: a missing or locked chest gives the unavailable text; otherwise
            // the first unfinished objective is named. If every objective is finished, the tap
            // does nothing.
            if (m_chest == null || m_chest.IsLocked)
            {
                error = Localization.Format("DESCRIPTION_CHEST_QUEST_UNAVAILABLE");
            }
            else
            {
                QuestObjective remaining_objective = m_chest.Objectives.Find(x => !x.IsFinished);
                if (remaining_objective != null)
                {
                    error = Localization.Format("PHRASE_CHEST_UNLOCK_REQUIREMENT", remaining_objective.DisplayName);
                }
            }

            if (string.IsNullOrEmpty(error))
            {
                return;
            }

            UIBase.show_error_flyoff(UIParent, error, m_flyoff_origin);
        }
    }

    void populate(ChestQuest chest)
    {
        m_chest = chest;

        // refresh returns immediately on a null chest, so the locked display and the midnight
        // timer are set up here instead.
        if (m_chest == null)
        {
            NGUITools.SetActive(m_display_locked, true);
            NGUITools.SetActive(m_display_open, false);
            NGUITools.SetActive(m_display_progress, false);

            StopAllCoroutines();
            StartCoroutine(timer_coroutine());

            return;
        }

        refresh();
    }

    public void refresh()
    {
        if (m_chest == null)
        {
            return;
        }

        // The old model is pooled first so the slot never holds two chest models.
        if (m_widget_chest != null)
        {
            m_widget_chest.return_to_pool();
            m_widget_chest = null;
        }

        bool is_in_progress = m_chest.IsInProgress;

        NGUITools.SetActive(m_display_locked, m_chest.IsLocked);
        NGUITools.SetActive(m_display_progress, is_in_progress);
        // Reads activeSelf after the two calls above, so open shows only when neither locked nor
        // progress is active, and this line must stay after them.
        NGUITools.SetActive(m_display_open, !m_display_locked.activeSelf && !m_display_progress.activeSelf);

        if (is_in_progress)
        {
            for (int i = 0; i < m_widgets_quest_objective.Length; ++i)
            {
                // Objective widgets beyond the chest's objective count are given null.
                QuestObjective objective = m_chest.Objectives.is_index_valid(i) ? m_chest.Objectives[i] : null;
                m_widgets_quest_objective[i].populate(objective);
            }
        }
        else if (m_chest.IsLocked)
        {
            // A locked chest gets only the countdown and no chest model.
            StopAllCoroutines();
            StartCoroutine(timer_coroutine());
            return;
        }

        ResourceID chest_resource_id = MonoBehaviourSingleton<ChestManager>.Instance.get_chest_resource_id(m_chest.ChestType);
        if (chest_resource_id == null)
        {
            return;
        }

        Animation anim = null;

        if (is_in_progress)
        {
            anim = m_animation_chest_in_progress;
        }
        else
        {
            anim = m_animation_chest_open;
        }

        if (anim == null)
        {
            return;
        }

        // The model is parented under the chosen animation, and Play is deferred through
        // wait_to_call.
        m_widget_chest = WidgetChest.create(m_chest.ChestType, anim.transform);
        GameHelper.wait_to_call(this, () => { anim.Play(); });
    }

    IEnumerator timer_coroutine()
    {
        // Re-reads the remaining time each tick, so the countdown follows the chest's live value.
        // When a chest is present, refresh afterwards shows its new state; with a null chest
        // refresh returns at once.
        while (UnlockSecondsRemaining > 0f)
        {
            m_label_timer.text = StringDefinitions.build_timer(UnlockSecondsRemaining, 2);
            yield return UIManager.WAIT_FOR_TIMER;
        }

        refresh();
    }

    void on_quest_chest_change_listener()
    {
        if (!gameObject.activeInHierarchy)
        {
            return;
        }

        // A different chest instance goes through populate; the same chest only needs refresh.
        if (m_chest != MonoBehaviourSingleton<ChestManager>.Instance.QuestChest)
        {
            populate(MonoBehaviourSingleton<ChestManager>.Instance.QuestChest);
        }
        else
        {
            refresh();
        }
    }

    void OnEnable()
    {
        populate(MonoBehaviourSingleton<ChestManager>.Instance.QuestChest);
    }

    void OnDisable()
    {
        // Clearing the chest makes the next OnEnable populate from the current QuestChest.
        m_chest = null;

        if (m_widget_chest != null)
        {
            m_widget_chest.return_to_pool();
            m_widget_chest = null;
        }
    }

    void Awake()
    {
        // The subscription lasts from Awake to OnDestroy, and the listener ignores events while
        // the widget is inactive.
        ChestManager.on_quest_chest_change_event += on_quest_chest_change_listener;
    }

    void OnDestroy()
    {
        ChestManager.on_quest_chest_change_event -= on_quest_chest_change_listener;
    }
}
