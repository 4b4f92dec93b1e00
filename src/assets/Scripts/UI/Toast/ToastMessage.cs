/*
 * Timed text toast that is shown directly through show(), without going through any Toaster slot
 * checks, and that counts down once its show tweens finish.
 */
using UnityEngine;

public class ToastMessage : ToastBase
{
    [SerializeField] private UISprite m_icon;
    [SerializeField] private UILabel m_message;

    public void request(string message, float wait_duration = -1, string sprite_name = null)
    {
        StopAllCoroutines();

        // A zero or negative wait, including the default -1, falls back to the inspector's
        // m_wait_duration.
        m_remaining_wait = wait_duration > 0 ? wait_duration : m_wait_duration;
        m_message.text = message;
        // A missing icon or an empty sprite name leaves the current sprite in place.
        if (m_icon != null && !string.IsNullOrEmpty(sprite_name))
        {
            m_icon.spriteName = sprite_name;
        }

        show();
    }

    public override bool is_relevant()
    {
        return m_remaining_wait > 0;
    }

    protected override void on_show_tweens_finished()
    {
        base.on_show_tweens_finished();
        StartCoroutine(waiting_coroutine());
    }
}
