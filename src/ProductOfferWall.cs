using System;
using System.Collections.Generic;

/// <summary>
/// The offer wall's place in the shop: an event with a start and an end (or an endless one), during which the player may
/// open the ad network's offer wall and earn gems for completed offers (ExternalOfferManager). After the end the product
/// stays visible, as ended, until the "visible until" time.
///
/// Data (the shop info's "offer_wall"): "start_time", "end_time", "visible_until" (epoch seconds, as numbers or strings;
/// no "end_time" makes the event endless), "shop_position" ("top", "below_cards", "below_chests", "below_gems", "below_gold",
/// "bottom"), and the ProductBase keys "package_id" (default "offer_wall") and "title".
/// </summary>
public class ProductOfferWall : ProductBase
{
	#region Constants
	private const string KEY_END_TIME = "end_time";
	private const string KEY_SHOP_POSITION = "shop_position";
	private const string KEY_START_TIME = "start_time";
	private const string KEY_VISIBLE_UNTIL = "visible_until";
	private const string PRODUCT_ID = "offer_wall";

	private static readonly Dictionary<string, OfferWallShopPosition> SHOP_POSITIONS = new Dictionary<string, OfferWallShopPosition>
	{
		{ "top", OfferWallShopPosition.Top },
		{ "below_cards", OfferWallShopPosition.BelowCards },
		{ "below_chests", OfferWallShopPosition.BelowChests },
		{ "below_gems", OfferWallShopPosition.BelowCurrencyPremium },
		{ "below_gold", OfferWallShopPosition.BelowCurrencySoft },
		{ "bottom", OfferWallShopPosition.Bottom }
	};
	#endregion

	#region Fields
	private double m_end_time;
	private bool m_is_endless;
	private OfferWallShopPosition m_shop_position = OfferWallShopPosition.Top;
	private double m_start_time;
	private double m_visible_until;
	#endregion

	#region Properties
	/// <summary>Visible in the shop: an endless event, or one that has started and is not past its visible time.</summary>
	public override bool IsAvailable
	{
		get { return m_is_endless || (Main.CurrentTime >= m_start_time && Main.CurrentTime < m_visible_until); }
	}

	public bool IsEndless
	{
		get { return m_is_endless; }
	}

	public double OfferWallEventEndTime
	{
		get { return m_end_time; }
	}

	public double OfferWallEventStartTime
	{
		get { return m_start_time; }
	}

	/// <summary>Until when the ended event stays visible in the shop.</summary>
	public double OfferWallEventTimeExpiredButVisible
	{
		get { return m_visible_until; }
	}

	public TimeSpan OfferWallEventTimeRemaining
	{
		get { return TimeSpan.FromSeconds(m_is_endless ? 0.0 : Math.Max(0.0, m_end_time - Main.CurrentTime)); }
	}

	public OfferWallShopPosition ShopPosition
	{
		get { return m_shop_position; }
	}
	#endregion

	#region Public
	/// <summary>The offer wall product of that data, or null where the shop has no offer wall.</summary>
	public static ProductOfferWall create(int index, Dictionary<string, object> data)
	{
		if (data == null)
		{
			return null;
		}

		ProductOfferWall product = new ProductOfferWall();
		product.setup(index, data, null);
		return product;
	}

	public override void setup(int index, Dictionary<string, object> product_data, ResourceID widget_id)
	{
		base.setup(index, product_data, widget_id);
		if (product_data == null)
		{
			return;
		}

		if (string.IsNullOrEmpty(m_product_id))
		{
			m_product_id = PRODUCT_ID;
		}

		if (!DictHelper.try_get_double(product_data, KEY_START_TIME, out m_start_time))
		{
			m_start_time = 0.0;
		}

		m_is_endless = !DictHelper.try_get_double(product_data, KEY_END_TIME, out m_end_time) || m_end_time <= 0.0;
		if (m_is_endless)
		{
			m_end_time = double.MaxValue;
		}

		if (!DictHelper.try_get_double(product_data, KEY_VISIBLE_UNTIL, out m_visible_until) || m_visible_until < m_end_time)
		{
			m_visible_until = m_end_time;
		}

		if (!DictHelper.try_get_enum(product_data, KEY_SHOP_POSITION, SHOP_POSITIONS, out m_shop_position))
		{
			m_shop_position = OfferWallShopPosition.Top;
		}
	}

	/// <summary>Opens the offer wall while the event runs; what the player earns there comes as external offers.</summary>
	public override void purchase(ProductSource source, int amount = 1)
	{
		if (!MonoBehaviourSingleton<ProductManager>.Instance.IsOfferWallEventAvailable)
		{
			purchase_failed(source);
			return;
		}

		MonoBehaviourSingleton<ExternalOfferManager>.Instance.show_offer_wall();
	}
	#endregion
}
