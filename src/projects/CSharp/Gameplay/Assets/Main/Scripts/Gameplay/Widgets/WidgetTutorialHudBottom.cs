/*
 * Shows at most one bottom-HUD navigation hint: the one matching the chosen navigation type. That
 * hint appears only while HUDBottom is active, no popup is showing, and its target screen is not
 * already active. refresh runs in Awake and again on each popup show or dismiss, screen show, and
 * tutorial show or dismiss. For example, with type Cards on the home screen and no popup, only
 * m_navigate_cards is shown; it hides once the card collection screen opens or a popup appears.
 */
using UnityEngine;

public class WidgetTutorialHudBottom : MonoBehaviour
{
	[SerializeField] private GameObject m_navigate_shop;
	[SerializeField] private GameObject m_navigate_cards;
	[SerializeField] private GameObject m_navigate_home;
	[SerializeField] private GameObject m_navigate_achievements;
	[SerializeField] private GameObject m_navigate_leaderboards;

	private TutorialNavigationType m_navigation_type;

	public void set_navigation(TutorialNavigationType navigation_type)
	{
		// Stores the type so later event-driven refreshes keep showing the same hint.
		m_navigation_type = navigation_type;
		refresh();
	}

	private void refresh()
	{
		var can_navigate = MonoBehaviourSingleton<UIManager>.Instance.is_active<HUDBottom>() &&
			!MonoBehaviourSingleton<PopupManager>.Instance.is_any_active();
		NGUITools.SetActive(m_navigate_shop, can_navigate &&
			m_navigation_type == TutorialNavigationType.Shop &&
			!MonoBehaviourSingleton<ScreenManager>.Instance.is_active<ScreenShop>());
		NGUITools.SetActive(m_navigate_cards, can_navigate &&
			m_navigation_type == TutorialNavigationType.Cards &&
			!MonoBehaviourSingleton<ScreenManager>.Instance.is_active<ScreenCardCollection>());
		NGUITools.SetActive(m_navigate_home, can_navigate &&
			m_navigation_type == TutorialNavigationType.Home &&
			!MonoBehaviourSingleton<ScreenManager>.Instance.is_active<ScreenHome>());
		NGUITools.SetActive(m_navigate_achievements, can_navigate &&
			m_navigation_type == TutorialNavigationType.Achievements &&
			!MonoBehaviourSingleton<ScreenManager>.Instance.is_active<ScreenAchievements>());
		NGUITools.SetActive(m_navigate_leaderboards, can_navigate &&
			m_navigation_type == TutorialNavigationType.Leaderboards &&
			!MonoBehaviourSingleton<ScreenManager>.Instance.is_active<ScreenLeaderboards>());
	}

	private void on_popup_show_listener(PopupBase screen)
	{
		refresh();
	}

	private void on_popup_dismiss_listener(PopupBase screen)
	{
		refresh();
	}

	private void on_screen_show_listener(ScreenBase screen)
	{
		refresh();
	}

	private void on_tutorial_show_listener(TutorialBase tutorial)
	{
		refresh();
	}

	private void on_tutorial_dismiss_listener(TutorialBase tutorial)
	{
		refresh();
	}

	private void Awake()
	{
		PopupBase.on_popup_show_event += on_popup_show_listener;
		PopupBase.on_popup_dismiss_event += on_popup_dismiss_listener;
		ScreenBase.on_screen_show_event += on_screen_show_listener;
		TutorialBase.on_tutorial_show_event += on_tutorial_show_listener;
		TutorialBase.on_tutorial_dismiss_event += on_tutorial_dismiss_listener;

		refresh();
	}
}
