/*
 * One selectable emblem cell. All cells share the static on_clan_emblem_clicked_event: each
 * subscribes in Awake and unsubscribes in OnDestroy. A click broadcasts the cell and its emblem,
 * so the clicked cell highlights itself and every other live cell clears its highlight.
 */
using System;
using UnityEngine;

public class WidgetScrollableClanEmblem : WidgetScrollable
{
    #region EVENTS

    /// <summary>
    /// A public static field rather than an event, so any code can also listen for emblem clicks.
    /// </summary>
    public static Action<MonoBehaviour, ClanEmblem> on_clan_emblem_clicked_event = null;

    #endregion
    #region FIELDS

    [SerializeField]
    private UISprite m_sprite_emblem = null;
    [SerializeField]
    private UITweener m_tween_selected = null;
    [SerializeField]
    private GameObject m_object_selected = null;

    private ClanEmblem m_data = null;

    #endregion
    #region PROPERTIES

    public override ISortable Data
    {
        get { return m_data; }
    }

    #endregion
    #region METHODS

    public override void populate(object data)
    {
        if (data == null)
        {
            NGUITools.SetActive(gameObject, false);
            return;
        }

        NGUITools.SetActive(gameObject, true);
        m_data = data as ClanEmblem;
        m_sprite_emblem.spriteName = m_data.ID;
    }

    public override void refresh()
    {
    }
    
    public void OnClick()
    {
        // Activate this scrollable and deactivate all others
        if (on_clan_emblem_clicked_event != null)
        {
            on_clan_emblem_clicked_event (this, m_data);
        }
    }

    public void select(bool selected, bool immediate = false)
    {
        if (immediate)
        {
            // Immediate mode stops the tween and samples its end state, so the selection snaps
            // into place without animation; rows use this when they reload cells.
            m_tween_selected.enabled = false;
            m_tween_selected.tweenFactor = selected ? 1.0f : 0.0f;
            m_tween_selected.Sample(m_tween_selected.tweenFactor, false);
        }
        else
        {
            UIHelper.play_tween(m_tween_selected, selected);
        }
        // The selection marker follows the flag in both modes.
        NGUITools.SetActive(m_object_selected, selected);
    }

    private void Awake()
    {
        on_clan_emblem_clicked_event += on_clan_emblem_clicked_listener;
    }

    private void OnDestroy()
    {
        on_clan_emblem_clicked_event -= on_clan_emblem_clicked_listener;
    }

    private void on_clan_emblem_clicked_listener(MonoBehaviour source, ClanEmblem emblem)
    {
        // if we're the caller, make ourselves selected, else make ourselves not selected
        select(source == this);
    }
    
    #endregion
}
