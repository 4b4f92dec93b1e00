/*
 * Shows a clan's profile: its stats, its member list, and buttons to join, request to join, leave,
 * send a leader message, change settings or re-sort, each shown only when the local player may use
 * it. show(Clan) is the entry point. on_show_start hides every button and stat, returns the member
 * rows to a pool and requests profile data. The loaded listener then resizes the row list from
 * that pool, fills and sorts it, and calls refresh to reveal everything. The member sort choice is
 * saved through SaveSystem. The leave confirmation settings are static, filled in Awake and
 * localize_strings.
 */
using System.Collections.Generic;
using UnityEngine;

public class PopupClanInfo : PopupBase
{
	/// <summary>
	/// Starts from PopupConfirmation.DEFAULT_SETTINGS. Awake sets its sprites and decline handler,
	/// and localize_strings sets its texts.
	/// </summary>
	private static PopupConfirmationSettings POPUP_SETTINGS_LEAVE = PopupConfirmation.DEFAULT_SETTINGS;

	[SerializeField] private UIButton m_button_join;
	[SerializeField] private UIButton m_button_join_request;
	[SerializeField] private UIButton m_button_leave;
	[SerializeField] private UIButton m_button_message;
	[SerializeField] private UIButton m_button_settings;
	[SerializeField] private UIButton m_button_sort;
	[SerializeField] private GameObject m_display_request_pending;
	[SerializeField] private UIGrid m_grid_buttons;
	[SerializeField] private UILabel m_label_clan_description;
	[SerializeField] private UILabel m_label_clan_location;
	[SerializeField] private UILabel m_label_clan_members;
	[SerializeField] private UILabel m_label_clan_name;
	[SerializeField] private UILabel m_label_clan_required_trophies;
	[SerializeField] private UILabel m_label_clan_score;
	[SerializeField] private UILabel m_label_clan_tag;
	[SerializeField] private UILabel m_label_clan_type;
	[SerializeField] private UILabel m_label_clan_weekly_donations;
	[SerializeField] private UILabel m_label_sort_method;
	[SerializeField] private UISprite m_sprite_clan_emblem;
	[SerializeField] private WidgetScrollableTableClanMembers m_widget_scrollable_table;

	private Clan m_clan;
	/// <summary>
	/// Rows currently shown, one per clan member after loading. The pool below holds spare row
	/// objects, so a reload reuses them rather than allocating new ones.
	/// </summary>
	private List<WidgetScrollableClanMember.WidgetData> m_data = new List<WidgetScrollableClanMember.WidgetData>(50);
	private List<WidgetScrollableClanMember.WidgetData> m_data_pool = new List<WidgetScrollableClanMember.WidgetData>(50);
	private readonly string SORT_METHOD_SAVE_KEY = "PopupClanInfo::SortMethod";

	public ClanMemberSortMethod SortMethod
	{
		// Falls back to Trophies when nothing has been saved. Every assignment to the setter is
		// persisted.
		get { return SaveSystem.get_enum(SORT_METHOD_SAVE_KEY, ClanMemberSortMethod.Trophies); }
		private set { SaveSystem.set_enum(SORT_METHOD_SAVE_KEY, value); }
	}

	public void show(Clan clan)
	{
		// A null or invalid clan is ignored: the popup stays hidden and m_clan keeps its previous
		// value.
		if (clan == null || !clan.IsValid)
		{
			return;
		}

		m_clan = clan;
		show(UIShowSource.Untracked);
	}

	public override void localize_strings()
	{
		base.localize_strings();
		POPUP_SETTINGS_LEAVE.Title           = Localization.Get("TITLE_LEAVE_CLAN", false);
		POPUP_SETTINGS_LEAVE.Message         = Localization.Get("DESCRIPTION_CONFIRM_LEAVE_CLAN", false);
		// The labels are deliberately crossed. The confirm button reads Cancel and the decline
		// button reads Yes, and Awake wires OnDecline to leave_clan, so picking Yes is what
		// leaves.
		POPUP_SETTINGS_LEAVE.TextConfirm     = Localization.Get("LABEL_CANCEL", false);
		POPUP_SETTINGS_LEAVE.TextDecline     = Localization.Get("LABEL_YES", false);
	}

	public void on_join_click()
	{
		// The outcome arrives later through on_clan_joined_listener or
		// on_clan_join_failed_listener.
		if (m_clan.can_join())
		{
			MonoBehaviourSingleton<ClanManager>.Instance.join_clan(m_clan.ClanTag);
		}
	}

	public void on_join_request_click()
	{
		// While the request cooldown runs, the remaining time is shown instead of opening the
		// request popup.
		if (m_clan.HasActiveRequestCooldown)
		{
			show_error_flyoff(Localization.Format("DESCRIPTION_CLAN_REQUEST_COOLDOWN", StringDefinitions.build_timer(m_clan.CooldownRequest)));
		}
		else
		{
			MonoBehaviourSingleton<PopupManager>.Instance.get<PopupClanRequest>().show(m_clan);
		}
	}

	public void on_leave_click()
	{
		if (m_clan.can_leave())
		{
			// Nothing is left here. leave_clan only runs if the player picks the Yes (decline)
			// button.
			MonoBehaviourSingleton<PopupManager>.Instance.get<PopupConfirmation>().show(POPUP_SETTINGS_LEAVE);
		}
	}

	public void on_message_click()
	{
		if (m_clan.IsLeaderMessageOnCooldown)
		{
			show_error_flyoff(Localization.Format("DESCRIPTION_LEADER_MESSAGE_COOLDOWN", StringDefinitions.build_timer(m_clan.CooldownLeaderMessage)));
		}
		else
		{
			MonoBehaviourSingleton<PopupManager>.Instance.get<PopupClanLeaderMessage>().show(UIShowSource.Untracked);
		}
	}

	public void on_settings_click()
	{
		if (m_clan.can_change_settings())
		{
			MonoBehaviourSingleton<PopupManager>.Instance.get<PopupClanSettings>().show(m_clan);
		}
	}

	public void on_sort_click()
	{
		// Flips Trophies to OnlineStatus and back. Any other saved method falls through and
		// becomes Trophies.
		var sort_method = ClanMemberSortMethod.Trophies;
		switch (SortMethod)
		{
		case ClanMemberSortMethod.Trophies: sort_method = ClanMemberSortMethod.OnlineStatus; break;
		case ClanMemberSortMethod.OnlineStatus: sort_method = ClanMemberSortMethod.Trophies; break;
		}
		sort_clan_members(sort_method);
	}

	protected override void add_listeners()
	{
		base.add_listeners();
		Clan.on_profile_data_load_failed_event   += on_profile_data_load_failed_listener;
		ClanManager.on_clan_kicked_event         += on_clan_kicked_listener;
		ClanManager.on_clan_joined_event         += on_clan_joined_listener;
		ClanManager.on_clan_join_failed_event    += on_clan_join_failed_listener;
	}

	protected override void remove_listeners()
	{
		base.remove_listeners();
		Clan.on_profile_data_load_failed_event   -= on_profile_data_load_failed_listener;
		ClanManager.on_clan_kicked_event         -= on_clan_kicked_listener;
		ClanManager.on_clan_joined_event         -= on_clan_joined_listener;
		ClanManager.on_clan_join_failed_event    -= on_clan_join_failed_listener;
	}

	protected override void on_show_start()
	{
		base.on_show_start();
		// The handler is subscribed before the request so the load callback cannot be missed. The
		// listener unsubscribes itself after one call.
		m_clan.on_profile_data_loaded_event += on_profile_data_loaded_listener;
		// Every row goes back to the pool. The loaded listener draws from it again sized to the
		// member count.
		pool_data();
		m_clan.get_profile_data();

		// Everything stays hidden until the data loads. refresh then re-enables each item
		// according to the player's permissions.
		NGUITools.SetActive(m_button_join,                false);
		NGUITools.SetActive(m_button_join_request,        false);
		NGUITools.SetActive(m_button_leave,               false);
		NGUITools.SetActive(m_button_message,             false);
		NGUITools.SetActive(m_button_settings,            false);
		NGUITools.SetActive(m_button_sort,                false);
		NGUITools.SetActive(m_display_request_pending,    false);
		set_stats_active(false);
	}

	protected override void on_dismiss_start()
	{
		base.on_dismiss_start();
		m_widget_scrollable_table.reset();
	}

	private void on_clan_kicked_listener(Clan clan)
	{
		if (IsShowing && m_clan == clan)
		{
			// After a kick, the profile is reloaded the same way (subscribe, then request) so the
			// buttons and member list reflect the change.
			m_clan.on_profile_data_loaded_event += on_profile_data_loaded_listener;
			m_clan.get_profile_data();
		}
	}

	private void on_clan_join_failed_listener()
	{
		if (IsShowing)
		{
			// Any join failure is reported as a ban message.
			show_error_flyoff(Localization.Get("PHRASE_BANNED_FROM_CLAN", false));
		}
	}

	private void on_clan_joined_listener(Clan clan)
	{
		if (!IsShowing)
		{
			return;
		}

		MonoBehaviourSingleton<FlyoffManager>.Instance.show_text_flyoff<FlyoffScreenTextUpLarge>(Localization.Get("PHRASE_CLAN_JOINED", false));
		dismiss();
	}
	
	private void leave_clan()
	{
		MonoBehaviourSingleton<ClanManager>.Instance.leave_clan();
		// Leaving closes every open popup, not just this one.
		MonoBehaviourSingleton<PopupManager>.Instance.dismiss_all();
	}

	private void pool_data()
	{
		// Rows are taken from the end, so RemoveAt never shifts the remaining elements.
		while (m_data.Count > 0)
		{
			m_data_pool.Add(m_data[m_data.Count - 1]);
			m_data.RemoveAt(m_data.Count - 1);
		}
	}

	private void on_profile_data_loaded_listener()
	{
		// The handler unsubscribes before the IsShowing check, so a popup dismissed mid-load does
		// not keep it attached.
		m_clan.on_profile_data_loaded_event -= on_profile_data_loaded_listener;
		if (!IsShowing)
		{
			return;
		}

		var count = m_clan.ClanMemberCount;
		// Resizes m_data to the member count. For example, with 3 rows, 5 members and 1 pooled
		// row: the pooled row is reused and one new row is created. With 5 rows and 3 members, two
		// rows go back to the pool.
		while (m_data.Count > count)
		{
			m_data_pool.Add(m_data[m_data.Count - 1]);
			m_data.RemoveAt(m_data.Count - 1);
		}
		while (m_data.Count < count)
		{
			if (m_data_pool.Count > 0)
			{
				m_data.Add(m_data_pool[m_data_pool.Count - 1]);
				m_data_pool.RemoveAt(m_data_pool.Count - 1);
			}
			else
			{
				m_data.Add(new WidgetScrollableClanMember.WidgetData());
			}
		}

		// Rows are filled in ClanMembers order and only reordered afterwards by the sort.
		for (var i = 0; i < count; ++i)
		{
			m_data[i].populate(m_clan.ClanMembers[i]);
		}

		// Players outside the clan always see trophy order. Because sort_clan_members saves its
		// argument, this also stores Trophies as the saved method.
		sort_clan_members(m_clan.is_local_player_in_clan() ? SortMethod : ClanMemberSortMethod.Trophies);
		m_widget_scrollable_table.update_data(m_data, SortMethod);
		refresh();
	}

	private void on_profile_data_load_failed_listener(Clan clan)
	{
		if (IsShowing && clan == m_clan)
		{
			show_error_flyoff(Localization.Get("ERROR_COULD_NOT_LOAD_CLAN", false));
			dismiss();
		}
	}

	private void set_stats_active(bool active)
	{
		NGUITools.SetActive(m_label_clan_description,         active);
		NGUITools.SetActive(m_label_clan_location,            active);
		NGUITools.SetActive(m_label_clan_members,             active);
		NGUITools.SetActive(m_label_clan_name,                active);
		NGUITools.SetActive(m_label_clan_required_trophies,   active);
		NGUITools.SetActive(m_label_clan_score,               active);
		NGUITools.SetActive(m_label_clan_tag,                 active);
		NGUITools.SetActive(m_label_clan_type,                active);
		NGUITools.SetActive(m_label_clan_weekly_donations,    active);
		NGUITools.SetActive(m_sprite_clan_emblem,             active);
	}

	private void refresh()
	{
		var can_join          = m_clan.can_join();
		// Example: an "Invite" clan the player can join, with no rejection cooldown, allows a
		// request. The request button then shows only when there is no request cooldown; during
		// the cooldown the pending display shows instead. An "Open" clan shows the plain join
		// button.
		var can_request       = m_clan.ClanType.ID == "Invite" && can_join && !m_clan.HasActiveRejectionCooldown;
		NGUITools.SetActive(m_button_join,                  m_clan.ClanType.ID == "Open" && can_join);
		NGUITools.SetActive(m_button_join_request,          can_request && !m_clan.HasActiveRequestCooldown);
		NGUITools.SetActive(m_display_request_pending,      can_request && m_clan.HasActiveRequestCooldown);
		NGUITools.SetActive(m_button_leave,                 m_clan.can_leave());
		NGUITools.SetActive(m_button_message,               m_clan.can_send_message());
		NGUITools.SetActive(m_button_settings,              m_clan.can_change_settings());
		NGUITools.SetActive(m_button_sort,                  m_clan.is_local_player_in_clan());
		// Button visibility just changed, so the grid is asked to lay its children out again.
		m_grid_buttons.repositionNow                      = true;
		m_label_clan_description.text                     = m_clan.ClanDescription;
		m_label_clan_members.text                         = $"{m_clan.ClanMemberCount}/{MonoBehaviourSingleton<ClanManager>.Instance.ClanMembersMax}";
		// When load_clan_locations returns false, the label is blanked and filled in by
		// on_clan_regions_loaded_listener once regions arrive.
		if (MonoBehaviourSingleton<ClanManager>.Instance.load_clan_locations())
		{
			m_label_clan_location.text                    = m_clan.ClanRegion.DisplayName;
		}
		else
		{
			m_label_clan_location.text                    = string.Empty;
			ClanManager.on_clan_regions_loaded_event     += on_clan_regions_loaded_listener;
		}
		m_label_clan_name.text                            = m_clan.ClanName;
		m_label_clan_required_trophies.text               = m_clan.ClanRequiredTrophies.ToString();
		// A negative trophy count is shown as 0.
		m_label_clan_score.text                           = Mathf.Max(0, m_clan.ClanTrophyCount).ToString();
		m_label_clan_tag.text                             = m_clan.DisplayClanTag;
		m_label_clan_type.text                            = m_clan.ClanType.DisplayName;
		m_label_clan_weekly_donations.text                = m_clan.ClanWeeklyDonations.ToString();
		m_sprite_clan_emblem.spriteName                   = m_clan.ClanEmblem.ID;
		set_stats_active(true);
	}

	/// <summary>
	/// Sorts by trophies, highest first. Equal trophies fall back to display name ascending, then
	/// DateCreated ascending. Example: a = 500 and b = 300 gives 300.CompareTo(500) &lt; 0, so a
	/// comes first.
	/// </summary>
	private static int compare_trophies(
		WidgetScrollableClanMember.WidgetData widget_a,
		WidgetScrollableClanMember.WidgetData widget_b
	)
	{
		var a = widget_a.Member;
		var b = widget_b.Member;
		if (a.PlayerTrophyCount == b.PlayerTrophyCount)
		{
			if (a.PlayerDisplayName == b.PlayerDisplayName)
			{
				return a.DateCreated.CompareTo(b.DateCreated);
			}

			return string.Compare(a.PlayerDisplayName, b.PlayerDisplayName);
		}

		return b.PlayerTrophyCount.CompareTo(a.PlayerTrophyCount);
	}

	/// <summary>
	/// Online members come first, because the comparison is reversed and true ranks above false.
	/// Members with the same status are ordered by compare_trophies.
	/// </summary>
	private static int compare_online_status(
		WidgetScrollableClanMember.WidgetData widget_a,
		WidgetScrollableClanMember.WidgetData widget_b
	)
	{
		var a = widget_a.Member;
		var b = widget_b.Member;
		if (a.Online == b.Online)
		{
			return compare_trophies(widget_a, widget_b);
		}

		return b.Online.CompareTo(a.Online);
	}

	/// <summary>
	/// Sorts by weekly donations, highest first, with compare_trophies as the tie-breaker.
	/// </summary>
	private static int compare_donations(
		WidgetScrollableClanMember.WidgetData widget_a,
		WidgetScrollableClanMember.WidgetData widget_b
	)
	{
		var a = widget_a.Member;
		var b = widget_b.Member;
		if (a.WeeklyDonationCount == b.WeeklyDonationCount)
		{
			return compare_trophies(widget_a, widget_b);
		}

		return b.WeeklyDonationCount.CompareTo(a.WeeklyDonationCount);
	}

	private static int compare_clan_gifts(
		WidgetScrollableClanMember.WidgetData widget_a,
		WidgetScrollableClanMember.WidgetData widget_b
	)
	{
		return 0;
	}

	private static int compare_chest_progress(
		WidgetScrollableClanMember.WidgetData widget_a,
		WidgetScrollableClanMember.WidgetData widget_b
	)
	{
		return 0;
	}

	/// <summary>
	/// Only Trophies and OnlineStatus actually reorder the list. It is then reindexed, the method
	/// saved, the label updated and the table pushed the new data.
	/// </summary>
	private void sort_clan_members(ClanMemberSortMethod sort_method)
	{
		switch (sort_method)
		{
		case ClanMemberSortMethod.Trophies: m_data.Sort(compare_trophies); break;
		case ClanMemberSortMethod.OnlineStatus: m_data.Sort(compare_online_status); break;
		}

		for (var i = 0; i < m_data.Count; ++i)
		{
			// Index is rewritten to match each row's sorted position.
			m_data[i].Index = i;
		}

		SortMethod                = sort_method;
		m_label_sort_method.text  = StringDefinitions.DISPLAY_NAMES_CLAN_MEMBER_SORT_METHOD[sort_method];
		m_widget_scrollable_table.update_data(m_data, SortMethod);
	}

	private void on_clan_regions_loaded_listener()
	{
		// One-shot handler: it unsubscribes before checking IsShowing.
		ClanManager.on_clan_regions_loaded_event -= on_clan_regions_loaded_listener;
		if (IsShowing)
		{
			m_label_clan_location.text = m_clan.ClanRegion.DisplayName;
		}
	}

	protected override void Awake()
	{
		base.Awake();
		// The red sprite goes on the Cancel (confirm) button and the yellow one on the Yes
		// (decline) button that triggers leave_clan.
		POPUP_SETTINGS_LEAVE.SpriteConfirm = ButtonSpriteType.Red;
		POPUP_SETTINGS_LEAVE.SpriteDecline = ButtonSpriteType.Yellow;
		POPUP_SETTINGS_LEAVE.OnDecline     = leave_clan;
	}
}
