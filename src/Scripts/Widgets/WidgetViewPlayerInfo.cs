/*
 * A pooled pop-up with a player's name and buttons to open that player's profile or clan. populate
 * stores the profile and clan, points the PositionUpdater at the anchor, and picks which clan
 * button group is active. Either button opens its popup and then dismisses, which returns the
 * widget to the pool and raises on_dismiss_event. Awake caches the updater and transform that
 * populate and the Transform property rely on.
 */
using UnityEngine;
using System;

public abstract class WidgetViewPlayerInfo : ResourceBase
{
	public Transform Transform { get; private set; }
	public event Action on_dismiss_event;

	[SerializeField]
	private GameObject[] m_group_view_clan_disabled;
	[SerializeField]
	private GameObject[] m_group_view_clan_enabled;
	[SerializeField]
	private UILabel m_label_player_name;

	private Clan m_clan;
	private PlayerProfile m_player_profile;

	private PositionUpdater m_position_updater;

	/// <summary>
	/// The target is cleared so a pooled instance stops following its old anchor.
	/// </summary>
	public override void return_to_pool()
	{
		m_player_profile = null;
		m_clan = null;
		if (m_position_updater != null)
			m_position_updater.Target = null;
		base.return_to_pool();
	}

	public void dismiss()
	{
		// The widget is pooled before listeners are told it was dismissed.
		return_to_pool();
		if(on_dismiss_event != null)
			on_dismiss_event();
	}
	
	public void populate(PlayerProfile player_profile, Clan clan, Transform anchor)
	{
		m_player_profile = player_profile;
		m_clan = clan;
		if(m_label_player_name != null)
			m_label_player_name.text = player_profile.PlayerName;
		if(m_position_updater != null)
			m_position_updater.Target = anchor;
		// True only when the shown clan is the viewer's current clan, compared by ClanTag.
		bool is_in_clan = clan != null && MonoBehaviourSingleton<ClanManager>.Instance.CurrentClan != null
			&& MonoBehaviourSingleton<ClanManager>.Instance.CurrentClan.ClanTag == clan.ClanTag;
		gameObject.SetActive(true);
		// The view-clan group is disabled for the viewer's own clan or when there is no clan, and
		// enabled for any other clan.
		NGUITools.SetActive(m_group_view_clan_disabled, is_in_clan || clan == null);
		NGUITools.SetActive(m_group_view_clan_enabled, !is_in_clan && clan != null);
	}

	public void on_view_player_clicked()
	{
		MonoBehaviourSingleton<PopupManager>.Instance.get<PopupPlayerProfile>().show(m_player_profile);
		dismiss();
	}

	public void on_view_clan_clicked()
	{
		MonoBehaviourSingleton<PopupManager>.Instance.get<PopupClanInfo>().show(m_clan);
		dismiss();
	}

	void Awake()
	{
		m_position_updater = GetComponent<PositionUpdater>();
		Transform = transform;
	}
}

/// <summary>
/// Separate subclasses let callers create a specific variant through the generic
/// show_player_view_info.
/// </summary>
public class WidgetViewPlayerInfoRight : WidgetViewPlayerInfo { }

public class WidgetViewPlayerInfoTop : WidgetViewPlayerInfo { }
