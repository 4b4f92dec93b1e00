/*
 * Base for shop products: it holds the product ID, display name, widget, sort weight and flags,
 * and raises the static purchased or failed callbacks. setup reads "package_id" and "title", calls
 * refresh and then localizes only if the name is still empty, so a subclass that sets the name in
 * refresh skips the title lookup. Subclasses supply purchase and may override refresh,
 * localize_strings and shutdown.
 */
using System;
using System.Collections.Generic;

public abstract class ProductBase : ISortable
{
	private const string KEY_PACKAGE_ID = "package_id";

	private const string KEY_TITLE = "title";

	protected bool m_best_deal;

	protected string m_display_name_key;

	protected string m_display_name_localized;

	protected bool m_most_popular;

	protected string m_product_id;

	protected int m_sort_weight;

	protected ResourceID m_widget_id;

	/// <summary>
	/// These are public static delegate fields rather than events, so assigning one replaces every
	/// handler already attached.
	/// </summary>
	public static Action<ProductBase, ProductSource> on_purchased_event = null;

	public static Action<ProductBase, ProductSource> on_purchase_failed_event;

	public virtual ResourceID WidgetID => m_widget_id;

	public virtual string DisplayName => m_display_name_localized;

	public virtual bool IsAvailable => true;

	public bool IsBestDeal
	{
		get
		{
			return m_best_deal;
		}
		set
		{
			m_best_deal = value;
		}
	}

	public bool IsPopular
	{
		get
		{
			return m_most_popular;
		}
		set
		{
			m_most_popular = value;
		}
	}

	public string ProductID => m_product_id;

	public int SortWeight
	{
		get
		{
			return m_sort_weight;
		}
		set
		{
			m_sort_weight = value;
		}
	}

	public string ObjectName => m_product_id;

	public abstract void purchase(ProductSource source, int amount = 1);

	/// <summary>
	/// Maps a product source to the matching resource source; any other value gives Invalid.
	/// </summary>
	public static PlayerResourceSource transpose_source(ProductSource product_source)
	{
		switch (product_source)
		{
		case ProductSource.IAP:
			return PlayerResourceSource.IAP;
		case ProductSource.Interstitial:
			return PlayerResourceSource.ProductInterstitial;
		case ProductSource.Shop:
			return PlayerResourceSource.ProductShop;
		case ProductSource.Pack:
			return PlayerResourceSource.Pack;
		default:
			return PlayerResourceSource.Invalid;
		}
	}

	/// <summary>
	/// A null dictionary leaves every field unchanged, including the widget ID.
	/// </summary>
	public virtual void setup(int index, Dictionary<string, object> product_data, ResourceID widget_id)
	{
		if (product_data != null)
		{
			m_widget_id = widget_id;
			DictHelper.try_get_object(product_data, "package_id", out m_product_id, false);
			DictHelper.try_get_object(product_data, "title", out m_display_name_key, false);
			refresh();
			if (string.IsNullOrEmpty(m_display_name_localized))
			{
				localize_strings();
			}
		}
	}

	public virtual void shutdown()
	{
	}

	public virtual void refresh()
	{
	}

	public virtual void localize_strings()
	{
		// An empty or missing title key yields an empty name instead of being formatted.
		m_display_name_localized = (string.IsNullOrEmpty(m_display_name_key) ? string.Empty : GameHelper.format_restful(m_display_name_key));
	}

	protected virtual void finalize_purchase(ProductSource source)
	{
		if (ProductBase.on_purchased_event != null)
		{
			ProductBase.on_purchased_event(this, source);
		}
	}

	protected void purchase_failed(ProductSource source)
	{
		if (ProductBase.on_purchase_failed_event != null)
		{
			ProductBase.on_purchase_failed_event(this, source);
		}
	}
}
