/*
 * Runs the top HUD: player level, resource widgets for premium currency, soft currency and XP,
 * tap-to-toggle tips, shop shortcuts, and an optional auto-dismiss timer. The show overloads pick
 * which resource widgets are visible; all overloads except show_all_widgets also hide the
 * background. refresh runs on level changes, on popup and screen show or dismiss, and on enable.
 * It updates the level label and multiplayer objects, then starts update_widget_coroutine. That
 * coroutine pulls each resource widget to the foreground while any popup or screen requests that
 * resource, and otherwise restores its parent. set_dismiss_timer_relative moves an unscaled-time
 * deadline polled by a single hide_coroutine, and clear_dismiss_timer cancels it.
 */
using System.Collections;
using UnityEngine;

public class HUDTop : UIBase
{
    private const float HUD_TOP_SHOW_DURATION_DEFAULT = 5f;

    [SerializeField] private UILabel m_label_player_level;
    [SerializeField] private GameObject[] m_multiplayer_content;
    [SerializeField] private TweenScale m_tween_scale_tip_level;
    [SerializeField] private TweenScale m_tween_scale_tip_currency_premium;
    [SerializeField] private TweenScale m_tween_scale_tip_currency_soft;
    [SerializeField] private GameObject m_widget_background;

    /// <summary>
    /// At most one hide coroutine runs; null means none, so set_dismiss_timer_relative knows
    /// whether to start one.
    /// </summary>
    private Coroutine m_coroutine_hide;
    /// <summary>
    /// Every WidgetPlayerResource child, inactive ones included, collected in Awake.
    /// </summary>
    private WidgetPlayerResource[] m_widgets;
    /// <summary>
    /// Frames left in the running update_widget_coroutine. A nonzero value means one is running, so
    /// a new refresh extends it instead of starting another.
    /// </summary>
    private int m_dirty_count;
    /// <summary>
    /// Unscaled-time deadline for auto-dismiss; PositiveInfinity means no timer is set.
    /// </summary>
    private float m_hide_time = float.PositiveInfinity;

    #region NGUI BINDING API

    /// <summary>
    /// Opens the shop at the link held in an AB variable and tags the source button, so the opening
    /// can be told apart from the soft-currency shortcut.
    /// </summary>
    public void on_add_currency_premium_click()
    {
        ScreenManager.Instance.get<ScreenShop>().show(ABVariables.SHOP_HYPERLINK_HUD_CURRENCY_PREMIUM.Value, UIShowSource.HUDTopButtonCurrencyPremium);
    }

    public void on_add_currency_soft_click()
    {
        ScreenManager.Instance.get<ScreenShop>().show(ABVariables.SHOP_HYPERLINK_HUD_CURRENCY_SOFT.Value, UIShowSource.HUDTopButtonCurrencySoft);
    }

    public void on_level_click()
    {
        // Toggles the tip. If it is not active in the hierarchy, it is activated and its scale
        // tween replays from the start; otherwise it is hidden. A tip under an inactive parent
        // also counts as inactive.
        bool is_active = m_tween_scale_tip_level.gameObject.activeInHierarchy == false;
        NGUITools.SetActive(m_tween_scale_tip_level, is_active);
        if (is_active == true)
        {
            m_tween_scale_tip_level.ResetToBeginning();
            m_tween_scale_tip_level.PlayForward();
        }
    }

    /// <summary>
    /// Same toggle as on_level_click, for the premium currency tip.
    /// </summary>
    public void on_currency_premium_click()
    {
        bool is_active = m_tween_scale_tip_currency_premium.gameObject.activeInHierarchy == false;
        NGUITools.SetActive(m_tween_scale_tip_currency_premium, is_active);
        if (is_active == true)
        {
            m_tween_scale_tip_currency_premium.ResetToBeginning();
            m_tween_scale_tip_currency_premium.PlayForward();
        }
    }

    /// <summary>
    /// Same toggle as on_level_click, for the soft currency tip.
    /// </summary>
    public void on_currency_soft_click()
    {
        bool is_active = m_tween_scale_tip_currency_soft.gameObject.activeInHierarchy == false;
        NGUITools.SetActive(m_tween_scale_tip_currency_soft, is_active);
        if (is_active == true)
        {
            m_tween_scale_tip_currency_soft.ResetToBeginning();
            m_tween_scale_tip_currency_soft.PlayForward();
        }
    }

    #endregion

    /// <summary>
    /// Shows the HUD with every resource widget visible, background included.
    /// </summary>
    public void show_all_widgets(UIShowSource source = UIShowSource.Untracked)
    {
        this.show(source);
        for (int widget_index = 0; widget_index < m_widgets.Length; ++widget_index)
        {
            m_widgets[widget_index].set_visibility(true);
        }
    }

    /// <summary>
    /// Shows the HUD with only the widget of resource_type visible, as described at
    /// show_isolated_widget.
    /// </summary>
    public void show(PlayerResourceType resource_type, UIShowSource source = UIShowSource.Untracked)
    {
        this.show(source);
        show_isolated_widget(resource_type);
    }

    /// <summary>
    /// Shows only widgets whose resource type appears in the change list. A list holding just a
    /// CurrencySoft change leaves only the soft widget visible, and an empty list hides every
    /// widget.
    /// </summary>
    public void show(System.Collections.Generic.List<PlayerResourceChangeData> resource_change_data, UIShowSource source = UIShowSource.Untracked)
    {
        this.show(source);
        for (int widget_index = 0; widget_index < m_widgets.Length; ++widget_index)
        {
            bool should_widget_show = false;
            // Stops at the first matching change, since one match is enough to show the widget.
            for (int data_index = 0; data_index < resource_change_data.Count; ++data_index)
            {
                if (resource_change_data[data_index].PlayerResourceType == m_widgets[widget_index].PlayerResourceType)
                {
                    should_widget_show = true;
                    break;
                }
            }
            m_widgets[widget_index].set_visibility(should_widget_show);            
        }
        m_widget_background.SetActive(false);
    }

    /// <summary>
    /// Per-resource visibility flags for the settings overload; a default value shows no resource
    /// widget.
    /// </summary>
    public struct ShowSettings
    {
        public bool CurrencyPremium;
        public bool CurrencySoft;
        public bool XP;
    }

    public void show(ShowSettings settings, UIShowSource source = UIShowSource.Untracked)
    {
        this.show(source);
        for (int widget_index = 0; widget_index < m_widgets.Length; ++widget_index)
        {
            var widget = m_widgets[widget_index];
            bool should_widget_show = false;
            switch (widget.PlayerResourceType)
            {
                case PlayerResourceType.XP:
                    should_widget_show = settings.XP;
                    break;
                case PlayerResourceType.CurrencySoft:
                    should_widget_show = settings.CurrencySoft;
                    break;
                case PlayerResourceType.CurrencyPremium:
                    should_widget_show = settings.CurrencyPremium;
                    break;
                // Widgets of any other resource type stay hidden under this overload.
                default:
                    should_widget_show = false;
                    break;
            }
            widget.set_visibility(should_widget_show);
        }
        m_widget_background.SetActive(false);
    }

    /// <summary>
    /// Removes the deadline and stops the coroutine, so the HUD stays up until dismissed some other
    /// way.
    /// </summary>
    public void clear_dismiss_timer()
    {
        m_hide_time = float.PositiveInfinity;
        if (m_coroutine_hide != null)
        {
            StopCoroutine(m_coroutine_hide);
            m_coroutine_hide = null;
        }
    }

    public void set_dismiss_timer_relative()
    {
        set_dismiss_timer_relative(HUD_TOP_SHOW_DURATION_DEFAULT);
    }

    /// <summary>
    /// Moves the deadline to now plus seconds. If hide_coroutine is already running, only the
    /// deadline changes, so repeated calls extend or shorten it. A call at t=10 with 5 hides no
    /// earlier than t=15; another call at t=12 pushes that to t=17.
    /// </summary>
    public void set_dismiss_timer_relative(float seconds)
    {
        m_hide_time = Time.unscaledTime + seconds;
        if (m_coroutine_hide == null)
        {
            m_coroutine_hide = StartCoroutine(hide_coroutine());
        }
    }

    public void show_isolated_widget(PlayerResourceType resource_type)
    {
        // get_widget skips inactive widgets here. If no active widget of that type exists, the
        // null matches no widget and every widget is hidden.
        WidgetPlayerResource isolated_widget = get_widget(resource_type, false);
        for (int widget_index = 0; widget_index < m_widgets.Length; ++widget_index)
        {
            m_widgets[widget_index].set_visibility(m_widgets[widget_index] == isolated_widget);
        }
        m_widget_background.SetActive(false);
    }

    /// <summary>
    /// Only widgets active in the hierarchy are paused, and unpause_all_widgets below uses the same
    /// filter.
    /// </summary>
    public void pause_all_widgets()
    {
        for (int widget_index = 0; widget_index < m_widgets.Length; ++widget_index)
        {
            if (m_widgets[widget_index].gameObject.activeInHierarchy == false)
                continue;

            m_widgets[widget_index].pause(-1f);
        }
    }

    public void unpause_all_widgets()
    {
        for (int widget_index = 0; widget_index < m_widgets.Length; ++widget_index)
        {
            if (m_widgets[widget_index].gameObject.activeInHierarchy == false)
                continue;

            m_widgets[widget_index].unpause();
        }
    }

    /// <summary>
    /// Returns the first widget of the type, or null if none. With hidden false, widgets inactive
    /// in the hierarchy are skipped; pass true to include them.
    /// </summary>
    public WidgetPlayerResource get_widget(PlayerResourceType resource_type, bool hidden = false)
    {
        for (int widget_index = 0; widget_index < m_widgets.Length; ++widget_index)
        {
            var widget = m_widgets[widget_index];
            if (hidden == false && widget.gameObject.activeInHierarchy == false)
                continue;

            if (widget.PlayerResourceType == resource_type)
                return widget;
        }
        return null;
    }

    public static bool ShouldShowMultiplayerContent
    {
        get { return s_should_show_multiplayer_content; }
        // Stores the flag, then, when HUDTop is active, refreshes the live instance through
        // UIManager.
        set
        {
            s_should_show_multiplayer_content = value;
            if (UIManager.Instance.is_active<HUDTop>() == true)
            {
                UIManager.HUDTop.refresh();
            }
        }
    }

    /// <summary>
    /// A separate flag from HUDBottom's field of the same name; setting one does not change the
    /// other.
    /// </summary>
    private static bool s_should_show_multiplayer_content = false;

    /// <summary>
    /// Each show starts from a known state: all widgets visible, background on, all tips closed. A
    /// show overload then narrows visibility.
    /// </summary>
    protected override void on_show_start()
    {
        base.on_show_start();

        for (int i = 0; i < m_widgets.Length; ++i)
        {
            m_widgets[i].set_visibility(true);
        }
        m_widget_background.SetActive(true);

        NGUITools.SetActive(m_tween_scale_tip_level, false);
        NGUITools.SetActive(m_tween_scale_tip_currency_premium, false);
        NGUITools.SetActive(m_tween_scale_tip_currency_soft, false);

        refresh();
    }

    /// <summary>
    /// Only UIManager may tombstone this HUD.
    /// </summary>
    protected sealed override bool verify_tombstone_request(MonoBehaviour requester)
    {
        return requester is UIManager;
    }

    /// <summary>
    /// Each event added here has a matching removal in remove_listeners; the two lists must be kept
    /// in step.
    /// </summary>
    protected override void add_listeners()
    {
        base.add_listeners();

        PlayerResourceManager.on_player_level_updated_event += on_player_level_updated_listener;
        PopupBase.on_popup_show_event += on_popup_show_listener;
        PopupBase.on_popup_dismiss_event += on_popup_dismiss_listener;
        ScreenBase.on_screen_show_event += on_screen_show_listener;
        ScreenBase.on_screen_dismiss_event += on_screen_dismiss_listener;
    }

    protected override void remove_listeners()
    {
        base.remove_listeners();

        PlayerResourceManager.on_player_level_updated_event -= on_player_level_updated_listener;
        PopupBase.on_popup_show_event -= on_popup_show_listener;
        PopupBase.on_popup_dismiss_event -= on_popup_dismiss_listener;
        ScreenBase.on_screen_show_event -= on_screen_show_listener;
        ScreenBase.on_screen_dismiss_event -= on_screen_dismiss_listener;
    }

    private void refresh()
    {
        // Nothing updates while hidden; on_show_start calls refresh again when the HUD appears.
        if (IsShowing == false)
            return;

        m_label_player_level.text = PlayerResourceManager.Instance.PlayerLevel.ToString();

        // Started on every refresh; the coroutine itself merges overlapping runs through
        // m_dirty_count.
        StartCoroutine(update_widget_coroutine());

        if (ShouldShowMultiplayerContent == false)
        {
            NGUITools.SetActive(m_multiplayer_content, false);
        }
        else
        {
            NGUITools.SetActive(m_multiplayer_content, true);
        }
    }

    private IEnumerator hide_coroutine()
    {
        // The do-while waits at least once before checking, so even a deadline already past
        // dismisses only after one timer wait. The deadline is re-read on each pass, so later
        // set_dismiss_timer_relative calls take effect.
        do
        {
            yield return UIManager.WAIT_FOR_TIMER;
        }
        while (Time.unscaledTime < m_hide_time);

        dismiss();
        // Clearing the handle after dismiss lets the next set_dismiss_timer_relative start a fresh
        // coroutine.
        m_coroutine_hide = null;
    }

    private IEnumerator update_widget_coroutine()
    {
        if (IsShowing == false)
        {
            yield break;
        }

        // A run is already in progress, so its counter is reset to 2 and it performs two more
        // passes, rather than a second coroutine competing with it.
        if (m_dirty_count > 0)
        {
            m_dirty_count = 2;
            yield break;
        }

        // Looked up once per run with the active-only filter; a widget hidden at this point is
        // left untouched for the whole run.
        WidgetPlayerResource widget_premium = get_widget(PlayerResourceType.CurrencyPremium);
        WidgetPlayerResource widget_soft = get_widget(PlayerResourceType.CurrencySoft);
        WidgetPlayerResource widget_xp = get_widget(PlayerResourceType.XP);

        const int refresh_count = 2;
        m_dirty_count = refresh_count;
        // Two passes: the count goes 2 to 1 (loop), then 1 to 0 (stop). Each pass yields a frame
        // first, so popup and screen changes from the triggering event have settled before the
        // requests are read.
        do
        {
            yield return null;
            if (widget_premium != null)
            {
                // Pulled to the foreground if either popups or screens request premium currency;
                // otherwise it goes back to its normal parent. The soft and XP blocks below work
                // the same way.
                if (PopupManager.Instance.is_currency_premium_requested() == true
                    || ScreenManager.Instance.is_currency_premium_requested() == true)
                {
                    widget_premium.pull_to_foreground(false);
                }
                else
                {
                    widget_premium.restore_parent();
                }
            }

            if (widget_soft != null)
            {
                if (PopupManager.Instance.is_currency_soft_requested() == true
                    || ScreenManager.Instance.is_currency_soft_requested() == true)
                {
                    widget_soft.pull_to_foreground(false);
                }
                else
                {
                    widget_soft.restore_parent();
                }
            }

            if (widget_xp != null)
            {
                if (PopupManager.Instance.is_xp_requested() == true
                    || ScreenManager.Instance.is_xp_requested() == true)
                {
                    widget_xp.pull_to_foreground(false);
                }
                else
                {
                    widget_xp.restore_parent();
                }
            }

        }
        while(--m_dirty_count > 0);
    }

    private void on_player_level_updated_listener()
    {
        refresh();
    }

    private void on_popup_show_listener(PopupBase popup)
    {
        refresh();
    }

    private void on_popup_dismiss_listener(PopupBase popup)
    {
        refresh();
    }

    private void on_screen_show_listener(ScreenBase screen)
    {
        refresh();
    }

    private void on_screen_dismiss_listener(ScreenBase screen)
    {
        refresh();
    }

    private void OnEnable()
    {
        refresh();
    }

    /// <summary>
    /// Deactivating the GameObject stops its coroutines. Resetting these fields keeps a stale
    /// handle from blocking the next dismiss timer, and a leftover count from making every later
    /// update_widget_coroutine exit early.
    /// </summary>
    private void OnDisable()
    {
        m_hide_time = float.PositiveInfinity;
        m_coroutine_hide = null;
        m_dirty_count= 0;
    }

    protected override void Awake()
    {
        base.Awake();
        // true includes inactive children, so widgets hidden by a show overload can still be found
        // and re-shown.
        m_widgets = GetComponentsInChildren<WidgetPlayerResource>(true);
    }
}
