/*
 * Pooled popup that places a text label at an anchor's position and plays a show tween. It hides
 * itself after the tween plus m_hide_delay, then reports back through a callback once hidden; the
 * callback also runs when no anchor is given.
 */
using UnityEngine;
using System;

public class WidgetPopupTextLocked : ResourceBase
{
   [SerializeField] private float m_hide_delay;
   [SerializeField] private UILabel m_label;
   [SerializeField] private UITweener m_tween_show;
   [SerializeField] private UITweener m_tween_hide;

   private Action<WidgetPopupTextLocked> m_callback;
   private Transform m_transform;

   public Transform Anchor { get; private set; }

   public override void return_to_pool()
   {
      base.return_to_pool();
      // Clears the anchor so a pooled instance keeps no reference to its last target.
      Anchor = null;
   }

   public void show(Transform anchor, string text, Action<WidgetPopupTextLocked> callback = null)
   {
      m_callback = callback;
      Anchor = anchor;
      // With no anchor, the popup stays hidden and reports completion at once.
      if (Anchor == null)
      {
         NGUITools.SetActive(this, false);
         if (m_callback != null)
         {
            m_callback(this);
         }
         return;
      }
      NGUITools.SetActive(this, true);
      m_transform.position = Anchor.position;
      m_label.text = text;
      UIHelper.reset_tween(m_tween_hide);
      // The value returned by play_tween is added to m_hide_delay, and the hide is scheduled that
      // long after show.
      float tween_duration = m_hide_delay + UIHelper.play_tween(m_tween_show, true);
      GameHelper.wait_to_call(this, hide, tween_duration);
   }

   public void hide()
   {
      // A hide that is already playing is not restarted.
      if (m_tween_hide.enabled)
      {
         return;
      }
      StopAllCoroutines();
      m_tween_show.enabled = false;
      float tween_duration = UIHelper.play_tween(m_tween_hide);
      GameHelper.wait_to_call(this, on_hide_complete, tween_duration);
   }

   private void on_hide_complete()
   {
      NGUITools.SetActive(this, false);
      if (m_callback != null)
      {
         m_callback(this);
      }
   }

   private void Awake()
   {
      m_transform = transform;
   }
}
