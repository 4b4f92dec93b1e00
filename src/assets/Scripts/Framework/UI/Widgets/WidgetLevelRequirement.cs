/*
 * Shows the target only while the player's level is within a range, and moves it under a
 * destination when it is shown; the check runs again on each enable.
 */
using UnityEngine;

public class WidgetLevelRequirement : MonoBehaviour
{
  [SerializeField] private GameObject m_target;
  [SerializeField] private Transform m_destination;
  [SerializeField] private int m_level_min;
  [SerializeField] private int m_level_max;
  [SerializeField] private bool m_control_visibility = true;

  public void refresh()
  {
    bool will_be_active = false;

    // An unset or inverted range, such as a max of 0, means the target is always active.
    if (m_level_max < m_level_min || m_level_max <= 0)
    {
      will_be_active = true;
    }
    else
    {
      will_be_active =
        Main.MetaGamePlayer.Level >= m_level_min &&
        Main.MetaGamePlayer.Level <= m_level_max;
    }

    if (m_control_visibility)
    {
      NGUITools.SetActive(m_target, will_be_active);
    }

    if (will_be_active && m_destination != null)
    {
      // Reparenting happens even when visibility control is off.
      m_target.transform.parent = m_destination;
      m_target.transform.localPosition = Vector3.zero;
    }
  }

  private void OnEnable()
  {
    refresh();
  }
}
