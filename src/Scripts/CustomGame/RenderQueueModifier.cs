/*
 * Each frame, sets the render queue of every renderer under this object just in front of, just
 * behind, or equal to m_target's queue.
 */
using UnityEngine;

public class RenderQueueModifier : MonoBehaviour
{
    public enum QueuePosition
    {
        Back,
        Front,
        Equal
    }

    [SerializeField] private QueuePosition m_type = QueuePosition.Front;
    [SerializeField] private GameObject m_target;
    [SerializeField] private bool m_use_instance_material;

    private Renderer[] m_renderers;
    private Renderer[] m_targets;
    private UIWidget m_ui_widget;
    private int m_last_queue = 0;

    public void Update()
    {
        if (m_target == null)
            return;

        // A negative result means there is no queue yet, such as an NGUI widget without a draw
        // call, so nothing changes.
        int queue = get_target_render_queue();
        if (queue < 0)
            return;

        if (m_type != QueuePosition.Equal)
        {
            // Example: target 3000 gives 3001 for Front and 2999 for Back.
            queue += (m_type == QueuePosition.Front ? 1 : -1);
        }

        // Materials are only written when the queue changes. OnEnable sets m_last_queue to 0 so
        // that re-enabling applies the queue again.
        if (m_last_queue == queue)
            return;

        for (int i = 0, count = m_renderers.Length; i < count; i++)
        {
            Renderer renderer = m_renderers[i];
            if (renderer == null)
                continue;

            if (m_use_instance_material || renderer.sharedMaterial == null)
            {
                // Reading renderer.material gives this renderer its own material instance, so
                // other objects sharing the material are not changed.
                renderer.material.renderQueue = queue;
            }
            else
            {
                renderer.sharedMaterial.renderQueue = queue;
            }
        }

        m_last_queue = queue;
    }

    private int get_target_render_queue()
    {
        // An NGUI widget target uses its draw call's queue. Any other target uses the highest
        // queue among its renderers.
        if (m_ui_widget != null)
        {
            if (m_ui_widget.drawCall == null)
                return -1;

            return m_ui_widget.drawCall.renderQueue;
        }

        int queue = -1;
        for (int i = 0, count = m_targets.Length; i < count; i++)
        {
            Renderer renderer = m_targets[i];
            if (renderer == null)
                continue;

            if (m_use_instance_material)
            {
                queue = Mathf.Max(queue, renderer.material.renderQueue);
            }
            else
            {
                queue = Mathf.Max(queue, renderer.sharedMaterial != null ? renderer.sharedMaterial.renderQueue : renderer.material.renderQueue);
            }
        }

        return queue;
    }

    private void OnEnable()
    {
        m_last_queue = 0;
    }

    private void Awake()
    {
        if (m_target == null)
            return;

        m_renderers = GetComponentsInChildren<Renderer>(true);

        m_ui_widget = m_target.GetComponent<UIWidget>() as UIWidget;
        if (m_ui_widget == null)
        {
            m_targets = m_target.GetComponentsInChildren<Renderer>(true);
        }
    }
}
