/*
 * Hosts either a player profile or the inbox in one popup, with tabs to switch between them.
 * show(profile) and show_inbox set the profile and starting tab before the base show.
 * show_sub_screen returns the current sub-screen to its pool and instantiates the new one under
 * the anchor. On dismissal the active sub-screen is pooled and cleared.
 */
using UnityEngine;

public class PopupPlayerProfile : PopupBase
{
    private enum ScreenState
	{
		PlayerProfile,
		Inbox,
	}

    [SerializeField]
    private UIButton m_button_tab_inbox;
    [SerializeField]
    private UIButton m_button_tab_profile;
    [SerializeField]
    private GameObject m_display_navigation;
    [SerializeField]
    private Transform m_sub_screen_anchor;

    private ResourceBase m_active_sub_screen;
    private PlayerProfile m_profile;
    private ScreenState m_screen_state;

    public void on_profile_tab_clicked()
    {
        show_sub_screen(ScreenState.PlayerProfile);
    }

    public void on_inbox_tab_clicked()
    {
        show_sub_screen(ScreenState.Inbox);
    }

    public void show(PlayerProfile profile)
    {
        m_profile = profile;

        // A null profile shows nothing; tabs appear only for the local profile.
        if (m_profile == null)
        {
            return;
        }

        NGUITools.SetActive(m_display_navigation, Main.PlayerProfileManager.is_local_profile(profile));
        show_sub_screen(ScreenState.PlayerProfile);
        show();
    }

    public void show_inbox()
    {
        // The inbox always belongs to the local profile, so tabs are always shown.
        m_profile = Main.PlayerProfileManager.LocalProfile;

        NGUITools.SetActive(m_display_navigation, true);
        show_sub_screen(ScreenState.Inbox);
        show();
    }

    protected override void on_dismiss_start()
    {
        base.on_dismiss_start();

        if (m_active_sub_screen != null)
        {
            m_active_sub_screen.return_to_pool();
            m_active_sub_screen = null;
        }
    }

    private void show_sub_screen(ScreenState sub_screen)
    {
        m_screen_state = sub_screen;
        // The current tab is made unavailable; with Inbox, the inbox tab is disabled and the
        // profile tab enabled.
        m_button_tab_inbox.IsAvailable = m_screen_state != ScreenState.Inbox;
        m_button_tab_profile.IsAvailable = m_screen_state != ScreenState.PlayerProfile;

        if (m_active_sub_screen != null)
        {
            // The old sub-screen goes back to the pool before the field is overwritten below.
            m_active_sub_screen.return_to_pool();
        }

        switch (m_screen_state)
        {
            case ScreenState.Inbox:
                m_active_sub_screen = UIPrefabReferences.instantiate<WidgetInbox>(m_sub_screen_anchor);
                break;

            case ScreenState.PlayerProfile:
                // Only the profile widget receives m_profile; the inbox widget takes none.
                m_active_sub_screen = UIPrefabReferences.instantiate<WidgetPlayerProfile>(m_sub_screen_anchor);
                WidgetPlayerProfile profile = m_active_sub_screen as WidgetPlayerProfile;
                profile.show(m_profile);
                break;
        }

        NGUITools.SetActive(m_active_sub_screen, true);
    }
}
