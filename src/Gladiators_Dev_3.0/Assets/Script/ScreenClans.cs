/*
 * Runs the clan screen: it picks a tab set and one sub-screen widget from ClanManager state, and
 * swaps them as the player changes tabs or clan events arrive. When the screen shows, a coroutine
 * waits for ClanManager setup and loads clan locations, and the shared screen-show event triggers
 * refresh_state. refresh_state sets the tab and screen states, then generate_tabs labels and wires
 * the two tab widgets, and update_active_sub_screen highlights the current tab and pools the old
 * widget before creating the new one. Clan and friendly-battle listeners act only while the screen
 * is showing; they refresh state or lock and unlock input.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class ScreenClans
    : ScreenBase
{
    /// <summary>
    /// Maps each non-locked screen state to the tab widget that selects it; Locked has no entry.
    /// The dictionary is static but filled from instance fields in Awake, so its entries are
    /// whatever the most recent Awake assigned.
    /// </summary>
    private static readonly Dictionary<ScreenState, WidgetTab> SCREEN_STATE_TABS = new Dictionary<ScreenState, WidgetTab>(default(EnumEqualityComparer<ScreenState>));
    /// <summary>
    /// Which pair of tabs is shown: none when Locked, Recommend/Create for NoClan, Chat/Search for
    /// HasClan.
    /// </summary>
    private enum TabState : int
    {
        Locked,
        NoClan,
        HasClan
    }

    /// <summary>
    /// Which sub-screen widget is created; each value maps to exactly one widget type in
    /// update_active_sub_screen.
    /// </summary>
    private enum ScreenState : int
    {
        Locked,
        Recommend,
        Search,
        Create,
        Chat
    }

    [SerializeField]
    private Transform m_sub_screen_anchor;
#pragma warning disable 0414
    [SerializeField]
    private UIGrid m_grid_tabs;
#pragma warning restore 0414
    [SerializeField]
    private WidgetTab m_widget_tab_00;
    [SerializeField]
    private WidgetTab m_widget_tab_01;
    /// <summary>
    /// The pooled widget for the current screen state, under m_sub_screen_anchor; it goes back to
    /// the pool before a new one is created and on dismiss.
    /// </summary>
    private ResourceBase m_active_sub_screen;
    /// <summary>
    /// True between a friendly-battle cancel starting and its success or failure; while set,
    /// AllowScreenSlide returns false.
    /// </summary>
    private bool m_pending_clan_response;

    private TabState m_tab_state;
    private ScreenState m_screen_state;
    /// <summary>
    /// The tab currently highlighted, so the next update can clear its highlight; it is null in the
    /// Locked state and after dismiss.
    /// </summary>
    private WidgetTab m_current_tab;

    public override bool AllowScreenSlide
    {
        get
        {
            return !this.m_pending_clan_response;
        }
    }

    public override void localize_strings()
    {
        base.localize_strings();

        if (this.m_active_sub_screen != null)
        {
            this.m_active_sub_screen.localize_strings();
        }
    }

    /// <summary>
    /// Tabs and the sub-screen are not built here; that waits for on_screen_show_listener.
    /// </summary>
    protected override void on_show_start()
    {
        base.on_show_start();

        // The coroutine waits until ClanManager reports IsSetup before it touches clan data.
        this.StartCoroutine(this.on_show_start_coroutine());
        
        ChatManager.Instance.add_listener(this);
        this.m_pending_clan_response = false;
    }

    protected override void on_dismiss_start()
    {
        base.on_dismiss_start();

        NGUITools.SetActive(this.m_widget_tab_00, false);
        NGUITools.SetActive(this.m_widget_tab_01, false);

        ChatManager.Instance.remove_listener(this);
        // Cleared so the next update_active_sub_screen does not unhighlight a tab from the
        // previous showing.
        this.m_current_tab = null;

        if (this.m_active_sub_screen != null)
        {
            this.m_active_sub_screen.return_to_pool();
            this.m_active_sub_screen = null;
        }
    }

    protected override void add_listeners()
    {
        base.add_listeners();

        ScreenBase.on_screen_show_event += this.on_screen_show_listener;
        ClanManager.on_clan_create_initiated_event += this.on_clan_create_initiated_listener;
        ClanManager.on_clan_created_event += this.on_clan_created_listener;
        ClanManager.on_clan_joined_event += this.on_clan_joined_listener;
        ClanManager.on_clan_kicked_event += this.on_clan_kicked_listener;
        ClanManager.on_clan_leaving_event += this.on_clan_leaving_listener;
        ClanManager.on_clan_left_event += this.on_clan_left_listener;
        FriendlyBattleManager.on_battle_cancel_failure_event += this.on_battle_cancel_failure_listener;
        FriendlyBattleManager.on_battle_cancel_started_event += this.on_battle_cancel_started_listener;
        FriendlyBattleManager.on_battle_cancel_success_event += this.on_battle_cancel_success_listener;
    }

    protected override void remove_listeners()
    {
        base.remove_listeners();

        ScreenBase.on_screen_show_event -= this.on_screen_show_listener;
        ClanManager.on_clan_create_initiated_event -= this.on_clan_create_initiated_listener;
        ClanManager.on_clan_created_event -= this.on_clan_created_listener;
        ClanManager.on_clan_joined_event -= this.on_clan_joined_listener;
        ClanManager.on_clan_kicked_event -= this.on_clan_kicked_listener;
        ClanManager.on_clan_leaving_event -= this.on_clan_leaving_listener;
        ClanManager.on_clan_left_event -= this.on_clan_left_listener;
        FriendlyBattleManager.on_battle_cancel_failure_event -= this.on_battle_cancel_failure_listener;
        FriendlyBattleManager.on_battle_cancel_started_event -= this.on_battle_cancel_started_listener;
        FriendlyBattleManager.on_battle_cancel_success_event -= this.on_battle_cancel_success_listener;
    }

    protected override void Awake()
    {
        base.Awake();

        // Tab 00 serves Recommend when the player has no clan and Chat when they have one; tab 01
        // serves Create or Search. This is why generate_tabs repopulates both tabs each time.
        SCREEN_STATE_TABS[ScreenState.Recommend] = this.m_widget_tab_00;
        SCREEN_STATE_TABS[ScreenState.Create] = this.m_widget_tab_01;
        SCREEN_STATE_TABS[ScreenState.Chat] = this.m_widget_tab_00;
        SCREEN_STATE_TABS[ScreenState.Search] = this.m_widget_tab_01;
    }

    private void on_screen_show_listener(ScreenBase screen)
    {
        // The show event is static and fires for every screen, so only this screen's own show
        // triggers a rebuild.
        if (screen == this)
        {
            this.refresh_state();
        }
    }

    private IEnumerator on_show_start_coroutine()
    {
        yield return new WaitUntil(() => ClanManager.Instance.IsSetup);

        // Clan locations load only when clans are unlocked; a locked screen just shows the locked
        // widget.
        if (!ClanManager.Instance.IsLocked)
        {
            ClanManager.Instance.load_clan_locations();
        }
    }

    /// <summary>
    /// Example: if ClanManager is not locked and HasClan is true, the states become HasClan and
    /// Chat, so tabs read Chat/Search and WidgetClanChat is created.
    /// </summary>
    private void refresh_state()
    {
        if (ClanManager.Instance.IsLocked)
        {
            this.m_tab_state = TabState.Locked;
            this.m_screen_state = ScreenState.Locked;
        }
        else
        {
            if (ClanManager.Instance.HasClan)
            {
                this.m_tab_state = TabState.HasClan;
                this.m_screen_state = ScreenState.Chat;
            }
            else
            {
                this.m_tab_state = TabState.NoClan;
                this.m_screen_state = ScreenState.Recommend;
            }
        }

        // Tabs must be set up first so update_active_sub_screen can highlight the right one.
        this.generate_tabs();
        this.update_active_sub_screen();
    }

    private void generate_tabs()
    {
        switch (this.m_tab_state)
        {
            case TabState.Locked:
            {
                // No tabs when locked; the locked widget is the whole content.
                NGUITools.SetActive(this.m_widget_tab_00, false);
                NGUITools.SetActive(this.m_widget_tab_01, false);
                break;
            }
            case TabState.NoClan:
            {
                WidgetTab widget_tab_00 = ScreenClans.SCREEN_STATE_TABS[ScreenState.Recommend];
                WidgetTab widget_tab_01 = ScreenClans.SCREEN_STATE_TABS[ScreenState.Create];

                NGUITools.SetActive(widget_tab_00, true);
                NGUITools.SetActive(widget_tab_01, true);

                // Each click handler is bound to a fixed state, and clicking the tab that is
                // already current does nothing because change_screen_state returns early.
                widget_tab_00.populate(Localization.Get("LABEL_CLAN"), () => this.change_screen_state(ScreenState.Recommend));
                widget_tab_01.populate(Localization.Get("LABEL_CREATE"), () => this.change_screen_state(ScreenState.Create));
                break;
            }
            case TabState.HasClan:
            {
                WidgetTab widget_tab_00 = ScreenClans.SCREEN_STATE_TABS[ScreenState.Chat];
                WidgetTab widget_tab_01 = ScreenClans.SCREEN_STATE_TABS[ScreenState.Search];

                NGUITools.SetActive(widget_tab_00, true);
                NGUITools.SetActive(widget_tab_01, true);

                widget_tab_00.populate(Localization.Get("LABEL_CHAT"), () => this.change_screen_state(ScreenState.Chat));
                widget_tab_01.populate(Localization.Get("LABEL_SEARCH"), () => this.change_screen_state(ScreenState.Search));
                break;
            }
        }

        // Tabs were just shown or hidden, so the grid is told to lay out its children again.
        this.m_grid_tabs.repositionNow = true;
    }

    private void change_screen_state(ScreenState screen_state)
    {
        // Reselecting the current state would pool and recreate the same widget, so it is skipped.
        if (screen_state == this.m_screen_state)
        {
            return;
        }

        this.m_screen_state = screen_state;
        this.update_active_sub_screen();
    }

    private void update_active_sub_screen()
    {
        if (this.m_current_tab != null)
        {
            this.m_current_tab.set_current(false);
        }

        // When TryGetValue fails, as for Locked, m_current_tab becomes null and no tab is
        // highlighted.
        if (ScreenClans.SCREEN_STATE_TABS.TryGetValue(this.m_screen_state, out this.m_current_tab))
        {
            this.m_current_tab.set_current(true);
        }

        // The old widget is returned to the pool before the new one is made; the field is
        // overwritten just below.
        if (this.m_active_sub_screen != null)
        {
            this.m_active_sub_screen.return_to_pool();
        }

        switch (this.m_screen_state)
        {
            case ScreenState.Chat:
            {
                this.m_active_sub_screen = UIPrefabReferences.instantiate<WidgetClanChat>(this.m_sub_screen_anchor);
                break;
            }
            case ScreenState.Create:
            {
                this.m_active_sub_screen = UIPrefabReferences.instantiate<WidgetClanCreate>(this.m_sub_screen_anchor);
                break;
            }
            case ScreenState.Recommend:
            {
                this.m_active_sub_screen = UIPrefabReferences.instantiate<WidgetClanRecommendations>(this.m_sub_screen_anchor);
                break;
            }
            case ScreenState.Search:
            {
                this.m_active_sub_screen = UIPrefabReferences.instantiate<WidgetClanSearch>(this.m_sub_screen_anchor);
                break;
            }
            case ScreenState.Locked:
            {
                this.m_active_sub_screen = UIPrefabReferences.instantiate<WidgetClansLocked>(this.m_sub_screen_anchor);
                break;
            }
        }
        // After the new widget is active, strings are localized through this screen's
        // localize_strings, which also covers the new sub-screen, and the button list is
        // refreshed.
        NGUITools.SetActive(this.m_active_sub_screen, true);
        this.localize_strings();
        this.refresh_button_list();
    }

    private void on_clan_create_initiated_listener()
    {
        // Input blocking for clan creation starts only if the screen is visible; a create started
        // elsewhere is ignored here.
        if (this.IsShowing)
        {
            this.start_waiting_for_response();
        }
    }

    private void on_clan_created_listener(bool success, Clan clan)
    {
        if (!this.IsShowing)
        {
            return;
        }

        // The wait ends whether creation succeeded or failed, but state is rebuilt only on
        // success, when the player now has a clan.
        this.stop_waiting_for_response(success);

        if (success)
        {
            this.refresh_state();
        }
    }

    private void on_clan_joined_listener(Clan clan)
    {
        if (this.IsShowing)
        {
            this.refresh_state();
        }
    }

    private void on_clan_kicked_listener(Clan clan)
    {
        if (this.IsShowing)
        {
            // Input is re-enabled first in case a leave request had disabled it, then the view
            // drops back to the no-clan tabs.
            this.enable_input(this);
            this.refresh_state();
        }
    }

    private void on_clan_leaving_listener()
    {
        if (this.IsShowing)
        {
            // Input stays blocked until on_clan_left_listener reports the result.
            this.disable_input(this);
        }
    }

    private void on_clan_left_listener(bool success)
    {
        if (!this.IsShowing)
        {
            return;
        }

        // Input is re-enabled on both success and failure; only success changes the clan state, so
        // only then are tabs rebuilt.
        this.enable_input(this);

        if (success)
        {
            this.refresh_state();
        }
    }

    private void on_battle_cancel_failure_listener()
    {
        if (!this.IsShowing)
        {
            return;
        }

        // Failure and success both undo what on_battle_cancel_started_listener did: input on this
        // screen and the bottom HUD, plus the pending flag.
        this.enable_input(this);
        UIManager.HUDBottom.enable_input(this);

        this.m_pending_clan_response = false;
    }

    private void on_battle_cancel_started_listener()
    {
        if (!this.IsShowing)
        {
            return;
        }

        // The bottom HUD is locked too, so the player cannot navigate away while the cancel is in
        // progress.
        this.disable_input(this);
        UIManager.HUDBottom.disable_input(this);

        this.m_pending_clan_response = true;
    }

    private void on_battle_cancel_success_listener()
    {
        if (!this.IsShowing)
        {
            return;
        }

        this.enable_input(this);
        UIManager.HUDBottom.enable_input(this);

        this.m_pending_clan_response = false;
    }
}
