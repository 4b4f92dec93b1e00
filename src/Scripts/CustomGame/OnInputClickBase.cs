/*
 * Base for components that call on_click after a fresh touch is followed by a release while
 * enabled.
 */
using UnityEngine;

public abstract class OnInputClickBase : MonoBehaviour
{
    private bool m_new_touch;

    public abstract void on_click();

    private void on_input_changed_listener(InputState previous, InputState current)
    {
        if (m_new_touch)
        {
            // Any input state other than Release keeps waiting for the release.
            if (current == InputState.Release)
            {
                m_new_touch = false;
                on_click();
            }
        }
        else if (current == InputState.NewTouch)
        {
            m_new_touch = true;
        }
    }

    private void OnEnable()
    {
        // Cleared on enable, so a touch that began before enabling is never treated as a click.
        m_new_touch = false;
        InputHandler.on_input_changed_event += on_input_changed_listener;
    }

    private void OnDisable()
    {
        InputHandler.on_input_changed_event -= on_input_changed_listener;
    }
}
