/*
 * Base for pooled widgets placed over board tiles. A tile index is turned into an anchor transform
 * through BoardManager, then into the screen position the widget moves to. Subclasses can override
 * get_widget_anchor to use a different anchor. Awake caches the transform, so overrides of Awake
 * need to call base.
 */
using UnityEngine;

public abstract class WidgetBoardBase : ResourceBase
{
  protected Transform m_transform;
  /*================
  * Public Methods
  *================*/
  public bool snap_to_tile(IntVector2 position)
  {
    var board_manager = MonoBehaviourSingleton<BoardManager>.Instance;
    // An invalid tile leaves the widget where it is and returns false.
    if (false == board_manager.is_valid_index(position))
      return false;

    m_transform.position = get_screen_position(position);
    return true;
  }

  /*================
  * Private Methods
  *================*/
  protected virtual Transform get_widget_anchor(IntVector2 position)
  {
    var board_manager = MonoBehaviourSingleton<BoardManager>.Instance;
    return board_manager.get_widget_anchor_from_index(position);
  }

  protected Vector3 get_screen_position(IntVector2 position)
  {
    var anchor = get_widget_anchor(position);
    if (anchor == null)
      return Vector3.zero;

    return (Vector3)anchor.screen_position();
  }

  protected virtual void Awake()
  {
    m_transform = transform;
  }
}
