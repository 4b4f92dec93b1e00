/*
 * Progress bar that previews a change from a start value to a potential value using extra sprites.
 * The increase sprite is active only when the value rises; it draws the animated value while the
 * main sprite stays at the start. The delta sprite stays at the larger of the two values, and play
 * animates the bar to the potential.
 */
using UnityEngine;
using System;

public class WidgetProgressBarPreview : WidgetProgressBar
{
   [SerializeField] private UISprite m_sprite_progress_delta;
   [SerializeField] private UISprite m_sprite_progress_increase;

   private int m_value_start;
   private int m_value_potential;

   public void play(Action callback = null)
   {
      set_value(m_value_potential, null, callback);
   }

   public void populate(int value_start, int value_potential, int value_max, string format = null)
   {
      m_value_potential = Mathf.Clamp(value_potential, 0, value_max);
      m_value_start = Mathf.Clamp(value_start, 0, value_max);
      // Must be set before populate, because populate's refresh calls set_fill_amount, which
      // chooses its branch from this sprite's active state.
      NGUITools.SetActive(m_sprite_progress_increase, m_value_start < m_value_potential);
      populate(m_value_start, value_max, format);
   }

   protected override void set_fill_amount(float value)
   {
      if (m_value_max <= 0)
      {
         return;
      }
      if (m_sprite_progress_delta != null)
      {
         // Example with start 40, potential 70 and max 100: the delta sprite shows 0.7, the main
         // sprite 0.4, and the increase sprite animates from 0.4 to 0.7. When falling from 70 to
         // 40, the main sprite shrinks under a delta sprite fixed at 0.7.
         float value_delta = Mathf.Max(m_value_potential, m_value_start);
         set_fill_amount(m_sprite_progress_delta, value_delta);
      }
      if (m_sprite_progress_increase != null && m_sprite_progress_increase.gameObject.activeSelf)
      {
         set_fill_amount(m_sprite_progress_increase, value);
         set_fill_amount(m_sprite_progress, Mathf.Min(m_value_start, value));
      }
      else
      {
         base.set_fill_amount(value);
      }
   }
}
