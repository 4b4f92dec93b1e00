using UnityEngine;

/// <summary>
/// A table row about a player (a card request, a chat message, an inbox message) that can show the player's view
/// info popup (WidgetViewPlayerInfo) next to one of its anchors. One row shows one at a time; it goes away with the
/// row (disabled or pooled).
/// </summary>
public abstract class WidgetTableScrollablePlayerInfo : WidgetTableScrollable
{
	#region Fields
	private WidgetViewPlayerInfo m_widget_view_player_info;
	#endregion

	#region Public
	public override void return_to_pool()
	{
		hide_player_view_info();
		base.return_to_pool();
	}
	#endregion

	#region Protected
	/// <summary>Shows the view info popup T for the player (and clan) at anchor, replacing the one shown before.</summary>
	protected void show_player_view_info<T>(Transform anchor, PlayerProfile player_profile, Clan clan = null) where T : WidgetViewPlayerInfo
	{
		hide_player_view_info();
		if (player_profile == null || anchor == null)
		{
			return;
		}

		// Above the rows (not clipped by the table), on the screen or popup that holds this row.
		UIBase ui_parent = GetComponentInParent<UIBase>();
		Transform parent = ui_parent != null ? (ui_parent.TransformPanel != null ? ui_parent.TransformPanel : ui_parent.transform) : anchor;

		T widget = UIPrefabReferences.instantiate<T>(false, parent, true);
		if (widget == null)
		{
			return;
		}

		m_widget_view_player_info = widget;
		widget.on_dismiss_event += on_view_player_info_dismiss_listener;
		widget.transform.position = anchor.position;
		widget.populate(player_profile, clan, anchor);
	}

	protected override void OnDisable()
	{
		hide_player_view_info();
		base.OnDisable();
	}
	#endregion

	#region Private
	private void hide_player_view_info()
	{
		if (m_widget_view_player_info == null)
		{
			m_widget_view_player_info = null;
			return;
		}

		WidgetViewPlayerInfo widget = m_widget_view_player_info;
		m_widget_view_player_info = null;
		widget.on_dismiss_event -= on_view_player_info_dismiss_listener;
		widget.dismiss();
	}

	private void on_view_player_info_dismiss_listener()
	{
		if (m_widget_view_player_info != null)
		{
			m_widget_view_player_info.on_dismiss_event -= on_view_player_info_dismiss_listener;
			m_widget_view_player_info = null;
		}
	}
	#endregion
}
