/*
 * Runs four corner slots, and each slot holds at most one active toast, a queue of waiting toasts,
 * and a cooldown time. Requests go through request_toast, where can_show_toast checks priority,
 * cooldown, popups, tutorials and relevance. A blocked toast is queued, and a higher-priority one
 * dismisses the current toast and waits its turn. When a dismiss finishes, the dismiss listener
 * empties the slot, restarts its cooldown and schedules dequeue_toast. Shown popups push toasts
 * marked DismissByPopup back into the queue. Manager events trigger requests only while this UI
 * IsShowing.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Collections;

public class Toaster : UIBase
{
    /// <summary>
    /// The queue holds toasts waiting for this side. m_cooldown is the Main.CurrentTime value
    /// before which a toast without IgnoreCooldown is refused.
    /// </summary>
    private class ToastSlot
    {
        public List<ToastBase> m_toast_queue = new List<ToastBase>(3);
        public ToastBase m_toast_active;
        public double m_cooldown;
    }

    private const string SAVE_KEY_DEBUG_TOAST = "Toaster::DebugToast";
    /// <summary>
    /// A single cached 2-second wait, shared by every poll.
    /// </summary>
    private static readonly WaitForSeconds WAIT_FOR_POLL = new WaitForSeconds(2.0f);
    public enum Side { Invalid = -1, TopLeft, TopRight, BottomLeft, BottomRight, }
    /// <summary>
    /// Per-side counts that ToastBase.editor_validate uses to limit sort order and turn it into a
    /// priority.
    /// </summary>
    public static readonly Dictionary<Side, int> NUM_TOASTS = new Dictionary<Side, int>(default(EnumEqualityComparer<Side>))
    {
        { Side.BottomLeft, 1 },
        { Side.BottomRight, 3 },
        { Side.TopLeft, 1 },
        { Side.TopRight, 2 },
    };

    [SerializeField] private ToastMessage m_toast_message;
    [SerializeField] private TweenAlpha m_tween_alpha_background;
    [SerializeField] private UISprite m_faded_background;

    /// <summary>
    /// Keyed by each toast's exact runtime type, so get&lt;T&gt; only finds a toast whose concrete
    /// class is T.
    /// </summary>
    private Dictionary<Type, ToastBase> m_toasts;
    /// <summary>
    /// Reference count for the faded background. It is shown while the count is above zero.
    /// </summary>
    private int m_faded_background_requests;
    private Dictionary<Side, ToastSlot> m_toast_slots;


    public Toaster()
    {
        m_toasts = new Dictionary<Type, ToastBase>();
        // Every side except Invalid gets a slot, so slot lookups fail only for Invalid.
        m_toast_slots = new Dictionary<Side, ToastSlot>(default(EnumEqualityComparer<Side>))
        {
            { Side.BottomLeft, new ToastSlot() },
            { Side.BottomRight, new ToastSlot() },
            { Side.TopLeft, new ToastSlot() },
            { Side.TopRight, new ToastSlot() },
        };
    }

    public bool IsDebugToastEnabled
    {
        get
        {
            // Read and written through SaveSystem on every access. It gates the debug
            // network-status messages.
            return SaveSystem.get_bool(SAVE_KEY_DEBUG_TOAST);
        }
        set
        {
            SaveSystem.set_bool(SAVE_KEY_DEBUG_TOAST, value);
        }
    }

    public ToastMessage ToastMessage
    {
        get { return m_toast_message; }
    }

    /// <summary>
    /// True only when the toast occupies its slot, is not tweening and is still relevant, so a
    /// toast that is sliding in or out counts as inactive.
    /// </summary>
    public bool is_active<T>() where T : ToastBase
    {
        T toast = get<T>();
        if (toast == null || toast.Side == Side.Invalid)
        {
            return false;
        }

        ToastSlot toast_slot = m_toast_slots[toast.Side];
        return toast == toast_slot.m_toast_active
                && !toast.IsTweening
                && toast.is_relevant();
    }

    public T get<T>() where T : ToastBase
    {
        ToastBase toast = null;
        m_toasts.TryGetValue(typeof(T), out toast);
        return toast as T;
    }

    /// <summary>
    /// Only the 0 to 1 transition starts the fade-in. After two on calls and one off call, the
    /// background stays up.
    /// </summary>
    public void faded_background_on()
    {
        ++m_faded_background_requests;
        if (m_faded_background_requests == 1)
        {
            NGUITools.SetActive(m_faded_background, true);
            m_tween_alpha_background.ResetToBeginning();
            m_tween_alpha_background.PlayForward();
        }
    }

    public void faded_background_off()
    {
        // Extra off calls at zero are ignored, so the count cannot go negative.
        if (m_faded_background_requests == 0)
        {
            return;
        }

        --m_faded_background_requests;
        if (m_faded_background_requests == 0)
        {
            m_tween_alpha_background.PlayReverse();
            // The sprite is deactivated only after the reverse tween's duration has passed.
            GameHelper.wait_to_call(this, () => NGUITools.SetActive(m_faded_background, false), m_tween_alpha_background.duration);
        }
    }

    protected override void on_show_start()
    {
        base.on_show_start();

        StartCoroutine(request_toast_coroutine());
        // The plain offer wall toast is requested only when the gems-ready toast was not shown
        // right away. A false result also covers the case where that toast was queued instead.
        if (!request_toast<ToastOfferWallGemsReady>())
        {
            request_toast<ToastOfferWall>();
        }
    }

    protected sealed override bool verify_tombstone_request(MonoBehaviour requester)
    {
        // Only UIManager is accepted as the requester.
        return requester is UIManager;
    }

    protected override void add_listeners()
    {
        base.add_listeners();

        AchievementGroup.on_achievement_tier_complete_event += on_achievement_complete_listener;
        DonationManager.on_clan_claim_donations_event += on_clan_claim_donations_listener;
        ExternalOfferManager.on_external_offers_updated_event += on_external_offers_updated_listener;
        FriendlyBattleManager.on_battles_updated_event += on_battles_updated_listener;
        PopupBase.on_popup_show_event += on_popup_show_listener;
        PopupBase.on_popup_dismiss_event += on_popup_dismiss_listener;
        ProductManager.on_products_updated_event += on_products_updated_listener;
        ScreenBase.on_screen_show_event += on_screen_show_listener;
        ToastBase.on_dismiss_tweens_finished_event += on_dismiss_tweens_finished_listener;

        // Debug
        if (Debug.isDebugBuild)
        {
            // Network-status toasts are wired only in debug builds. remove_listeners mirrors this
            // same check.
            NetworkStateManager.OnConnectedEvent += on_network_connected_listener;
        }
    }

    protected override void remove_listeners()
    {
        base.remove_listeners();

        AchievementGroup.on_achievement_tier_complete_event -= on_achievement_complete_listener;
        DonationManager.on_clan_claim_donations_event -= on_clan_claim_donations_listener;
        ExternalOfferManager.on_external_offers_updated_event -= on_external_offers_updated_listener;
        FriendlyBattleManager.on_battles_updated_event -= on_battles_updated_listener;
        PopupBase.on_popup_show_event -= on_popup_show_listener;
        PopupBase.on_popup_dismiss_event -= on_popup_dismiss_listener;
        ProductManager.on_products_updated_event -= on_products_updated_listener;
        ScreenBase.on_screen_show_event -= on_screen_show_listener;
        ToastBase.on_dismiss_tweens_finished_event -= on_dismiss_tweens_finished_listener;

        // Debug
        if (Debug.isDebugBuild)
        {
            NetworkStateManager.OnConnectedEvent -= on_network_connected_listener;
        }
    }

    /// <summary>
    /// The queue is chosen by the toast's own Side, so the toast must have a side other than
    /// Invalid.
    /// </summary>
    private void enqueue_toast(ToastBase toast)
    {
        List<ToastBase> toast_queue = m_toast_slots[toast.Side].m_toast_queue;
        toast_queue.add_unique(toast);
    }

    private bool dequeue_toast(Side side)
    {
        List<ToastBase> toast_queue = m_toast_slots[side].m_toast_queue;
        // Irrelevant toasts are pruned before choosing. An empty queue reports false without
        // touching the slot.
        toast_queue.RemoveAll(x => !x.is_relevant());

        if (toast_queue.Count == 0)
        {
            return false;
        }

        // The queue is sorted with the highest priority first, and the popped entry goes back
        // through request_toast, which can queue it again.
        toast_queue.Sort((x, y) => y.Priority.CompareTo(x.Priority));
        return request_toast(toast_queue.pop());
    }

    /// <summary>
    /// The checks run in order: null or invalid side, then active-toast priority, then cooldown,
    /// then popups or tutorials, then the toast's own is_relevant.
    /// </summary>
    private bool can_show_toast(ToastBase toast)
    {
        if (toast == null || toast.Side == Side.Invalid)
        {
            return false;
        }

        ToastSlot toast_slot = m_toast_slots[toast.Side];
        ToastBase toast_active = toast_slot.m_toast_active;

        // Make sure it's valid against the active toast's priority.
        if (toast_active != null && toast_active.Priority >= toast.Priority)
        {
            return false;
        }

        // Cooldown.
        double cooldown = toast_slot.m_cooldown;
        if (!toast.IgnoreCooldown && Main.CurrentTime < cooldown)
        {
            return false;
        }

        // The && binds tighter than the ||, so an active tutorial blocks even toasts set to
        // IgnorePopups.
        if (!toast.IgnorePopups && MonoBehaviourSingleton<PopupManager>.Instance.is_any_active()
            || MonoBehaviourSingleton<TutorialManager>.Instance.is_any_active())
        {
            return false;
        }

        return toast.is_relevant();
    }

    private bool request_toast<T>() where T : ToastBase
    {
        return request_toast(get<T>());
    }

    /// <summary>
    /// The slot lookup happens before can_show_toast's null and side checks, so the toast must be
    /// non-null and have a valid side. A toast that is already active counts as shown.
    /// </summary>
    private bool request_toast(ToastBase toast)
    {
        ToastSlot toast_slot = m_toast_slots[toast.Side];
        ToastBase toast_active = toast_slot.m_toast_active;

        if (toast == toast_active)
        {
            return true;
        }

        // Validation.
        if (!can_show_toast(toast))
        {
            // A refused toast waits in its side's queue until a later dequeue_toast retries it.
            enqueue_toast(toast);
            return false;
        }

        List<ToastBase> toast_queue = toast_slot.m_toast_queue;
        if (toast_active != null)
        {
            // Since can_show_toast passed, any active toast here has lower priority. The newcomer
            // is queued while the current toast slides out, and the dismiss listener then dequeues
            // it, unless the restarted cooldown blocks it and it is queued again.
            if (toast_active.Priority < toast.Priority || !toast_active.is_relevant())
            {
                enqueue_toast(toast);

                // Close the current toast to make room for this current request.
                toast_active.dismiss();
                return false;
            }
        }

        // We must not be showing the toast if it's still in the queue.
        if (toast_queue.Contains(toast))
        {
            // A toast still in the queue is not shown directly. The queue, sorted by priority,
            // decides which toast fills the slot.
            return dequeue_toast(toast.Side);
        }

        // Show the toast, implies that there currently is no active toast.
        toast_slot.m_toast_active = toast;
        toast_slot.m_toast_active.show();
        // Showing restarts the slot's cooldown, and the dismiss listener restarts it again when
        // the toast leaves.
        toast_slot.m_cooldown = Main.CurrentTime + ABVariables.TOAST_GLOBAL_COOLDOWN.Value;
        return true;
    }

    /// <summary>
    /// Toasts marked DismissByPopup are queued before they are dismissed, so they can return once
    /// the popup closes.
    /// </summary>
    private void on_popup_show()
    {
        foreach (var kvp in m_toast_slots)
        {
            if (kvp.Value.m_toast_active != null && kvp.Value.m_toast_active.DismissByPopup)
            {
                enqueue_toast(kvp.Value.m_toast_active);
                kvp.Value.m_toast_active.dismiss();
            }
        }
    }

    private void on_popup_dismiss()
    {
        if (!IsShowing)
        {
            return;
        }

        foreach (var kvp in m_toast_slots)
        {
            if (kvp.Value.m_toast_active == null)
            {
                // Each empty slot schedules its own dequeue through wait_to_call with zero delay.
                // The foreach variable gives every lambda its own kvp.Key.
                GameHelper.wait_to_call(this, () => dequeue_toast(kvp.Key), 0f);
            }
        }
    }

    private IEnumerator request_toast_coroutine()
    {
        yield return WAIT_FOR_POLL;

        ToastBase[] toast_top_left = new ToastBase[0];
        ToastBase[] toast_top_right = new ToastBase[0];
        ToastBase[] toast_bottom_left = new ToastBase[0];
        ToastBase[] toast_bottom_right = new ToastBase[0];

        Array.Sort(toast_top_left, (x, y) => y.Priority.CompareTo(x.Priority));
        Array.Sort(toast_top_right, (x, y) => y.Priority.CompareTo(x.Priority));

        int length_top_left = toast_top_left.Length;
        int length_top_right = toast_top_right.Length;
        int length_bottom_left = toast_bottom_left.Length;
        int length_bottom_right = toast_bottom_right.Length;

        while (true)
        {
            yield return WAIT_FOR_POLL;

            // Check Top Left.
            for (int i = 0; i < length_top_left; ++i)
            {
                if (request_toast(toast_top_left[i]))
                {
                    yield return WAIT_FOR_POLL;
                    break;
                }
            }

            // Check Top Right.
            for (int i = 0; i < length_top_right; ++i)
            {
                if (request_toast(toast_top_right[i]))
                {
                    yield return WAIT_FOR_POLL;
                    break;
                }
            }

            // Check Bottom Left.
            for (int i = 0; i < length_bottom_left; ++i)
            {
                if (request_toast(toast_bottom_left[i]))
                {
                    yield return WAIT_FOR_POLL;
                    break;
                }
            }

            // Check Bottom Right.
            for (int i = 0; i < length_bottom_right; ++i)
            {
                if (request_toast(toast_bottom_right[i]))
                {
                    yield return WAIT_FOR_POLL;
                    break;
                }
            }
        }
    }

    private void on_achievement_complete_listener(AchievementGroup achievement_group, int tier)
    {
    }

    private void on_clan_claim_donations_listener(List<CardReceived> claimed_cards)
    {
        if (IsShowing)
        {
            request_toast<ToastClanCardReceived>();
        }
    }

    private void on_external_offers_updated_listener()
    {
        if (IsShowing)
        {
            request_toast<ToastOfferWall>();
        }
    }

    private void on_battles_updated_listener()
    {
        // A toast is requested only while the manager is still waiting for a battle, which matches
        // ToastFriendlyBattle.is_relevant.
        if (IsShowing && MonoBehaviourSingleton<FriendlyBattleManager>.Instance.IsWaitingForBattle)
        {
            request_toast<ToastFriendlyBattle>();
        }
    }

    private void on_network_connected_listener(bool is_connected)
    {
        if (IsShowing && IsDebugToastEnabled)
        {
            // These messages go straight to the message toast and bypass the slot checks.
            m_toast_message.request(is_connected ? "Connected to Internet"
                                                 : "Lost Internet Connection");
        }
    }

    /// <summary>
    /// A finished dismiss frees the slot that held that toast and restarts its cooldown. Every
    /// empty slot, not just this one, then gets a deferred dequeue.
    /// </summary>
    private void on_dismiss_tweens_finished_listener(ToastBase toast)
    {
        if (!IsShowing)
        {
            return;
        }

        // Check if it's one of the active toasts.
        foreach (var kvp in m_toast_slots)
        {
            if (toast == kvp.Value.m_toast_active)
            {
                kvp.Value.m_toast_active = null;
                kvp.Value.m_cooldown = Main.CurrentTime + ABVariables.TOAST_GLOBAL_COOLDOWN.Value;
            }

            // Check if there's other toast that we can show.
            if (kvp.Value.m_toast_active == null)
            {
                GameHelper.wait_to_call(this, () => dequeue_toast(kvp.Key), 0f);
            }
        }

        // After any dismiss, the offer wall toast is offered again, and it is queued if it cannot
        // show.
        request_toast<ToastOfferWall>();
    }

    private void on_popup_show_listener(PopupBase popup)
    {
        if (IsShowing)
        {
            on_popup_show();
        }
    }

    private void on_popup_dismiss_listener(PopupBase popup)
    {
        if (IsShowing)
        {
            on_popup_dismiss();
        }
    }

    private void on_products_updated_listener()
    {
        if (IsShowing)
        {
            request_toast<ToastOfferWall>();
        }
    }

    private void on_screen_show_listener(ScreenBase screen)
    {
        if (IsShowing)
        {
            request_toast<ToastOfferWall>();
        }
    }

    protected override void Awake()
    {
        base.Awake();

        // Passing true also collects inactive children, so toasts that start hidden are set up and
        // registered as well.
        ToastBase[] toasts = GetComponentsInChildren<ToastBase>(true);
        Dictionary<Side, int> sides = new Dictionary<Side, int>(toasts.Length, default(EnumEqualityComparer<Side>));

        for (int i = 0; i < toasts.Length; ++i)
        {
            ToastBase toast = toasts[i];
            toast.setup();

            // A second toast of the same concrete type overwrites the first, so get<T> returns the
            // last one found.
            m_toasts[toast.GetType()] = toast;

            if (sides.ContainsKey(toast.Side))
            {
                ++sides[toast.Side];
            }
            else
            {
                sides[toast.Side] = 1;
            }
        }
    }
}
