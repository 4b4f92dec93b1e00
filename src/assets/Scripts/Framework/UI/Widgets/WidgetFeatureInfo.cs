/*
 * Toggles an info panel with tweens: show activates it and plays the tweens forward, dismiss plays
 * them back and hides the panel once the last tween ends, and a static event reports each
 * dismissal.
 */
using UnityEngine;

public class WidgetFeatureInfo : MonoBehaviour
{
  [SerializeField] private FeatureInfoType m_feature_info_type = FeatureInfoType.Invalid;
  [SerializeField] private GameObject m_display_info;
  [SerializeField] private UITweener[] m_tweens_info;

  private double m_time_shown;

  public FeatureInfoType FeatureInfoType
  {
    get { return m_feature_info_type; }
  }

  public double SecondsShown
  {
    get
    {
      // Before the first show the stored time is zero, so this returns the raw current time.
      return Main.CurrentTime - m_time_shown;
    }
  }

  public static event System.Action<WidgetFeatureInfo> on_feature_info_dismiss_event = delegate { };

  public void on_button_click()
  {
    if (m_display_info.activeSelf)
    {
      dismiss();
    }
    else
    {
      show();
    }
  }

  public void show()
  {
    bool is_playing_reversed = (m_display_info.activeSelf == false);
    NGUITools.SetActive(m_display_info, true);
    UIHelper.play_tweens(m_tweens_info, true, is_playing_reversed);
    m_time_shown = Main.CurrentTime;
  }

  public void dismiss()
  {
    if (m_display_info.activeSelf == false)
    {
      return;
    }

    UITweener last_tween = UIHelper.play_tweens(m_tweens_info, false);
    // The panel is hidden only after the last tween's delay plus duration, so the reverse
    // animation is seen; the event below fires at once, before the panel is hidden.
    this.wait_to_call(on_dismiss_complete, last_tween.delay + last_tween.duration);

    on_feature_info_dismiss_event(this);
  }

  public void on_dismiss_complete()
  {
    UIHelper.reset_tweens(m_tweens_info, false);
    NGUITools.SetActive(m_display_info, false);
  }

  private void OnEnable()
  {
    // Each enable starts with the panel hidden and the tweens reset.
    UIHelper.reset_tweens(m_tweens_info, false);
    NGUITools.SetActive(m_display_info, false);
  }

  private void OnDisable()
  {
    if (m_display_info.gameObject.activeSelf)
    {
      on_dismiss_complete();
    }
  }
}
