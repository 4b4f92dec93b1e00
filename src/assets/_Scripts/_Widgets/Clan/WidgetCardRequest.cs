/*
 * Shows one clan card request row: who asked, how much has been donated against the card limit,
 * how many spares of that card the local player has, and a donate button. populate fills
 * everything, and refresh re-checks eligibility with DonationManager.donate_card(m_data, true) and
 * redraws. A CardRequest that is not null counts as donatable only when that check returns
 * DonationFailureReason.None. Both donation events and claim events call refresh while the row is
 * enabled. on_click_donate runs the same check, then shows either an error flyoff or the rewards.
 * The donation itself, the call with false, comes only on success. Clicking the row shows the
 * requester's info panel.
 */
using UnityEngine;
using System.Collections.Generic;

public class WidgetCardRequest : WidgetTableScrollablePlayerInfo
{
	public Transform Transform { get; private set; }
	public bool IsShowingInfo { get; private set; }
	/// <summary>
	/// Looked up lazily and cached, because the parent UIBase is only reachable once the row sits
	/// under it in the hierarchy.
	/// </summary>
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
	/// <summary>
	/// Reward flyoffs start from the donate button, whose transform Awake stores here.
	/// </summary>
	public Transform FlyoffOrigin
	{
		get { return m_flyoff_origin; }
	}
	/// <summary>
	/// Used only to choose singular or plural wording in the per-request limit error.
	/// </summary>
	private int LimitPerRequest
	{
		get { return m_data.get_donation_limit(); }
	}
	public override ISortable Data
	{
		get { return m_data; }
	}

	[SerializeField] private Transform m_anchor_card;
	[SerializeField] private Transform m_anchor_player_info;
	[SerializeField] private UIButton m_button_donate;
	[SerializeField] private GameObject m_display_is_local;
	[SerializeField] private GameObject m_display_is_remote;
	[SerializeField] private UILabel m_label_player_name;
	[SerializeField] private UILabel m_label_spares;
	[SerializeField] private UISprite m_sprite_player_emblem;
	[SerializeField] private WidgetProgressBar m_widget_progress_bar;
	/// <summary>
	/// Null after populate receives anything other than a CardRequest; the row is then hidden and
	/// refresh returns early.
	/// </summary>
	private CardRequest m_data;
	/// <summary>
	/// Cached requester profile so repeat clicks skip the lookup; cleared in return_to_pool so a
	/// reused row never shows the previous requester.
	/// </summary>
	private PlayerProfile m_profile;
	private Transform m_flyoff_origin;
	private UIBase m_ui_parent;
	/// <summary>
	/// The card visual under m_anchor_card; it is returned to its pool before refresh_card creates
	/// a replacement.
	/// </summary>
	private WidgetCardExternalBase m_widget_card;

	public override void return_to_pool()
	{
		base.return_to_pool();

		m_profile = null;
	}

	public override void populate(ISortable data)
	{
		// A null or non-CardRequest item hides the whole row instead of showing stale data.
		m_data = data as CardRequest;
		if (m_data == null)
		{
			NGUITools.SetActive(gameObject, false);
			return;
		}

		NGUITools.SetActive(gameObject, true);
		// The format fixes the limit into the text. For example, with CardLimit 10 and 3 donated
		// the bar reads 3/10.
		m_widget_progress_bar.populate(m_data.Donated, m_data.CardLimit, "{0}/" + m_data.CardLimit);
		// The eligibility check drives both the button state and whether refresh_card draws the
		// card locked.
		bool can_donate = MonoBehaviourSingleton<DonationManager>.Instance.donate_card(m_data, true) == DonationFailureReason.None;
		m_label_player_name.text = m_data.DisplayName;
		m_sprite_player_emblem.spriteName = m_data.PlayerEmblemID;
		m_button_donate.IsAvailable = can_donate;
		refresh_background();
		refresh_card(can_donate);
		refresh_text();
	}

	public void refresh()
	{
		if (m_data == null)
		{
			return;
		}

		refresh_background();
		bool can_donate = MonoBehaviourSingleton<DonationManager>.Instance.donate_card(m_data, true) == DonationFailureReason.None;
		// The card visual is rebuilt only when eligibility flips, since refresh_card creates a
		// fresh card each time. Background and text still update on every call.
		if (can_donate != m_button_donate.IsAvailable)
		{
			m_button_donate.IsAvailable = can_donate;
			refresh_card(can_donate);
		}

		refresh_text();
	}

	private void refresh_background()
	{
		NGUITools.SetActive(m_display_is_local, m_data.PlayersOwnRequest);
		NGUITools.SetActive(m_display_is_remote, !m_data.PlayersOwnRequest);
	}

	// Player's spares can change throughout.
	private void refresh_text()
	{
		CardInventory card_inventory;
		// The spare count is the predicted count from CardManager. The requirement comes from the
		// owned inventory entry; when the card isn't owned, it falls back to the definition's
		// first upgrade requirement, queried with -1.
		int predicted_spare = Main.CardManager.get_predicted_card_count(m_data.Card.BaseID);
		int upgrade_requirement;
		if (Main.CardManager.Inventory.TryGetValue(m_data.Card.BaseID, out card_inventory))
		{
			upgrade_requirement = card_inventory.UpgradeRequirement;
		}
		else
		{
			upgrade_requirement = m_data.Card.CardDefinition.get_first_upgrade_card_requirement(-1);
		}

		// NGUI color tags give the two numbers different colors. For example, 4 predicted spares
		// against a requirement of 10 reads 4/10.
		m_label_spares.text = string.Format("[F3AFE0FF]{0}[-][8D9399FF]/{1}[-]", predicted_spare, upgrade_requirement);
		// Only the donated value moves here; populate already set the bar's limit.
		m_widget_progress_bar.set_value_continuous(m_data.Donated);
	}

	private void refresh_card(bool can_donate)
	{
		if (m_widget_card != null)
		{
			m_widget_card.return_to_pool();
		}
		// Any existing card was pooled above, so at most one card visual hangs under the anchor.
		m_widget_card = WidgetCardExternalBase.create(m_data.Card, m_anchor_card, false, true);
		m_widget_card.set_mana_cost_display_active(false);
		if (!can_donate)
		{
			// A locked card shows the player they cannot donate right now.
			m_widget_card.set_card_locked(true);
		}
	}

	public void on_click_donate()
	{
		DonationRarityData donation_data;
		// This call with true supplies both the failure reason and, on success, the reward data
		// used below.
		switch (MonoBehaviourSingleton<DonationManager>.Instance.donate_card(m_data, out donation_data, true))
		{
		case DonationFailureReason.LimitDaily:
			UIBase.show_error_flyoff(UIParent, Localization.Get("ERROR_DONATION_LIMIT_DAILY"));
			break;
		case DonationFailureReason.LimitPerRequest:
			UIBase.show_error_flyoff(UIParent, get_error_message_donation_limit_per_request(LimitPerRequest));
			break;
		case DonationFailureReason.NoSpare:
			UIBase.show_error_flyoff(UIParent, Localization.Get("ERROR_DONATION_NO_SPARE"));
			break;
		case DonationFailureReason.Self:
			UIBase.show_error_flyoff(UIParent, Localization.Get("ERROR_DONATION_SELF"));
			break;
		// Any reason not listed above shows the generic error title. The default label sitting
		// before the None case does not change which case runs.
		default:
			UIBase.show_error_flyoff(UIParent, Localization.Get("TITLE_ERROR"));
			break;
		case DonationFailureReason.None:
			int currency_soft = donation_data.RewardCurrencySoft;
			int xp = donation_data.RewardXP;
			// Only rewards greater than zero switch on their HUD section and flyoffs.
			bool show_soft = currency_soft > 0;
			bool show_xp = xp > 0;
			HUDTop.ShowSettings settings = new HUDTop.ShowSettings()
			{
				CurrencySoft = show_soft,
				XP = show_xp,
			};
			UIManager.HUDTop.show(settings);
			UIManager.HUDTop.set_dismiss_timer_relative();
			// The delay starts at the HUD's remaining show time and is raised to the longest value
			// returned by the flyoffs. For example, HUD 0.5, soft 1.2 and XP 0.8 give 1.2.
			float flyoff_delay = UIManager.HUDTop.get_seconds_until_show_complete();
			if (show_soft) flyoff_delay = Mathf.Max(flyoff_delay, MonoBehaviourSingleton<FlyoffManager>.Instance.show_resource_flyoffs<FlyoffPopupCurrencySoft00>(currency_soft, 0f, FlyoffOrigin));
			if (show_xp) flyoff_delay = Mathf.Max(flyoff_delay, MonoBehaviourSingleton<FlyoffManager>.Instance.show_resource_flyoffs<FlyoffPopupXP00>(xp, 0f, FlyoffOrigin));
			ScreenPlayerUpgrading.defer_show_relative(flyoff_delay);
			// The real donation, with false, runs after the rewards are queued, and its return
			// value is ignored. refresh then updates the button and the spare count.
			MonoBehaviourSingleton<DonationManager>.Instance.donate_card(m_data, false);
			refresh();
			break;
		}
	}

	private void on_clan_donate_cards_listener(OnClanDonateCardsEventData event_data)
	{
		// Every row refreshes on any donation event, because one donation can change the spares or
		// the daily limit shown on other rows. Only the row whose request matches by reference
		// shows the error.
		refresh();
		if (event_data.CardRequest != m_data)
		{
			return;
		}

		// Error codes not listed here produce no flyoff.
		switch (event_data.ErrorCode)
		{
		case RESTfulServerCallBase.ErrorCode.DONATION_SELF:
			UIBase.show_error_flyoff(UIParent, Localization.Get("ERROR_DONATION_SELF"));
			break;
		case RESTfulServerCallBase.ErrorCode.DONATION_NO_SPARE_CARDS:
		case RESTfulServerCallBase.ErrorCode.DONATION_NOT_IN_INVENTORY:
			UIBase.show_error_flyoff(UIParent, Localization.Get("ERROR_DONATION_NO_SPARE"));
			break;
		case RESTfulServerCallBase.ErrorCode.DONATION_LIMIT_DAILY:
			UIBase.show_error_flyoff(UIParent, Localization.Get("ERROR_DONATION_LIMIT_DAILY"));
			break;
		case RESTfulServerCallBase.ErrorCode.DONATION_LIMIT_PER_REQUEST:
			UIBase.show_error_flyoff(UIParent, get_error_message_donation_limit_per_request(LimitPerRequest));
			break;
		}
	}

	private void on_clan_claim_donations_listener(List<CardReceived> claimed_cards)
	{
		// Claiming can change what the local player owns, so the spare counts and eligibility are
		// recomputed.
		refresh();
	}

	private static string get_error_message_donation_limit_per_request(int limit_per_request)
	{
		// A limit of exactly 1 uses the singular key; any other value, including 0, is inserted
		// into the plural key.
		if (limit_per_request == 1)
		{
			return Localization.Get("ERROR_DONATION_LIMIT_PER_REQUEST_SINGULAR");
		}
		else
		{
			return Localization.Format("ERROR_DONATION_LIMIT_PER_REQUEST_PLURAL", limit_per_request);
		}
	}

	private void OnClick()
	{
		// A cached profile opens the panel immediately; otherwise the profile is fetched and
		// show_info receives it.
		if (m_profile != null)
		{
			show_info(m_profile);
		}
		else
		{
			Main.PlayerProfileManager.get_profile(show_info, m_data.PlayerTag);
		}
	}
	private void show_info(PlayerProfile profile)
	{
		// Stored even when null, so a failed lookup is retried on the next click rather than
		// cached.
		m_profile = profile;
		if (profile == null)
		{
			return;
		}

		show_player_view_info<WidgetViewPlayerInfoTop>(m_anchor_player_info, profile);
	}

	private void Awake()
	{
		// Cached once here; FlyoffOrigin and the public Transform property read these values
		// later.
		m_flyoff_origin = m_button_donate.transform;
		Transform = transform;
	}

	protected override void OnEnable()
	{
		base.OnEnable();
		// The subscriptions live only while the row is enabled, and OnDisable removes exactly
		// these two.
		DonationManager.on_clan_donate_cards_event += on_clan_donate_cards_listener;
		DonationManager.on_clan_claim_donations_event += on_clan_claim_donations_listener;
	}

	protected override void OnDisable()
	{
		base.OnDisable();
		DonationManager.on_clan_donate_cards_event -= on_clan_donate_cards_listener;
		DonationManager.on_clan_claim_donations_event -= on_clan_claim_donations_listener;
	}
}
