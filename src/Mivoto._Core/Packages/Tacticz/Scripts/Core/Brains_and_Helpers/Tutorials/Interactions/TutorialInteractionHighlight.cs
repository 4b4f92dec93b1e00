/*
 * Lifts a widget chosen by a subclass out of its own UI hierarchy and parents it under the
 * tutorial's interaction object, so it shows at the interaction's depth and layer while the
 * tutorial is up. position_interaction fetches the widget, records its parent, sibling index and
 * z, and moves the interaction onto the widget's screen position. on_dismiss_start puts those
 * three values back. If the subclass returns null, the tutorial dismisses itself instead.
 */
using UnityEngine;

public abstract class TutorialInteractionHighlight : TutorialBase
{
    protected Transform m_widget_parent_default;

    protected float m_widget_position_z_default;

    protected Transform m_widget_transform;

    protected int m_widget_sibling_index;

    protected abstract Transform fetch_widget_transform();

    protected override void on_dismiss_start()
    {
        base.on_dismiss_start();
        restore_widget_parent();
    }

    protected override void position_interaction()
    {
        base.position_interaction();
        pull_interaction_widget();
    }

    protected void pull_interaction_widget()
    {
        m_widget_transform = fetch_widget_transform();

        if (m_widget_transform == null)
        {
            dismiss();
            return;
        }

        // Saved before the z is overwritten below, so restore_widget_parent can return the widget
        // to its original depth.
        m_widget_position_z_default = m_widget_transform.position.z;

        var interaction_position_z = m_interaction.transform.position.z;

        Vector3 widget_position = GameHelperTacticz.screen_position(m_widget_transform);
        widget_position.z = interaction_position_z;
        m_interaction.transform.position = widget_position;

        var parent_position = m_widget_transform.position;
        parent_position.z = interaction_position_z;
        m_widget_transform.position = parent_position;

        // Parent and sibling index are taken before reparenting, so restoring both puts the widget
        // back at the same spot among its original siblings.
        m_widget_parent_default = m_widget_transform.parent;
        m_widget_sibling_index = m_widget_transform.GetSiblingIndex();

        m_widget_transform.parent = m_interaction.transform;
        // Changing the parent does not change the layer. The widget takes the interaction's layer
        // here and gets its original parent's layer back on restore.
        NGUITools.SetLayer(m_widget_transform.gameObject, m_interaction.gameObject.layer);
        NGUITools.MarkParentAsChanged(m_widget_transform.gameObject);
    }

    protected void restore_widget_parent()
    {
        // Skipped when no widget was fetched, such as after fetch_widget_transform returned null
        // and the tutorial was dismissed early.
        if (m_widget_transform != null)
        {
            m_widget_transform.parent = m_widget_parent_default;
            m_widget_transform.SetSiblingIndex(m_widget_sibling_index);

            var parent_position = m_widget_transform.position;
            parent_position.z = m_widget_position_z_default;
            m_widget_transform.position = parent_position;

            NGUITools.SetLayer(m_widget_transform.gameObject, m_widget_parent_default.gameObject.layer);
            NGUITools.MarkParentAsChanged(m_widget_transform.gameObject);
        }
    }
}
