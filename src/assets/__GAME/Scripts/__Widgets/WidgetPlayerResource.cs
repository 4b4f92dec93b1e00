/*
 * Shows one player resource amount in a label, optionally as amount/threshold with a fill bar and
 * the resource name, and animates the number toward new values. Changes arrive through the events
 * subscribed in Awake or through direct update_display calls. Immediate updates write the value
 * straight through set_widgets. Animated updates start change_display_coroutine, which moves
 * m_display_value toward m_display_value_target each frame and then winds down the impact tween
 * and particles. A count of pause requests freezes the animation until every pause is matched by
 * an unpause. pull_to_foreground and restore_parent work as a pair that moves the widget under
 * another panel and back, saving and restoring collider states in between.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;

public class WidgetPlayerResource : MonoBehaviour
{
   [SerializeField] private PlayerResourceType m_resource_type;
   [SerializeField] private WidgetIcon2D m_icon;
   [SerializeField] private UIPanel m_panel_foreground;
   [SerializeField] private Transform m_flyoff_destination;
   [SerializeField] private Transform m_flyoff_text_origin;
   [SerializeField] private UITweener m_impact_tween;
   [SerializeField] private ParticleSystem[] m_impact_particles;
   [SerializeField] private UILabel m_label;
   [SerializeField] private double m_frame_delta;
   [SerializeField] private float m_min_particle_time;
   [SerializeField] private float m_min_impact_time;
   [SerializeField] private bool m_show_threshold;
   [SerializeField] private bool m_show_resource_name;
   [SerializeField] private UISprite m_sprite_threshold_progress_bar;
   [SerializeField] private GameObject[] m_visuals;

   /// <summary>
   /// Icon sprite for each resource type, used by change_player_resource_type; a type without an
   /// entry here throws KeyNotFoundException there when an icon is assigned.
   /// </summary>
   private readonly Dictionary<PlayerResourceType,string> SPRITE_NAMES = new Dictionary<PlayerResourceType,string>(EnumEqualityComparer<PlayerResourceType>.Default)
   {
      {PlayerResourceType.Invalid, string.Empty},
      {PlayerResourceType.CurrencyPremium, "IconCurrencyPremium00"},
      {PlayerResourceType.CurrencySoft, "IconSoftCurrency"},
      {PlayerResourceType.Trophy, "IconTrophy00"},
      {PlayerResourceType.XP, "IconLevel"}
   };
   /// <summary>
   /// Smallest speed factor in change_display_coroutine, so the last part of the gap is covered at
   /// a steady 0.2 * m_frame_delta units per second instead of slowing down indefinitely.
   /// </summary>
   private const double REQUIRED_DELTA = 0.2;

   private bool m_display_updating;
   private double m_display_value;
   private double m_display_value_target;
   private Vector3 m_original_local_position = MathHelper.VECTOR3_ZERO;
   private Transform m_parent;
   /// <summary>
   /// Number of outstanding pause calls; IsPaused is true while it is above zero, so two pause
   /// calls need two unpause calls.
   /// </summary>
   private int m_pause_requests = 0;
   private float m_remaining_particle_time;
   private float m_remaining_impact_time;
   private Transform m_transform;
   private UIWidget[] m_widgets;
   private BoxCollider2D[] m_colliders;
   private bool[] m_colliders_status;

   public bool IsPaused
   {
      get { return m_pause_requests > 0; }
   }

   public PlayerResourceType PlayerResourceType
   {
      get { return m_resource_type; }
   }

   public Transform FlyoffDestination
   {
      get { return m_flyoff_destination; }
   }

   public Transform FlyoffTextOrigin
   {
      get { return m_flyoff_text_origin; }
   }

   public bool IsDisplayUpdating
   {
      get { return m_display_updating; }
   }

   public void set_visibility(bool visibility)
   {
      foreach (GameObject visual in m_visuals)
      {
         visual.SetActive(visibility);
      }
   }

   public void pause(float pull_delay = -1)
   {
      m_pause_requests = Mathf.Max(0, m_pause_requests + 1);
      if (pull_delay > 0)
      {
         // The pause takes effect at once; the move to the foreground panel happens only after the
         // delay.
         GameHelper.wait_to_call(this, () => { pull_to_foreground(); }, pull_delay);
      }
   }

   public void unpause()
   {
      m_pause_requests = Mathf.Max(0, m_pause_requests - 1);
      if (m_colliders == null)
      {
         return;
      }
   }

   /// <summary>
   /// Moves the widget under m_panel_foreground, switches it to that panel's layer and tells every
   /// child UIWidget that its parent changed. Collider enabled states are saved here so
   /// restore_parent can put them back. The early return when the widget is already in the
   /// foreground stops a second call from overwriting that snapshot with states it already
   /// disabled.
   /// </summary>
   public void pull_to_foreground(bool disable_collision = false)
   {
      if (m_panel_foreground == null || m_transform.parent == m_panel_foreground.transform)
      {
         return;
      }
      m_transform.parent = m_panel_foreground.transform;
      NGUITools.SetLayer(gameObject, m_panel_foreground.gameObject.layer);
      if (m_widgets == null)
      {
         // Child widgets and colliders, including inactive ones, are gathered once and cached for
         // every later move.
         m_widgets = GetComponentsInChildren<UIWidget>(true);
      }
      for (int i = m_widgets.Length, iLoop = 0; iLoop < i; ++iLoop)
      {
         m_widgets[iLoop].ParentHasChanged();
      }
      if (m_colliders == null)
      {
         m_colliders = GetComponentsInChildren<BoxCollider2D>(true);
         m_colliders_status = new bool[m_colliders.Length];
      }
      for (int i = 0; i < m_colliders.Length; ++i)
      {
         m_colliders_status[i] = m_colliders[i].enabled;
         if (disable_collision)
         {
            m_colliders[i].enabled = false;
         }
      }
   }

   /// <summary>
   /// Undoes pull_to_foreground by returning to the parent captured in Awake. Assigning
   /// Transform.parent keeps the world position, so the local position saved in Awake has to be
   /// written back explicitly.
   /// </summary>
   public void restore_parent()
   {
      if (m_transform.parent == m_parent)
      {
         return;
      }
      m_transform.parent = m_parent;
      m_transform.localPosition = m_original_local_position;
      NGUITools.SetLayer(gameObject, m_parent.gameObject.layer);
      if (m_widgets == null)
      {
         m_widgets = GetComponentsInChildren<UIWidget>(true);
      }
      for (int i = m_widgets.Length, iLoop = 0; iLoop < i; ++iLoop)
      {
         m_widgets[iLoop].ParentHasChanged();
      }
      // Collider states exist only after a pull_to_foreground call; without one there is nothing
      // to restore.
      if (m_colliders == null || m_colliders_status == null)
      {
         return;
      }
      for (int i = 0; i < m_colliders.Length; ++i)
      {
         m_colliders[i].enabled = m_colliders_status[i];
      }
   }

   /// <summary>
   /// Cancels any running count animation and its effects before switching type, then shows the new
   /// type's amount at once.
   /// </summary>
   public void change_player_resource_type(PlayerResourceType player_resource_type)
   {
      StopAllCoroutines();
      NGUITools.SetActive(m_impact_particles, false);
      m_display_updating = false;
      if (m_impact_tween != null)
      {
         m_impact_tween.ResetToBeginning();
         m_impact_tween.enabled = false;
      }
      m_resource_type = player_resource_type;
      if (m_icon != null)
      {
         m_icon.change_sprite(SPRITE_NAMES[player_resource_type]);
      }
      update_display(true);
   }

   public void force_show_flyoff(double amount, Transform start, float delay = 0)
   {
      StartCoroutine(force_show_flyoff_coroutine(amount, start, delay));
   }

   public void update_display(bool immediate, bool ignore_active = false)
   {
      // Reads the current amount for m_resource_type from PlayerResourceManager and forwards it.
      update_display(MonoBehaviourSingleton<PlayerResourceManager>.Instance.get_amount(m_resource_type), immediate, ignore_active);
   }

   public void update_display(double value_target, bool immediate, bool ignore_active = false)
   {
      // Inactive objects are skipped because a coroutine cannot be started on them; OnEnable
      // redraws the label when the object comes back.
      if (!ignore_active && !gameObject.activeInHierarchy)
      {
         return;
      }
      if (immediate)
      {
         m_display_value = value_target;
         set_widgets();
      }
      else
      {
         m_display_value_target = value_target;
         // If an animation is already running, this new coroutine exits at once, and the running
         // one picks up the new target because it reads m_display_value_target every frame.
         StartCoroutine(change_display_coroutine());
      }
   }

   /// <summary>
   /// Writes m_display_value to the label and the threshold bar. While animating, the value is
   /// floored so the label counts in whole numbers, and the impact effect timers also tick down
   /// here.
   /// </summary>
   protected virtual void set_widgets()
   {
      double display_value = 0.0;
      if (m_display_updating)
      {
         display_value = Math.Floor(m_display_value);
         if (m_impact_tween != null && MonoBehaviourSingleton<FlyoffManager>.Instance.is_any_active(m_resource_type))
         {
            m_impact_tween.enabled = true;
         }
         // m_remaining_particle_time equals its start value only on the first animated frame,
         // because it is reduced a few lines below, so the particles start once per rising
         // animation.
         if (m_impact_particles.Length > 0 && m_remaining_particle_time == m_min_particle_time && m_display_value_target > m_display_value && !m_impact_particles[0].gameObject.activeSelf)
         {
            NGUITools.SetActive(m_impact_particles, true);
         }
         m_remaining_particle_time -= Time.deltaTime;
         m_remaining_impact_time -= Time.deltaTime;
      }
      else
      {
         display_value = m_display_value;
      }
      if (m_label == null)
      {
         return;
      }
      string display_amount_text = StringDefinitions.double_to_string(display_value, 0);
      if (m_show_threshold)
      {
         // Example: a display value of 30 with a threshold of 120 gives "30/120" and a fill of
         // 0.25; a threshold of 0 or less shows the localized LABEL_MAX text with a full bar.
         double threshold = MonoBehaviourSingleton<PlayerResourceManager>.Instance.get_threshold(m_resource_type);
         if (threshold <= 0)
         {
            display_amount_text = Localization.Get("LABEL_MAX");
         }
         else
         {
            display_amount_text = string.Format("{0}/{1}", display_amount_text, StringDefinitions.double_to_string(threshold, 0));
         }
         if (m_sprite_threshold_progress_bar != null)
         {
            if(threshold <= 0)
               m_sprite_threshold_progress_bar.fillAmount = 1;
            else
               m_sprite_threshold_progress_bar.fillAmount = (float)(display_value / threshold);
         }
      }
      if (m_show_resource_name)
      {
         m_label.text = string.Format("{0} {1}", display_amount_text, StringDefinitions.build_plurality(m_resource_type, display_value));
      }
      else
      {
         m_label.text = display_amount_text;
      }
   }

   /// <summary>
   /// Each frame the value moves by the remaining gap times m_frame_delta times the frame time, so
   /// it eases in toward the target. Example: target 100, value 0, m_frame_delta 2 and a 0.016 s
   /// frame give a first step of 3.2.
   /// </summary>
   private IEnumerator change_display_coroutine()
   {
      if (m_display_updating)
      {
         yield break;
      }
      m_display_updating = true;
      m_remaining_impact_time = m_min_impact_time;
      m_remaining_particle_time = m_min_particle_time;
      while (m_display_updating)
      {
        yield return null;
        if (IsPaused)
        {
          // While paused, frames pass without moving the value, so the label holds until unpause
          // is called.
          continue;
        }
        double delta = m_display_value_target - m_display_value;
        // The magnitude is raised to at least REQUIRED_DELTA but keeps its sign. It is 0 only when
        // the gap is exactly 0, so in all other cases the animation ends by stepping past the
        // target in the checks below.
        delta = Math.Max(REQUIRED_DELTA, Math.Abs(delta)) * Math.Sign(delta);
        m_display_value += delta * m_frame_delta * Time.deltaTime;
        if (Math.Abs(delta) <= 0.01)
        {
           m_display_updating = false;
        }
        else if (delta < 0 && m_display_value < m_display_value_target)
        {
           m_display_updating = false;
        }
        else if (delta > 0 && m_display_value > m_display_value_target)
        {
           m_display_updating = false;
        }
        if (!m_display_updating)
        {
           // Snapping to the target removes the overshoot, and the final set_widgets call then
           // shows the exact, unfloored value.
           m_display_value = m_display_value_target;
        }
        set_widgets();
      }
      // After the count finishes, the particle and impact timers keep ticking so the effects last
      // their minimum times, and each effect is switched off when its timer runs out.
      do
      {
         m_remaining_particle_time -= Time.deltaTime;
         if (m_remaining_particle_time <= 0)
         {
            NGUITools.SetActive(m_impact_particles, false);
         }
         m_remaining_impact_time -= Time.deltaTime;
         if (m_remaining_impact_time <= 0 && m_impact_tween != null && m_impact_tween.enabled)
         {
            m_impact_tween.ResetToBeginning();
            m_impact_tween.enabled = false;
         }
         yield return null;
      }
      while (m_remaining_particle_time > 0 || m_remaining_impact_time > 0);
   }

   /// <summary>
   /// Drops the shown value by amount right away, even if the object is inactive, and pauses the
   /// counter. The animated update back to the real amount therefore stays held while FlyoffManager
   /// shows the flyoffs, and it resumes only when unpause is called.
   /// </summary>
   private IEnumerator force_show_flyoff_coroutine(double amount, Transform start, float delay = 0)
   {
      double new_display_value = m_display_value - amount;
      update_display(new_display_value, true, true);
      pause();
      if (delay > 0)
      {
         yield return new WaitForSeconds(delay);
      }
      update_display(false, true);
      MonoBehaviourSingleton<FlyoffManager>.Instance.show_popup_resource_flyoffs(this, m_resource_type, amount, 0, start);
   }

   private void on_player_resource_changed_listener(int amount, int delta, PlayerResourceSource source)
   {
      if (!gameObject.activeInHierarchy)
      {
         return;
      }
      // Setup changes are shown at once; every other source animates.
      update_display(source == PlayerResourceSource.Setup);
      // Ad rewards pause the counter, adding a request only if none is already pending.
      if (!IsPaused && (source == PlayerResourceSource.AdOfferWall || source == PlayerResourceSource.AdVideo))
      {
         pause();
      }
   }

   private void on_player_resource_prediction_listener(PlayerResourceType resource_type)
   {
      if (!gameObject.activeInHierarchy)
      {
         return;
      }
      update_display(false);
   }

   private void on_load_game_state_finished_listener(bool success)
   {
      update_display(true);
   }

   /// <summary>
   /// Resets the impact effects because the coroutines driving them stop when the object is
   /// disabled. The display is redrawn immediately unless paused, so a held value is not
   /// overwritten.
   /// </summary>
   protected virtual void OnEnable()
   {
      NGUITools.SetActive(m_impact_particles, false);
      m_display_updating = false;
      if (m_impact_tween != null)
      {
         m_impact_tween.ResetToBeginning();
         m_impact_tween.enabled = false;
      }
      if (!IsPaused)
      {
         update_display(true);
      }
   }

   protected virtual void Awake()
   {
      // The parent and local position are captured before any reparenting, so restore_parent
      // always has the same place to return to.
      m_transform = transform;
      m_parent = m_transform.parent;
      m_original_local_position = m_transform.localPosition;
      // Which change event is subscribed depends on the serialized type at Awake time; Invalid
      // gets no change event.
      switch (m_resource_type)
      {
         case PlayerResourceType.CurrencyPremium:
            PlayerResource.on_currency_premium_changed_event += on_player_resource_changed_listener;
            break;
         case PlayerResourceType.CurrencySoft:
            PlayerResource.on_currency_soft_changed_event += on_player_resource_changed_listener;
            break;
         case PlayerResourceType.Trophy:
            PlayerResource.on_trophy_changed_event += on_player_resource_changed_listener;
            break;
         case PlayerResourceType.XP:
            PlayerResource.on_xp_changed_event += on_player_resource_changed_listener;
            break;
      }
      PlayerResourceManager.on_player_resource_prediction_event += on_player_resource_prediction_listener;
      SaveSystem.on_load_game_state_finished_event += on_load_game_state_finished_listener;
   }
}
