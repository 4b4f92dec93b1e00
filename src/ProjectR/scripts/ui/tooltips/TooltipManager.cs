/*
 * Keeps at most one tooltip per anchor and routes show and dismiss requests to it. Requests by
 * placement are resolved to an anchor through UIManager. show_tooltip dismisses whatever is on
 * that anchor, creates a tooltip of the subtype that matches the anchor's TooltipType, and records
 * it. A closing popup, screen or tutorial clears every tooltip, and battle tutorial events show or
 * dismiss tooltips by placement string. When a tooltip finishes its dismiss animation, its static
 * event brings it back here, where it is dropped from the map and returned to the pool; setup must
 * run first so these events are heard.
 */
using System.Collections.Generic;
using UnityEngine;

public class TooltipManager : MonoBehaviourSingleton<TooltipManager>
{
    #region Static Fields, Instances, Enums, and Other Public Statics
    
    /// <summary>
    /// Maps the placement strings sent by battle tutorial events to placements; both tutorial
    /// listeners ignore any other string.
    /// </summary>
    private static readonly Dictionary<string, TooltipPlacement> PLACEMENTS = new Dictionary<string, TooltipPlacement>
    {
        { "MANA_COIN", TooltipPlacement.ManaCoin },
        { "WIDGET_HAND", TooltipPlacement.WidgetHand },
        { "WIDGET_MANA", TooltipPlacement.WidgetMana }
    };

    #endregion
    
    #region Instance Fields and Properties

    /// <summary>
    /// Returns the live dictionary itself, so callers share the same instance the manager edits.
    /// </summary>
    public Dictionary<TooltipAnchor, TooltipBase> Tooltips { get { return m_tooltips; } }

    [SerializeField] private Transform m_panel_transform_tooltips = null;

    private Dictionary<TooltipAnchor, TooltipBase> m_tooltips = new Dictionary<TooltipAnchor, TooltipBase>();
    
    #endregion
    
    #region Instance Methods - Public
    
    public void setup()
    {
        add_listeners();
    }

    public bool is_active(TooltipPlacement placement)
    {
        var anchor = MonoBehaviourSingleton<UIManager>.Instance.get_tooltip_anchor(placement);
        return is_active(anchor);
    }

    public bool is_active(TooltipAnchor anchor)
    {
        TooltipBase tooltip = null;
        // A tooltip that is still fading out stays in the map but counts as inactive, because
        // dismiss has already cleared IsShowing.
        return m_tooltips.TryGetValue(anchor, out tooltip) && tooltip.IsShowing;
    }

    public void dismiss_all_tooltips()
    {
        // Loops over a copy because a tooltip with no tween finishes dismissing at once, and its
        // event listener removes entries from m_tooltips during the loop.
        foreach (var kvp in new List<KeyValuePair<TooltipAnchor, TooltipBase>>(m_tooltips))
        {
            kvp.Value.dismiss();
        }
        
        // After the clear, tooltips still animating out find no entry when their event fires, so
        // the listener only returns them to the pool.
        m_tooltips.Clear();
    }

    public void dismiss_tooltip(TooltipPlacement placement)
    {
        var anchor = MonoBehaviourSingleton<UIManager>.Instance.get_tooltip_anchor(placement);
        dismiss_tooltip(anchor);
    }

    public void dismiss_tooltip(TooltipAnchor anchor)
    {
        TooltipBase tooltip = null;

        // The entry is not removed here; on_tooltip_dismiss_listener removes it once the dismiss
        // animation ends.
        if (m_tooltips.TryGetValue(anchor, out tooltip))
        {
            tooltip.dismiss();
        }
    }
    
    public TooltipBase show_tooltip(TooltipPlacement placement, string text, float dismiss_delay = TooltipBase.DISMISS_DELAY)
    {
        // Custom is rejected here; a custom position can only be shown through the anchor
        // overload.
        if (placement == TooltipPlacement.Custom)
        {
            return null;
        }

        var anchor = MonoBehaviourSingleton<UIManager>.Instance.get_tooltip_anchor(placement);
        return show_tooltip(anchor, text, dismiss_delay);
    }
    
    public TooltipBase show_tooltip(TooltipAnchor anchor, string text, float dismiss_delay = TooltipBase.DISMISS_DELAY)
    {
        if (anchor == null)
        {
            return null;
        }
        
        TooltipBase existing_tooltip = null;
            
        // The old tooltip is removed now, so when its dismiss event arrives later it fails the
        // identity check in the listener and cannot evict the new one.
        if (m_tooltips.TryGetValue(anchor, out existing_tooltip))
        {
            existing_tooltip.dismiss();
            m_tooltips.Remove(anchor);
        }
        
        TooltipBase tooltip = null;
        
        // A TooltipType with no case here leaves tooltip null, so nothing is shown or stored and
        // null is returned.
        switch (anchor.TooltipType)
        {
            case TooltipType.DownLeft:
                tooltip = UIPrefabReferences.instantiate<TooltipDownLeft>(m_panel_transform_tooltips);
                break;
            case TooltipType.DownRight:
                tooltip = UIPrefabReferences.instantiate<TooltipDownRight>(m_panel_transform_tooltips);
                break;
            case TooltipType.LeftBottom:
                tooltip = UIPrefabReferences.instantiate<TooltipLeftBottom>(m_panel_transform_tooltips);
                break;
            case TooltipType.LeftTop:
                tooltip = UIPrefabReferences.instantiate<TooltipLeftTop>(m_panel_transform_tooltips);
                break;
            case TooltipType.RightBottom:
                tooltip = UIPrefabReferences.instantiate<TooltipRightBottom>(m_panel_transform_tooltips);
                break;
            case TooltipType.RightTop:
                tooltip = UIPrefabReferences.instantiate<TooltipRightTop>(m_panel_transform_tooltips);
                break;
            case TooltipType.UpLeft:
                tooltip = UIPrefabReferences.instantiate<TooltipUpLeft>(m_panel_transform_tooltips);
                break;
            case TooltipType.UpRight:
                tooltip = UIPrefabReferences.instantiate<TooltipUpRight>(m_panel_transform_tooltips);
                break;
        }
        
        if (tooltip != null)
        {
            tooltip.show(text, anchor, dismiss_delay);
            m_tooltips[anchor] = tooltip;
        }
        
        return tooltip;
    }

    #endregion

    #region Instance Methods - Private

    /// <summary>
    /// Static subscriptions; the tooltip dismiss event feeds on_tooltip_dismiss_listener, which
    /// keeps m_tooltips in step with what is on screen.
    /// </summary>
    private void add_listeners()
    {
        BattleTutorial.on_battle_tutorial_tooltip_dismiss_event += on_battle_tutorial_tooltip_dismiss_listener;
        BattleTutorial.on_battle_tutorial_tooltip_show_event += on_battle_tutorial_tooltip_show_listener;
        PopupBase.on_popup_dismiss_event += on_popup_dismiss_listener;
        ScreenBase.on_screen_dismiss_event += on_screen_dismiss_listener;
        TutorialBase.on_tutorial_dismiss_event += on_tutorial_dismiss_listener;
        TooltipBase.on_tooltip_dismiss_event += on_tooltip_dismiss_listener;
    }

    #endregion

    #region Event Listeners

    private void on_battle_tutorial_tooltip_dismiss_listener(string placement_string)
    {
        var placement = TooltipPlacement.Custom;

        // An unknown placement string is ignored.
        if (PLACEMENTS.TryGetValue(placement_string, out placement))
        {
            dismiss_tooltip(placement);
        }
    }

    private void on_battle_tutorial_tooltip_show_listener(string placement_string, string text_key, float duration)
    {
        var placement = TooltipPlacement.Custom;

        if (PLACEMENTS.TryGetValue(placement_string, out placement))
        {
            // The text arrives as a localization key. duration becomes the dismiss delay, so a
            // value of zero or less keeps the tooltip up.
            show_tooltip(placement, Localization.Get(text_key), duration);
        }
    }

    /// <summary>
    /// Any popup, screen or tutorial closing clears all tooltips, whichever one was dismissed.
    /// </summary>
    private void on_popup_dismiss_listener(PopupBase popup)
    {
        dismiss_all_tooltips();
    }

    private void on_screen_dismiss_listener(ScreenBase screen)
    {
        dismiss_all_tooltips();
    }

    private void on_tutorial_dismiss_listener(TutorialBase tutorial)
    {
        dismiss_all_tooltips();
    }

    private void on_tooltip_dismiss_listener(TooltipBase tooltip)
    {
        TooltipBase saved_tooltip = null;

        // The entry is removed only if it still points at this exact tooltip, so a tooltip that
        // was replaced or cleared earlier cannot remove its successor.
        if (tooltip.Anchor != null && m_tooltips.TryGetValue(tooltip.Anchor, out saved_tooltip) && tooltip == saved_tooltip)
        {
            m_tooltips.Remove(tooltip.Anchor);
        }
        
        // Each dismissed tooltip goes back to the pool, whether or not it was still mapped.
        tooltip.return_to_pool();
    }
    
    #endregion

    #region Unity

    private void Awake()
    {
        // Makes this object the one reached through
        // MonoBehaviourSingleton<TooltipManager>.Instance.
        Instance = this;
    }

    #endregion
}
