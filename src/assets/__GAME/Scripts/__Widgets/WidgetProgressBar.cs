/*
 * Animates an integer value on a label and a fill sprite toward a target. set_value either starts
 * update_progress_coroutine or, when the object is inactive or no speed or time is set, applies
 * the value at once. The coroutine interpolates from ValueSource to ValueTarget over a duration
 * from get_inverse_duration, drawing the fill from the continuous value and the label from the
 * rounded one. request_callback registers a one-shot callback for crossing a value, and the
 * set_value callback runs when the animation ends.
 */
using UnityEngine;
using System;
using System.Collections;

public class WidgetProgressBar : MonoBehaviour
{
   protected enum CurveType
   {
      Linear,
      SquareRoot
   }

   protected enum UpdateType
   {
      FrameDelta,
      FixedTime
   }
   
   public const string DEFAULT_FORMAT = "{0}";

   [SerializeField] protected CurveType m_curve_type;
   [SerializeField] protected float m_frame_delta;
   [SerializeField] protected float m_fixed_time;
   [SerializeField] protected UILabel m_label_progress;
   [SerializeField] protected UISprite m_sprite_progress;
   [SerializeField] protected UpdateType m_update_type;
   [SerializeField] protected bool m_show_percent;

   /// <summary>
   /// Value that fills the bar completely; a value of 0 or less turns off fill updates.
   /// </summary>
   protected int m_value_max = 1;

   protected string m_format;

   private Action m_callback;

   private float m_delta;

   /// <summary>
   /// Full width of the progress sprite captured in Awake, used to size sprites that are not
   /// Filled.
   /// </summary>
   private int m_max_width;

   private int m_request_callback_value;

   private Action m_request_callback;

   public float InverseDuration { get; protected set; }
   public bool IsBusy { get; private set; }
   public float StartTime { get; protected set; }
   public int ValueCurrent { get; protected set; }
   public float ValueSource { get; protected set; }
   public float ValueContinuous { get; protected set; }
   public int ValueTarget { get; protected set; }

   public void populate(int value, int value_max, string format = null)
   {
      StopAllCoroutines();
      IsBusy = false;
      ValueCurrent = value;
      m_value_max = value_max;
      m_format = format;
      refresh();
   }

   public void set_sprite_fill(string sprite_name)
   {
      if (m_sprite_progress != null)
      {
         m_sprite_progress.spriteName = sprite_name;
      }
   }

   /// <summary>
   /// Checked only in on_update_progress, which runs during animation or in skip_progress, so an
   /// immediate set_value never fires it. Example: animating from 10 to 50 with a request at 30
   /// fires once ValueCurrent reaches 30.
   /// </summary>
   public void request_callback(int value, Action callback)
   {
      m_request_callback_value = value;
      m_request_callback = callback;
   }

   /// <summary>
   /// Retargets a running animation from the current continuous value and restarts its timing.
   /// m_delta is not recomputed, so the rounding direction and the request-callback direction still
   /// follow the original begin.
   /// </summary>
   public void set_value_continuous(int value)
   {
      if (IsBusy)
      {
         StartTime = Time.time;
         ValueSource = ValueContinuous;
         ValueTarget = value;
         InverseDuration = get_inverse_duration(ValueTarget - ValueSource);
      }
      else
      {
         set_value(value);
      }
   }

   public void set_value(int value, string format = null, Action callback = null)
   {
      if (!string.IsNullOrEmpty(format))
      {
         m_format = format;
      }
      // Negative values are clamped to 0.
      value = Mathf.Max(value, 0);
      if (NGUITools.GetActive(gameObject) && ((m_update_type == UpdateType.FrameDelta && m_frame_delta > 0) || (m_update_type == UpdateType.FixedTime && m_fixed_time > 0)))
      {
         // Stopping the old coroutine drops its pending callback, because begin replaces
         // m_callback.
         StopAllCoroutines();
         StartCoroutine(update_progress_coroutine(value, callback));
      }
      else
      {
         ValueCurrent = value;
         refresh();
         if (callback != null)
         {
            callback();
         }
      }
   }

   public void skip_progress()
   {
      if (IsBusy)
      {
         StopAllCoroutines();
         ValueCurrent = ValueTarget;
         set_fill_amount(ValueTarget);
         on_update_progress();
         end();
      }
   }

   protected virtual void refresh()
   {
      if (m_label_progress != null)
      {
         string display_progress_text = m_show_percent ? StringDefinitions.build_percent_int(ValueCurrent, m_value_max) : ValueCurrent.ToString();
         m_label_progress.text = string.Format(m_format ?? DEFAULT_FORMAT, display_progress_text);
      }
      set_fill_amount(ValueCurrent);
   }

   protected virtual void set_fill_amount(float value)
   {
      set_fill_amount(m_sprite_progress, value);
   }

   /// <summary>
   /// Example: value 30 with max 120 gives 0.25, so a Filled sprite gets a fillAmount of 0.25 and
   /// any other sprite gets 0.25 of the width saved in Awake (50 for 200). Values above the max are
   /// capped at 1.
   /// </summary>
   protected void set_fill_amount(UISprite sprite, float value)
   {
      if (sprite == null || m_value_max <= 0)
      {
         return;
      }
      value = Mathf.Min(value / m_value_max, 1);
      if (sprite.type == UIBasicSprite.Type.Filled)
      {
         sprite.fillAmount = value;
      }
      else
      {
         sprite.width = (int)(value * m_max_width);
      }
   }

   /// <summary>
   /// With FrameDelta, the duration is the distance divided by m_frame_delta units per second, so
   /// 60 units at 30 take 2 s and 0.5 is returned. With FixedTime, every change lasts m_fixed_time.
   /// </summary>
   private float get_inverse_duration(float delta)
   {
      float duration_denominator = 0;
      if (m_update_type == UpdateType.FrameDelta)
      {
         duration_denominator = Mathf.Abs(delta) / m_frame_delta;
      }
      else
      {
         duration_denominator = m_fixed_time;
      }
      return 1 / duration_denominator;
   }

   private void on_update_progress()
   {
      if (m_request_callback != null)
      {
         // Fires once the rounded value reaches the requested one in the direction of travel, then
         // clears itself so it fires only once.
         if ((m_delta > 0 && ValueCurrent >= m_request_callback_value) ||
            (m_delta < 0 && ValueCurrent <= m_request_callback_value))
         {
            m_request_callback();
            m_request_callback = null;
         }
      }
      if (m_label_progress != null)
      {
         string display_progress_text = m_show_percent ? StringDefinitions.build_percent_int(ValueCurrent, m_value_max) : ValueCurrent.ToString();
         m_label_progress.text = string.Format(m_format ?? DEFAULT_FORMAT, display_progress_text);
      }
   }

   private void begin(int value_target, Action callback)
   {
      StartTime = Time.time;
      ValueSource = ValueCurrent;
      ValueContinuous = ValueSource;
      ValueTarget = value_target;
      m_callback = callback;
      m_delta = ValueTarget - ValueSource;
      InverseDuration = get_inverse_duration(m_delta);
      IsBusy = true;
   }

   private void end()
   {
      IsBusy = false;
      refresh();
      if (m_callback != null)
      {
         m_callback();
      }
   }

   private IEnumerator update_progress_coroutine(int value_target, Action callback)
   {
      begin(value_target, callback);
      while (ValueCurrent != ValueTarget)
      {
         yield return null;
         // Normalized progress comes from elapsed time. SquareRoot makes it rise fast and then
         // slow down, so a t of 0.25 becomes 0.5.
         float t = Mathf.Clamp01((Time.time - StartTime) * InverseDuration);
         if (m_curve_type == CurveType.SquareRoot)
         {
            t = Mathf.Sqrt(t);
         }
         ValueContinuous = Mathf.Lerp(ValueSource, ValueTarget, t);
         set_fill_amount(ValueContinuous);
         // Rounding toward the source (ceiling when falling, floor when rising) keeps ValueCurrent
         // from reaching ValueTarget before t is 1, and reaching it is what ends the loop.
         if (m_delta < 0)
         {
            ValueCurrent = Mathf.CeilToInt(ValueContinuous);
         }
         else
         {
            ValueCurrent = Mathf.FloorToInt(ValueContinuous);
         }
         on_update_progress();
      }
      // end redraws from the final integer value and then runs the set_value callback.
      end();
   }

   protected virtual void Awake()
   {
      if (m_sprite_progress != null)
      {
         m_max_width = m_sprite_progress.width;
      }
   }
}
