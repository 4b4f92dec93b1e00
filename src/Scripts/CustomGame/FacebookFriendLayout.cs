/*
 * Editor helper for laying out friend widgets. editor_refresh_widgets renames the position
 * children and fills each one with a clone of the first child's WidgetFacebookFriend.
 * editor_finalize then moves the widgets up to this object's parent, deactivates them and removes
 * this component. Both methods are Conditional on UNITY_EDITOR, so calls to them are dropped in
 * other builds.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class FacebookFriendLayout : MonoBehaviour
{
    [SerializeField] private string m_prefix_position;

    private Transform m_transform;
    private Transform Transform
    {
        get
        {
            if (m_transform == null)
            {
                m_transform = this.transform;
            }
            return m_transform;
        }
    }

    private List<WidgetFacebookFriend> m_widgets = new List<WidgetFacebookFriend>(30);
    private List<WidgetFacebookFriend> Widgets
    {
        get
        {
            // Entries whose objects were destroyed compare equal to null in Unity and are removed.
            // An empty list is then refilled from the children.
            m_widgets.RemoveAll(x => x == null);
            if (m_widgets.Count == 0)
            {
                m_widgets.AddRange(GameHelper.get_sorted_components_in_children<WidgetFacebookFriend>(Transform, 1));
            }
            return m_widgets;
        }
    }

    [System.Diagnostics.Conditional("UNITY_EDITOR")]
    public void editor_refresh_widgets()
    {
        List<Transform> positions = new List<Transform>();

        foreach (Transform child in Transform)
        {
            if (child != Transform)
                positions.Add(child);
        }
        // Sorting by name before renaming keeps the existing order of the slots.
        positions.Sort((x, y) => x.name.CompareTo(y.name));

        m_widgets.Clear();

        WidgetFacebookFriend widget = null;
        WidgetFacebookFriend widget_clone = null;

        for (int i = 0; i < positions.Count; i++)
        {
            // Slot i gets m_prefix_position followed by i as two digits, for example 03 for the
            // fourth slot.
            positions[i].name = m_prefix_position + i.ToString("00");

            if (i == 0)
            {
                // The first slot's widget is the template. Every later slot has its children
                // destroyed and gets a clone of it.
                widget = positions[i].GetComponentInChildren<WidgetFacebookFriend>();
                widget_clone = widget;
            }
            else if (widget != null)
            {
                GameHelper.destroy_children(positions[i]);
                widget_clone = GameHelper.clone(widget);
            }

            if (widget_clone != null)
            {
                widget_clone.name = widget_clone.GetType() + i.ToString("00");
                widget_clone.transform.parent = positions[i].transform;
                GameHelper.reset_locals(widget_clone.transform);
            }
        }
    }

    [System.Diagnostics.Conditional("UNITY_EDITOR")]
    public void editor_finalize()
    {
        Transform parent = Transform.parent;
        // Clearing forces Widgets to collect the children again before they are moved.
        m_widgets.Clear();

        for (int i = 0; i < Widgets.Count; i++)
        {
            Widgets[i].transform.parent = parent;
            NGUITools.SetActive(Widgets[i], false);
        }

        GameHelper.destroy_object(this);
    }
}
