/*
 * Moves this transform to a board tile's screen position: the serialized board position on each
 * enable, or any given position on request. An invalid index or a missing tile leaves the
 * transform where it is. Awake caches the transform before OnEnable first uses it.
 */
using UnityEngine;

public class WidgetSnapToTile : MonoBehaviour
{
    [SerializeField] private IntVector2 m_board_position;

    private Transform m_transform;

    public void snap_to_tile(IntVector2 position = null)
    {
        // A null argument falls back to the serialized position.
        if (position == null)
            position = m_board_position;

        if (BoardManager.Instance.is_valid_index(position) == false)
            return;

        Transform tile = BoardManager.Instance.get_tile_transform(position);
        if (tile == null)
            return;

        m_transform.position = tile.screen_position();
    }

    private void OnEnable()
    {
        snap_to_tile(m_board_position);
    }

    protected virtual void Awake()
    {
        m_transform = transform;
    }
}
