/*
 * Base behaviour for one toast: it slides in through its show tweens, optionally counts down, and
 * slides out through its dismiss tweens. While either set of tweens plays, IsTweening is true, and
 * a timed callback clears it when the returned tween's delay plus duration has passed. The static
 * events then tell listeners such as the Toaster which toast finished showing, finished dismissing
 * or was clicked. Subclasses decide when they are worth showing by overriding is_relevant, which
 * is false by default, and can override fetch_priority and add_listeners. Priority is fetched in
 * Awake, in setup and again on every dismiss.
 */
using System;
using UnityEngine;
using System.Collections;

public abstract class ToastBase : MonoBehaviour
{
    public int Priority { get; private set; }
    public string ClassName { get; private set; }
    public bool IsTweening { get; private set; }
    [SerializeField] private Toaster.Side m_side = Toaster.Side.Invalid;
    [SerializeField] private int m_priority;
    [SerializeField] private int m_editor_sort_order;
    [SerializeField] private bool m_dismiss_by_popup = true;
    [SerializeField] private bool m_dismiss_on_click = true;
    [SerializeField] private bool m_ignore_cooldown;
    [SerializeField] private bool m_ignore_popups;
    [SerializeField] protected float m_wait_duration;
    [SerializeField] protected UITweener[] m_tweens_show;
    [SerializeField] protected UITweener[] m_tweens_dismiss;
    protected Transform m_transform;
    protected float m_remaining_wait;

    /// <summary>
    /// These events are static, so they are shared by every toast, and each handler receives the
    /// toast that raised them.
    /// </summary>
    public static event Action<ToastBase> on_show_tweens_finished_event;
    public static event Action<ToastBase> on_dismiss_tweens_finished_event;
    public static event Action<ToastBase> on_toast_click_event;

    public bool DismissByPopup { get { return m_dismiss_by_popup; } }
    public bool IgnoreCooldown { get { return m_ignore_cooldown; } }
    public bool IgnorePopups { get { return m_ignore_popups; } }
    public float RemainingWait { get { return m_remaining_wait; } }
    public Toaster.Side Side { get { return m_side; } }

    /// <summary>
    /// The Conditional attributes drop calls to this method unless UNITY_EDITOR or DEBUG is
    /// defined.
    /// </summary>
    [System.Diagnostics.Conditional("UNITY_EDITOR")]
    [System.Diagnostics.Conditional("DEBUG")]
    public void editor_validate()
    {
        if (m_side == Toaster.Side.Invalid)
        {
            return;
        }

        // The sort order is clamped to the side's count and inverted into a priority. On
        // BottomRight (count 3), sort order 1 gives priority 2, and sort order 5 clamps to 3 and
        // gives priority 0.
        int num_toasts = Toaster.NUM_TOASTS[m_side];
        m_editor_sort_order = Mathf.Clamp(m_editor_sort_order, 0, num_toasts);
        m_priority = num_toasts - m_editor_sort_order;
    }

    /// <summary>
    /// Called once per toast by the Toaster's Awake, which also finds inactive children, so it can
    /// run before this toast's own Awake.
    /// </summary>
    public virtual void setup()
    {
        add_listeners();
        Priority = fetch_priority();
    }

    public virtual void show()
    {
        // Stops any running waiting_coroutine and other coroutines on this behaviour, so an
        // earlier countdown cannot dismiss the newly shown toast.
        StopAllCoroutines();

        NGUITools.SetActive(gameObject, true);
        MonoBehaviourSingleton<SoundManager>.Instance.play_sound(SoundType.UIToastSlide, 0.0f, 1.0f);

        UITweener tween = UIHelper.play_tweens(m_tweens_show, true, !IsTweening);

        // When no tween is returned, IsTweening stays unchanged and no finished callback or show
        // event follows.
        if (tween != null)
        {
            IsTweening = true;
            GameHelper.wait_to_call(this, on_show_tweens_finished, tween.duration + tween.delay);
        }
    }

    public virtual void dismiss(bool play_tweens = true)
    {
        StopAllCoroutines();

        // Re-fetching here ends any boost from set_to_ultra_priority once the toast leaves.
        Priority = fetch_priority();
        MonoBehaviourSingleton<SoundManager>.Instance.play_sound(SoundType.UIToastSlide, 0.0f, 1.0f);
        m_remaining_wait = 0.0f;

        if (play_tweens)
        {
            UITweener tween = UIHelper.play_tweens(m_tweens_dismiss, true, !IsTweening);

            if (tween != null)
            {
                IsTweening = true;
                GameHelper.wait_to_call(this, on_dismiss_tweens_finished, tween.duration + tween.delay);
            }
        }
        else
        {
            // Without tweens, the dismiss tweens are reset and the finish step runs at once, so
            // the object is deactivated and the dismiss event is raised before this call returns.
            UIHelper.reset_tweens(m_tweens_dismiss, true);
            on_dismiss_tweens_finished();
        }
    }

    public virtual void on_click()
    {
        // A click while the toast is sliding never dismisses it, but the click event is still
        // raised in every case.
        if (!IsTweening && m_dismiss_on_click)
        {
            dismiss(true);
        }

        if (on_toast_click_event != null)
        {
            on_toast_click_event(this);
        }
    }

    public void set_show_tween_delay(float delay)
    {
        // Unlike on_show_tweens_finished, this loop does not skip null entries, so every element
        // of m_tweens_show must be assigned.
        for (int i = 0; i < m_tweens_show.Length; ++i)
        {
            m_tweens_show[i].delay = delay;
        }
    }

    public virtual bool is_relevant()
    {
        return false;
    }

    /// <summary>
    /// int.MaxValue beats any other priority in the Toaster's comparisons, except an active toast
    /// that is also at int.MaxValue. The boost lasts until the next fetch_priority call.
    /// </summary>
    public void set_to_ultra_priority()
    {
        Priority = int.MaxValue;
    }

    public virtual void add_listeners()
    {
    }

    /// <summary>
    /// This is useful when we want to override a toast's priority dynamically, as the method is deferred.
    /// </summary>
    protected virtual int fetch_priority()
    {
        return m_priority;
    }

    protected virtual void on_show_tweens_finished()
    {
        // Each tweened transform is snapped to its reset local state, or to the target of a
        // position tween. MarkAsChanged is then broadcast so child widgets refresh.
        for (int i = 0, size = m_tweens_show.Length; i < size; ++i)
        {
            if (m_tweens_show[i] == null)
            {
                continue;
            }

            Transform transform = m_tweens_show[i].transform;
            GameHelper.reset_locals(transform);

            TweenPosition tween_position = m_tweens_show[i] as TweenPosition;
            
            if (tween_position != null)
            {
                transform.localPosition = tween_position.to;
            }

            transform.BroadcastMessage("MarkAsChanged", SendMessageOptions.DontRequireReceiver);
        }

        IsTweening = false;

        if (on_show_tweens_finished_event != null)
        {
            on_show_tweens_finished_event(this);
        }
    }

    protected virtual void on_dismiss_tweens_finished()
    {
        NGUITools.SetActive(gameObject, false);

        IsTweening = false;

        if (on_dismiss_tweens_finished_event != null)
        {
            on_dismiss_tweens_finished_event(this);
        }
    }

    protected virtual void on_pause_tweens_finished()
    {
        NGUITools.SetActive(gameObject, false);
    }

    /// <summary>
    /// Counts m_remaining_wait down in steps of at most 0.5 s. Starting from 1.2, the waits are
    /// 0.5, 0.5 and 0.2, leaving 0.7, 0.2 and then 0 once clamped. The countdown ends early when
    /// is_relevant turns false, and dismiss always follows the loop.
    /// </summary>
    protected IEnumerator waiting_coroutine()
    {
        while (m_remaining_wait > 0)
        {
            yield return new WaitForSeconds(Math.Min(m_remaining_wait, 0.5f));

            if (is_relevant())
            {
                m_remaining_wait = Mathf.Max(0, m_remaining_wait - 0.5f);
            }
            else
            {
                m_remaining_wait = 0;
            }

            // The subclass hook runs to completion on every tick before the next wait begins.
            yield return StartCoroutine(on_wait());
        }

        dismiss();
    }

    protected virtual IEnumerator on_wait()
    {
        yield break;
    }

    /// <summary>
    /// Clearing the flag on both enable and disable keeps a toast that was deactivated mid-tween
    /// from counting as still tweening.
    /// </summary>
    private void OnEnable()
    {
        IsTweening = false;
    }

    private void OnDisable()
    {
        IsTweening = false;
    }

    protected virtual void Awake()
    {
        m_transform = transform;
        // Stores the full name of the runtime type, so subclasses report their own name.
        ClassName = GetType().ToString();
        Priority = fetch_priority();
    }
}
