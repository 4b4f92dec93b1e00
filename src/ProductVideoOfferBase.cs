using System;
using System.Collections.Generic;

/// <summary>
/// A reward for watching a video (the shop's video offer, or the welcome back offer): "buying" it shows the video through
/// ExternalOfferManager, and the reward itself comes from the server as an external offer once the video was watched.
/// One watched video completes the offer until the server rolls the next one at OfferEndTime.
///
/// Data (the shop info's "video_offer" and "welcome_back_video_offer", in the shape of an external offer's rewards):
/// "external_offer_item_name" (the ExternalOfferItemType as a number, or its placement id; "item_name" is read too),
/// "category" ("currency", "card" or "chest"), "type" ("premium"/"soft" for currencies, the chest type for chests),
/// "amount", "id" (the card's id), "arena" (the chest's arena), "title", "end_time" (epoch seconds; the next daily reset when absent) and "is_complete".
/// </summary>
public abstract class ProductVideoOfferBase : ProductBase
{
	#region Constants
	protected const string KEY_AMOUNT = "amount";
	protected const string KEY_ARENA = "arena";
	protected const string KEY_ID = "id";
	protected const string KEY_TYPE = "type";

	private const string KEY_CATEGORY = "category";
	private const string KEY_END_TIME = "end_time";
	private const string KEY_EXTERNAL_OFFER_ITEM_NAME = "external_offer_item_name";
	private const string KEY_IS_COMPLETE = "is_complete";
	private const string KEY_ITEM_NAME = "item_name";

	private const string CATEGORY_CARD = "card";
	private const string CATEGORY_CHEST = "chest";
	private const string CATEGORY_CURRENCY = "currency";
	private const string TYPE_PREMIUM = "premium";
	private const string TYPE_SOFT = "soft";
	#endregion

	#region Fields
	private bool m_is_complete;
	private ExternalOfferItemType m_item_type = ExternalOfferItemType.Invalid;
	private double m_offer_end_time;
	private ProductSource m_pending_source = ProductSource.Invalid;
	private bool m_is_waiting_for_video;
	#endregion

	#region Properties
	public override bool IsAvailable
	{
		get { return ExternalOfferBase.is_video(m_item_type); }
	}

	/// <summary>The offer's video was watched; the next offer comes at OfferEndTime.</summary>
	public bool IsComplete
	{
		get { return m_is_complete; }
	}

	public ExternalOfferItemType ItemType
	{
		get { return m_item_type; }
	}

	/// <summary>When the server rolls the next offer (epoch seconds).</summary>
	public double OfferEndTime
	{
		get { return m_offer_end_time; }
	}
	#endregion

	#region Public
	/// <summary>The video offer of that data, or null where there is none (or it names nothing the game knows).</summary>
	public static ProductVideoOfferBase create(int index, Dictionary<string, object> data)
	{
		if (data == null)
		{
			return null;
		}

		string category;
		string type;
		DictHelper.try_get_object(data, KEY_CATEGORY, out category, true);
		DictHelper.try_get_object(data, KEY_TYPE, out type);

		ProductVideoOfferBase product;
		switch (category)
		{
			case CATEGORY_CURRENCY:
				if (type == TYPE_PREMIUM)
				{
					product = new ProductVideoOfferCurrencyPremium();
				}
				else if (type == TYPE_SOFT)
				{
					product = new ProductVideoOfferCurrencySoft();
				}
				else
				{
					return null;
				}
				break;

			case CATEGORY_CARD:
				product = new ProductVideoOfferCards();
				break;

			case CATEGORY_CHEST:
				product = new ProductVideoOfferChest();
				break;

			default:
				return null;
		}

		product.setup(index, data, null);
		return product.IsAvailable ? product : null;
	}

	public override void setup(int index, Dictionary<string, object> product_data, ResourceID widget_id)
	{
		base.setup(index, product_data, widget_id);
		if (product_data == null)
		{
			return;
		}

		m_item_type = read_item_type(product_data);
		if (string.IsNullOrEmpty(m_product_id))
		{
			m_product_id = m_item_type.ToString();
		}

		// Without an end of its own, the offer runs until the daily reset.
		if (!DictHelper.try_get_double(product_data, KEY_END_TIME, out m_offer_end_time))
		{
			m_offer_end_time = Main.Midnight;
		}

		if (!DictHelper.try_get_bool(product_data, KEY_IS_COMPLETE, out m_is_complete))
		{
			m_is_complete = false;
		}

		refresh();
		localize_strings();
	}

	/// <summary>Shows the offer's video; the purchase is made once the video was shown, and fails where it could not be.</summary>
	public override void purchase(ProductSource source, int amount = 1)
	{
		if (!IsAvailable || IsComplete || m_is_waiting_for_video)
		{
			purchase_failed(source);
			return;
		}

		m_pending_source = source;
		m_is_waiting_for_video = true;
		add_video_listeners();
		MonoBehaviourSingleton<ExternalOfferManager>.Instance.show_video(m_item_type);
	}

	public override void shutdown()
	{
		remove_video_listeners();
		m_is_waiting_for_video = false;
		m_pending_source = ProductSource.Invalid;
	}
	#endregion

	#region Private
	private static ExternalOfferItemType read_item_type(Dictionary<string, object> data)
	{
		object value;
		if (!data.TryGetValue(KEY_EXTERNAL_OFFER_ITEM_NAME, out value) && !data.TryGetValue(KEY_ITEM_NAME, out value))
		{
			return ExternalOfferItemType.Invalid;
		}

		// The server names the item by its number, or by its video placement.
		string placement = value as string;
		if (placement != null)
		{
			ExternalOfferItemType placement_type = MonoBehaviourSingleton<ExternalOfferManager>.Instance.get_item_type_from_placement(placement);
			if (placement_type != ExternalOfferItemType.Invalid)
			{
				return placement_type;
			}
		}

		ExternalOfferItemType item_type;
		return ObjectHelper.try_get_enum(value, out item_type) ? item_type : ExternalOfferItemType.Invalid;
	}

	private void add_video_listeners()
	{
		remove_video_listeners();
		ExternalOfferManager.on_external_offers_add_ended_event += on_external_offers_add_ended_listener;
		ExternalOfferManager.on_external_offers_show_video_ended_event += on_external_offers_show_video_ended_listener;
	}

	private void remove_video_listeners()
	{
		ExternalOfferManager.on_external_offers_add_ended_event -= on_external_offers_add_ended_listener;
		ExternalOfferManager.on_external_offers_show_video_ended_event -= on_external_offers_show_video_ended_listener;
	}

	private void finish_video(bool success)
	{
		remove_video_listeners();
		m_is_waiting_for_video = false;
		ProductSource source = m_pending_source;
		m_pending_source = ProductSource.Invalid;

		if (!success)
		{
			purchase_failed(source);
			return;
		}

		m_is_complete = true;
		finalize_purchase(source);
	}

	private void on_external_offers_add_ended_listener(bool success)
	{
		// The server refused the video's offer: no video follows.
		if (!success)
		{
			finish_video(false);
		}
	}

	private void on_external_offers_show_video_ended_listener(bool success)
	{
		finish_video(success);
	}
	#endregion
}
