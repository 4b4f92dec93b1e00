/*
 * Keeps the local player's view of clan card requests, card donations and donations received in
 * step with the server through RESTfulServerCallManager calls, and publishes changes through
 * static events. load starts a get-card-requests call when the player has a clan. The first valid
 * reply marks the manager set up, raises on_loaded_event and starts a coroutine that periodically
 * claims received donations. Donations are applied to local counts at once as predictions, grouped
 * per request into one pending call, and the prediction is reversed when the server answers, so
 * the server's numbers then take over. Requests and pending donations are drawn from and returned
 * to pools, so the same objects get reused. Polling coroutines pause while a battle is running and
 * wait for their own outstanding call to finish before sleeping.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;

public class DonationManager : MonoBehaviourSingleton<DonationManager>, IServerDataManager
{
    /// <summary>
    /// Raised with the lists of added and removed requests. These are the manager's shared scratch
    /// lists, which are cleared on the next change, so listeners should copy what they need.
    /// </summary>
    public static event Action<List<CardRequest>, List<CardRequest>> on_clan_card_requests_changed_event = null;
    /// <summary>
    /// Raised after each donate-cards reply, whether it succeeded or not. The same event data
    /// object is reused on every call.
    /// </summary>
    public static event Action<OnClanDonateCardsEventData> on_clan_donate_cards_event = null;
    /// <summary>
    /// Raised with only the donations taken in by the latest claim, not with the aggregated
    /// CardsReceived list.
    /// </summary>
    public static event Action<List<CardReceived>> on_clan_claim_donations_event = null;
    /// <summary>
    /// Raised after every get-card-requests reply, with true only when the reply passed validation.
    /// </summary>
    public static event Action<bool> on_clan_get_card_requests_event = null;
    /// <summary>
    /// Raised after every request-card reply, including the cooldown error case, where Success
    /// stays false.
    /// </summary>
    public static event Action<OnClanRequestCardEventData> on_clan_request_card_event = null;

    /// <summary>
    /// Shared across instances. Between claim attempts the donation poll sleeps 20 seconds.
    /// </summary>
    private static readonly WaitForSeconds GET_CARD_DONATIONS_YIELD = new WaitForSeconds(20.0f);
    /// <summary>
    /// Between request polls the request poll sleeps 10 seconds.
    /// </summary>
    private static readonly WaitForSeconds GET_CARD_REQUESTS_YIELD = new WaitForSeconds(10.0f);

    /// <summary>
    /// Raised once with true, either straight from load when the player has no clan, or from the
    /// first valid get-card-requests reply.
    /// </summary>
    public event Action<IServerDataManager, bool> on_loaded_event;

    /// <summary>
    /// Keys read from, or written to, server request and response dictionaries.
    /// </summary>
    public const string KEY_ACCUMULATED_LIMIT = "accumulated_limit";
    public const string KEY_AMOUNT = "amount";
    public const string KEY_AMOUNT_BEFORE = "amount_before";
    public const string KEY_AMOUNT_AFTER = "amount_after";

    public const string KEY_CARD_ID = "card_id";
    public const string KEY_CURRENCIES = "currencies";
    public const string KEY_CARDS = "cards";
    public const string KEY_CARDS_DONATED = "cards_donated";
    public const string KEY_DAILY_LIMIT = "daily_limit";
    public const string KEY_DONATED = "donated";
    public const string KEY_DONATIONS = "donations";
    public const string KEY_DONATIONS_AVAILABLE = "donations_available";
    public const string KEY_DONATIONS_RESET = "donations_reset";
    public const string KEY_INVENTORY = "inventory";
    public const string KEY_LEVELING = "leveling";
    public const string KEY_OVERFLOW_CURRENCY_SOFT = "overflow_currency_soft";
    public const string KEY_REQUEST_TOKEN = "request_token";
    public const string KEY_REQUEST_AGAIN = "request_again";
    public const string KEY_REQUESTS = "requests";
    public const string KEY_REWARDS = "rewards";
    public const string KEY_SOFT = "soft";
    public const string KEY_XP = "xp";
    public const string KEY_RESETS = "resets";
    public const string KEY_TIMESTAMP = "timestamp";

    /// <summary>
    /// Seconds added to Time.unscaledTime to set a pending donation's ExpireTime. It is refreshed
    /// on each extra donation to the same request while that donation is still pending.
    /// </summary>
    [SerializeField]
    private float m_donation_buffer_threshold = 0.25f;

    private ArenaManager m_arena_manager;
    private CardManager m_card_manager;
    private ClanManager m_clan_manager;
    /// <summary>
    /// Index by request ID over m_card_requests. change_card_requests keeps the two in step.
    /// </summary>
    private Dictionary<int, CardRequest> m_card_requests_by_id = new Dictionary<int, CardRequest>(16);
    /// <summary>
    /// Ordered list of the requests currently shown. Its positions line up with
    /// m_found_card_requests during update_card_requests.
    /// </summary>
    private List<CardRequest> m_card_requests = new List<CardRequest>(16);
    /// <summary>
    /// Non-null only while some poller is registered through start_polling_card_requests. The
    /// donation poll uses this to decide whether it needs to claim on its own.
    /// </summary>
    private Coroutine m_coroutine_poll_card_requests = null;
    private Coroutine m_coroutine_poll_cards_received = null;
    /// <summary>
    /// Received donations across claims, aggregated by sender tag and card, until
    /// clear_claimed_donations removes them.
    /// </summary>
    private List<CardReceived> m_cards_received = new List<CardReceived>(3);
    /// <summary>
    /// Per card base ID, the inventory change from claimed donations, summed across claims.
    /// </summary>
    private Dictionary<string, CardChangeData> m_cards_received_change_data = new Dictionary<string, CardChangeData>(2);
    /// <summary>
    /// Scratch list with only the latest claim's cards, passed to on_clan_claim_donations_event.
    /// </summary>
    private List<CardReceived> m_claimed_cards = new List<CardReceived>(3);
    /// <summary>
    /// Count of claim calls still awaiting a reply. The claim WaitUntil resumes the donation poll
    /// when it reaches zero. Reply handlers clamp it at zero.
    /// </summary>
    private int m_pending_claim_card_donations_calls = 0;
    private int m_pending_get_card_requests_calls = 0;
    private PlayerProfileManager m_player_profile_manager;
    private PlayerResourceManager m_player_resource_manager;
    private List<PlayerResourceChangeData> m_donation_rewards = new List<PlayerResourceChangeData>(2);
    /// <summary>
    /// Parallel flags, one per entry of m_card_requests, used to mark which current requests still
    /// appear in a poll reply.
    /// </summary>
    private List<bool> m_found_card_requests = new List<bool>(16);
    private List<CardRequest> m_added_card_requests = new List<CardRequest>(4);
    private List<CardRequest> m_removed_card_requests = new List<CardRequest>(4);
    /// <summary>
    /// Spare CardRequest objects for reuse. Removed, duplicate and invalid requests all come back
    /// here.
    /// </summary>
    private List<CardRequest> m_card_request_pool = new List<CardRequest>(16);
    /// <summary>
    /// Registered pollers. Request polling runs while at least one entry remains. A poller added
    /// twice needs two stop calls.
    /// </summary>
    private List<object> m_card_request_pollers = new List<object>(1);
    /// <summary>
    /// Built in Awake and reused by both polling coroutines.
    /// </summary>
    private WaitUntil m_wait_for_battle;
    private WaitUntil m_wait_for_claim_card_donations_response;
    private WaitUntil m_wait_for_get_card_requests_response;
    /// <summary>
    /// MinValue means no known cooldown, so the remaining-seconds properties come out negative.
    /// </summary>
    private DateTime m_cooldown_end_card_request = DateTime.MinValue;
    private DateTime m_cooldown_end_card_donations = DateTime.MinValue;
    private Dictionary<string, object> m_inventory_data = new Dictionary<string, object>(1);
    /// <summary>
    /// At most one pending donation per request ID. Donations made while one is pending add to its
    /// Amount instead of starting a new server call.
    /// </summary>
    private Dictionary<int, PendingDonation> m_pending_donations = new Dictionary<int, PendingDonation>(4);
    private List<PendingDonation> m_pool_pending_donation = new List<PendingDonation>(4);
    /// <summary>
    /// Reused for every event of its kind, so listeners see fields overwritten by the next reply.
    /// </summary>
    private OnClanDonateCardsEventData m_on_clan_donate_cards_event_data = new OnClanDonateCardsEventData();
    private OnClanRequestCardEventData m_on_clan_request_card_event_data = new OnClanRequestCardEventData();

    public int CardDonationLimit { get; private set; }
    public int DonatedCardsReadyToClaim { get; private set; }
    public int DonationValueCommon { get; private set; }
    public int DonationValueRare { get; private set; }
    public int DonationValueEpic { get; private set; }
    public bool IsSetup { get; private set; }
    /// <summary>
    /// Cost added locally for donations not yet confirmed by the server, in rarity reset-limit
    /// units rather than card counts.
    /// </summary>
    public int CardsDonatedSinceLastResetPredicted { get; private set; }
    public int CardsDonatedSinceLastResetActual { get; private set; }

    /// <summary>
    /// Each manager accessor prefers the instance injected by the setup overload and otherwise
    /// falls back to the global instance.
    /// </summary>
    public ArenaManager ArenaManager { get { return m_arena_manager ?? MonoBehaviourSingleton<ArenaManager>.Instance; } }
    public CardManager CardManager { get { return m_card_manager ?? Main.CardManager; } }
    public ClanManager ClanManager { get { return m_clan_manager ?? MonoBehaviourSingleton<ClanManager>.Instance; } }
    public DateTime CooldownEndCardRequest { get { return m_cooldown_end_card_request; } }
    public PlayerProfileManager PlayerProfileManager { get { return m_player_profile_manager ?? Main.PlayerProfileManager; } }
    public PlayerResourceManager PlayerResourceManager { get { return m_player_resource_manager ?? MonoBehaviourSingleton<PlayerResourceManager>.Instance; } }
    /// <summary>
    /// Server count plus in-flight predictions. For example, an actual of 85 with one pending rare
    /// donation (10) gives 95.
    /// </summary>
    public int CardsDonatedSinceLastReset { get { return (CardsDonatedSinceLastResetActual + CardsDonatedSinceLastResetPredicted); } }
    public List<CardReceived> CardsReceived { get { return m_cards_received; } }
    public List<CardRequest> CardRequests { get { return m_card_requests; } }
    /// <summary>
    /// Both the clan and card managers must be set up first, because loading reads clan membership
    /// and card inventory.
    /// </summary>
    public bool IsReadyToLoad { get { return (ClanManager.IsSetup && CardManager.IsSetup); } }
    /// <summary>
    /// Positive while the cooldown is still running, negative once it has passed.
    /// </summary>
    public double RemainingCooldownCardRequest { get { return (m_cooldown_end_card_request - Main.Date).TotalSeconds; } }
    public double RemainingCooldownCardDonations { get { return (m_cooldown_end_card_donations - Main.Date).TotalSeconds; } }

    public void load()
    {
        // Runs at most once per setup, and only after the dependency managers are ready. Otherwise
        // the call does nothing and may be repeated.
        if (!IsSetup && IsReadyToLoad)
        {
            // With a clan, setup finishes later in on_get_card_requests_result. Under unit tests
            // with a clan, this method neither requests nor marks the manager set up.
            if (!Main.IsRunningUnitTests && ClanManager.HasClan)
            {
                get_card_requests_internal();
            }

            // Assume not in clan to be ready.
            if (!ClanManager.HasClan)
            {
                // Not being in a clan needs no server data, so the manager counts as loaded at
                // once.
                start_polling_card_donations();

                IsSetup = true;
                if (on_loaded_event != null)
                {
                    on_loaded_event(this, true);
                }
            }
        }
    }

    /// <summary>
    /// Runs the base setup first and then stores the given managers, so the accessor properties use
    /// them instead of global instances.
    /// </summary>
    public void setup(CardManager card_manager, PlayerResourceManager player_resource_manager, PlayerProfileManager player_profile_manager, ArenaManager arena_manager, ClanManager clan_manager)
    {
        setup();
        m_card_manager = card_manager;
        m_player_resource_manager = player_resource_manager;
        m_player_profile_manager = player_profile_manager;
        m_arena_manager = arena_manager;
        m_clan_manager = clan_manager;
    }

    public void setup()
    {
        // Once loaded, the counters and rarity values are left as they are.
        if (IsSetup)
        {
            return;
        }

        CardsDonatedSinceLastResetActual = 0;
        CardsDonatedSinceLastResetPredicted = 0;
        // Reset-limit cost per rarity. Each donation adds this to
        // CardsDonatedSinceLastResetPredicted, so one epic counts as 25 commons against the daily
        // limit.
        DonationValueCommon = 1;
        DonationValueRare = 10;
        DonationValueEpic = 25;

        IsSetup = false;
    }

    public void shutdown()
    {
        // Stops both polling coroutines and any donation buffer coroutines before state is
        // cleared, so no buffered donation is sent afterwards.
        StopAllCoroutines();
        m_cards_received.Clear();
        m_cards_received_change_data.Clear();
        m_card_requests_by_id.Clear();
        m_card_requests.Clear();
        m_donation_rewards.Clear();
        m_found_card_requests.Clear();
        m_added_card_requests.Clear();
        m_removed_card_requests.Clear();
        m_card_request_pool.Clear();
        m_card_request_pollers.Clear();
        m_inventory_data.Clear();

        // Zeroing these lets the WaitUntil conditions pass if polling starts again after a later
        // load.
        m_pending_claim_card_donations_calls = 0;
        m_pending_get_card_requests_calls = 0;

        m_card_manager = null;
        m_player_resource_manager = null;
        m_player_profile_manager = null;
        m_arena_manager = null;
        m_clan_manager = null;
        // Cleared after StopAllCoroutines so the start methods create fresh coroutines instead of
        // treating the stopped ones as running.
        m_coroutine_poll_card_requests = null;
        m_coroutine_poll_cards_received = null;

        IsSetup = false;
    }

    /// <summary>
    /// With no card, clears every received donation. With a card, removes only the entries and
    /// change data for its base ID.
    /// </summary>
    public void clear_claimed_donations(CardDefinitionBase card_definition = null)
    {
        if (card_definition == null)
        {
            m_cards_received.Clear();
            m_cards_received_change_data.Clear();
        }
        else
        {
            m_cards_received.RemoveAll(x => x.Card.BaseID == card_definition.BaseID);
            m_cards_received_change_data.Remove(card_definition.BaseID);
        }
    }

    public void start_polling_card_requests(object poller)
    {
        // Only one request poll coroutine runs, however many pollers register.
        if (m_coroutine_poll_card_requests == null)
        {
            m_coroutine_poll_card_requests = StartCoroutine(poll_card_requests_coroutine());
        }
        m_card_request_pollers.Add(poller);
    }

    /// <summary>
    /// Stops the coroutine once the last registered poller is removed. This lets the donation poll
    /// resume claiming on its own.
    /// </summary>
    public void stop_polling_card_requests(object poller)
    {
        m_card_request_pollers.Remove(poller);
        if (m_card_request_pollers.Count < 1)
        {
            StopCoroutine(m_coroutine_poll_card_requests);
            m_coroutine_poll_card_requests = null;
        }
    }

    public void get_card_requests()
    {
        get_card_requests_internal();
    }

    /// <summary>
    /// Each call raises the pending counter, and the reply handler lowers it. The request poll
    /// waits on this counter.
    /// </summary>
    private void get_card_requests_internal()
    {
        ++m_pending_get_card_requests_calls;
        RESTfulServerCallManager.send(RESTfulActionType.ClansGetCardRequests, null, on_get_card_requests_result);
    }

    /// <summary>
    /// Result goes to on_claim_card_donations_result. The donation poll waits until every pending
    /// claim has answered.
    /// </summary>
    public void claim_card_donations()
    {
        ++m_pending_claim_card_donations_calls;
        RESTfulServerCallManager.send(RESTfulActionType.ClansClaimDonations, null, on_claim_card_donations_result);
    }

    /// <summary>
    /// Sends only the card's base ID. The reply handler updates cooldowns and requests and raises
    /// on_clan_request_card_event.
    /// </summary>
    public void request_card(CardReferenceBase card)
    {
        Dictionary<string, object> request_parameters = new Dictionary<string, object>();
        request_parameters[KEY_CARD_ID] = card.BaseID;
        RESTfulServerCallManager.send(RESTfulActionType.ClansRequestCard, request_parameters, on_request_card_result);
    }

    /// <summary>
    /// Only the predicted counters are reset here. The other fields are expected to be overwritten
    /// by apply_server_data.
    /// </summary>
    private CardRequest get_pooled_card_request()
    {
        CardRequest card_request;
        if (m_card_request_pool.Count > 0)
        {
            card_request = m_card_request_pool.pop();
        }
        else
        {
            card_request = new CardRequest();
        }

        card_request.DonatedPredicted = 0;
        card_request.DonatedPersonallyPredicted = 0;

        return card_request;
    }

    /// <summary>
    /// Reset-limit cost comes from this manager's rarity values, and rewards come from the
    /// ABVariables settings. Rarities other than Common, Rare and Epic get the object as
    /// constructed.
    /// </summary>
    public DonationRarityData get_donation_rarity_data(CardRarity rarity)
    {
        DonationRarityData donation_rarity_data;
        donation_rarity_data = new DonationRarityData();

        switch (rarity)
        {
            case CardRarity.Common:
                donation_rarity_data.ResetLimitValue = DonationValueCommon;
                donation_rarity_data.RewardCurrencySoft = ABVariables.CLANS_DONATION_REWARD_COMMON_SOFT_CURRENCY.Value;
                donation_rarity_data.RewardXP = ABVariables.CLANS_DONATION_REWARD_COMMON_XP.Value;
                break;
            case CardRarity.Rare:
                donation_rarity_data.ResetLimitValue = DonationValueRare;
                donation_rarity_data.RewardCurrencySoft = ABVariables.CLANS_DONATION_REWARD_RARE_SOFT_CURRENCY.Value;
                donation_rarity_data.RewardXP = ABVariables.CLANS_DONATION_REWARD_RARE_XP.Value;
                break;
            case CardRarity.Epic:
                donation_rarity_data.ResetLimitValue = DonationValueEpic;
                donation_rarity_data.RewardCurrencySoft = ABVariables.CLANS_DONATION_REWARD_EPIC_SOFT_CURRENCY.Value;
                donation_rarity_data.RewardXP = ABVariables.CLANS_DONATION_REWARD_EPIC_XP.Value;
                break;
            default:
                break;
        }

        return donation_rarity_data;
    }

    /// <summary>
    /// Finds the local player's arena by ID with a linear search and returns that arena's
    /// per-request donation cap for the rarity. When no arena matches, or the rarity is not
    /// handled, it returns 0.
    /// </summary>
    public int get_donation_limit(CardRarity rarity)
    {
        int arena_id = PlayerProfileManager.LocalProfile.ArenaID;
        List<Arena> arenas = ArenaManager.Arenas;
        Arena arena = null;
        for (int i = 0; i < arenas.Count; ++i)
        {
            if (arenas[i].ID == arena_id)
            {
                arena = arenas[i];
                break;
            }
        }

        // A 0 limit makes donate_card report LimitPerRequest for any request whose
        // DonatedPersonally is not negative.
        if (arena == null)
        {
            return 0;
        }

        switch (rarity)
        {
            case CardRarity.Common:
                return arena.MaxCommonCardsDonatedPerRequest;
            case CardRarity.Rare:
                return arena.MaxRareCardsDonatedPerRequest;
            case CardRarity.Epic:
                return arena.MaxEpicCardsDonatedPerRequest;
            default:
                return 0;
        }
    }

    /// <summary>
    /// With a positive value, sends a timestamp built from the current date minus eight hours plus
    /// the given seconds. For 30 seconds that is Main.Date - 8h + 30s, in the "u" universal
    /// sortable format. With no positive value, no parameters are sent.
    /// </summary>
    public void debug_reset_card_request_cooldown(float remaining_seconds = 0.0f)
    {
        Dictionary<string, object> request_parameters = null;

        if (remaining_seconds > 0.0f)
        {
            request_parameters = new Dictionary<string, object>();
            DateTime debug_server_time = Main.Date - TimeSpan.FromHours(8) + TimeSpan.FromSeconds(remaining_seconds);
            request_parameters[KEY_TIMESTAMP] = debug_server_time.ToString("u");
        }

        RESTfulServerCallManager.send(RESTfulActionType.DebugClansClearCardRequestTimer, request_parameters, on_debug_reset_card_request_cooldown_result);
    }

    private void on_debug_reset_card_request_cooldown_result(GCServerRelay obj)
    {
        RESTfulServerCallBase response = obj as RESTfulServerCallBase;
        if (!RESTfulServerCallManager.validate_response(response, KEY_REQUEST_AGAIN))
        {
            return;
        }

        // Takes the new request cooldown end from the reply's request_again value.
        DictHelper.try_get_date_time(response.ResponseData, KEY_REQUEST_AGAIN, out m_cooldown_end_card_request);
    }

    /// <summary>
    /// Shortcut for callers that do not need the rarity data.
    /// </summary>
    public DonationFailureReason donate_card(CardRequest card_request, bool is_preview = false)
    {
        DonationRarityData donation_rarity_data;
        return donate_card(card_request, out donation_rarity_data, is_preview);
    }

    /// <summary>
    /// Checks run in a fixed order, and only the first failure is reported. A preview reports the
    /// reason without changing any state. A real donation joins or starts a pending donation and
    /// then applies predictions for one card.
    /// </summary>
    public DonationFailureReason donate_card(CardRequest card_request, out DonationRarityData donation_rarity_data, bool is_preview = false)
    {
        DonationFailureReason failure_reason = DonationFailureReason.None;

        CardInventory card_inventory;
        CardManager.Inventory.TryGetValue(card_request.Card.BaseID, out card_inventory);

        // Cannot donate more than the daily limit
        if (CardDonationLimit <= CardsDonatedSinceLastReset)
        {
            // Uses the combined actual-plus-predicted count. With a limit of 100 and a count of
            // 95, a rare donation is still allowed and brings the count to 105, after which every
            // donation fails here.
            failure_reason = DonationFailureReason.LimitDaily;
        }
        // Cannot donate more than the per request limit
        else if (get_donation_limit(card_request.Card.Rarity) <= card_request.DonatedPersonally)
        {
            failure_reason = DonationFailureReason.LimitPerRequest;
        }
        // Cannot donate if there are no spares
        else if (CardManager.get_predicted_card_count(card_request.Card.BaseID) < 1)
        {
            failure_reason = DonationFailureReason.NoSpare;
        }
        // Cannot donate if the player made the request
        else if (card_request.PlayersOwnRequest)
        {
            failure_reason = DonationFailureReason.Self;
        }

        // Filled in even on failure or preview, so callers can show the rewards and cost.
        donation_rarity_data = get_donation_rarity_data(card_request.Card.Rarity);
        if (is_preview || (failure_reason != DonationFailureReason.None))
        {
            return failure_reason;
        }

        // Time.unscaledTime is used, so the window is not affected by time scale.
        float expire_time = Time.unscaledTime + m_donation_buffer_threshold;
        PendingDonation pending_donation;
        if (m_pending_donations.TryGetValue(card_request.ID, out pending_donation))
        {
            // Extra donation to a request that is already pending. No new coroutine or call is
            // started, and the later server call sends the larger Amount.
            pending_donation.Amount++;
            pending_donation.ExpireTime = expire_time;
        }
        else
        {
            pending_donation = get_pooled_pending_donation();
            // Added to the dictionary before the call is sent. This way donate_card_internal can
            // remove it, even on the immediate unit-test path.
            m_pending_donations.Add(card_request.ID, pending_donation);
            pending_donation.CardRequest = card_request;
            pending_donation.Amount = 1;
            pending_donation.ExpireTime = expire_time;

            if (Main.IsRunningUnitTests)
            {
                // Under unit tests the call is sent at once with an Amount of 1, without
                // buffering.
                donate_card_internal(pending_donation);
            }
            else
            {
                StartCoroutine(buffer_donations_coroutine(pending_donation));
            }
        }

        // Predict the changes
        ++card_request.DonatedPredicted;
        ++card_request.DonatedPersonallyPredicted;
        // Each step here is reversed in on_donate_cards_result by the amount that was actually
        // sent. The soft currency and XP predictions use the global PlayerResourceManager instance
        // rather than the injected one.
        CardsDonatedSinceLastResetPredicted += donation_rarity_data.ResetLimitValue;
        CardManager.predict_card_count_delta(card_request.Card.BaseID, -1);
        MonoBehaviourSingleton<PlayerResourceManager>.Instance.predict_resource_amount_delta(PlayerResourceType.CurrencySoft, donation_rarity_data.RewardCurrencySoft);
        MonoBehaviourSingleton<PlayerResourceManager>.Instance.predict_resource_amount_delta(PlayerResourceType.XP, donation_rarity_data.RewardXP);

        return DonationFailureReason.None;
    }

    /// <summary>
    /// Returns a pooled or new instance without resetting its fields. donate_card sets every field
    /// it relies on.
    /// </summary>
    public PendingDonation get_pooled_pending_donation()
    {
        PendingDonation result;
        if (m_pool_pending_donation.Count > 0)
        {
            result = m_pool_pending_donation.pop();
        }
        else
        {
            result = new PendingDonation();
        }
        return result;
    }

    /// <summary>
    /// Returns null for a null card, or for a card with no claimed donations recorded.
    /// </summary>
    public CardChangeData get_cards_received_change_data(CardDefinitionBase card_definition)
    {
        if (card_definition == null)
        {
            return null;
        }

        if (!m_cards_received_change_data.ContainsKey(card_definition.BaseID))
        {
            return null;
        }

        return m_cards_received_change_data[card_definition.BaseID];
    }

    /// <summary>
    /// The request is removed from the pending dictionary before sending, so later donations to the
    /// same request start a new batch. The object goes back to the pool, but its Amount is still
    /// read here, and expected_amount is captured for the reply.
    /// </summary>
    private void donate_card_internal(PendingDonation pending_donation)
    {
        CardRequest card_request = pending_donation.CardRequest;
        int expected_amount = pending_donation.Amount;
        m_pending_donations.Remove(card_request.ID);
        m_pool_pending_donation.Add(pending_donation);

        Dictionary<string, object> request_parameters = new Dictionary<string, object>();
        request_parameters[KEY_REQUEST_TOKEN] = card_request.Token;
        request_parameters[KEY_AMOUNT] = pending_donation.Amount;
        // The closure carries the request and the sent amount, so the reply can reverse exactly
        // the predictions this batch made.
        RESTfulServerCallManager.send(RESTfulActionType.ClansDonateCards, request_parameters, (GCServerRelay obj) => { on_donate_cards_result(obj, card_request, expected_amount); });
    }

    /// <summary>
    /// Yields the pending donation object itself and then sends whatever Amount has built up by the
    /// time it resumes.
    /// </summary>
    private System.Collections.IEnumerator buffer_donations_coroutine(PendingDonation pending_donation)
    {
        yield return pending_donation;
        donate_card_internal(pending_donation);
    }

    private void on_get_card_requests_result(GCServerRelay obj)
    {
        // Clamped so the WaitUntil condition (equal to zero) is reached even after shutdown reset
        // the counter while calls were still pending.
        --m_pending_get_card_requests_calls;
        if (m_pending_get_card_requests_calls < 0)
        {
            m_pending_get_card_requests_calls = 0;
        }

        bool success = false;
        RESTfulServerCallBase server_call = obj as RESTfulServerCallBase;
        if (RESTfulServerCallManager.validate_response(server_call, KEY_REQUESTS, KEY_REQUEST_AGAIN, KEY_DONATIONS_RESET, KEY_DONATIONS_AVAILABLE, KEY_ACCUMULATED_LIMIT, KEY_DAILY_LIMIT))
        {
            success = true;
            update_card_requests(server_call.ResponseData);

            // The first valid reply completes loading: it starts donation polling and raises
            // on_loaded_event exactly once.
            if (!IsSetup)
            {
                start_polling_card_donations();
                IsSetup = true;
                if (on_loaded_event != null)
                {
                    on_loaded_event(this, true);
                }
            }
        }
        if (on_clan_get_card_requests_event != null)
        {
            on_clan_get_card_requests_event(success);
        }
    }

    private void on_claim_card_donations_result(GCServerRelay obj)
    {
        --m_pending_claim_card_donations_calls;
        if (m_pending_claim_card_donations_calls < 0)
        {
            m_pending_claim_card_donations_calls = 0;
        }

        RESTfulServerCallBase server_call = obj as RESTfulServerCallBase;
        // Only replies that carry the donations key are applied. The pending counter is lowered
        // either way, so the donation poll never stalls.
        if (RESTfulServerCallManager.validate_response(server_call, KEY_DONATIONS))
        {
            update_card_donations(server_call.ResponseData);
        }
    }

    private void on_request_card_result(GCServerRelay obj)
    {
        RESTfulServerCallBase server_call = obj as RESTfulServerCallBase;
        // Fills the shared event data first, so listeners see this reply's result.
        handle_request_card_response(server_call, m_on_clan_request_card_event_data);

        if (on_clan_request_card_event != null)
        {
            on_clan_request_card_event(m_on_clan_request_card_event_data);
        }
    }

    /// <summary>
    /// On success, applies the reply's cooldown, claim and limit values, adds the new request, and
    /// removes any of the player's own older requests. Every early return leaves Success false and
    /// CardRequest null.
    /// </summary>
    private void handle_request_card_response(RESTfulServerCallBase server_call, OnClanRequestCardEventData event_data)
    {
        string error_message = server_call.ResponseErrorMessage;
        event_data.ErrorCode = server_call.ResponseErrorCode;
        event_data.Success = false;
        event_data.CardRequest = null;
        Dictionary<string, object> response = server_call.ResponseData;

        if (event_data.ErrorCode == RESTfulServerCallBase.ErrorCode.CARD_REQUEST_COOLDOWN)
        {
            // Special case when trying to do a new request that is still on cooldown.
            DateTime card_request_cooldown_end;
            // The cooldown error carries the cooldown end as its message text. When it parses as a
            // date, the local request cooldown is moved to match.
            if (DateTime.TryParse(error_message, out card_request_cooldown_end))
            {
                m_cooldown_end_card_request = card_request_cooldown_end;
            }
            return;
        }

        if (!RESTfulServerCallManager.validate_response(server_call, KEY_REQUESTS, KEY_REQUEST_AGAIN, KEY_DONATIONS_RESET, KEY_DONATIONS_AVAILABLE, KEY_ACCUMULATED_LIMIT, KEY_DAILY_LIMIT))
        {
            return;
        }

        IList card_request_data = response[KEY_REQUESTS] as IList;
        DateTime cooldown_end_card_request;
        DictHelper.try_get_date_time(response, KEY_REQUEST_AGAIN, out cooldown_end_card_request);
        DateTime cooldown_end_card_donations;
        DictHelper.try_get_date_time(response, KEY_DONATIONS_RESET, out cooldown_end_card_donations);
        int donated_cards_ready_to_claim;
        DictHelper.try_get_int(response, KEY_DONATIONS_AVAILABLE, out donated_cards_ready_to_claim);
        int cards_donated_since_last_reset;
        DictHelper.try_get_int(response, KEY_ACCUMULATED_LIMIT, out cards_donated_since_last_reset);
        int card_donation_limit;
        DictHelper.try_get_int(response, KEY_DAILY_LIMIT, out card_donation_limit);

        // Only the first request entry in the reply is used. An invalid entry yields null, and
        // nothing is applied.
        CardRequest card_request = get_singular_card_request(card_request_data);
        if (card_request == null)
        {
            return;
        }

        // The request should not already exist
        CardRequest existing_card_request;
        // A request already known is treated as a duplicate. The new object goes back to the pool,
        // and the manager's cooldown and limit values are left unchanged.
        if (m_card_requests_by_id.TryGetValue(card_request.ID, out existing_card_request))
        {
            m_card_request_pool.Add(card_request);
            return;
        }

        // Apply the parameters to the manager.
        m_cooldown_end_card_request = cooldown_end_card_request;
        m_cooldown_end_card_donations = cooldown_end_card_donations;
        DonatedCardsReadyToClaim = donated_cards_ready_to_claim;
        CardsDonatedSinceLastResetActual = cards_donated_since_last_reset;
        CardDonationLimit = card_donation_limit;

        // Record and invoke the changes
        m_added_card_requests.Clear();
        m_removed_card_requests.Clear();

        m_added_card_requests.Add(card_request);

        // Go through the current requests to find requests to remove
        for (int i = 0; i < m_card_requests.Count; ++i)
        {
            // A player has only one own request shown at a time, so any earlier own request is
            // dropped when the new one is added.
            if (m_card_requests[i].PlayersOwnRequest)
            {
                m_removed_card_requests.Add(m_card_requests[i]);
            }
        }

        change_card_requests(m_added_card_requests, m_removed_card_requests);

        event_data.Success = true;
        event_data.CardRequest = card_request;
    }

    /// <summary>
    /// Appends to the given list and does not clear it. Missing or non-integer xp or soft values
    /// are skipped, and a null dictionary adds nothing.
    /// </summary>
    private void get_donation_rewards(IDictionary rewards_data, List<PlayerResourceChangeData> result)
    {
        if (rewards_data == null)
        {
            return;
        }

        // Get the XP reward
        int xp_amount;
        if (DictHelper.try_get_int(rewards_data, KEY_XP, out xp_amount, false))
        {
            result.Add(new PlayerResourceChangeData(PlayerResourceType.XP, xp_amount));
        }

        // Get the soft currency reward
        IDictionary currencies_data;
        int soft_amount;
        if (DictHelper.try_get_object<IDictionary>(rewards_data, KEY_CURRENCIES, out currencies_data, false) && DictHelper.try_get_int(currencies_data, KEY_SOFT, out soft_amount, false))
        {
            result.Add(new PlayerResourceChangeData(PlayerResourceType.CurrencySoft, soft_amount));
        }
    }

    /// <summary>
    /// Builds a request from the first list entry only. An invalid request goes back to the pool,
    /// and null is returned for an empty list, a non-dictionary entry or invalid data.
    /// </summary>
    private CardRequest get_singular_card_request(IList card_request_list_data)
    {
        if (card_request_list_data == null || card_request_list_data.Count < 1)
        {
            return null;
        }

        // There should be only one request data
        IDictionary request_data = card_request_list_data[0] as IDictionary;
        if (request_data == null)
        {
            return null;
        }

        CardRequest card_request = get_pooled_card_request();
        card_request.apply_server_data(request_data, this);
        if (!card_request.IsValid)
        {
            m_card_request_pool.Add(card_request);
            return null;
        }

        return card_request;
    }

    /// <summary>
    /// Predictions are reversed before looking at the result, so a failed call leaves counts as
    /// they were. For example, three rare donations sent together remove 30 from the predicted
    /// limit count and give back three cards.
    /// </summary>
    private void on_donate_cards_result(GCServerRelay obj, CardRequest card_request, int predicted_amount)
    {
        RESTfulServerCallBase server_call = obj as RESTfulServerCallBase;
        bool success = RESTfulServerCallManager.validate_response(server_call, KEY_CARDS_DONATED, KEY_REQUESTS, KEY_ACCUMULATED_LIMIT, KEY_REWARDS, KEY_LEVELING, KEY_CURRENCIES);

        // Revert the predicted changes
        m_on_clan_donate_cards_event_data.Rewards.Clear();
        DonationRarityData donation_rarity_data = get_donation_rarity_data(card_request.Card.Rarity);
        card_request.DonatedPredicted -= predicted_amount;
        card_request.DonatedPersonallyPredicted -= predicted_amount;
        CardsDonatedSinceLastResetPredicted -= donation_rarity_data.ResetLimitValue * predicted_amount;
        CardManager.predict_card_count_delta(card_request.Card.BaseID, predicted_amount);
        MonoBehaviourSingleton<PlayerResourceManager>.Instance.predict_resource_amount_delta(PlayerResourceType.CurrencySoft, -donation_rarity_data.RewardCurrencySoft * predicted_amount);
        MonoBehaviourSingleton<PlayerResourceManager>.Instance.predict_resource_amount_delta(PlayerResourceType.XP, -donation_rarity_data.RewardXP * predicted_amount);

        int amount = 0;
        if (success)
        {
            // On success, the server's donated count and accumulated limit replace the local
            // values, and the request is refreshed from the reply.
            DictHelper.try_get_int(server_call.ResponseData, KEY_CARDS_DONATED, out amount);

            int accumulated_limit;
            DictHelper.try_get_int(server_call.ResponseData, KEY_ACCUMULATED_LIMIT, out accumulated_limit, true);
            CardsDonatedSinceLastResetActual = accumulated_limit;

            // Update the request with the new data
            CardRequest updated_card_request = get_singular_card_request(server_call.ResponseData[KEY_REQUESTS] as IList);
            if (updated_card_request != null)
            {
                System.Diagnostics.Debug.Assert(card_request.ID == updated_card_request.ID);
                System.Diagnostics.Debug.Assert(card_request.Token == updated_card_request.Token);
                card_request.copy_server_data(updated_card_request);
            }

            // A request that has reached its card limit is removed from the list and returned to
            // the pool.
            if (card_request.CardLimit <= card_request.Donated)
            {
                m_added_card_requests.Clear();
                m_removed_card_requests.Clear();
                m_removed_card_requests.Add(card_request);
                change_card_requests(m_added_card_requests, m_removed_card_requests);
            }

            // Record the rewards
            get_donation_rewards(server_call.ResponseData[KEY_REWARDS] as IDictionary, m_on_clan_donate_cards_event_data.Rewards);

            // Update the inventory
            m_inventory_data.Clear();
            // Forwards every top-level reply key that matches a card base ID already in the
            // inventory. Keys for other cards are ignored.
            foreach (KeyValuePair<string, object> iter in server_call.ResponseData)
            {
                string card_base_id = iter.Key as string;
                if (card_base_id != null && CardManager.Inventory.ContainsKey(card_base_id))
                {
                    m_inventory_data[card_base_id] = iter.Value;
                }
            }
            CardManager.apply_inventory_data(m_inventory_data, CardInventorySource.Donation);
        }

        // The event goes out before resources are applied, so listeners see the card and request
        // changes first.
        if (on_clan_donate_cards_event != null)
        {
            m_on_clan_donate_cards_event_data.ErrorCode = server_call.ResponseErrorCode;
            m_on_clan_donate_cards_event_data.Success = success;
            m_on_clan_donate_cards_event_data.CardRequest = card_request;
            m_on_clan_donate_cards_event_data.Amount = amount;
            on_clan_donate_cards_event(m_on_clan_donate_cards_event_data);
        }

        // Resources are applied only when the resource manager is set up.
        if (success)
        {
            if (PlayerResourceManager.IsSetup)
            {
                PlayerResourceManager.apply_data(server_call.ResponseData, PlayerResourceSource.CardDonation, false);
            }
        }
        else if (server_call.ResponseErrorCode == RESTfulServerCallBase.ErrorCode.CARD_REQUEST_FILLED)
        {
            // If the card request is filled, invoke the event to remove it.
            m_added_card_requests.Clear();
            m_removed_card_requests.Clear();
            m_removed_card_requests.Add(card_request);
            change_card_requests(m_added_card_requests, m_removed_card_requests);
        }
    }

    /// <summary>
    /// Refreshes cooldowns and limits from a poll reply and then reconciles the request list. Known
    /// requests are updated in place, new ones are added, and known ones missing from the reply are
    /// removed.
    /// </summary>
    private void update_card_requests(IDictionary poll_data)
    {
        IList request_list_data = poll_data[KEY_REQUESTS] as IList;
        DictHelper.try_get_date_time(poll_data, KEY_REQUEST_AGAIN, out m_cooldown_end_card_request);
        DictHelper.try_get_date_time(poll_data, KEY_DONATIONS_RESET, out m_cooldown_end_card_donations);
        int donated_cards_ready_to_claim;
        DictHelper.try_get_int(poll_data, KEY_DONATIONS_AVAILABLE, out donated_cards_ready_to_claim);
        int cards_donated_since_last_reset;
        DictHelper.try_get_int(poll_data, KEY_ACCUMULATED_LIMIT, out cards_donated_since_last_reset);
        int card_donation_limit;
        DictHelper.try_get_int(poll_data, KEY_DAILY_LIMIT, out card_donation_limit);
        DonatedCardsReadyToClaim = donated_cards_ready_to_claim;
        CardsDonatedSinceLastResetActual = cards_donated_since_last_reset;
        CardDonationLimit = card_donation_limit;

        // Claiming is started here, so request polling also collects donations. This is why the
        // donation poll skips its own claim while request polling runs.
        if (DonatedCardsReadyToClaim > 0)
        {
            // Initiate automatically claiming the cards
            claim_card_donations();
        }

        // Handle requests
        if (request_list_data == null)
        {
            return;
        }

        m_added_card_requests.Clear();
        m_removed_card_requests.Clear();
        // Identify which requests to remove
        m_found_card_requests.Clear();
        // One flag per current request, matched by position, starting as not found.
        for (int i = 0; i < m_card_requests.Count; ++i)
        {
            m_found_card_requests.Add(false);
        }

        for (int i = 0, response_count = request_list_data.Count; i < response_count; ++i)
        {
            IDictionary request_data = request_list_data[i] as IDictionary;
            if (request_data == null)
            {
                continue;
            }

            CardRequest card_request = get_pooled_card_request();
            card_request.apply_server_data(request_data, this);
            if (!card_request.IsValid)
            {
                m_card_request_pool.Add(card_request);
                continue;
            }

            CardRequest existing_request;
            if (m_card_requests_by_id.TryGetValue(card_request.ID, out existing_request))
            {
                // Updates the existing object so references held by listeners stay current. The
                // freshly parsed copy goes back to the pool.
                existing_request.copy_server_data(card_request);
                m_found_card_requests[m_card_requests.IndexOf(existing_request)] = true;
                m_card_request_pool.Add(card_request);
            }
            else
            {
                m_added_card_requests.Add(card_request);
            }
        }

        // Find the requests to remove
        for (int i = 0; i < m_card_requests.Count; ++i)
        {
            if (!m_found_card_requests[i])
            {
                m_removed_card_requests.Add(m_card_requests[i]);
            }
        }

        // Forced, so the changed event fires on every poll even when nothing was added or removed.
        change_card_requests(m_added_card_requests, m_removed_card_requests, true);
    }

    /// <summary>
    /// Applies a claim reply. It sets card counts from each card's after-amount, sums change data
    /// per card, applies resource data, and then aggregates received donations by sender and card.
    /// </summary>
    private void update_card_donations(IDictionary data)
    {
        IDictionary donations_data;
        if (!DictHelper.try_get_object<IDictionary>(data, KEY_DONATIONS, out donations_data, false) || donations_data.Count == 0)
        {
            return;
        }

        // Get the change in cards because of the max level conversion
        Dictionary<string, object> cards_data;
        if (DictHelper.try_get_object<Dictionary<string, object>>(donations_data, KEY_CARDS, out cards_data))
        {
            foreach (KeyValuePair<string, object> iter in cards_data)
            {
                Dictionary<string, object> card_data = iter.Value as Dictionary<string, object>;
                if (card_data == null)
                {
                    continue;
                }

                int amount_before;
                DictHelper.try_get_int(card_data, KEY_AMOUNT_BEFORE, out amount_before);
                int amount_after;
                DictHelper.try_get_int(card_data, KEY_AMOUNT_AFTER, out amount_after);
                int overflow_currency_soft = 0;
                DictHelper.try_get_int(card_data, KEY_OVERFLOW_CURRENCY_SOFT, out overflow_currency_soft);

                // For example, an amount before of 5 and an amount after of 8 gives an added
                // amount of 3. For a card already recorded, only AmountAdded and overflow grow,
                // and the first AmountBefore is kept.
                int amount_added = amount_after - amount_before;
                CardManager.set_inventory_card_count(iter.Key, amount_after);

                CardChangeData card_change_data;
                if (DictHelper.try_get_object<CardChangeData>(m_cards_received_change_data, iter.Key, out card_change_data, false))
                {
                    card_change_data.AmountAdded += amount_added;
                    card_change_data.OverflowCurrencySoft += overflow_currency_soft;
                }
                else
                {
                    m_cards_received_change_data.Add(iter.Key, new CardChangeData()
                    {
                        AmountBefore = amount_before,
                        AmountAdded = amount_added,
                        OverflowCurrencySoft = overflow_currency_soft,
                    });
                }
            }
        }

        // Resource data is applied before the donated entries are checked, so it is applied even
        // when no donated cards are listed.
        MonoBehaviourSingleton<PlayerResourceManager>.Instance.apply_data(data, PlayerResourceSource.CardMaxLevelConversion, false);

        IDictionary received_cards_data;
        if (!DictHelper.try_get_object<IDictionary>(donations_data, KEY_DONATED, out received_cards_data, true) || received_cards_data.Count == 0)
        {
            return;
        }

        m_claimed_cards.Clear();
        CardReceived received_card;
        CardReceived existing_received_card;
        bool aggregated = false;
        foreach (DictionaryEntry iter in received_cards_data)
        {
            received_card = new CardReceived();
            if (received_card.apply_data(iter.Value as IDictionary, CardManager))
            {
                aggregated = false;

                // Check for an existing received card that can be aggregated.
                for (int i = 0; i < m_cards_received.Count; ++i)
                {
                    existing_received_card = m_cards_received[i];
                    // Donations from the same sender for the same card are merged into one entry
                    // by adding their counts.
                    if (existing_received_card.PlayerTag == received_card.PlayerTag && existing_received_card.Card == received_card.Card)
                    {
                        existing_received_card.NumReceived += received_card.NumReceived;
                        aggregated = true;
                        break;
                    }
                }

                if (!aggregated)
                {
                    m_cards_received.Add(received_card);
                }
                // Each new parsed entry is added to this claim's list, even when its count was
                // merged into an existing entry.
                m_claimed_cards.Add(received_card);
            }
        }

        if (on_clan_claim_donations_event != null)
        {
            on_clan_claim_donations_event(m_claimed_cards);
        }
    }

    private void start_polling_card_donations()
    {
        if (m_coroutine_poll_cards_received == null && !Main.IsRunningUnitTests)
        {
            m_coroutine_poll_cards_received = StartCoroutine(poll_card_donations_coroutine());
        }
    }

    private void stop_polling_card_donations()
    {
        if (m_coroutine_poll_cards_received != null)
        {
            StopCoroutine(m_coroutine_poll_cards_received);
            m_coroutine_poll_cards_received = null;
        }
    }

    /// <summary>
    /// Endless loop. Each pass claims only when the player has a clan and request polling is
    /// stopped. It waits for battles to end and for the claim reply, and then sleeps 20 seconds.
    /// </summary>
    private System.Collections.IEnumerator poll_card_donations_coroutine()
    {
        while (true)
        {
            // If the card request polling coroutine has not been started, poll for card donations.
            if (ClanManager.HasClan && m_coroutine_poll_card_requests == null)
            {
                yield return m_wait_for_battle;
                claim_card_donations();
                yield return m_wait_for_claim_card_donations_response;
            }
            yield return GET_CARD_DONATIONS_YIELD;
        }
    }

    /// <summary>
    /// Endless loop. Each pass, for a clan member, waits until no battle is running, fetches
    /// requests, waits for the reply, and then sleeps 10 seconds.
    /// </summary>
    private System.Collections.IEnumerator poll_card_requests_coroutine()
    {
        while (true)
        {
            if (ClanManager.HasClan)
            {
                yield return m_wait_for_battle;
                get_card_requests_internal();
                yield return m_wait_for_get_card_requests_response;
            }
            yield return GET_CARD_REQUESTS_YIELD;
        }
    }

    /// <summary>
    /// Adds to both the list and the ID index, and then removes. Removed requests return to the
    /// pool and can be reused by a later parse, so holding them past the event can show other data.
    /// With force, the event fires even when both lists are empty.
    /// </summary>
    private void change_card_requests(List<CardRequest> added_requests, List<CardRequest> removed_requests, bool force = false)
    {
        for (int i = 0; i < added_requests.Count; ++i)
        {
            CardRequest card_request = added_requests[i];
            m_card_requests.Add(card_request);
            m_card_requests_by_id[card_request.ID] = card_request;
        }
        for (int i = 0; i < removed_requests.Count; ++i)
        {
            CardRequest card_request = removed_requests[i];
            m_card_request_pool.Add(card_request);
            m_card_requests.Remove(card_request);
            m_card_requests_by_id.Remove(card_request.ID);
        }

        if (force || added_requests.Count > 0 || removed_requests.Count > 0)
        {
            if (on_clan_card_requests_changed_event != null)
            {
                on_clan_card_requests_changed_event(added_requests, removed_requests);
            }
        }
    }

    /// <summary>
    /// Registers the singleton instance and builds the reusable wait conditions and the event
    /// rewards list before any coroutine or reply handler uses them.
    /// </summary>
    void Awake()
    {
        MonoBehaviourSingleton<DonationManager>.Instance = this;

        m_wait_for_claim_card_donations_response = new WaitUntil(() => 
        {
            return m_pending_claim_card_donations_calls == 0;
        });
        m_wait_for_get_card_requests_response = new WaitUntil(() =>
        {
            return m_pending_get_card_requests_calls == 0;
        });
        m_wait_for_battle = new WaitUntil(() =>
        {
            // Proceeds when there is no battle, or when its state has reached BattleDone or a
            // later value.
            return (Main.BattleManager.Battle == null || Main.BattleManager.Battle.BattleState >= BattleState.BattleDone);
        });

        m_on_clan_donate_cards_event_data.Rewards = new List<PlayerResourceChangeData>(2);
    }
}
