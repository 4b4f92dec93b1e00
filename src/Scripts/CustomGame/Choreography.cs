/*
 * Plays a staged UI animation: after a show delay it reveals a target and plays the show tweens,
 * then moves the target along a Bezier path with the path tweens, then plays the landing tweens
 * and finishes. Options carry per-play overrides such as text, sprite, attached widget, delay,
 * scale and origin. reset_to_beginning copies them into m_options and applies them before the
 * coroutine starts. Child choreographies start when the parent shows, and the parent counts as
 * playing while any child still is. Finishing raises a static event that every live instance
 * hears, so a waiting parent can finish once its last child does.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class Choreography : MonoBehaviour
{
    /// <summary>
    /// Per-play settings; play copies them into the component's own m_options, so a caller's
    /// instance is never kept or changed by a run.
    /// </summary>
    public class Options
    {
        /// <summary>
        /// Entry i is handed to m_sub_choreography[i] when the parent shows; children past the end
        /// of this array get a fresh default Options.
        /// </summary>
        public Choreography.Options[] SubOptions;
        public BezierPath.Options BezierOptions = new BezierPath.Options();	// Options for the Bezier path

        public Transform ChoreographyOrigin; // To be used to spawn near a certain GameObject
        public Vector3 ChoreographyOriginOffset = Vector3.zero;
        public UIAtlas Atlas;
        public ResourceID WidgetID;
        public string SpriteName;   // When not empty, will override whatever sprite is already in the icon object in Choreography.
        public string Text;         // Overrides anything the user has set as text.
        public float ShowDelay;     // When >0, will override the choreographies's initial delay set by the prefab.
        public bool HideTargetAfterLand;    //  When true, will override the choreographies's landing effect of hiding bezier targets
        public bool ScreenSpace;    // When true, options use screen coordinates instead of world coordinates
        public bool DestroyOnFinish;
        public float Scale = 1;     // Scales the bezier target.

        public Options() { }

        /// <summary>
        /// Builds a deep copy, including a new Options for every SubOptions entry.
        /// </summary>
        public Options(Choreography.Options other) { copy(other); }

        /// <summary>
        /// BezierOptions is copied into the existing instance rather than replaced. SubOptions is
        /// rebuilt entry by entry, and when other.SubOptions is null the current array is left
        /// unchanged.
        /// </summary>
        public void copy(Choreography.Options other)
        {
            // Returning on self-copy is what lets play(m_options) and reset_to_beginning() pass
            // m_options through reset_to_beginning(options) without losing its contents.
            if (other == this)
                return;

            BezierOptions.copy(other.BezierOptions);

            ChoreographyOrigin = other.ChoreographyOrigin;
            ChoreographyOriginOffset = other.ChoreographyOriginOffset;
            Atlas = other.Atlas;
            WidgetID = other.WidgetID;
            SpriteName = other.SpriteName;
            Text = other.Text;
            ShowDelay = other.ShowDelay;
            HideTargetAfterLand = other.HideTargetAfterLand;
            ScreenSpace = other.ScreenSpace;
            DestroyOnFinish = other.DestroyOnFinish;
            Scale = other.Scale;

            if (other.SubOptions != null)
            {
                int length = other.SubOptions.Length;
                SubOptions = new Options[length];

                for (int i = 0; i < length; i++)
                {
                    SubOptions[i] = new Options(other.SubOptions[i]);
                }
            }
        }

        /// <summary>
        /// Restores the defaults: Scale back to 1, every other field null, zero or false.
        /// </summary>
        public void reset()
        {
            BezierOptions.reset();
            SubOptions = null;
            ChoreographyOrigin = null;
            ChoreographyOriginOffset = Vector3.zero;
            Atlas = null;
            WidgetID = null;
            SpriteName = null;
            Text = null;
            ShowDelay = 0f;
            HideTargetAfterLand = false;
            ScreenSpace = false;
            DestroyOnFinish = false;
            Scale = 1f;
        }
    }
    //------------------------------------------------------------------
    protected static event Action<Choreography> on_finished_event;
    protected static event Action<Choreography> on_destroy_event;

    [SerializeField] protected UITweener[] m_tweens_show;
    [SerializeField] protected UITweener[] m_tweens_path;
    [SerializeField] protected UITweener[] m_tweens_land;
    /// <summary>
    /// Children are dropped from this list by on_destroy_listener when they are destroyed.
    /// </summary>
    [SerializeField] protected List<Choreography> m_sub_choreography;
    [SerializeField] protected BezierPath m_bezier;
    [SerializeField] protected UILabel m_label;
    [SerializeField] protected WidgetIcon2D m_icon;
    [SerializeField] protected Transform m_widget_attach;
    [SerializeField] private SoundType m_on_bezier_play_sound = SoundType.Invalid;
    [SerializeField] private SoundType m_on_bezier_finish_sound = SoundType.Invalid;
    [SerializeField] protected float m_show_delay;
    [SerializeField] protected bool m_hide_target_after_land;
    [SerializeField] protected bool m_screen_space;
    /// <summary>
    /// The sign picks the random range: -30 gives a start tilt between -30 and 0 degrees, and 30
    /// gives one between 0 and 30.
    /// </summary>
    [SerializeField, Range(-179, 179)] protected float m_random_rotation;
    /// <summary>
    /// Together with m_max_scale, a random factor applied on top of Options.Scale. It is only used
    /// when either bound differs from 1.
    /// </summary>
    [SerializeField, Range(0.01f, 10.0f)] protected float m_min_scale = 1f;
    [SerializeField, Range(0.01f, 10.0f)] protected float m_max_scale = 1f;

    protected Transform m_transform;
    protected bool m_playing;
    /// <summary>
    /// Reused for every play and reset in on_finished, so values from one run do not carry into the
    /// next.
    /// </summary>
    protected Options m_options = new Options();
    /// <summary>
    /// Pooled widget attached in reset_to_beginning. It is returned to the pool in on_finished or
    /// OnDestroy.
    /// </summary>
    protected IPoolResource m_widget;

    //------------------------------------------------------------------

    protected virtual void Awake()
    {
        m_transform = transform;
        set_listeners();
    }

    /// <summary>
    /// This check is recursive, because each child's Playing also checks its own children.
    /// </summary>
    public bool Playing
    {
        get
        {
            if (m_sub_choreography != null)
            {
                for (int i = 0, count = m_sub_choreography.Count; i < count; i++)
                {
                    if (m_sub_choreography[i].Playing)
                        return true;
                }
            }
            return m_playing;
        }
    }

    public BezierPath BezierPath
    {
        get { return m_bezier; }
        set { m_bezier = value; }
    }

    //------------------------------------------------------------------

    public void play() { play(m_options); }

    /// <summary>
    /// Clears the options and registers the caller's listener on the Bezier finished event before
    /// running with defaults.
    /// </summary>
    public virtual void play(System.Action on_bezier_finished_listener)
    {
        m_options.reset();
        m_options.BezierOptions.OnFinishedEvent += on_bezier_finished_listener;
        play(m_options);
    }

    /// <summary>
    /// Runs with default choreography settings but the given Bezier settings.
    /// </summary>
    public virtual void play(BezierPath.Options bezier_options)
    {
        m_options.reset();
        m_options.BezierOptions.copy(bezier_options);
        play(m_options);
    }

    /// <summary>
    /// The GameObject is activated before StartCoroutine, because Unity cannot start a coroutine on
    /// an inactive object.
    /// </summary>
    public virtual void play(Options options)
    {
        m_playing = true;
        this.gameObject.SetActive(true);
        reset_to_beginning(options);
            
        StartCoroutine(wait_to_show_coroutine());
    }

    private void reset_position()
    {
        // Only world-space runs with an origin are repositioned.
        if (!m_options.ScreenSpace && !m_screen_space && m_options.ChoreographyOrigin != null)
        {
            Vector3 position = Vector3.zero;
            // The origin is projected to screen through the UI camera if it is on the UI layer,
            // and through the main camera otherwise. The result is mapped back to world space with
            // the UI camera, so the choreography sits over the origin on screen.
            if (m_options.ChoreographyOrigin.gameObject.layer == LayerDefinitions.UI)
            {
                position = UIManager.Camera2D.WorldToScreenPoint(m_options.ChoreographyOrigin.position + m_options.ChoreographyOriginOffset);
            }
            else
            {
                position = Main.Camera.WorldToScreenPoint(m_options.ChoreographyOrigin.position + m_options.ChoreographyOriginOffset);
            }
            // Keeps the parent's depth, so only x and y follow the origin.
            position.z = m_transform.parent.position.z;
            m_transform.position = UIManager.Camera2D.ScreenToWorldPoint(position);
        }
    }

    public void reset_to_beginning()
    {
        m_options.reset();
        reset_to_beginning(m_options);
    }

    public void reset_to_beginning(Choreography.Options options)
    {
        m_options.copy(options);

        reset_position();

        if (m_label != null)
        {
            // An empty or null Text hides the label through alpha 0 instead of clearing its text.
            if (!string.IsNullOrEmpty(m_options.Text))
            {
                m_label.text = m_options.Text;
                m_label.alpha = 1f;
            }
            else
            {
                m_label.alpha = 0f;
            }
        }

        if (m_icon != null)
        {
            m_icon.change_sprite(m_options.SpriteName, m_options.Atlas);
            m_icon.Sprite.alpha = 1f;
        }

        if (m_widget_attach != null)
        {
            // Keeps the IPoolResource so the widget can be handed back to the pool later.
            GameObject widget = UIHelper.attach_widget(m_options.WidgetID, m_widget_attach);
            m_widget = widget.GetComponent<IPoolResource>();
            NGUITools.SetActive(widget, true);
        }   

        // All three tween groups are rewound so a replay starts from their first frame.
        if (m_tweens_land != null)
        {
            for (int i = 0, count = m_tweens_land.Length; i < count; i++)
            {
                m_tweens_land[i].ResetToBeginning();
            }
        }

        if (m_tweens_path != null)
        {
            for (int i = 0, count = m_tweens_path.Length; i < count; i++)
            {
                m_tweens_path[i].ResetToBeginning();
            }
        }

        if (m_tweens_show != null)
        {
            for (int i = 0, count = m_tweens_show.Length; i < count; i++)
            {
                m_tweens_show[i].ResetToBeginning();
            }
        }

        m_bezier.reset_to_beginning(m_options.BezierOptions);

        // When either delay applies, the target stays hidden until on_show runs after the wait.
        if (m_options.ShowDelay > 0f || m_show_delay > 0f)
        {
            m_bezier.Target.gameObject.SetActive(false);
        }

        if (m_random_rotation != 0)
        {
            m_bezier.Target.transform.Rotate(0, 0, m_random_rotation < 0 ? UnityEngine.Random.Range(m_random_rotation, 0) : UnityEngine.Random.Range(0, m_random_rotation));
        }

        // Example: Scale 2 with bounds 0.5 and 1.5 gives a final scale between 1 and 3.
        float scale = options.Scale;
        if (m_min_scale != 1f || m_max_scale != 1f)
        {
            scale *= UnityEngine.Random.Range(m_min_scale, m_max_scale);
        }
        m_bezier.Target.transform.localScale = Vector3.one * (scale);
    }
    
    /// <summary>
    /// Returns the duration of choreography for the current settings.  Use after having called reset_to_beginning() 
    /// </summary>
    public float calculate_duration(Options options)
    {
        // Effective delay plus show tweens, land tweens and path duration: 0.5 + 0.3 + 0.2 + 1
        // gives 2.0. Path tweens are not counted.
        float duration = m_options.ShowDelay > 0f ? m_options.ShowDelay : m_show_delay;
        duration += UIHelper.get_tween_duration(m_tweens_show);
        duration += UIHelper.get_tween_duration(m_tweens_land);
        duration += m_bezier.Duration;
        return duration;
    }

    //------------------------------------------------------------------

    protected virtual void set_listeners()
    {
        on_finished_event += on_finished_listener;
        on_destroy_event += on_destroy_listener;
    }

    protected virtual void remove_listeners()
    {
        on_finished_event -= on_finished_listener;
        on_destroy_event -= on_destroy_listener;
    }

    protected virtual void on_show()
    {
        // Reveals the target hidden during reset_to_beginning.
        if (!m_bezier.Target.gameObject.activeSelf)
        {
            m_bezier.Target.gameObject.SetActive(true);
        }
    }

    protected virtual bool on_finished()
    {
        // m_playing is cleared first, so Playing now reflects only the children. If any child
        // still runs, this returns false and the parent finishes later through
        // on_finished_listener.
        m_playing = false;
        if (Playing)
            return false;

        // Raised before m_options.reset, so listeners still see this run's options.
        if (on_finished_event != null)
            on_finished_event(this);

        if (m_widget != null)
        {
            m_widget.return_to_pool();
            m_widget = null;
        }

        if (m_options.DestroyOnFinish)
        {
            Destroy(gameObject);
        }
        // Clean up options for next play.
        m_options.reset();

        return true;
    }

    //------------------------------------------------------------------

    private IEnumerator wait_to_show_coroutine()
    {
        // Options.ShowDelay wins when it is above 0; otherwise the prefab's m_show_delay is used.
        yield return new WaitForSeconds(m_options.ShowDelay > 0f ? m_options.ShowDelay : m_show_delay);
        // Repositions again after the wait, so an origin that moved during the delay is followed.
        reset_position();
        on_show();

        if (m_sub_choreography != null)
        {
            for (int i = 0; i < m_sub_choreography.Count; i++)
            {
                Options options = m_options.SubOptions != null && i < m_options.SubOptions.Length ? m_options.SubOptions[i] : new Options();				
                m_sub_choreography[i].play(options);
            }
        }

        UITweener final_tween = UIHelper.play_tweens(m_tweens_show, true);
        if (final_tween != null)
        {
            // The path starts once the last show tween's delay plus duration has passed, or at
            // once when there is no show tween.
            GameHelper.wait_to_call(this, () => { play_path(); }, final_tween.delay + final_tween.duration);
        }else
        {
            play_path();
        }
    }

    private void play_path()
    {
        // Chains the landing stage to the end of the path.
        m_options.BezierOptions.OnFinishedEvent += on_bezier_finished;
        MonoBehaviourSingleton<SoundManager>.Instance.play_sound(m_on_bezier_play_sound);
        m_bezier.play(m_options.BezierOptions);
        UIHelper.play_tweens(m_tweens_path, true);
        if (m_random_rotation != 0)
        {
            // Turns the target from its random start tilt back to zero over the length of the
            // path.
            UIHelper.begin_rotation(m_bezier.Target, m_bezier.Duration, m_bezier.Target.transform.localRotation.eulerAngles, Vector3.zero);
        }
    }
        
    private void on_bezier_finished()
    {
        MonoBehaviourSingleton<SoundManager>.Instance.play_sound(m_on_bezier_finish_sound);
        // With no landing tween, on_finished runs directly, so the hide-after-land step is
        // skipped.
        UITweener final_tween = UIHelper.play_tweens(m_tweens_land, true);
        if (final_tween != null)
        {
            GameHelper.wait_to_call(this, () => { on_land_finished(); }, final_tween.delay + final_tween.duration);
        }
        else
        {
            on_finished();
        }   
    }

    private void on_land_finished()
    {
        if (m_hide_target_after_land || m_options.HideTargetAfterLand)
        {
            if (m_bezier.Target.gameObject.activeSelf)
            {
                m_bezier.Target.gameObject.SetActive(false);            
            }
        }

        on_finished();
    }

    //------------------------------------------------------------------

    private void on_finished_listener(Choreography choreography)
    {
        // Runs for every instance that finishes. It acts only when this instance has ended its own
        // run, is active, and the sender is one of its children. on_finished then re-checks
        // whether any child is still running.
        if (m_playing || !gameObject.activeSelf)
            return;

        if (m_sub_choreography != null && m_sub_choreography.Contains(choreography))
        {
            on_finished();
        }
    }

    private void on_destroy_listener(Choreography choreography)
    {
        // Removes destroyed children so Playing no longer checks them.
        if (m_sub_choreography != null && m_sub_choreography.Contains(choreography))
        {
            m_sub_choreography.Remove(choreography);
        }
    }

    private void OnDestroy()
    {
        // Unsubscribes from the static events first, so this instance does not react to its own
        // destroy event.
        remove_listeners();
        if (m_widget != null)
        {
            m_widget.return_to_pool();
            m_widget = null;
        }

        if (on_destroy_event != null)
            on_destroy_event(this);
    }
}
