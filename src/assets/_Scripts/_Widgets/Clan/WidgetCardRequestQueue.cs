/*
 * Drives the clan card-request list and its header controls. OnEnable resets m_is_populated,
 * starts a one-second timer coroutine and subscribes to DonationManager and UICamera events. It
 * then starts polling. The first requests-changed event rebuilds m_data from
 * DonationManager.CardRequests and resets the table. Later events expire the rows of removed
 * requests, refresh the rows that remain, and append new requests. The list is then re-sorted by
 * descending ID. The timer keeps the request button, the cooldown label, the empty-list label and
 * the open info panel current.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;

public class WidgetCardRequestQueue : UIScrollableTable
{
	/// <summary>
	/// A single cached wait object is reused on every tick of timer_coroutine.
	/// </summary>
	private static readonly WaitForSeconds WAIT_FOR_TIMER = new WaitForSeconds(1f);

	[SerializeField] private UIButton m_button_info;
	[SerializeField] private UIButton m_button_request_cards;
	[SerializeField] private UILabel m_label_cooldown_request_cards;
	[SerializeField] private UILabel m_label_info;
	[SerializeField] private UILabel m_label_no_requests;
	[SerializeField] private GameObject m_widget_info;
	/// <summary>
	/// The table's item list, which holds CardRequest objects; the capacity is only a starting
	/// size.
	/// </summary>
	private List<ISortable> m_data = new List<ISortable>(16);
	/// <summary>
	/// False until the first requests-changed event has rebuilt the table; reset on every enable.
	/// </summary>
	private bool m_is_populated;
	private UIBase m_ui_parent;
	public override IList<ISortable> Data
	{
		get {
			return m_data;
		}
	}

	private UIBase UIParent
	{
		get
		{
			if (m_ui_parent == null)
			{
				m_ui_parent = GetComponentInParent<UIBase>();
			}
			return m_ui_parent;
		}
	}

	private double RemainingCooldownCardRequest
	{
		get { return MonoBehaviourSingleton<DonationManager>.Instance.RemainingCooldownCardRequest; }
	}

	protected override WidgetTableLoader create_loader()
	{
		return UIPrefabReferences.instantiate<WidgetCardRequestLoader>(m_table.transform);
	}

	public void on_click_info()
	{
		// The text is built only when the panel is about to open; while it stays open,
		// timer_coroutine keeps it current.
		bool active = !NGUITools.GetActive(m_widget_info);
		if (active)
		{
			string donated = MonoBehaviourSingleton<DonationManager>.Instance.CardsDonatedSinceLastReset + "/" + MonoBehaviourSingleton<DonationManager>.Instance.CardDonationLimit;
			string remaining = build_timer_with_seconds(MonoBehaviourSingleton<DonationManager>.Instance.RemainingCooldownCardDonations);
			m_label_info.text = Localization.Format("DESCRIPTION_DAILY_DONATIONS", donated, remaining);
		}
		NGUITools.SetActive(m_widget_info, active);
	}

	public void on_click_request_cards()
	{
		MonoBehaviourSingleton<PopupManager>.Instance.get<PopupClanCardRequest>().show();
	}

	public void on_click_request_cards_unavailable()
	{
		// Reports the exact remaining request cooldown, including seconds.
		string remaining = build_timer_with_seconds(RemainingCooldownCardRequest);
		UIBase.show_error_flyoff(UIParent, Localization.Format("DESCRIPTION_CARD_REQUEST_COOLDOWN", remaining));
	}

	private static string build_timer_without_seconds(double seconds)
	{
		// Adding 60 seconds rounds the minute display up. For example, 59 s shows 01m, 3601 s
		// shows 1h 01m, and anything at or below -60 clamps to 00m.
		TimeSpan span = TimeSpan.FromSeconds(Math.Max(0.0, seconds + 60.0));
		// Hours come from the total, so 25 hours shows 25h, never days. Minutes always come from
		// the 0-59 part.
		int hours = Mathf.FloorToInt((float)span.TotalHours);
		if (hours >= 1)
		{
			return string.Format("{0}h {1:00}m", hours, span.Minutes);
		}
		else
		{
			return string.Format("{0:00}m", span.Minutes);
		}
	}
	
	private static string build_timer_with_seconds(double seconds)
	{
		// Negative input clamps to 00s. For example, 3725 gives 1h 02m 05s, 125 gives 02m 05s and
		// 42 gives 42s.
		TimeSpan span = TimeSpan.FromSeconds(Math.Max(0.0, seconds));
		int hours = Mathf.FloorToInt((float)span.TotalHours);
		if (hours >= 1)
		{
			return string.Format("{0}h {1:00}m {2:00}s", hours, span.Minutes, span.Seconds);
		}
		else if (span.TotalMinutes >= 1.0)
		{
			return string.Format("{0:00}m {1:00}s", span.Minutes, span.Seconds);
		}
		else
		{
			return string.Format("{0:00}s", span.Seconds);
		}
	}

	private IEnumerator timer_coroutine()
	{
		while (true)
		{
			double remaining_cooldown_card_request = RemainingCooldownCardRequest;
			bool is_on_cooldown = 0.0 < remaining_cooldown_card_request;
			// The empty-list label follows DonationManager's request count, not m_data.
			NGUITools.SetActive(m_label_no_requests, MonoBehaviourSingleton<DonationManager>.Instance.CardRequests.Count < 1);
			NGUITools.SetActive(m_label_cooldown_request_cards, is_on_cooldown);
			// Requesting stays unavailable for as long as any cooldown remains.
			m_button_request_cards.IsAvailable = !is_on_cooldown;
			if (is_on_cooldown)
			{
				// Uses the rounded-up form without seconds, so the label reads at least 01m while
				// any cooldown remains.
				m_label_cooldown_request_cards.text = build_timer_without_seconds(remaining_cooldown_card_request);
			}

			bool is_info_active = NGUITools.GetActive(m_widget_info);
			if (is_info_active)
			{
				var donated = MonoBehaviourSingleton<DonationManager>.Instance.CardsDonatedSinceLastReset + "/" + MonoBehaviourSingleton<DonationManager>.Instance.CardDonationLimit;
				var remaining = build_timer_with_seconds(MonoBehaviourSingleton<DonationManager>.Instance.RemainingCooldownCardDonations);
				m_label_info.text = Localization.Format("DESCRIPTION_DAILY_DONATIONS", donated, remaining);
			}
			yield return WAIT_FOR_TIMER;
		}
	}

	/// <summary>
	/// Returns b against a, which sorts by descending ID. A pair with any non-CardRequest compares
	/// as equal.
	/// </summary>
	private static int compare_requests_by_id(ISortable a, ISortable b)
	{
		CardRequest request_a = a as CardRequest;
		CardRequest request_b = b as CardRequest;
		if (request_a == null || request_b == null)
		{
			return 0;
		}
		return request_b.ID.CompareTo(request_a.ID);
	}

	private void refresh()
	{
		// Only loaders whose visual is a WidgetCardRequest are refreshed; other visuals are
		// skipped.
		for(int i = 0; i < m_table_loaders.Count; i++)
		{
			WidgetCardRequest widget_visual = m_table_loaders[i].WidgetVisuals as WidgetCardRequest;
			if (widget_visual != null)
			{
				widget_visual.refresh();
			}
		}
	}

	private void on_clan_card_requests_changed_listener(List<CardRequest> added_requests, List<CardRequest> removed_requests)
	{
		// Initial call will reflect existing state, checking for m_is_populated to be false gives us a clean setup the first time..
		if (!m_is_populated)
		{
			// The first event copies the full current list instead of applying the added and
			// removed lists.
			List<CardRequest> existing_requests = MonoBehaviourSingleton<DonationManager>.Instance.CardRequests;
			m_data.Clear();
			for (int i = 0; i < existing_requests.Count; i++)
			{
				m_data.Add(existing_requests[i]);
			}

			m_data.Sort(compare_requests_by_id);
			// reset clears the table before update_table_coroutine builds the rows from the sorted
			// data.
			reset();
			StartCoroutine(update_table_coroutine());
			m_is_populated = true;
			return;
		}

		//removes the right ones..
		for(int i = 0; i < removed_requests.Count; i++)
		{
			CardRequest removed_request = removed_requests[i];
			// Loaders are matched to removed requests by reference on their Data.
			WidgetTableLoader loader = m_table_loaders.Find(x => x.Data == removed_request);
			if (loader == null)
			{
				continue;
			}
			loader.expire();
			m_data.Remove(removed_request);
		}

		// Update any dirty widgets, even if there is no trailing add
		refresh();

		for (int i = 0; i < added_requests.Count; i++)
		{
			m_data.Add(added_requests[i]);
		}

		// If any were added, re-sort and update the table..
		if (added_requests.Count > 0)
		{
			m_data.Sort(compare_requests_by_id);
			StartCoroutine(update_table_coroutine());
		}
	}
	
	private void on_clan_request_card_listener(OnClanRequestCardEventData event_data)
	{
		// Only the cooldown error is handled here; other error codes are ignored by this list.
		if (event_data.ErrorCode == RESTfulServerCallBase.ErrorCode.CARD_REQUEST_COOLDOWN)
		{
			string remaining = build_timer_with_seconds(RemainingCooldownCardRequest);
			UIBase.show_error_flyoff(UIParent, Localization.Format("DESCRIPTION_CARD_REQUEST_COOLDOWN", remaining));
		}
	}

	private void on_ui_press_listener(GameObject game_object, bool is_pressed)
	{
		// Any press outside the info button closes the info panel. A press on the button itself is
		// left to on_click_info's toggle.
		if (is_pressed && game_object != m_button_info.gameObject)
		{
			NGUITools.SetActive(m_widget_info, false);
		}
	}

	protected override void OnEnable()
	{
		base.OnEnable();
		// Forces the next requests-changed event to rebuild the table from scratch.
		m_is_populated = false;
		StartCoroutine(timer_coroutine());
		NGUITools.SetActive(m_widget_info, false);
		DonationManager.on_clan_card_requests_changed_event += on_clan_card_requests_changed_listener;
		DonationManager.on_clan_request_card_event += on_clan_request_card_listener;
		UICamera.onPress += on_ui_press_listener;
		// The subscriptions above are already in place when polling starts.
		MonoBehaviourSingleton<DonationManager>.Instance.start_polling_card_requests(this);
	}

	protected override void OnDisable()
	{
		base.OnDisable();
		// stop_polling_card_requests is called only in play mode; the unsubscribes below always
		// run.
		if (Application.isPlaying)
		{
			MonoBehaviourSingleton<DonationManager>.Instance.stop_polling_card_requests(this);
		}
		DonationManager.on_clan_card_requests_changed_event -= on_clan_card_requests_changed_listener;
		DonationManager.on_clan_request_card_event -= on_clan_request_card_listener;
		UICamera.onPress -= on_ui_press_listener;
	}
}
