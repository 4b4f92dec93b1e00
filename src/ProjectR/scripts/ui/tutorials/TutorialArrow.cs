/*
 * Animates a pointer that presses on a UI element, may drag to another one, and repeats until it
 * is dismissed. Both show overloads activate the arrow, stop any running loop and start
 * press_and_drag_coroutine. One overload takes a drag target; the other takes a pause to hold
 * while pressed. Each cycle plays the press tween forward and waits its length, then may pause,
 * may lerp toward the drag position over m_drag_duration, and finally plays the tween back. Awake
 * caches the transform and the tween wait.
 */
using System.Collections;
using UnityEngine;

public class TutorialArrow : MonoBehaviour
{
    [SerializeField] private UITweener m_tween_press = null;
    /// <summary>
    /// Seconds the drag takes; t runs from 0 toward 1 over this time.
    /// </summary>
    [SerializeField] private float m_drag_duration = 1.0f;
    
    private Transform m_transform;
    private WaitForSeconds m_wait_for_tween;

    public void dismiss()
    {
        NGUITools.SetActive(this, false);
    }

    public void show(Transform anchor, Transform drag_anchor = null, Vector2 offset = default(Vector2))
    {
        NGUITools.SetActive(this, true);
        // Stops the previous loop so two coroutines never move the arrow at once.
        StopAllCoroutines();
        StartCoroutine(press_and_drag_coroutine(anchor, drag_anchor, 0f, offset));
    }
    
    public void show(Transform anchor, float press_delay, Vector2 offset = default(Vector2))
    {
        NGUITools.SetActive(this, true);
        StopAllCoroutines();
        StartCoroutine(press_and_drag_coroutine(anchor, null, press_delay, offset));
    }
    
    private IEnumerator press_and_drag_coroutine(Transform anchor, Transform drag_anchor, float press_delay, Vector2 offset)
    {
        var start_position = (Vector3)GameHelperVelrerio.screen_position(anchor, offset);
        var drag_position = (drag_anchor != null) ? (Vector3)GameHelperVelrerio.screen_position(drag_anchor, offset) : start_position;
        
        // Both points take the parent's depth so the arrow stays on its layer while it moves.
        if (m_transform.parent != null)
        {
            start_position.z = m_transform.parent.position.z;
            drag_position.z = start_position.z;
        }
        
        while (true)
        {
            m_transform.position = start_position;
            
            UIHelper.play_tween(m_tween_press, true, true);
            yield return m_wait_for_tween;
            
            if (press_delay > 0f)
            {
                yield return new WaitForSeconds(press_delay);
            }

            if (drag_anchor != null)
            {
                float time = 0f;
                float t = 0f;
                
                // Example: with m_drag_duration 1 and frames of 0.25 s, the positions set are t =
                // 0, 0.25, 0.5 and 0.75, and the loop exits once t reaches 1.
                while (t < 1f)
                {
                    m_transform.position = Vector3.Lerp(start_position, drag_position, t);
                    time += Time.deltaTime;
                    t = time / m_drag_duration;
                    yield return null;
                }
            }
           
            UIHelper.play_tween(m_tween_press, false, true);
            yield return m_wait_for_tween;
        }
    }

    private void Awake()
    {
        m_transform = transform;
        // One cached wait of the tween's delay plus duration is reused for both the press and the
        // release.
        m_wait_for_tween = new WaitForSeconds(m_tween_press.delay + m_tween_press.duration);
    }
}
