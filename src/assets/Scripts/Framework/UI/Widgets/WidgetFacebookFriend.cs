/*
 * Holds the name, score and picture widgets of one friend entry; display_highest_leaderboard
 * forwards to refresh_leaderboard.
 */
using UnityEngine;
using Facebook.Unity;
using Facebook.MiniJSON;

public class WidgetFacebookFriend : MonoBehaviour
{
  [SerializeField] private UILabel m_label_name;
  [SerializeField] private UILabel m_label_score;
  [SerializeField] private UITexture m_texture_picture;

  public void display_highest_leaderboard()
  {
    refresh_leaderboard();
  }

  public void refresh_leaderboard()
  {
  }
}
