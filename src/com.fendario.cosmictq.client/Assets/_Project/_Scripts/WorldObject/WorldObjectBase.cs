/*
 * Gives a pooled world object its visual and drives it from code: the visual is a prefab instance
 * or the object itself, with an Animator, renderers, attach points, sounds, effects and camera
 * shakes. Awake caches the transform, the root attach point and a property block, then loads the
 * visual, and OnEnable defers Animator setup to init_animator. spawn resets state when the object
 * comes into use, and return_to_pool removes listeners and stops animations. Tint, fade, flicker,
 * scale, facing and Animator speed each run in their own tracked coroutine, and a new request
 * stops the old one. Fade owns the alpha of the shared m_tint and tint or flicker own its RGB.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using UnityEngine;

/// <summary>
/// Read-only inspector data pairing a damage threshold with a time scale and a duration.
/// </summary>
[Serializable]
public class TimeScaleDefinition
{
    [SerializeField] private float m_damage_intensity_threshold;
    [SerializeField] private float m_time_scale;
    [SerializeField] private float m_duration;

    public float DamageIntensityThreshold { get { return m_damage_intensity_threshold; } }
    public float TimeScale { get { return m_time_scale; } }
    public float Duration { get { return m_duration; } }
}

public class WorldObjectBase : ResourceBase
{
    /// <summary>
    /// Both sentinels are negative, so neither can name an entry of m_visual_effects.
    /// </summary>
    public const int VISUAL_EFFECT_INDEX_NONE = -1;
    public const int VISUAL_EFFECT_INDEX_GENERIC = -2;

    // Visual
    [SerializeField] private GameObject m_prefab_visual;
    [SerializeField] private RuntimeAnimatorController m_animator_controller;
    [SerializeField] protected Transform m_transform_rotation;
    [SerializeField] protected List<AttachPoint> m_attach_points;
    [SerializeField] protected List<VisualEffectController> m_visual_effects;

    // Audio
    [SerializeField] protected PlaySoundData[] m_play_sounds;

    // Camera
    [SerializeField] private List<CameraShakeDefinition> m_camera_shake_definitions = new List<CameraShakeDefinition>();

    // Animation    
    [SerializeField] protected float m_move_speed = 1.0f;
    [SerializeField] protected float m_rotation_speed = 90.0f;
    /// <summary>
    /// Logical facing, which can change before the rotation has finished turning; the rotations are
    /// computed relative to m_direction_default.
    /// </summary>
    public Direction Direction { get; protected set; } // direction this world object is facing
    protected Direction m_direction_default = Direction.East;
    protected Animator m_animator;
    protected AnimStateMachineBase m_anim_state_machine;
    protected GameObject m_current_visual;
    /// <summary>
    /// Filled from the Animator's parameters in load_visual_prefab and keyed by nameHash; entries
    /// are only ever set to true.
    /// </summary>
    protected Dictionary<int, bool> m_has_anim_param = new Dictionary<int, bool>();

    // Color
    protected MaterialPropertyBlock m_mat_property_block;
    protected Renderer[] m_renderers;
    protected BattlePlayerType m_owner_type = BattlePlayerType.Invalid;
    /// <summary>
    /// Current colour sent to the renderers; fade writes its alpha and tint or flicker write its
    /// RGB, so they can run together.
    /// </summary>
    protected Color m_tint = Color.white;
    /// <summary>
    /// Each coroutine has its own handle so its starter can stop the previous run; OnDisable nulls
    /// only the fade, tint and flicker handles.
    /// </summary>
    private Coroutine m_fade_coroutine;
    private Coroutine m_time_scale_coroutine;
    private Coroutine m_tint_coroutine;
    private Coroutine m_tint_flicker_coroutine;
    private Coroutine m_direction_coroutine;
    private Coroutine m_scale_coroutine;

    public bool IsMute { get; protected set; }
    public List<AttachPoint> AttachPoints { get { return m_attach_points; } }
    /// <summary>
    /// True while a flicker handle is held; stop_tint_flicker and start_tint_flicker clear it.
    /// </summary>
    public bool IsFlickering { get { return m_tint_flicker_coroutine != null; } }
    public BattlePlayerType OwnerType
    {
        get { return m_owner_type; }
        // Every owner change recomputes the default facing through on_owner_changed.
        protected set
        {
            m_owner_type = value;
            on_owner_changed();
        }
    }
    
    public Transform Transform
    {
        get
        {
            if (m_transform == null)
            {
                m_transform = transform;
            }

            return m_transform;
        }
    }

    /// <summary>
    /// Falls back to the root transform when no separate rotation transform is assigned; rotation,
    /// the visual's parent and scale() all use it, while the Scale property reads the root.
    /// </summary>
    public Transform TransformRotation
    {
        get
        {
            if (m_transform_rotation == null)
            {
                m_transform_rotation = Transform;
            }

            return m_transform_rotation;
        }
    }

    public Vector3 LocalPosition { get { return Transform.localPosition; } set { Transform.localPosition = value; } }
    public Vector3 Position { get { return Transform.position; } set { Transform.position = value; } }
    public Quaternion LocalRotation { get { return TransformRotation.localRotation; } set { TransformRotation.localRotation = value; } }
    public Vector3 Scale { get { return Transform.localScale; } set { Transform.localScale = value; } }
    public Vector2 ScreenPosition { get { return GameHelperTacticz.screen_position(m_transform); } }
    public Transform Parent { get { return m_transform.parent; } set { m_transform.parent = value; } }
    public List<VisualEffectController> VisualEffects { get { return m_visual_effects; } }

    protected Transform m_transform;

    /// <summary>
    /// Zero means the "_Color" id has not been looked up yet; Awake fills it once for all
    /// instances.
    /// </summary>
    private static int s_color_id = 0;

    private AttachPoint m_root_attach_point;
    public static event Action<WorldObjectBase> on_world_object_spawn_event;
    private bool m_is_animator_initialized;
    /// <summary>
    /// Sets Direction at once, then turns toward the matching rotation; returns the running
    /// coroutine, or null when rotation_duration is zero or less and the turn is instant.
    /// </summary>
    public virtual Coroutine face_direction(Direction direction, float rotation_duration)
    {
        Direction = direction;
        return this.face_direction(get_rotation(direction), rotation_duration);
    }

    public override void return_to_pool()
    {
        base.return_to_pool();

        remove_listeners();
        stop_animations();
    }

    /// <summary>
    /// Without an Animator this does nothing; otherwise it cancels any ramp. For example, a ramp
    /// from speed 1 to 0.2 over 0.5 s gives 0.6 after 0.25 s.
    /// </summary>
    public virtual void set_time_scale(float time_scale, float ramp_duration = 0.0f)
    {
        if (m_animator == null)
        {
            return;
        }

        if (m_time_scale_coroutine != null)
        {
            StopCoroutine(m_time_scale_coroutine);
            m_time_scale_coroutine = null;
        }

        if (ramp_duration <= 0.0f)
        {
            m_animator.speed = time_scale;
        }
        else
        {
            m_time_scale_coroutine = StartCoroutine(time_scale_coroutine(time_scale, ramp_duration));
        }
    }

    /// <summary>
    /// Resets the object for reuse: default facing, unmuted, visual and renderers on, opaque white
    /// tint, and Animator speed matching WorldObjectManager.TimeScale; the spawn event fires last,
    /// after all state is set.
    /// </summary>
    public virtual void spawn()
    {
        add_listeners();
        Direction = m_direction_default;
        IsMute = false;

        if (m_current_visual != null)
        {
            m_current_visual.SetActive(true);
        }

        toggle_renderers(true);
        // Goes through set_tint directly, so alpha returns to 1 too, but fade and tint coroutines
        // are not stopped.
        set_tint(Color.white);

        if (m_animator != null)
        {
            m_animator.speed = WorldObjectManager.TimeScale;
        }

        if (on_world_object_spawn_event != null) { on_world_object_spawn_event(this); }
    }

    /// <summary>
    /// Out-of-range indices are ignored; try_play_sound still skips playback while IsMute is set.
    /// </summary>
    public virtual void play_sound(int index)
    {
        if (!m_play_sounds.is_index_valid(index))
        {
            return;
        }

        try_play_sound( m_play_sounds[index] );
    }

    /// <summary>
    /// Returns null for an out-of-range index; otherwise the effect entry spawns itself on this
    /// object.
    /// </summary>
    public virtual VisualEffectBase spawn_visual_effect(int index)
    {
        if (!m_visual_effects.is_index_valid(index))
        {
            return null;
        }

        return m_visual_effects[index].spawn_effect(this);
    }

    public virtual void stop_animations()
    {
    }

    public override void editor_validate()
    {
        for (int i = 0; i < m_visual_effects.Count; ++i)
        {
        }
    }

    /// <summary>
    /// Conditional: calls are compiled out unless UNITY_EDITOR is defined, as with the other editor
    /// and sandbox helpers.
    /// </summary>
    [System.Diagnostics.Conditional("UNITY_EDITOR")]
    public void editor_load_visual_prefab()
    {
        load_visual_prefab();
    }

    /// <summary>
    /// Invalid is ignored. Only a horizontal facing is flipped to match the owner; for example, an
    /// Enemy facing East turns West, while North stays as it is.
    /// </summary>
    [System.Diagnostics.Conditional("UNITY_EDITOR")]
    public void editor_set_owner_type(BattlePlayerType owner_type)
    {
        if(owner_type == BattlePlayerType.Invalid)
        {
            return;
        }

        OwnerType = owner_type;

        // Face default direction
        if ( Direction == Direction.East || Direction == Direction.West)
        {
            Direction = OwnerType == BattlePlayerType.Enemy ? Direction.West : Direction.East;
        }
    }

    [System.Diagnostics.Conditional("UNITY_EDITOR")]
    public void editor_unload_visual_prefab()
    {
        if(m_current_visual == null)
        {
            return;
        }

        // The Animator reference is dropped because it belongs to the visual being destroyed;
        // DestroyImmediate is used outside play mode, where Destroy cannot run.
        m_animator = null;

        if (Application.isPlaying)
        {
            Destroy(m_current_visual.gameObject);
        }
        else
        {
            DestroyImmediate(m_current_visual.gameObject);
        }
    }

    /// <summary>
    /// Does nothing for an out-of-range index or in the sandbox.
    /// </summary>
    public void camera_shake(int index)
    {
        if(!m_camera_shake_definitions.is_index_valid(index))
        {
            return;
        }

        if(Bootstrapper.IsSandbox)
        {
            return;
        }

        MonoBehaviourSingleton<CameraShaker>.Instance.shake( m_camera_shake_definitions[index] );
    }

    /// <summary>
    /// Invalid, or a type with no matching entry, both return the root attach point made in Awake;
    /// otherwise the first match in the list is returned.
    /// </summary>
    public AttachPoint get_attach_point(AttachPointType attach_point_type)
    {
        if(attach_point_type == AttachPointType.Invalid)
        {
            return m_root_attach_point;
        }

        AttachPoint attach_point = m_attach_points.Find(x => x.AttachPointType == attach_point_type);

        if(attach_point == null)
        {
            attach_point = m_root_attach_point;
        }

        return attach_point;
    }

    /// <summary>
    /// Each parameter setter and the trigger setter share one guard: the Animator exists, is
    /// initialized and has the hash. The return value tells whether the value was written.
    /// </summary>
    public bool set_animation_parameter(int parameter_hash, float value)
    {
        if (m_animator == null || !m_animator.isInitialized || !has_animation_parameter(parameter_hash) )
        {
           return false;
        }

        m_animator.SetFloat(parameter_hash, value);

        return true;
    }

    public bool set_animation_parameter(int parameter_hash, bool value)
    {
        if (m_animator == null || !m_animator.isInitialized || !has_animation_parameter(parameter_hash))
        {
            return false;
        }

        m_animator.SetBool(parameter_hash, value);

        return true;
    }

    public bool set_animation_parameter(int parameter_hash, int value)
    {
        if (m_animator == null || !m_animator.isInitialized || !has_animation_parameter(parameter_hash))
        {
            return false;
        }

        m_animator.SetInteger(parameter_hash, value);

        return true;
    }

    public bool set_animation_trigger(int trigger_hash)
    {
        if (m_animator == null || !m_animator.isInitialized || !has_animation_parameter(trigger_hash))
        {
            return false;
        }

        m_animator.SetTrigger(trigger_hash);

        return true;
    }

    /// <summary>
    /// Stops any running fade first, so a call with the current alpha freezes an in-progress fade
    /// where it is. The change is instant when duration is zero or less or the object is inactive.
    /// </summary>
    public void fade(float new_alpha, float duration)
    {
        if (m_fade_coroutine != null)
        {
            StopCoroutine(m_fade_coroutine);
            m_fade_coroutine = null;
        }

        if(m_tint.a == new_alpha)
        {
            return;
        }

        if (duration <= 0.0f || !gameObject.activeInHierarchy)
        {
            m_tint.a = new_alpha;

            // A running tint coroutine copies m_tint.a into every frame it writes, so only the
            // stored alpha is updated here.
            if (m_tint_coroutine == null)
            {
                set_tint(m_tint);
            }
        }
        else
        {
            m_fade_coroutine = StartCoroutine(fade_coroutine(new_alpha, duration));
        }
    }

    /// <summary>
    /// The requested alpha is replaced with the current one, so tint never changes transparency; a
    /// colour equal to the current one returns after any running tint is stopped.
    /// </summary>
    public void tint(Color new_tint, float duration)
    {
        if (m_tint_coroutine != null)
        {
            StopCoroutine(m_tint_coroutine);
            m_tint_coroutine = null;
        }

        new_tint.a = m_tint.a;

        if (m_tint == new_tint)
        {
            return;
        }

        if (duration <= 0)
        {
            set_tint(new_tint);
        }
        else
        {
            m_tint_coroutine = StartCoroutine(tint_coroutine(new_tint, duration));
        }
    }

    /// <summary>
    /// Alternates toward tint_a then tint_b, each leg taking half of period; the alpha is taken
    /// from the current tint, and the running loop keeps reading m_tint.a each frame.
    /// </summary>
    public void start_tint_flicker(Color tint_a, Color tint_b, float period)
    {
        if(IsFlickering)
        {
            StopCoroutine(m_tint_flicker_coroutine);
            m_tint_flicker_coroutine = null;
        }

        tint_a.a = m_tint.a;
        tint_b.a = m_tint.a;

        m_tint_flicker_coroutine = StartCoroutine(tint_flicker_coroutine(tint_a, tint_b, period));
    }

    /// <summary>
    /// Cancels the flicker and then blends from whatever colour it reached to new_tint.
    /// </summary>
    public void stop_tint_flicker(Color new_tint, float duration)
    {
        if (IsFlickering)
        {
            StopCoroutine(m_tint_flicker_coroutine);
            m_tint_flicker_coroutine = null;
        }

        tint(new_tint, duration);
    }

    /// <summary>
    /// Reads and writes the local scale of TransformRotation, not of the root transform behind the
    /// Scale property.
    /// </summary>
    public void scale(Vector3 scale_target, float duration)
    {
        if (m_scale_coroutine != null)
        {
            StopCoroutine(m_scale_coroutine);
            m_scale_coroutine = null;
        }

        if(TransformRotation.localScale == scale_target)
        {
            return;
        }

        if (duration <= 0.0f)
        {
            TransformRotation.localScale = scale_target;
        }
        else
        {
            m_scale_coroutine = StartCoroutine(scale_coroutine(scale_target, duration));
        }
    }

    /// <summary>
    /// Acts on the renderers gathered in load_visual_prefab, inactive ones included.
    /// </summary>
    public void toggle_renderers(bool enable)
    {
        for (int i = 0; i < m_renderers.Length; ++i)
        {
            m_renderers[i].enabled = enable;
        }
    }

    public void stop_visual_effect(int index)
    {
        if (!m_visual_effects.is_index_valid(index))
        {
            return;
        }

        m_visual_effects[index].stop_effect();
    }

    protected virtual void add_listeners()
    {
    }

    protected virtual void remove_listeners()
    {
    }

    /// <summary>
    /// Runs once per visual because a visual already present returns early. A prefab instance is
    /// renamed without "(Clone)" and placed under TransformRotation; without a prefab the object
    /// itself is the visual.
    /// </summary>
    protected virtual void load_visual_prefab()
    {
        if(m_current_visual != null)
        {
            return;
        }

        if(m_prefab_visual != null)
        {
            m_current_visual = Instantiate(m_prefab_visual) as GameObject;
            m_current_visual.name = m_current_visual.name.Replace("(Clone)", null);
            GameHelper.add_child_to_parent(m_current_visual.transform, TransformRotation);
        }
        else
        {
            m_current_visual = gameObject;
        }

        m_animator = m_current_visual.GetComponent<Animator>();

        if (m_animator != null)
        {
            m_animator.runtimeAnimatorController = m_animator_controller;
            // AlwaysAnimate keeps the Animator updating when its renderers are off screen.
            m_animator.cullingMode = AnimatorCullingMode.AlwaysAnimate;

            // Because the keys are nameHash values, callers must pass Animator.StringToHash of a
            // parameter name for has_animation_parameter to match.
            for (int i = 0; i < m_animator.parameters.Length; ++i)
            {
                m_has_anim_param[m_animator.parameters[i].nameHash] = true;
            }

            // Event relay components are added only when an Animator exists and point back to this
            // object.
            AnimEventWorldObject anim_event_world_object = m_current_visual.AddComponent<AnimEventWorldObject>();
            anim_event_world_object.WorldObject = this;

            AnimEventPlaySound anim_event_sound = m_current_visual.AddComponent<AnimEventPlaySound>();
            anim_event_sound.WorldObject = this;
        }

        // Renderers are gathered after the visual is attached so its renderers are included, then
        // moved to this object's layer.
        m_renderers = GetComponentsInChildren<Renderer>(true);
        set_layer(gameObject.layer);
    }

    /// <summary>
    /// Enemies face West by default and all other owners face East; the current Direction is left
    /// unchanged.
    /// </summary>
    protected virtual void on_owner_changed()
    {
        m_direction_default = OwnerType == BattlePlayerType.Enemy ? Direction.West : Direction.East;
    }

    [System.Diagnostics.Conditional("UNITY_EDITOR")]
    protected virtual void sandbox_spawn()
    {
        spawn();
    }

    [System.Diagnostics.Conditional("UNITY_EDITOR")]
    protected virtual void sandbox_despawn()
    {
        remove_listeners();
    }

    /// <summary>
    /// Zero or less duration snaps the rotation and returns null; otherwise the returned coroutine
    /// lets callers yield until the turn ends.
    /// </summary>
    protected Coroutine face_direction(Quaternion rotation, float rotation_duration)
    {
        if (m_direction_coroutine != null)
        {
            StopCoroutine(m_direction_coroutine);
            m_direction_coroutine = null;
        }

        if (rotation_duration <= 0.0f)
        {
            LocalRotation = rotation;
            return null;
        }

        m_direction_coroutine = StartCoroutine(direction_coroutine(rotation, rotation_duration));
        return m_direction_coroutine;
    }

    protected Quaternion get_rotation(Direction direction)
    {
        return BoardManager.get_rotation(m_direction_default, direction);
    }

    /// <summary>
    /// Turns from the default facing vector to the requested one; when the x scale is not positive
    /// the inverse rotation is returned.
    /// </summary>
    protected Quaternion get_rotation(Vector3 direction)
    {
        Quaternion rotation = Quaternion.FromToRotation(BoardManager.get_vector(m_direction_default), direction);

        // Some characters face a different direction, and as a result need to flip the result
        return Scale.x > 0.0f ? rotation : Quaternion.Inverse(rotation);
    }

    protected float get_rotation_duration(Direction direction)
    {
        return get_rotation_duration( get_rotation(direction) );
    }

    /// <summary>
    /// Duration is the angle divided by m_rotation_speed in degrees per second: 90° at 90°/s gives
    /// 1 s, and 180° gives 2 s. A speed of zero or less gives 0, which is an instant turn.
    /// </summary>
    protected float get_rotation_duration(Quaternion rotation_target)
    {
        float angle_curr = Mathf.Abs( Quaternion.Angle(LocalRotation, rotation_target) );
        return m_rotation_speed > 0.0f ? (angle_curr / m_rotation_speed) : 0.0f;
    }

    /// <summary>
    /// A missing hash and a stored false both report the parameter as absent.
    /// </summary>
    protected bool has_animation_parameter(int param_hash)
    {
        bool exists = false;
        return m_has_anim_param.TryGetValue(param_hash, out exists) && exists;
    }

    protected void set_layer(int layer)
    {
        for(int i = 0; i < m_renderers.Length; ++i)
        {
            m_renderers[i].gameObject.layer = layer;
        }
    }

    /// <summary>
    /// Calls action after the given layer first enters and then leaves the state. state_hash is
    /// compared with fullPathHash, so a short-name hash never matches and the action never runs.
    /// The coroutine is not tracked, so only disabling the object stops it.
    /// </summary>
    protected void wait_for_animation_state_exit(Action action, int state_hash, int layer = 0)
    {
        if (m_animator == null || !gameObject.activeInHierarchy)
        {
            return;
        }

        StartCoroutine( wait_for_animation_state_exit_coroutine(action, state_hash, layer) );
    }

    private IEnumerator wait_for_animation_state_exit_coroutine(System.Action action, int state_hash, int layer)
    {
        AnimatorStateInfo current_state = m_animator.GetCurrentAnimatorStateInfo(layer);

        while (current_state.fullPathHash != state_hash)
        {
            yield return null;
            current_state = m_animator.GetCurrentAnimatorStateInfo(layer);
        }

        while (current_state.fullPathHash == state_hash)
        {
            yield return null;
            current_state = m_animator.GetCurrentAnimatorStateInfo(layer);
        }

        action.Invoke();
    }

    /// <summary>
    /// Writes "_Color" into the shared block and applies it to every renderer; this is the only
    /// place colour reaches the renderers.
    /// </summary>
    private void set_tint(Color new_tint)
    {
        m_tint = new_tint;

        m_mat_property_block.SetColor(s_color_id, m_tint);

        for (int i = 0; i < m_renderers.Length; ++i)
        {
            m_renderers[i].SetPropertyBlock(m_mat_property_block);
        }
    }

    /// <summary>
    /// Starts from the rotation at call time; Quaternion.Lerp clamps the ratio, and the last
    /// assignment snaps exactly to end.
    /// </summary>
    private IEnumerator direction_coroutine(Quaternion end, float rotation_duration)
    {
        Quaternion start = LocalRotation;
        float t = 0.0f;

        while( t < rotation_duration )
        {
            yield return null;

            t += Time.deltaTime;
            LocalRotation = Quaternion.Lerp(start, end, t / rotation_duration);
        }

        LocalRotation = end;
    }

    /// <summary>
    /// Blends alpha from its value at start; each frame goes through set_tint, so the current RGB
    /// is pushed along with it.
    /// </summary>
    private IEnumerator fade_coroutine(float new_alpha, float duration)
    {
        float prev_alpha = m_tint.a;
        float time = 0.0f;

        while (time < duration)
        {
            yield return null;
            time += Time.deltaTime;

            float alpha = Mathf.Lerp(prev_alpha, new_alpha, time / duration);

            m_tint.a = alpha;
            set_tint(m_tint);
        }

        m_tint.a = new_alpha;
        set_tint(m_tint);

        m_fade_coroutine = null;
    }

    /// <summary>
    /// Ramps from the Animator's current speed, so a ramp that interrupts another continues from
    /// where that one stopped.
    /// </summary>
    private IEnumerator time_scale_coroutine(float time_scale, float ramp_duration)
    {
        if(m_animator == null)
        {
            m_time_scale_coroutine = null;
            yield break;
        }

        float start = m_animator.speed;
        float t = 0.0f;

        while (t < ramp_duration)
        {
            yield return null;

            t += Time.deltaTime;
            m_animator.speed = Mathf.Lerp(start, time_scale, t / ramp_duration);
        }

        m_animator.speed = time_scale;
        m_time_scale_coroutine = null;
    }

    /// <summary>
    /// While a fade runs, this blend is not written to the renderers, because the fade's own writes
    /// carry m_tint. At the end only RGB is stored, and the fade shows it on its next frame.
    /// </summary>
    private IEnumerator tint_coroutine(Color new_tint, float duration)
    {
        Color prev_tint = m_tint;
        float time = 0.0f;

        while(time < duration)
        {
            yield return null;
            time += Time.deltaTime;

            Color tint = Color.Lerp(prev_tint, new_tint, time / duration);

            // If fading, don't override the fade
            tint.a = m_tint.a;

            if (m_fade_coroutine == null)
            {
                set_tint(tint);
            }
        }

        if(m_fade_coroutine == null)
        {
            set_tint(new_tint);
        }
        else
        {
            m_tint.r = new_tint.r;
            m_tint.g = new_tint.g;
            m_tint.b = new_tint.b;
        }

        m_tint_coroutine = null;
    }

    /// <summary>
    /// Each leg blends from the current m_tint toward the target; a period of 0.4 gives 0.2 s legs.
    /// With a zero period the extra yield lets one frame pass per switch, so the endless loop
    /// cannot stall a frame.
    /// </summary>
    private IEnumerator tint_flicker_coroutine(Color tint_a, Color tint_b, float period)
    {
        float duration = 0.5f * period;
        Color new_tint = tint_a;

        while (true)
        {
            Color prev_tint = m_tint;
            float time = 0.0f;

            while (time < duration)
            {
                yield return null;
                time += Time.deltaTime;

                Color tint = Color.Lerp(prev_tint, new_tint, time / duration);

                // If fading, don't override the fade
                tint.a = m_tint.a;

                if (m_fade_coroutine == null)
                {
                    set_tint(tint);
                }
            }

            if (m_fade_coroutine == null)
            {
                set_tint(new_tint);
            }
            else
            {
                m_tint.r = new_tint.r;
                m_tint.g = new_tint.g;
                m_tint.b = new_tint.b;
            }

            if (new_tint == tint_a)
            {
                new_tint = tint_b;
            }
            else
            {
                new_tint = tint_a;
            }

            if (duration <= 0.0f)
            {
                yield return null;
            }
        }
    }

    private IEnumerator scale_coroutine(Vector3 scale_target, float duration)
    {
        Vector3 scale_start = TransformRotation.localScale;
        float time = 0.0f;
        // scale() starts this only with a positive duration, so the division is defined; Clamp01
        // makes the final frame land exactly on the target.
        float inverse_duration = 1.0f / duration;

        while (time < duration)
        {
            yield return null;

            time += Time.deltaTime;
            TransformRotation.localScale = Vector3.Lerp(scale_start, scale_target, Mathf.Clamp01(time * inverse_duration));
        }

        m_scale_coroutine = null;
    }

    /// <summary>
    /// Wired as the state machine's exit callback in init_animator; it is passed to every visual
    /// effect.
    /// </summary>
    private void on_animation_state_exit(AnimatorStateInfo state_info)
    {
        m_visual_effects.ForEach(x => x.on_animation_state_exit());
    }

    protected void try_play_sound(PlaySoundData sound)
    {
        if(!IsMute)
        {
            // Playback is scaled by the battle unit speed coefficient so sounds follow the unit
            // speed setting.
            MonoBehaviourSingleton<SoundManager>.Instance.play_sound(sound, ABVariables.BATTLES_UNIT_SPEED_COEFFICIENT.Value);
        }
    }

    protected virtual Vector3 get_spawn_position_offset(IntVector2 position)
    {
        return MathHelper.VECTOR3_ZERO;
    }

    /// <summary>
    /// Runs at most once per enable because OnEnable resets the flag. The state machine behaviour
    /// is bound to this object before on_animator_ready is raised.
    /// </summary>
    protected void init_animator()
    {
        if(m_animator == null || m_is_animator_initialized)
        {
            return;
        }
        m_is_animator_initialized = true;
        m_anim_state_machine = m_animator.GetBehaviour<AnimStateMachineBase>();

        if (m_anim_state_machine != null)
        {
            m_anim_state_machine.WorldObject = this;
            m_anim_state_machine.StateExitCallback = on_animation_state_exit;
        }

        on_animator_ready();
    }

    protected virtual void on_animator_ready()
    {
    }

    protected virtual void update_position_offset(Vector3 position)
    {
    }

    [System.Diagnostics.Conditional("DEBUG"), System.Diagnostics.Conditional("UNITY_EDITOR")]
    private void debug_validate_materials()
    {
        for (int i = 0; i < m_renderers.Length; ++i)
        {
            for (int j = 0; j < m_renderers[i].sharedMaterials.Length; ++j)
            {
                if(m_renderers[i].sharedMaterials[j] == null)
                {
                }

            }
        }
    }

    protected virtual void OnEnable()
    {
        // In the sandbox before ArtSandbox is ready, the object deactivates itself and skips
        // Animator setup.
        if (Bootstrapper.IsSandbox && !ArtSandbox.IsInitialized)
        {
            gameObject.SetActive(false);
            return;
        }
        m_is_animator_initialized = false;

        // Setup is deferred through GameHelper.wait_to_call rather than done here.
        GameHelper.wait_to_call(this, init_animator);
    
    }

    protected virtual void OnDisable()
    {
        // Every visual effect is stopped when the object is disabled.
        for (int i = 0; i < m_visual_effects.Count; ++i)
        {
            m_visual_effects[i].stop_effect();
        }

        m_fade_coroutine = null;
        m_tint_coroutine = null;
        m_tint_flicker_coroutine = null;

        if (Bootstrapper.IsSandbox && ArtSandbox.IsInitialized)
        {
        }
    }

    protected virtual void Awake()
    {
        // The id is looked up only while the static cache is still 0.
        if (s_color_id == 0) { s_color_id = Shader.PropertyToID("_Color"); }

        m_transform = transform;
        // The root attach point has type Invalid and sits on the root transform; get_attach_point
        // falls back to it.
        m_root_attach_point = new AttachPoint(AttachPointType.Invalid, m_transform);
        // The property block must exist before load_visual_prefab and any later set_tint call use
        // it.
        m_mat_property_block = new MaterialPropertyBlock();

        load_visual_prefab();
    }
}
