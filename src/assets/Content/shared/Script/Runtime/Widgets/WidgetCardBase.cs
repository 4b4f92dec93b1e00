/*
 * Drives a pooled, prefab-based card widget: create picks a prefab through
 * CardManagerPrefabReferences, then populate resets the reused instance's state, materials and
 * clipping. NGUI input messages (OnPress, OnDrag, OnClick) feed a press, long-press and drag flow
 * that ends in play_card for battle cards. The play result arrives either directly or through the
 * Battle play and error events. Movement, world offset and scale each run in one coroutine slot,
 * which is cancelled before a replacement starts; moves always add the current offset, so an
 * offset animation also shifts a move already under way. Visual states work on per-instance
 * material copies collected by CardMaterials, which return_to_pool destroys before restoring the
 * original shared materials.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public abstract class WidgetCardBase : ResourceBase
{
    /// <summary>
    /// Squared world distance the pointer must travel on the drag plane before a drag begins;
    /// 0.0025 is 0.05 units, so small jitter during a press still counts as a press or long press.
    /// </summary>
    private const float MIN_DRAG_DISTANCE_SQR = 0.0025f;
    private const float RESET_POSITION_DURATION = 0.1f;
    /// <summary>
    /// These card events are static and shared by every card instance; handlers receive the card as
    /// the first argument.
    /// </summary>
    public static event Action<WidgetCardBase> on_card_click_event = null;
    public static event Action<WidgetCardBase> on_card_drag_event = null;
    public static event Action<WidgetCardBase> on_card_drag_start_event = null;
    public static event Action<WidgetCardBase> on_card_drag_release_event = null;
    /// <summary>
    /// Raised at the start and end of scale_change_coroutine with the expand flag and source;
    /// resize raises them with false and CardExpandSource.Invalid.
    /// </summary>
    public static event Action<WidgetCardBase, bool, CardExpandSource> on_card_scale_change_begin_event = null;
    public static event Action<WidgetCardBase, bool, CardExpandSource> on_card_scale_change_end_event = null;
    public static event Action<WidgetCardBase, PlayerActionError> on_card_play_action_response_event = null;
    public static event Action<WidgetCardBase> on_card_play_event = null;
    public static event Action<WidgetCardBase> on_card_press_long_event = null;
    public static event Action<WidgetCardBase, bool> on_card_press_event = null;

    [SerializeField]
    private GameObject m_display_info = null;
    [SerializeField]
    private GameObject[] m_display_no_info = null;
    [SerializeField]
    private GameObject m_glow;
    [SerializeField]
    private GameObject m_glow_expanded;
    [SerializeField]
    private GameObject m_parent_visual;
    [SerializeField]
    private Shader[] m_shader_card;
    [SerializeField]
    private Shader m_shader_card_locked;
    [SerializeField]
    private GameObject[] m_shadows;
    [SerializeField]
    private UITweener m_tween_pulse;
    [SerializeField]
    private Vector3 m_battle_drag_scale = new Vector3(0.2f, 0.2f, 1.0f);
    [SerializeField]
    private Vector3 m_battle_drag_offset = new Vector3(0.0f, 0.3f, 0.0f);
    [SerializeField]
    private float m_scale_change_duration = RESET_POSITION_DURATION;

    /// <summary>
    /// Shared materials captured per renderer in Awake, so return_to_pool can put them back after
    /// the instance copies are destroyed.
    /// </summary>
    private Dictionary<UnityEngine.Renderer, Material[]> m_materials_original = new Dictionary<UnityEngine.Renderer, Material[]>();
    private Renderer[] m_renderers;
    /// <summary>
    /// Instance materials of card-shader renderers, each mapped to the shader it had when
    /// collected; locked and desaturate states restore that shader when switched off. Filled lazily
    /// by CardMaterials.
    /// </summary>
    private Dictionary<Material, Shader> m_card_materials = new Dictionary<Material, Shader>();

    private UIPanel m_clipping_panel;
    private BoxCollider2D m_collider_2d;
    /// <summary>
    /// One slot per animation kind; a non-null handle means that coroutine is still running, and
    /// the cancel_ methods stop it before a replacement starts.
    /// </summary>
    private Coroutine m_coroutine_long_press;
    private Coroutine m_coroutine_move;
    private Coroutine m_coroutine_offset;
    private Coroutine m_coroutine_scale_change;
    private bool m_is_detailed;
    private bool m_is_glowing;

    private Plane m_drag_plane = default(Plane);
    private Transform m_transform;
    private Vector3 m_position_drag_start = Vector3.zero;
    private Vector3 m_offset_target = Vector3.zero;
    /// <summary>
    /// Target of the running scale change, compared in resize so repeated calls with the same scale
    /// do not restart it.
    /// </summary>
    private Vector3 m_scale_change_target = MathHelper.VECTOR3_ZERO;
    /// <summary>
    /// World-space offset added to every move and drag position; m_offset_local is the same vector
    /// in the parent's local space, used by move_to_local.
    /// </summary>
    private Vector3 m_offset = DEFAULT_OFFSET;
    private Vector3 m_offset_local = DEFAULT_OFFSET;

    private static readonly Vector2 COLLIDER_OFFSET = MathHelper.VECTOR2_ZERO;
    private static readonly Vector2 COLLIDER_SIZE = new Vector2(550.0f, 600.0f);
    /// <summary>
    /// The extended collider is 200 taller and centred 100 lower, so its top edge stays at +300
    /// while the bottom grows from -300 to -500 when the card is detailed.
    /// </summary>
    private static readonly Vector2 COLLIDER_EXTENDED_OFFSET = new Vector2(0.0f, -100.0f);
    private static readonly Vector2 COLLIDER_EXTENDED_SIZE = new Vector2(550.0f, 800.0f);
    private static readonly Vector3 DEFAULT_SCALE = new Vector3(0.37f, 0.37f, 0.37f);
    private static readonly Vector3 DEFAULT_OFFSET = new Vector3(0.0f, 0.0f, 0.0f);

    /// <summary>
    /// Shader property IDs filled once in Awake; zero marks them as not yet looked up.
    /// </summary>
    private static int s_shader_property_clip_range = 0;
    private static int s_shader_property_clip_sharpness = 0;
    private static int s_shader_property_color = 0;
    protected static int s_shader_property_desaturate_amount = 0;
    protected static int s_shader_property_main_color = 0;
    private static int s_shader_property_tint_strength = 0;

    public CardDefinitionBase CardDefinition { get; private set; }
    public bool IsDarkened { get; private set; }
    public bool IsDragEnabled { get; set; }
    public bool IsDragging { get; private set; }
    public bool IsExpanded { get; private set; }
    public bool IsBattleCard { get; set; }
    /// <summary>
    /// Set by derived cards while a play awaits its result; on_card_play_result ignores results
    /// while this is false.
    /// </summary>
    public bool IsPlaying { get; protected set; }
    public TooltipAnchor TooltipAnchor { get; private set; }

    public UIPanel ClippingPanel { get { return m_clipping_panel; } }
    /// <summary>
    /// Collider height in world units, e.g. the 600 collider at a lossy scale of 0.37 gives 222.
    /// </summary>
    public float Height { get { return m_collider_2d.size.y * Transform.lossyScale.y; } }
    public Vector3 Offset { get { return m_offset; } set { m_offset = value; } }
    public Vector3 Position { get { return Transform.position; } set { Transform.position = value; } }
    public Vector3 LocalPosition { get { return Transform.localPosition; } set { Transform.localPosition = value; } }
    public Quaternion LocalRotation { get { return Transform.localRotation; } set { Transform.localRotation = value; } }
    public Vector3 LocalScale { get { return Transform.localScale; } set { Transform.localScale = value; } }
    public Transform Transform { get { if (m_transform == null) { m_transform = transform; } return m_transform; } }
    public Vector3 ScreenPosition { get { return GameHelperTacticz.screen_position(Transform); } }
    /// <summary>
    /// Setting this also swaps the info visuals and the collider size through set_card_detail.
    /// </summary>
    public bool IsDetailed { get { return m_is_detailed; } set { m_is_detailed = value; set_card_detail(value); } }
    /// <summary>
    /// Expanding and shrinking differ only in IsExpanded, which scale_change_coroutine sets when it
    /// starts, while the scale coroutine is still running.
    /// </summary>
    public bool IsExpanding { get { return IsExpanded && m_coroutine_scale_change != null; } }
    public bool IsShrinking { get { return !IsExpanded && m_coroutine_scale_change != null; } }
    public bool IsVisible { get { return m_parent_visual.activeSelf; } set { m_parent_visual.SetActive(value); } }
    public bool ColliderEnabled { get { return m_collider_2d.enabled; } set { m_collider_2d.enabled = value; } }
    /// <summary>
    /// Built on first use while the cache is empty: for each renderer with any shared material
    /// whose shader is in m_shader_card, every entry of renderer.materials is added, and reading
    /// that property makes Unity create per-renderer material copies. A renderer with one
    /// card-shader material and one other material therefore contributes both copies. The stored
    /// value is the shader each copy had at collection time.
    /// </summary>
    protected Dictionary<Material, Shader> CardMaterials { get { if (m_card_materials.Count == 0) { foreach (var renderer in m_renderers) { var materials = renderer.sharedMaterials; foreach (var material in materials) { if (Array.Find(m_shader_card, x => x == material.shader) != null) { foreach (var mat in renderer.materials) { m_card_materials[mat] = mat.shader; } } } } } return m_card_materials; } }

    /// <summary>
    /// Returns null when the definition or its asset info is missing, or when the resource manager
    /// cannot create the widget; otherwise the widget is populated before it is returned.
    /// </summary>
    public static WidgetCardBase create(CardDefinitionBase card_definition, Transform parent, bool is_detailed, bool enable_clipping = false)
    {
        if (card_definition == null || card_definition.AssetInfo == null)
        {
            return null;
        }

        var resource_id = MonoBehaviourSingleton<CardManagerPrefabReferences>.Instance.get_widget_resource_id(card_definition);
        var widget = ResourceManager.create<WidgetCardBase>(resource_id, parent, true);

        if (widget == null)
        {
            return null;
        }

        widget.populate(card_definition, is_detailed, enable_clipping);

        return widget;
    }

    /// <summary>
    /// Darkening sets the colour to black and the tint strength to CardHelper.DarkenPercent;
    /// undarkening restores white and zero tint.
    /// </summary>
    public virtual void darken(bool active)
    {
        IsDarkened = active;

        foreach (var material in CardMaterials)
        {
            material.Key.SetColor(s_shader_property_color, active ? Color.black : Color.white);
            material.Key.SetFloat(s_shader_property_tint_strength, active ? MonoBehaviourSingleton<CardHelper>.Instance.DarkenPercent : 0.0f);
        }
    }

    /// <summary>
    /// Writes the same tint strength property as darken, so whichever call comes last decides it.
    /// </summary>
    public virtual void set_white_fill(float value)
    {
        foreach (var material in CardMaterials)
        {
            material.Key.SetFloat(s_shader_property_tint_strength, value);
        }
    }

    /// <summary>
    /// Switching off puts back the shader recorded in CardMaterials and the default colour; the
    /// desaturate amount is only written while active.
    /// </summary>
    public virtual void set_card_desaturate(bool active)
    {
        foreach (var material in CardMaterials)
        {
            material.Key.shader = active ? MonoBehaviourSingleton<CardHelper>.Instance.ShaderCardDesaturate : material.Value;
            material.Key.SetColor(s_shader_property_main_color, active ? MonoBehaviourSingleton<CardHelper>.Instance.DesaturateColorDefault : MonoBehaviourSingleton<CardHelper>.Instance.ShaderColorDefault);

            if (active)
            {
                material.Key.SetFloat(s_shader_property_desaturate_amount, MonoBehaviourSingleton<CardHelper>.Instance.DesaturateAmountDefault);
            }
        }
    }

    /// <summary>
    /// Locked swaps in m_shader_card_locked; unlocking restores the recorded shader, which also
    /// removes a desaturate shader.
    /// </summary>
    public virtual void set_card_locked(bool active)
    {
        foreach (var material in CardMaterials)
        {
            material.Key.shader = active ? m_shader_card_locked : material.Value;
        }
    }

    /// <summary>
    /// The regular glow shows only for compact, unexpanded cards, and the expanded glow shows
    /// otherwise; shadows are hidden while glowing. The flag is stored so set_card_detail can
    /// reapply the matching glow.
    /// </summary>
    public void set_glow(bool active)
    {
        if (m_glow == null) // #TUTORIAL - m_glow is null for the back card widget
        {
            return;
        }

        m_is_glowing = active;
        m_glow.SetActive(active && !IsDetailed && !IsExpanded);
        m_glow_expanded.SetActive(active && (IsDetailed || IsExpanded));
        NGUITools.SetActive(m_shadows, !active);
    }

    /// <summary>
    /// Deactivating the object halts its coroutines, so only the stale handles are cleared. The
    /// material copies are then destroyed and the shared materials restored, so the next populate
    /// starts from the prefab's materials.
    /// </summary>
    public override void return_to_pool()
    {
        base.return_to_pool();
        NGUITools.SetActive(this, false);
        m_coroutine_long_press = null;
        m_coroutine_move = null;
        m_coroutine_offset = null;
        m_coroutine_scale_change = null;
        destroy_and_clear_card_materials();
        
        for (int i = 0; i < m_renderers.Length; ++i)
        {
            var renderer = m_renderers[i];
            renderer.sharedMaterials = m_materials_original[renderer];
        }

        if (m_clipping_panel != null)
        {
            m_clipping_panel = null;
        }
    }

    public void begin_pulse()
    {
        UIHelper.play_tween(m_tween_pulse, true, true);
    }

    public void end_pulse()
    {
        UIHelper.stop_tween_and_reset(m_tween_pulse, false);
    }

    /// <summary>
    /// Returns null without restarting when the object is inactive, or when a scale change toward
    /// approximately the same scale is already running; this lets OnDrag call it every frame. It
    /// still runs scale_change_coroutine with expand set to false, so IsExpanded becomes false and
    /// the scale events fire with CardExpandSource.Invalid. Unless ignore_move is set, the card
    /// also moves to its parent.
    /// </summary>
    public Coroutine resize(Vector3 scale, bool ignore_move = false, AnimationCurveVector3Base curve = null, float? duration_override = null)
    {
        if (!gameObject.activeInHierarchy)
        {
            return null;
        }

        if (m_coroutine_scale_change != null && MathHelper.approximately(scale, m_scale_change_target))
        {
            return null;
        }

        cancel_scale_change();
        m_coroutine_scale_change = StartCoroutine(scale_change_coroutine(false, scale, null, CardExpandSource.Invalid, null, ignore_move, curve ?? MonoBehaviourSingleton<CardHelper>.Instance.AnimationCurveBattleScaling, duration_override));
        return m_coroutine_scale_change;
    }

    /// <summary>
    /// When the card is already expanded or inactive, the callback runs at once and null is
    /// returned, so callers get the callback either way. Otherwise the card scales up while moving
    /// to target, or to its parent when target is null.
    /// </summary>
    public Coroutine expand(Vector3 scale, Transform target, CardExpandSource source, Action<WidgetCardBase> callback = null)
    {
        if (IsExpanded || !gameObject.activeInHierarchy)
        {
            if (callback != null)
            {
                callback(this);
            }
            return null;
        }

        cancel_scale_change();
        m_coroutine_scale_change = StartCoroutine(scale_change_coroutine(true, scale, target, source, callback, false, MonoBehaviourSingleton<CardHelper>.Instance.AnimationCurveBattleScaling));
        return m_coroutine_scale_change;
    }

    /// <summary>
    /// Shrinks in place: ignore_move is true and no target is given.
    /// </summary>
    public Coroutine shrink(Vector3 scale, CardExpandSource source, Action<WidgetCardBase> callback = null)
    {
        if (!IsExpanded || !gameObject.activeInHierarchy)
        {
            if (callback != null)
            {
                callback(this);
            }
            return null;
        }

        cancel_scale_change();
        m_coroutine_scale_change = StartCoroutine(scale_change_coroutine(false, scale, null, source, callback, true, MonoBehaviourSingleton<CardHelper>.Instance.AnimationCurveBattleScaling));
        return m_coroutine_scale_change;
    }

    /// <summary>
    /// Shrinks while moving to target, or to the parent when target is null; the early exit mirrors
    /// expand.
    /// </summary>
    public Coroutine shrink(Vector3 scale, Transform target, CardExpandSource source, Action<WidgetCardBase> callback = null)
    {
        if (!IsExpanded || !gameObject.activeInHierarchy)
        {
            if (callback != null)
            {
                callback(this);
            }
            return null;
        }
        
        cancel_scale_change();
        m_coroutine_scale_change = StartCoroutine(scale_change_coroutine(false, scale, target, source, callback, false, MonoBehaviourSingleton<CardHelper>.Instance.AnimationCurveBattleScaling));
        return m_coroutine_scale_change;
    }

    /// <summary>
    /// The base implementation returns Invalid; derived cards override it and set IsPlaying while a
    /// play is pending, which on_card_play_result requires.
    /// </summary>
    public virtual PlayerActionError play_card(IntVector2 board_position, bool debug_force = false, bool debug_opponent = false)
    {
        return PlayerActionError.Invalid;
    }

    public virtual void preview_play_card(IntVector2 board_position, bool debug_force = false, bool debug_opponent = false)
    {

    }

    /// <summary>
    /// Eases the offset back to zero and moves to the parent's origin with no rotation over 0.1 s;
    /// restore_size also scales back to the 0.37 default.
    /// </summary>
    public void reset_position(bool restore_size = false)
    {
        if (restore_size)
        {
            resize(DEFAULT_SCALE);
        }

        offset(DEFAULT_OFFSET, m_scale_change_duration);
        move_to_local(Vector3.zero, Quaternion.identity, RESET_POSITION_DURATION);   
    }

    public void move_to_local(Vector3 position_target, float duration)
    {
        move_to_local(position_target, LocalRotation, duration);
    }

    /// <summary>
    /// Works in the parent's space and adds m_offset_local; a duration of zero or less snaps
    /// instead of animating.
    /// </summary>
    public void move_to_local(Vector3 position_target, Quaternion rotation_target, float duration)
    {
        if (!gameObject.activeInHierarchy)
        {
            return;
        }

        cancel_move();

        if (duration > 0.0f)
        {
          	m_coroutine_move = StartCoroutine(move_to_local_coroutine(position_target, rotation_target, duration));
        }
        else
        {
            LocalPosition = position_target + m_offset_local;
            LocalRotation = rotation_target;
        }
    }

    public void move_to(Vector3 position_target, float duration)
    {
        move_to(position_target, Transform.rotation, duration);
    }

    /// <summary>
    /// World-space counterpart of move_to_local, adding m_offset.
    /// </summary>
    public void move_to(Vector3 position_target, Quaternion rotation_target, float duration)
    {
        if (!gameObject.activeInHierarchy)
        {
            return;
        }

        cancel_move();

        if (duration > 0.0f)
        {
          	m_coroutine_move = StartCoroutine(move_to_coroutine(position_target, rotation_target, duration));
        }
        else
        {
            Position = position_target + m_offset;
            Transform.rotation = rotation_target;
        }
    }

    /// <summary>
    /// Only m_offset changes here; the card shifts through the move and drag code that adds it,
    /// including a move coroutine already running. A running offset animation toward about the same
    /// target is kept, and null is returned.
    /// </summary>
    public Coroutine offset(Vector3 target, float duration = 0.0f)
    {
        if (!gameObject.activeInHierarchy)
        {
            return null;
        }

        if (m_coroutine_offset != null && MathHelper.approximately(target, m_offset_target))
        {
            return null;
        }

        cancel_offset();
        m_coroutine_offset = StartCoroutine(offset_coroutine(target, duration));
        return m_coroutine_offset;
    }

    /// <summary>
    /// The base rule only rejects a null position.
    /// </summary>
    protected virtual bool is_valid_target(IntVector2 board_position)
    {
        return board_position != null;
    }

    /// <summary>
    /// Resets every per-use flag, visual state and the scale, so a pooled instance carries nothing
    /// over from its last card. With clipping on, the nearest UIPanel is looked up and, if it
    /// clips, the card clipping shader keyword is enabled; whenever a panel was found, Update then
    /// feeds its clip rectangle to the materials.
    /// </summary>
    protected virtual void populate(CardDefinitionBase card_definition, bool is_detailed, bool enable_clipping)
    {
        CardDefinition = card_definition;
        
        if (CardDefinition == null)
        {
            NGUITools.SetActive(this, false);
        }

        NGUITools.SetActive(this, true);
        set_glow(false);
        set_card_locked(false);
        set_card_desaturate(false);
        darken(false);

        ColliderEnabled = true;
        IsDetailed = is_detailed;
        IsDragEnabled = false;
        IsDragging = false;
        IsExpanded = false;
        IsPlaying = false;
        IsVisible = true;
        IsBattleCard = false;
        LocalScale = DEFAULT_SCALE;
        m_offset = DEFAULT_OFFSET;

        if (enable_clipping)
        {
            m_clipping_panel = UIPanel.Find(transform);

            if (m_clipping_panel != null && m_clipping_panel.hasClipping)
            {
                foreach (var material in CardMaterials)
                {
                    material.Key.EnableKeyword("CARD_CLIPPING_ENABLED");
                }
            }
        }
        else if (m_card_materials != null)
        {
            foreach (var material in CardMaterials)
            {
                material.Key.DisableKeyword("CARD_CLIPPING_ENABLED");
            }
        }
    }

    /// <summary>
    /// Property IDs are looked up once for all cards, using zero to mean not yet set. The Battle
    /// subscriptions last until OnDestroy, so pooled cards keep listening and depend on the
    /// CardDefinition match in the listeners.
    /// </summary>
    protected virtual void Awake()
    {
        if (s_shader_property_clip_range == 0)
        {
            s_shader_property_clip_range = Shader.PropertyToID("_ClipRange");
            s_shader_property_clip_sharpness = Shader.PropertyToID("_ClipSharpness");
            s_shader_property_color = Shader.PropertyToID("_Color");
            s_shader_property_desaturate_amount = Shader.PropertyToID("_DesaturateAmount");
            s_shader_property_main_color = Shader.PropertyToID("_MainColor");
            s_shader_property_tint_strength = Shader.PropertyToID("_TintStrength");
        }

        m_collider_2d = GetComponent<BoxCollider2D>();
        TooltipAnchor = GetComponentInChildren<TooltipAnchor>();
        Battle.on_battle_card_play_event += on_battle_card_play_listener;
        Battle.on_battle_card_play_error_event += on_battle_card_play_error_listener;
        m_renderers = GetComponentsInChildren<MeshRenderer>();

        // Original shared materials are captured here, before CardMaterials replaces them with
        // instance copies.
        for (int i = 0; i < m_renderers.Length; ++i)
        {
            var renderer = m_renderers[i];
            m_materials_original[renderer] = renderer.sharedMaterials;
        }
    }

    /// <summary>
    /// Clip values are recomputed only on frames where the transform was flagged as changed, and
    /// the flag is reset afterwards.
    /// </summary>
    protected virtual void Update()
    {
        if (m_clipping_panel != null && m_transform.hasChanged)
        {
            set_clipping();
            m_transform.hasChanged = false;
        }
    }

    private void cancel_long_press()
    {
        if (m_coroutine_long_press != null)
        {
            StopCoroutine(m_coroutine_long_press);
            m_coroutine_long_press = null;
        }
    }

    private void cancel_scale_change()
    {
        if (m_coroutine_scale_change != null)
        {
            StopCoroutine(m_coroutine_scale_change);
            m_coroutine_scale_change = null;
        }
    }

    private void cancel_move()
    {
        if (m_coroutine_move != null)
        {
            StopCoroutine(m_coroutine_move);
            m_coroutine_move = null;
        }
    }

    private void cancel_offset()
    {
        if (m_coroutine_offset != null)
        {
            StopCoroutine(m_coroutine_offset);
            m_coroutine_offset = null;
        }
    }

    /// <summary>
    /// Shows either the info object or the no-info objects and sizes the collider to match, then
    /// reapplies the glow because the choice of glow depends on detail.
    /// </summary>
    private void set_card_detail(bool is_detailed)
    {
        NGUITools.SetActive(m_display_info, is_detailed);
        NGUITools.SetActive(m_display_no_info, !is_detailed);
        m_collider_2d.offset = is_detailed ? COLLIDER_EXTENDED_OFFSET : COLLIDER_OFFSET;
        m_collider_2d.size = is_detailed ? COLLIDER_EXTENDED_SIZE : COLLIDER_SIZE;
        set_glow(m_is_glowing);
    }

    /// <summary>
    /// Computes the panel's clip rectangle in Camera2D viewport space and its edge sharpness, then
    /// writes both to every card material.
    /// </summary>
    private void set_clipping()
    {
        Vector2 soft = m_clipping_panel.clipSoftness;
        Vector4 clipRange = m_clipping_panel.drawCallClipRange;
        Vector2 sharpness = new Vector2(1000.0f, 1000.0f);

        // Sharpness is clip size divided by softness; for example, a range width of 400 with
        // softness 20 gives 20. Zero softness keeps the hard value of 1000.
        if (soft.x > 0f)
        {
            sharpness.x = clipRange.z / soft.x;
        }

        if (soft.y > 0f)
        {
            sharpness.y = clipRange.w / soft.y;
        }

        // clip range
        Vector2 min2 = UIManager.Camera2D.WorldToViewportPoint(m_clipping_panel.worldCorners[0]);
        // Using corners 0 and 2 as min and max, the vector holds min x, min y, width and height in
        // viewport units.
        Vector2 max2 = UIManager.Camera2D.WorldToViewportPoint(m_clipping_panel.worldCorners[2]);
        Vector4 clip_range = new Vector4(min2.x, min2.y, max2.x - min2.x, max2.y - min2.y);

        // clip sharpness
        Vector4 clip_sharpness = new Vector4(sharpness.x, sharpness.y, 0.0f, 0.0f);

        foreach (var material in CardMaterials)
        {
            material.Key.SetVector(s_shader_property_clip_range, clip_range);
            material.Key.SetVector(s_shader_property_clip_sharpness, clip_sharpness);
        }
    }

    /// <summary>
    /// Animates LocalScale along curve over duration_override or m_scale_change_duration, and can
    /// move toward target at the same time. A non-null expand sets IsExpanded at the start and
    /// brackets the run with the begin and end events.
    /// </summary>
    private IEnumerator scale_change_coroutine(bool? expand, Vector3 scale_end, Transform target, CardExpandSource source, Action<WidgetCardBase> callback, bool ignore_move, AnimationCurveVector3Base curve, float? duration_override = null)
    {
        // Meta
        var duration = duration_override ?? m_scale_change_duration;
        var duration_inverse = 1.0f / duration;

        if (expand != null && on_card_scale_change_begin_event != null)
        {
            on_card_scale_change_begin_event(this, expand.Value, source);
        }

        if (target == null)
        {
            target = Transform.parent;
        }
        
        if (expand != null)
        {
            IsExpanded = expand.Value;

            // A compact card hides its info while scaling, whether expanding or shrinking; the
            // info comes back only at the end of an expand.
            if (!IsDetailed)
            {
                set_card_detail(false);
            }
        }

        if (!ignore_move)
        {
            var duration_move = duration;

            // On the same layer the target's world position and rotation are used; otherwise the
            // position comes from GameHelperTacticz.screen_position(target) and the current
            // rotation is kept.
            if (target.gameObject.layer == gameObject.layer)
            {
                move_to(target.position, target.rotation, duration_move);
            }
            else
            {
                move_to(GameHelperTacticz.screen_position(target), duration_move);
            }
        }

        var scale_start = LocalScale;
        m_scale_change_target = scale_end;
        var time_start = Time.time;
        float t = 0.0f;

        // t climbs from 0 toward 1 with elapsed time; with a zero duration the loop is skipped and
        // the next line sets the end scale directly.
        while (Time.time - time_start < duration)
        {
            t = (Time.time - time_start) * duration_inverse;
            LocalScale = curve.interpolate(scale_start, scale_end, t);
            yield return null;
        }

        // Sets the exact end scale, since the loop stops before t reaches 1.
        LocalScale = curve.interpolate(scale_start, scale_end, 1.0f);
        
        if (!IsDetailed)
        {
            if (expand ?? false)
            {
                set_card_detail(true);
            }
        }

        // Cleared before the callback, so callbacks see the change as finished and may start
        // another one.
        m_coroutine_scale_change = null;
        
        if (callback != null)
        {
            callback(this);
        }

        if (expand != null && on_card_scale_change_end_event != null)
        {
            on_card_scale_change_end_event(this, expand.Value, source);
        }
    }

    /// <summary>
    /// Fires the long-press event after UIManager.LongPressDelay, unless a release or a drag
    /// cancels it first.
    /// </summary>
    private IEnumerator long_press_coroutine()
    {
        yield return new WaitForSeconds(UIManager.LongPressDelay);
        m_coroutine_long_press = null;

        if (on_card_press_long_event != null)
        {
            on_card_press_long_event(this);
        }
    }

    /// <summary>
    /// The start position leaves out the current offset, so the offset, which may itself be
    /// animating, is added fresh each frame. The loop yields before its first step and ends on the
    /// frame where t reaches 1; Lerp clamps t, so that last frame lands exactly on the target.
    /// </summary>
    private IEnumerator move_to_local_coroutine(Vector3 position_target, Quaternion rotation_target, float duration)
    {
        var time_start = Time.time;
        var position_start = LocalPosition - m_offset_local;
        var rotation_start = LocalRotation;
        var inverse_duration = 1.0f / duration;
        float t;

        do
        {
            yield return null;
            t = (Time.time - time_start) * inverse_duration;
            LocalPosition = Vector3.Lerp(position_start, position_target, t) + m_offset_local;
            LocalRotation = Quaternion.Lerp(rotation_start, rotation_target, t);
        }
        while (t < 1.0f);

        m_coroutine_move = null;
    }

    /// <summary>
    /// Same scheme as move_to_local_coroutine, but in world space with m_offset.
    /// </summary>
    private IEnumerator move_to_coroutine(Vector3 position_target, Quaternion rotation_target, float duration)
    {
        var time_start = Time.time;
        var position_start = Position - m_offset;
        var rotation_start = Transform.rotation;
        var inverse_duration = 1.0f / duration;
        float t;

        do
        {
            yield return null;
            t = (Time.time - time_start) * inverse_duration;
            Position = Vector3.Lerp(position_start, position_target, t) + m_offset;
            Transform.rotation = Quaternion.Lerp(rotation_start, rotation_target, t);
        }
        while (t < 1.0f);

        m_coroutine_move = null;
    }

    /// <summary>
    /// Advances by Time.deltaTime, storing both the world offset and its parent-local form; with a
    /// zero duration it jumps straight to target.
    /// </summary>
    private IEnumerator offset_coroutine(Vector3 target, float duration)
    {
        var start = m_offset;
        m_offset_target = target;
        float time = 0.0f;
        var t = 0.0f;

        while (t < 1.0f && duration > 0.0f)
        {
            m_offset = Vector3.Lerp(start, m_offset_target, t);
            m_offset_local = Transform.parent.InverseTransformVector(m_offset);
            time += Time.deltaTime;
            t = time / duration;
            yield return null;
        }

        m_offset = m_offset_target;
        m_offset_local = Transform.parent.InverseTransformVector(m_offset);
        m_coroutine_offset = null;
    }

    /// <summary>
    /// For battle cards, the pointer's last screen position is converted to a board position and
    /// play_card is tried. An immediate error is handled here; a success waits for the Battle play
    /// event.
    /// </summary>
    private void on_drag_release()
    {
        IsDragging = false;

        if (IsBattleCard)
        {
            // Convert to Board Position
            var board_position = MonoBehaviourSingleton<BoardManager>.Instance.screen_to_board(UICamera.lastEventPosition);
            var play_error = play_card(board_position);
            
            if (play_error != PlayerActionError.None)
            {
                on_card_play_result(play_error);
            }
        }

        if (on_card_drag_release_event != null)
        {
            on_card_drag_release_event(this);
        }
    }

    /// <summary>
    /// Acts only while IsPlaying and clears it, so a result is handled once even if both the direct
    /// call and a Battle event arrive. On error the card returns home at the default scale; on
    /// success, tower cards do the same before on_card_play_event fires.
    /// </summary>
    private void on_card_play_result(PlayerActionError error)
    {
        if (!IsPlaying || CardDefinition == null)
        {
            return;
        }
                
        IsPlaying = false;

        if (on_card_play_action_response_event != null)
        {
            on_card_play_action_response_event(this, error);
        }

        // If there is an error, exit
        if (error != PlayerActionError.None)
        {
            reset_position(true);
            return;
        }
        
        if (CardDefinition is CardDefinitionTower)
        {
            reset_position(true);
        }

        if (on_card_play_event != null)
        {
            on_card_play_event(this);
        }
    }

    private void on_battle_card_play_listener(Battle battle, CardActionPlay play_action)
    {
        // Matched by comparing CardDefinition, so every listening widget with an equal definition
        // gets the result; only one with IsPlaying set acts on it.
        if (play_action != null && CardDefinition == play_action.CardReference.CardDefinition)
        {
            on_card_play_result(PlayerActionError.None);
        }
    }

    private void on_battle_card_play_error_listener(CardReferenceBase card, IntVector2 board_position, PlayerActionError error)
    {
        if (card != null && CardDefinition == card.CardDefinition)
        {
            on_card_play_result(error);
        }
    }

    /// <summary>
    /// NGUI drag message. The pointer ray is cast against the plane built in OnPress, and nothing
    /// happens until the hit point has moved MIN_DRAG_DISTANCE_SQR from the press point.
    /// </summary>
    private void OnDrag(Vector2 delta)
    {
        if (!IsDragEnabled)
        {
            return;
        }

        var ray_position = UICamera.currentCamera.ScreenPointToRay(UICamera.currentTouch.pos);
        var ray_depth = 0.0f;

        if (!m_drag_plane.Raycast(ray_position, out ray_depth))
        {
            return;
        }

        var position = ray_position.GetPoint(ray_depth);
        var position_distance = position - m_position_drag_start;
        
        // Do not allow tiny dragging to not break the press mechanism
        if (!IsDragging && position_distance.sqrMagnitude < MIN_DRAG_DISTANCE_SQR)
        {
            return;
        }

        bool drag_start = false;

        if (!IsDragging)
        {
            drag_start = true;
        }

        IsDragging = true;

        // resize and offset skip repeat calls to the same target, so in practice these start once
        // per drag.
        if (IsBattleCard)
        {
            resize(m_battle_drag_scale);
            offset(m_battle_drag_offset, m_scale_change_duration);
        }

        cancel_long_press();
        // This also stops the move toward the parent that resize started.
        cancel_move();

        // Keeps the card's own depth and follows the pointer plus the current offset.
        position.z = Position.z;
        Position = position + m_offset;

        if (drag_start && on_card_drag_start_event != null)
        {
            on_card_drag_start_event(this);
        }

        if (on_card_drag_event != null)
        {
            on_card_drag_event(this);
        }
    }

    /// <summary>
    /// NGUI press message. Pressing starts the long-press timer and, when dragging is allowed,
    /// builds a plane through the press point facing the camera. Releasing cancels the timer and
    /// ends an active drag.
    /// </summary>
    private void OnPress(bool is_pressed)
    {
        if (is_pressed)
        {
            m_coroutine_long_press = StartCoroutine(long_press_coroutine());

            if (IsDragEnabled)
            {
                m_position_drag_start = UICamera.lastWorldPosition;
                m_drag_plane = new Plane(UICamera.currentCamera.transform.rotation * Vector3.back, m_position_drag_start);
            }
        }
        else
        {
            cancel_long_press();

            if (IsDragging)
            {
                on_drag_release();
            }
        }

        if (on_card_press_event != null)
        {
            on_card_press_event(this, is_pressed);
        }
    }

    private void OnClick()
    {
        if (on_card_click_event != null)
        {
            on_card_click_event(this);
        }
    }

    /// <summary>
    /// Destroys the material copies made through CardMaterials, which are separate objects from the
    /// shared materials.
    /// </summary>
    private void destroy_and_clear_card_materials()
    {
        if (m_card_materials != null)
        {
            foreach (var material in CardMaterials)
            {
                Destroy(material.Key);
            }

            m_card_materials.Clear();
        }
    }

    /// <summary>
    /// Unsubscribes from the static Battle events so a destroyed card is no longer called.
    /// </summary>
    private void OnDestroy()
    {
        destroy_and_clear_card_materials();
        Battle.on_battle_card_play_event -= on_battle_card_play_listener;
        Battle.on_battle_card_play_error_event -= on_battle_card_play_error_listener;
    }
}
