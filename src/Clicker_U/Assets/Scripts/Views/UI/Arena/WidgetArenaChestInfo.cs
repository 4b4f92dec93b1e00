/*
 * Displays a chest model and its card count for a ChestDefinition, and reports clicks through a
 * static event shared by every instance. Awake has to run before populate, because populate plays
 * the Animation found on the chest anchor. return_to_pool gives back the chest model created
 * there.
 */
using System;
using UnityEngine;

public class WidgetArenaChestInfo : MonoBehaviour
{
  public static Action<WidgetArenaChestInfo> on_widget_arena_chest_info_clicked_event = null;

  /*================
  * Private Fields - Serialized
  *================*/
  [SerializeField]
  private Transform m_anchor_chest;

  [SerializeField]
  private Transform m_chest_info_anchor;

  [SerializeField]
  private UILabel m_label_total_cards;

  /*================
  * Private Fields - NOT Serialized
  *================*/
  protected Animation m_animation;
  protected WidgetChest m_widget_chest;

  /*================
  * Properties
  *================*/
  public ChestDefinition ChestDefinition { get; private set; }
  public Transform ChestInfoAnchor
  {
    get
    {
      return m_chest_info_anchor;
    }
  }

  /*================
  * Public Methods
  *================*/
  public void populate(ChestDefinition chest)
  {
    ChestDefinition = chest;
    // Shows the count with a leading x, such as x12.
    m_label_total_cards.text = string.Format("x{0}", chest.TotalCards);

    m_widget_chest = WidgetChest.create(chest.ChestType, m_anchor_chest);
    // The animation plays only when a chest model could be created for this chest type.
    if (null != m_widget_chest)
      m_animation.Play();
  }

  /// <summary>
  /// Pools the chest model made by populate, if there is one; the ChestDefinition and labels are
  /// left as they are.
  /// </summary>
  public void return_to_pool()
  {
    if (m_widget_chest != null)
      m_widget_chest.return_to_pool();
  }

  /*================
  * MonoBehavior Messages
  *================*/
  private void Awake()
  {
    m_animation = m_anchor_chest.GetComponent<Animation>();
  }

  public void OnClick()
  {
    if (null != on_widget_arena_chest_info_clicked_event)
      on_widget_arena_chest_info_clicked_event(this);
  }
}
