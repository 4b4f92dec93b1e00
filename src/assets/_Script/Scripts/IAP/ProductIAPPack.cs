/*
 * Describes a store bundle that is sold through an in-app offer and contains cards, chests, gems
 * or gold. setup first runs the shared ProductIAP setup. It then reads the pack fields from server
 * data and builds or reuses one PackContentBase per contents entry. Only after all of that does it
 * mark the pack available, subject to its expiry. build_iap_reward turns those contents into the
 * reward for a purchase, and localize_strings depends on the art asset and description key that
 * setup stores. purchase attaches listeners to the offer for one attempt, and a success sets
 * HasBeenPurchased.
 */
using RESTfulInterfaces;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using UnityEngine;
using UnityEngine.Assertions;

[Serializable]
public class ProductIAPPack : ProductIAP
{
	/// <summary>
	/// Maps the server's art_asset strings to asset types; an unlisted or missing string falls back
	/// to Original in setup.
	/// </summary>
	public static readonly Dictionary<string, PackAssetType>	ASSET_TYPES;
	/// <summary>
	/// Maps the type string of each contents entry to a content type; a string not listed here
	/// makes setup_contents fail, which leaves the pack unavailable.
	/// </summary>
	public static readonly Dictionary<string, PackContentType>	CONTENT_TYPES;
	/// <summary>
	/// Enum-to-string lookup built from CONTENT_TYPES in the static constructor, so the two tables
	/// cannot drift apart.
	/// </summary>
	public static readonly Dictionary<PackContentType, string>	CONTENT_TYPE_STRINGS;
	/// <summary>
	/// Maps the mandatory shop_position string; a lookup failure here ends setup before the pack
	/// can become available.
	/// </summary>
	private static readonly Dictionary<string, PackShopPosition>	SHOP_POSITIONS;
	public static readonly Dictionary<PackShopPosition, string>	SHOP_POSITION_STRINGS;

    private const string KEY_ART_ASSET = "art_asset";
	private const string KEY_CONTENTS = "contents";
	private const string KEY_DESCRIPTION = "description";
    private const string KEY_DURATION = "duration";
    private const string KEY_EXPIRES_AT = "expires_at";
    private const string KEY_HAS_BEEN_PURCHASED = "has_been_purchased";
    private const string KEY_IS_RANDOM = "is_random";
    private const string KEY_IS_VALID = "is_valid";
    private const string KEY_RELATIVE_VALUE = "relative_value";
    private const string KEY_SHOP_POSITION = "shop_position";
    private const string KEY_TIMER = "timer";
	private const string KEY_TYPE = "type";
	private const string OFFER_KEY = "CurrencyPremium";

	private PackAssetType				m_asset_type;
	/// <summary>
	/// Kept across repeated setup calls so that content objects are reused while the type at the
	/// same index stays the same.
	/// </summary>
	private List<PackContentBase>		m_contents	= new List<PackContentBase>(3);
	private string						m_description_localized;
    /// <summary>
    /// Set by setup; localize_strings turns it into the localized description.
    /// </summary>
    private string						m_description_key;
	private float						m_duration;
	/// <summary>
	/// The UTC time at which the offer ends, or null when no parseable expires_at was given, in
	/// which case the pack does not expire by time.
	/// </summary>
	private DateTime?					m_expires_at;
	private bool						m_has_been_purchased;
	private bool						m_is_random;
	private int							m_relative_value;
	private PackShopPosition			m_shop_position;

    public override PlayerResourceType	PlayerResourceType				{ get { return PlayerResourceType.CurrencyPremium; } }
	public PackAssetType				AssetType						{ get { return m_asset_type; } }
	public List<PackContentBase>		Contents						{ get { return m_contents; } }
	public string						Description						{ get { return m_description_localized; } }
	public float						Duration						{ get { return m_duration; } }
	public DateTime?					ExpiresAt						{ get { return m_expires_at; } }
	public bool							HasBeenPurchased				{ get { return m_has_been_purchased; } }
	public bool							IsRandom						{ get { return m_is_random; } }
	public bool							IsTimerActive					{ get { return m_expires_at.HasValue; } }
	public int							RelativeValue					{ get { return m_relative_value; } }
	/// <summary>
	/// Counts from Main.Date to ExpiresAt, so the value goes negative once that time has passed;
	/// with no expiry it reports the configured duration instead. Example: an expiry 90 s after
	/// Main.Date gives 90, and no expiry with a duration of 3600 gives 3600.
	/// </summary>
	public float						SecondsUntilExpiration
	{
		get
		{
			return m_expires_at.HasValue ? (float)(m_expires_at.Value - Main.Date).TotalSeconds : m_duration;
		}
	}
	public PackShopPosition				ShopPosition
	{
		get { return m_shop_position; }
		set { m_shop_position = value; }
	}

    protected override string			OfferKey						{ get { return OFFER_KEY; } }

	static ProductIAPPack()
	{
		ASSET_TYPES = new Dictionary<string, PackAssetType>
			{
				{ "Original",							PackAssetType.Original },
				{ "Dragons",							PackAssetType.Dragons },
				{ "HelpSupportUs",						PackAssetType.SupportUs },
				{ "HelpSupportUsDragons",				PackAssetType.SupportUsDragons }
			};

		CONTENT_TYPES = new Dictionary<string, PackContentType>
			{
				{ "card",								PackContentType.Card },
				{ "chest",								PackContentType.Chest },
				{ "gems",								PackContentType.CurrencyPremium },
				{ "gold",								PackContentType.CurrencySoft }
			};
		CONTENT_TYPE_STRINGS = DictHelper.transpose<string, PackContentType>(CONTENT_TYPES, new EnumEqualityComparer<PackContentType>());

		SHOP_POSITIONS = new Dictionary<string, PackShopPosition>
			{
				{ "top",								PackShopPosition.Top },
				{ "below_cards",						PackShopPosition.BelowCards },
				{ "below_chests",						PackShopPosition.BelowChests },
				{ "below_gems",							PackShopPosition.BelowCurrencyPremium },
				{ "below_gold",							PackShopPosition.BelowCurrencySoft },
				{ "bottom",								PackShopPosition.Bottom }
			};
		SHOP_POSITION_STRINGS = DictHelper.transpose<string, PackShopPosition>(SHOP_POSITIONS, new EnumEqualityComparer<PackShopPosition>());
	}

	/// <summary>
	/// Adds a resource change for each content that reports one; contents whose get_change_data
	/// returns false add nothing, so an empty contents list gives an empty reward.
	/// </summary>
	public override IAPReward build_iap_reward()
	{
		IAPReward change_data = new IAPReward();

		PlayerResourceChangeData content_reward;
		for (var i = 0; i < Contents.Count; i++)
		{
			if (Contents[i].get_change_data(out content_reward))
			{
				change_data.ResourceChangeData.Add(content_reward);
			}
		}

		return change_data;
	}

	/**
     * Valid data fields:
     * 1) has_been_purchased : bool
     * 2) is_random : bool
     * 3) relative_value : int (e.g. percent)
     * 4) shop_position : string
     * 5) art_asset : string
     * 6) description : string (key)
     * 7) duration : float
     * 8) expires_at : string (date)
     * 9) contents : [
     *     { 
     *       "type": string[card, chest, gems, gold]
     *     }
     *   ]
     */
	public override void setup(int index, Dictionary<string, object> product_data, ResourceID widget_id)
    {
		base.setup(index, product_data, widget_id);
		// The pack stays unavailable on every early return below; only a complete parse reaches
		// the final availability check.
		m_is_available = false;

		if (product_data == null)
		{
			return;
		}

		// has_been_purchased, is_random, relative_value and shop_position are mandatory, and the
		// first lookup that fails ends setup.
		if (!DictHelper.try_get_bool(product_data, KEY_HAS_BEEN_PURCHASED, out m_has_been_purchased, true))
		{
			return;
		}

		if (!DictHelper.try_get_bool(product_data, KEY_IS_RANDOM, out m_is_random, true))
		{
			return;
		}

		if (!DictHelper.try_get_int(product_data, KEY_RELATIVE_VALUE, out m_relative_value, true))
		{
			return;
		}

		if (!DictHelper.try_get_enum(product_data, KEY_SHOP_POSITION, SHOP_POSITIONS, out m_shop_position, true))
		{
			return;
		}

        // The art asset is optional and defaults to Original.
        if (!DictHelper.try_get_enum(product_data, KEY_ART_ASSET, ASSET_TYPES, out m_asset_type))
        {
            m_asset_type = PackAssetType.Original;
        }

		// A missing description clears both the key and any earlier localized text, so text from a
		// previous setup is not shown.
		if (!DictHelper.try_get_object(product_data, KEY_DESCRIPTION, out m_description_key))
		{
            m_description_localized = null;
            m_description_key = null;
        }

        // Duration is optional; the helper's result is not checked.
        DictHelper.try_get_float(product_data, KEY_DURATION, out m_duration);

        string expires_at;
        // The string may carry an offset and is converted to UTC; a missing or unparseable value
        // means no timer.
        if (DictHelper.try_get_object(product_data, KEY_EXPIRES_AT, out expires_at))
        {
            DateTimeOffset date_time_offset;
            if (DateTimeOffset.TryParse(expires_at, out date_time_offset))
            {
                m_expires_at = date_time_offset.UtcDateTime;
            }
            else
            {
                m_expires_at = null;
            }
        }
        else
        {
            m_expires_at = null;
        }

		List<object> contents_data;
		// Contents are mandatory; without them the pack stays unavailable.
		if (!DictHelper.try_get_object(product_data, KEY_CONTENTS, out contents_data, true))
		{
			return;
		}

		if (!setup_contents(contents_data))
		{
			return;
		}

		// An expiry one hour after Main.Date gives true, one hour before gives false, and no
		// expiry gives true.
		m_is_available = !m_expires_at.HasValue || m_expires_at.Value >= Main.Date;
	}
	
	public override void purchase(ProductSource source, int amount = 1)
	{
		// The listeners are attached before the base purchase starts, so an outcome raised during
		// that call is still caught; each listener removes both handlers, so the pair lasts for a
		// single attempt.
		Offer.on_purchase_successful_event += on_purchase_successful_listener;
		Offer.on_purchase_failed_event += on_purchase_failed_listener;

		base.purchase(source, amount);
	}
	
	public override void localize_strings()
	{
		base.localize_strings();

		// Support-us art replaces the display name that the base localization produced with a
		// fixed phrase; other asset types keep that name.
		switch (m_asset_type)
		{
		case PackAssetType.SupportUs:
		case PackAssetType.SupportUsDragons:
			m_display_name_localized = Localization.Get("PHRASE_HELP_SUPPORT_US");
			break;
		}
        // Without a key the localized description keeps whatever setup left, which is null when no
        // description was given.
        if (!string.IsNullOrEmpty(m_description_key))
        {
            m_description_localized = Localization.Get(m_description_key);
        }
	}
	
	/// <summary>
	/// Applies a server expiry update. A missing or false is_valid hides the pack, and a missing
	/// expires_at keeps the current expiry. Otherwise the new time replaces the old one, and
	/// availability is not recomputed from it here.
	/// </summary>
	public void set_expire_time(Dictionary<string, object> expire_data)
    {
        bool is_valid;
        if (!DictHelper.try_get_bool(expire_data, KEY_IS_VALID, out is_valid, true) || !is_valid)
        {
            m_is_available = false;
            return;
        }

        DateTime expires_at;
        if (!DictHelper.try_get_date_time(expire_data, KEY_EXPIRES_AT, out expires_at, true))
        {
            return;
        }
        m_expires_at = expires_at;
	}

    /// <summary>
    /// Calls to this method are removed at compile time unless DEBUG or UNITY_EDITOR is defined. It
    /// asks the server to set this offer's timer and refreshes every product once the response
    /// arrives.
    /// </summary>
    [Conditional("DEBUG")]
    [Conditional("UNITY_EDITOR")]
    public void debug_set_expire_time(double time)
    {
        Dictionary<string, object> set_expire_time_data = new Dictionary<string, object>();
        set_expire_time_data[KEY_OFFER_ID] = m_offer_id;
        set_expire_time_data[KEY_TIMER] = time;
        RESTfulServerCallManager.send(RESTfulActionType.DebugShopSetExpirationTimer, set_expire_time_data, delegate (GCServerRelay response)
        {
            MonoBehaviourSingleton<ProductManager>.Instance.refresh_products();
        });
    }

	protected override void add_metrics_data(Dictionary<string, string> metrics_data)
	{
        base.add_metrics_data(metrics_data);
		// Pack details are added after the base progression data.
		MonoBehaviourSingleton<GameMetrics>.Instance.build_pack_data(metrics_data, this);
	}
	
	/// <summary>
	/// Both currency types share PackContentCurrency, and content.setup later receives the exact
	/// type; any other type yields null, which makes setup_contents fail.
	/// </summary>
	private PackContentBase create_content(PackContentType content_type)
	{
		switch (content_type)
		{
		case PackContentType.Card:
			return new PackContentCard();
		case PackContentType.Chest:
			return new PackContentChest();
		case PackContentType.CurrencyPremium:
			return new PackContentCurrency();
		case PackContentType.CurrencySoft:
			return new PackContentCurrency();
		}
		return null;
	}

	private bool setup_contents(List<object> contents_data)
	{
		// When the new list is shorter, all old contents are dropped and rebuilt. Otherwise the
		// existing objects are reused index by index and any extra entries are appended.
		if (contents_data.Count < m_contents.Count)
		{
			m_contents.Clear();
		}
		for (int i = 0; i < contents_data.Count; i++)
		{
            // A single entry that is not a dictionary fails the whole contents setup.
            Dictionary<string, object> content_data = contents_data[i] as Dictionary<string, object>;
            if (content_data == null)
            {
                return false;
            }
			PackContentType content_type;
            if (!DictHelper.try_get_enum(content_data, KEY_TYPE, CONTENT_TYPES, out content_type, true))
            {
				return false;
			}
            PackContentBase content = null;
            if (m_contents.is_index_valid(i))
            {
                content = m_contents[i];
                // A different type at this index replaces the old object rather than reconfiguring
                // it.
                if (content.ContentType != content_type)
                {
                    m_contents[i] = content = create_content(content_type);
                }
            }
            else
            {
                content = create_content(content_type);
                m_contents.Add(content);
            }
            if (content == null)
            {
                return false;
            }

            // Each content reads its own fields from its entry.
            content.setup(content_type, content_data);
		}

		// With exactly three contents, gems are moved into the middle slot: [gems, card, chest]
		// becomes [card, gems, chest], and [card, chest, gems] becomes [card, gems, chest]. Other
		// counts keep the server's order.
		if (m_contents.Count == 3 && m_contents[1].ContentType != PackContentType.CurrencyPremium)
		{
			if (m_contents[0].ContentType == PackContentType.CurrencyPremium)
			{
				ListHelper.swap_elements(m_contents, 0, 1);
			}
			else if (m_contents[2].ContentType == PackContentType.CurrencyPremium)
			{
				ListHelper.swap_elements(m_contents, 1, 2);
			}
		}

		return true;
	}

	/// <summary>
	/// Detaches both listeners so that they fire once per purchase attempt, then records the
	/// purchase.
	/// </summary>
	private void on_purchase_successful_listener(IAPOffer offer)
	{
		Offer.on_purchase_successful_event -= on_purchase_successful_listener;
		Offer.on_purchase_failed_event -= on_purchase_failed_listener;

		m_has_been_purchased = true;
	}
	
	/// <summary>
	/// Only detaches both listeners; it is virtual so subclasses can add their own failure
	/// handling.
	/// </summary>
	protected virtual void on_purchase_failed_listener(IAPOffer offer, string error)
	{
		Offer.on_purchase_successful_event -= on_purchase_successful_listener;
		Offer.on_purchase_failed_event -= on_purchase_failed_listener;
	}
}
