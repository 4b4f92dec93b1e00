using UnityEngine;

/// <summary>
///  Widget that displays the navigation button for a screen. It it provided the
///  screen technical name at UI setup and internally decides whether it should
///  be input-active.
/// </summary>
public class WidgetNavigation : MonoBehaviour {
  /// <summary>
  ///   The objects to enable whenever the configured screen is showing.
  /// </summary>
  [SerializeField]
  GameObject[] m_display_selected;

  /// <summary>
  ///   The objects to enable whenever the configured screen is not showing.
  /// </summary>
  [SerializeField]
  GameObject[] m_display_unselected;

  /// <summary>
  ///   Tweens to play every time this widget is configured with an active
  ///   screen class.
  /// </summary>
  [SerializeField]
  UITweener[] m_tweens_select;

  /// <summary>
  ///  Property to represent the technical class name of the screen whose
  ///  button display this widget should be.
  /// </summary>
  public IScreenClassReference ScreenClass { get; private set; }

  /// <summary>
  ///  Property for whether the navigation button should respond to clicks
  ///  or presses.
  /// </summary>
  public bool Locked {
    get; set;
  }

  /// <summary>
  ///  Configures and shows the widget with  the specified screen
  ///  as its input target.
  /// </summary>
  /// <param name="screen_class">The class reference to locate the screen instance in the game.</param>
  public void populate(IScreenClassReference screen_class) {
    ScreenClass = screen_class;

    // A null class hides the widget and skips refresh.
    if (ScreenClass == null) {
      NGUITools.SetActive(this, false);
      return;
    } else {
      NGUITools.SetActive(this, true);
    }

    // Events arriving while the widget was disabled were missed, so the state is recomputed once
    // it is enabled again.
    refresh();
  }

  /// <summary>
  /// Notifies the screen manager to present the target screen
  /// when input is being handled.
  /// </summary>
  public void on_click() {
    ScreenManager screen_manager = MonoBehaviourSingleton<ScreenManager>.Instance;

    // Clicks are ignored while locked, before a screen is configured, during a screen transition,
    // or when no main screen is showing.
    if (Locked || ScreenClass == null || screen_manager.IsTransitioning || !screen_manager.IsAnyMainScreenShowing) {
      return;
    }

    ScreenClass.show();
  }

  /// <summary>
  ///  Refreshes the button to either display or hide as its originating
  ///  screen is shown or hidden, respectively.
  /// </summary>
  void refresh() {
    // A null ScreenClass counts as inactive, which shows the unselected objects.
    bool screen_active = ScreenClass != null && ScreenClass.IsActive;

    NGUITools.SetActive(m_display_selected, screen_active);
    NGUITools.SetActive(m_display_unselected, !screen_active);

    if (screen_active) {
      UIHelper.play_tweens(m_tweens_select);
    } else {
      UIHelper.reset_tweens(m_tweens_select);
    }
  }

  /// <summary>
  /// Refreshes the button when a screen becomes active.
  /// </summary>
  /// <param name="screen">The screen that was activated.</param>
  void on_screen_show_listener(ScreenBase screen) {
    // The screen argument is ignored. Any show or dismiss re-reads ScreenClass.IsActive.
    refresh();
  }

  /// <summary>
  /// Refreshes the button when a screen becomes inactive.
  /// </summary>
  /// <param name="screen">The screen that was deactivated.</param>
  void on_screen_dismiss_listener(ScreenBase screen) {
    refresh();
  }

  /// <summary>
  /// Subscribes to screen manager events.
  /// </summary>
  void OnEnable() {
    // The events are static on ScreenBase, so each subscription here must be matched in OnDisable.
    // A hidden widget receives no show or dismiss events.
    ScreenBase.on_screen_show_event += on_screen_show_listener;
    ScreenBase.on_screen_dismiss_event += on_screen_dismiss_listener;
  }

  /// <summary>
  /// Unsubscribes from screen manager events.
  /// </summary>
  void OnDisable() {
    ScreenBase.on_screen_show_event -= on_screen_show_listener;
    ScreenBase.on_screen_dismiss_event -= on_screen_dismiss_listener;
  }
}
