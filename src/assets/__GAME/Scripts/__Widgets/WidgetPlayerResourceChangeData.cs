/*
 * Shows a single resource reward amount with the display object matching its type, and can count
 * the label up from 0 to that amount. populate picks the display and the target, and starts
 * change_display_coroutine when m_frame_delta is positive. The coroutine eases m_display_value
 * toward the target, and set_widgets formats whichever value applies. show_flyoffs then passes the
 * same type and amount to FlyoffManager.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;

public class WidgetPlayerResourceChangeData : MonoBehaviour
{
   [SerializeField] private UILabel m_label_amount;
   [SerializeField] private GameObject m_display_card;
   [SerializeField] private GameObject m_display_currency_soft;
   [SerializeField] private GameObject m_display_currency_premium;
   [SerializeField] private GameObject m_display_trophy;
   [SerializeField] private GameObject m_display_xp;
   [SerializeField] private Transform m_flyoff_origin;
   [SerializeField] private double m_frame_delta;
   [SerializeField] private bool m_show_resource_name;
   [SerializeField] private bool m_show_sign = true;

   /// <summary>
   /// Built on the first populate call and reused after that.
   /// </summary>
   private Dictionary<PlayerResourceType, GameObject> m_displays;

   private PlayerResourceType m_player_resource_type = PlayerResourceType.Invalid;

   private bool m_display_updating;
   private double m_display_value;
   private double m_display_value_target;
   
   /// <summary>
   /// Minimum speed factor, so the end of the count moves at no less than m_frame_delta units per
   /// second.
   /// </summary>
   private const double REQUIRED_DELTA = 1;

   public void populate(PlayerResourceChangeData data)
   {
      if (data == null)
      {
         NGUITools.SetActive(gameObject, false);
         return;
      }
      // Activating the object can run OnEnable, which may already start the coroutine; the start
      // below then exits at once, and the running loop reads the new target and the reset value.
      NGUITools.SetActive(gameObject, true);
      build_dictionary();
      foreach (KeyValuePair<PlayerResourceType, GameObject> pair in m_displays)
      {
         NGUITools.SetActive(pair.Value, pair.Key == data.PlayerResourceType);
      }
      m_player_resource_type = data.PlayerResourceType;
      m_display_value_target = data.Amount;
      if (m_frame_delta > 0 && NGUITools.GetActive(this))
      {
         // The count restarts from 0 on every populate.
         m_display_value = 0;
         StartCoroutine(change_display_coroutine());
      }
      set_widgets();
   }

   public float show_flyoffs(float delay = 0)
   {
      // Nothing is shown for an unset type or a negative amount, and 0 is returned.
      if (m_player_resource_type == PlayerResourceType.Invalid || m_display_value_target < 0)
      {
         return 0;
      }
      return MonoBehaviourSingleton<FlyoffManager>.Instance.show_popup_resource_flyoffs(this, m_player_resource_type, m_display_value_target, delay, m_flyoff_origin);
   }

   private void build_dictionary()
   {
      if (m_displays != null)
      {
         return;
      }
      m_displays = new Dictionary<PlayerResourceType, GameObject>(EnumEqualityComparer<PlayerResourceType>.Default)
      {
         {PlayerResourceType.Card, m_display_card},
         {PlayerResourceType.CurrencySoft, m_display_currency_soft},
         {PlayerResourceType.CurrencyPremium, m_display_currency_premium},
         {PlayerResourceType.Trophy, m_display_trophy},
         {PlayerResourceType.XP, m_display_xp}
      };
   }

   private void set_widgets()
   {
      double display_value = 0;
      if (m_display_updating)
      {
         // While counting, the floored current value is shown; otherwise the target is shown
         // directly, so without animation the label is final at once.
         display_value = Math.Floor(m_display_value);
      }
      else
      {
         display_value = m_display_value_target;
      }
      if (m_label_amount == null)
      {
         return;
      }
      int sign = 0;
      if (m_show_sign)
      {
         // With m_show_sign the builder receives -1 or 1, and zero counts as positive; without it,
         // the builder receives 0.
         sign = display_value < 0 ? -1 : 1;
      }
      string display_amount_text = null;
      if (m_show_resource_name)
      {
         display_amount_text = StringDefinitions.build_string(m_player_resource_type, display_value, sign, 0);
      }
      else
      {
         display_amount_text = StringDefinitions.build_string(display_value, sign);
      }
      if (m_label_amount != null)
      {
         m_label_amount.text = display_amount_text;
      }
   }

   private IEnumerator change_display_coroutine()
   {
      if (m_display_updating)
      {
         yield break;
      }
      m_display_updating = true;
      while (m_display_updating)
      {
         yield return null;
         double delta = m_display_value_target - m_display_value;
         // The step is the gap times m_frame_delta times the frame time, never smaller than
         // REQUIRED_DELTA in size. The loop ends by stepping past the target, or on an exact
         // match.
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
            m_display_value = m_display_value_target;
         }
         set_widgets();
      }
   }

   /// <summary>
   /// Restarts the count if the object was disabled partway through an animation.
   /// </summary>
   private void OnEnable()
   {
      if (m_frame_delta > 0)
      {
         StartCoroutine(change_display_coroutine());
      }
   }

   /// <summary>
   /// Unity stops coroutines when the object is deactivated; clearing the flag lets the next start
   /// run instead of exiting at its first check.
   /// </summary>
   private void OnDisable()
   {
      m_display_updating = false;
   }
}
