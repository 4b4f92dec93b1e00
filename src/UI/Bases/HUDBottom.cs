/*
 * Drives the bottom HUD bar: its navigation widgets, tutorial button locks, and the timing between
 * chest-card flyoffs and the notice balloon. When the bar shows, each navigation widget is bound
 * by position to a main screen, and multiplayer objects are toggled by a static flag. Once the
 * show tweens finish, a coroutine plays any pending card flyoffs, and only then lets the notice
 * balloon appear. Awake records the original parents of the card-collection and notice-balloon
 * transforms, so the reparent overloads can move them elsewhere and later restore them. Offer,
 * notice and screen events trigger refreshes and balloon attempts.
 */
using System.Linq;
using System.Collections;
using UnityEngine;

public class HUDBottom : UIBase
{
    /// <summary>
    /// Static, so it is kept across instances and reapplied by refresh each time the bar is
    /// showing.
    /// </summary>
    private static bool s_should_show_multiplayer_content = false;

    [SerializeField] private Transform m_anchor;
    [SerializeField] private Transform m_button_cards_flyoff_target;
    [SerializeField] private Transform m_button_cards_text_flyoff_origin;
    [SerializeField] private Transform[] m_display_card_collection;
    [SerializeField] private Transform[] m_display_notice_balloon;
    [SerializeField] private GameObject[] m_multiplayer_content;
    [SerializeField] private PlaySoundData m_play_sound_card_shuffle;
    [SerializeField] private WidgetNoticeBalloon m_widget_notice_balloon;

    /// <summary>
    /// Filled in Awake at the same indices as the serialized arrays; the no-argument reparent
    /// overloads read them to restore each transform.
    /// </summary>
    private Transform[] m_parents_notice_balloon;
    private Transform[] m_parents_card_collection;
    /// <summary>
    /// True while the chest-card flyoffs play. It blocks try_show_notice_balloon so the balloon
    /// waits; show_coroutine shows the balloon itself once the flyoffs end.
    /// </summary>
    private bool m_waiting_for_card_flyoffs;
    private WidgetNavigation[] m_widgets_navigation;

    #region NGUI BINDING API

    public void on_activity_log_click()
    {
        if (TutorialLocked)
            return;

        ScreenManager.Instance.get<ScreenActivityLog>().show();
    }

    public void on_settings_click()
    {
        if (TutorialLocked)
            return;

        PopupManager.Instance.get<PopupSettings>().show();
    }

    #endregion

    /// <summary>
    /// Read and zeroed by show_coroutine when the flyoffs start, so each batch of cards is animated
    /// only once.
    /// </summary>
    public int PendingChestCardFlyoffs { get; set; }

    public bool TutorialLocked { get; set; }

    public Transform Anchor
    {
        get { return m_anchor; }
    }

    public Transform ButtonCardsFlyoffTarget
    {
        get { return m_button_cards_flyoff_target; }
    }

    public WidgetNoticeBalloon NoticeBalloon
    {
        get { return m_widget_notice_balloon; }
    }

    /// <summary>
    /// Forcing NoticeType.Invalid is how a forced notice is cleared.
    /// </summary>
    public void clear_forced_notice()
    {
        force_notice(NoticeType.Invalid);
    }

    /// <summary>
    /// Clears the flyoff wait, so the forced notice is tried at once even mid-flyoff.
    /// show_coroutine then skips its own balloon call, because the flag is already false.
    /// </summary>
    public void force_notice(NoticeType notice_type)
    {
        m_widget_notice_balloon.ForcedNotice = notice_type;
        m_waiting_for_card_flyoffs = false;
        try_show_notice_balloon();
    }

    public static bool ShouldShowMultiplayerContent
    {
        get { return s_should_show_multiplayer_content; }
        // Stores the flag, then, when the check below passes, refreshes the live bottom HUD
        // through UIManager, so multiplayer objects update without a re-show.
        set
        {
            s_should_show_multiplayer_content = value;            
            if (UIManager.Instance.is_active<HUDTop>() == true)
            {
                UIManager.HUDBottom.refresh();
            }
        }
    }

    /// <summary>
    /// Locks every navigation widget except those whose screen type equals T. For example, with T
    /// as ScreenShop only the shop button stays usable. TutorialLocked also makes the activity log
    /// and settings clicks return early.
    /// </summary>
    public void tutorial_lock<T>()
    {
        foreach (WidgetNavigation navigation in m_widgets_navigation)
        {
            navigation.Locked = navigation.ScreenClass.ScreenType != typeof(T);
        }
        TutorialLocked = true;
    }

    /// <summary>
    /// Undoes tutorial_lock: every navigation button is usable again and the click handlers stop
    /// returning early.
    /// </summary>
    public void unlock_all_buttons()
    {
        foreach (WidgetNavigation navigation in m_widgets_navigation)
        {
            navigation.Locked = false;
        }
        TutorialLocked = false;
    }

    /// <summary>
    /// Moves every card-collection transform under new_parent; the parameterless overload puts them
    /// back under the parents cached in Awake.
    /// </summary>
    public void reparent_display_card_collection(Transform new_parent)
    {
        for (int i = 0; i < m_display_card_collection.Length; ++i)
        {
            m_display_card_collection[i].reparent(new_parent);
        }
    }

    /// <summary>
    /// Restores each transform to the parent recorded at the same index in Awake.
    /// </summary>
    public void reparent_display_card_collection()
    {
        for (int i = 0; i < m_display_card_collection.Length; ++i)
        {
            m_display_card_collection[i].reparent(m_parents_card_collection[i]);
        }
    }

    /// <summary>
    /// Same pattern as the card collection, applied to the notice-balloon transforms.
    /// </summary>
    public void reparent_notice_balloon(Transform new_parent)
    {
        for (int i = 0; i < m_display_notice_balloon.Length; ++i)
        {
            m_display_notice_balloon[i].reparent(new_parent);
        }
    }

    public void reparent_notice_balloon()
    {
        for (int i = 0; i < m_display_notice_balloon.Length; ++i)
        {
            m_display_notice_balloon[i].reparent(m_parents_notice_balloon[i]);
        }
    }

    /// <summary>
    /// Toggles only the balloon's collider, so it can stay visible while taps on it are ignored.
    /// </summary>
    public void set_notice_balloon_collider_active(bool is_active)
    {
        m_widget_notice_balloon.Collider.enabled = is_active;
    }

    protected override void on_show_start()
    {
        base.on_show_start();

        // Navigation widgets map to ScreenManager.MAIN_SCREENS by position. Widgets past the end
        // of that list get null; for example, five widgets and four main screens leave the fifth
        // populated with null.
        for (int navigation_index = 0; navigation_index < m_widgets_navigation.Length; ++navigation_index)
        {
            IScreenClassReference screen_class = ScreenManager.MAIN_SCREENS.is_index_valid(navigation_index) ? ScreenManager.MAIN_SCREENS[navigation_index] : null;
            m_widgets_navigation[navigation_index].populate(screen_class);
        }

        refresh();
    }

    protected override void on_show_tweens_complete()
    {
        base.on_show_tweens_complete();

        // Flyoffs wait for the show tweens, so the cards travel to the button target at its final
        // position.
        StartCoroutine(show_coroutine());
    }

    protected override void on_dismiss_start()
    {
        base.on_dismiss_start();
        m_widget_notice_balloon.dismiss();
    }

    protected sealed override bool verify_tombstone_request(MonoBehaviour requester)
    {
        // Only UIManager may tombstone this HUD.
        return requester is UIManager;
    }

    protected override void Awake()
    {
        base.Awake();

        // Passing false collects only active children, so navigation widgets inactive at Awake are
        // never populated or locked.
        m_widgets_navigation = GetComponentsInChildren<WidgetNavigation>(false);

        // Records original parents before anything can reparent them, so the restore overloads
        // have a known home for each transform.
        m_parents_notice_balloon = new Transform[m_display_notice_balloon.Length];
        for (int i = 0; i < m_display_notice_balloon.Length; ++i)
        {
            m_parents_notice_balloon[i] = m_display_notice_balloon[i].parent;
        }

        m_parents_card_collection = new Transform[m_display_card_collection.Length];
        for (int i = 0; i < m_display_card_collection.Length; ++i)
        {
            m_parents_card_collection[i] = m_display_card_collection[i].parent;
        }

        ExternalOfferManager.on_external_offers_updated_event += on_external_offers_updated_listener;
        NoticeManager.on_notice_active_event += on_notice_active_listener;
        NoticeManager.on_notice_suppressed_event += on_notice_suppressed_listener;
        ScreenBase.on_screen_show_event += on_screen_show_listener;
    }

    private void on_external_offers_updated_listener()
    {
        refresh();
        try_show_notice_balloon();
    }

    private void on_notice_active_listener(NoticeType notice_type, bool active)
    {
        // When the shop-video notice becomes active again, its shown state is reset so the balloon
        // can present it another time.
        if (notice_type == NoticeType.ShopVideo
            && active == true)
        {
            m_widget_notice_balloon.reset_shown_state(NoticeType.ShopVideo);
        }
        try_show_notice_balloon();
    }

    private void on_notice_suppressed_listener(NoticeType notice_type, bool suppressed)
    {
        // Only un-suppression triggers a new attempt; suppression does not hide a balloon already
        // shown here.
        if (suppressed == false)
        {
            try_show_notice_balloon();
        }
    }

    private void on_screen_show_listener(ScreenBase screen)
    {
        refresh();
    }

    private void refresh()
    {
        // Multiplayer objects are toggled only while the bar is showing; otherwise on_show_start's
        // refresh applies the flag later.
        if (IsShowing == true)
        {
            NGUITools.SetActive(m_multiplayer_content, ShouldShowMultiplayerContent);
        }
    }

    private IEnumerator show_coroutine()
    {
        // Snapshot taken before the property is zeroed below; the full count is still needed for
        // the "+N" label.
        int num_cards = PendingChestCardFlyoffs;
        if (num_cards > 0 && IsShowing == true)
        {
            m_waiting_for_card_flyoffs = true;
            // Caps the animated cards at UIManager.ChestCardFlyoffLimit, while the text still
            // shows the full count. With 12 cards and a limit of 5, five cards fly and the label
            // reads "+12".
            int num_flyoffs = Mathf.Min(num_cards, UIManager.ChestCardFlyoffLimit);
            var flyoff_manager = FlyoffManager.Instance;
            Choreography.Options options = flyoff_manager.get_empty_flyoff_options();
            options.BezierOptions.End = m_button_cards_flyoff_target;
            float duration = flyoff_manager.show_flyoffs<FlyoffPopupCard>(options, num_flyoffs);
            PendingChestCardFlyoffs = 0;
            // Both deadlines use unscaled time, so a changed timeScale does not stall or rush the
            // sequence. wait_one is when the first card lands; wait_all is the total duration
            // returned by show_flyoffs.
            float wait_one = Time.unscaledTime + flyoff_manager.get_flyoff_duration<FlyoffPopupCard>();
            float wait_all = Time.unscaledTime + duration;
            while (Time.unscaledTime < wait_one)
            {
                yield return null;
            }
            // When the first card arrives, the shuffle sound plays and the options are cleared and
            // reused for the text flyoff at the button's text origin.
            SoundManager.Instance.play_sound(m_play_sound_card_shuffle);
            options.reset();
            options.ChoreographyOrigin = m_button_cards_text_flyoff_origin;
            options.Text = "+" + num_cards.ToString();
            flyoff_manager.show_flyoff<FlyoffTextUpPlayerResource>(options);
            while (Time.unscaledTime < wait_all)
            {
                yield return null;
            }
        }
        // Reached with the flag set only if flyoffs ran and force_notice did not clear it
        // meanwhile. With no pending cards the flag stays false and nothing is shown here.
        if (m_waiting_for_card_flyoffs)
        {
            m_widget_notice_balloon.try_show();
            m_waiting_for_card_flyoffs = false;
        }
    }

    private void try_show_notice_balloon()
    {
        // Attempts are dropped while hidden or while flyoffs play. Those cases are retried later
        // by on_show_tweens_complete, the end of show_coroutine, or the next event.
        if (IsShowing == true && m_waiting_for_card_flyoffs == false)
        {
            m_widget_notice_balloon.try_show();
        }
    }
}
