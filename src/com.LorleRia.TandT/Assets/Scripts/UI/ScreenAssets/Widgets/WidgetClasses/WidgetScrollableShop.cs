/*
 * A scrollable list item that stands for one shop row. WidgetData collects a row's products and
 * derives a sort weight and names from them. populate returns any previous row to its pool, picks
 * a row prefab from the first product's type and hands it the data. refresh, on_products_updated,
 * on_show_new_products and fetch_widget then forward to that row, and do nothing when no row was
 * built.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class WidgetScrollableShop : WidgetScrollable {
	public const int MAX_PRODUCTS = 6;

	public class WidgetData : ISortable {
		public List<ProductBase>	Products	{ get; private set; }

		public string				DisplayName	{ get; private set; }
		public string				ObjectName	{ get; private set; }
		public int					SortWeight	{ get; private set; }

		public WidgetData() {
			// Starts at int.MaxValue so the first product added always sets the weight.
			SortWeight = int.MaxValue;
		}

		public void add_product(ProductBase product) {
			if (Products == null) {
				Products = new List<ProductBase>(3);
			}
			Products.Add(product);

			// Each pass applies the same Min with the new product, so SortWeight ends as the
			// lowest weight added. For example, weights 5 then 2 give 2, and both names become
			// "2".
			for (var i = 0; i < Products.Count; ++i) {
				SortWeight = Mathf.Min(SortWeight, product.SortWeight);
			}

			ObjectName = DisplayName = SortWeight.ToString();
		}
	}

	WidgetData		m_data					= null;

	Transform		m_transform				= null;

	WidgetShopRowBase m_widget_row			= null;

	public override ISortable Data { get { return m_data; } }

	public static int get_max_products<T>() where T : ProductBase {
		// Chest and soft currency rows hold 3 products; other types allow MAX_PRODUCTS (6).
		if (typeof(T) == typeof(ProductChest) || typeof(T) == typeof(ProductStandardCurrencySoft)) {
			return 3;
		}
		return MAX_PRODUCTS;
	}

	public override void populate(object data) {
		// Populating again with the same WidgetData keeps the existing row.
		if (m_data == data) {
			return;
		}

		if (m_widget_row != null) {
			m_widget_row.return_to_pool();
			m_widget_row = null;
		}

		m_data = data as WidgetData;
		if (m_data == null || m_data.Products.Count == 0) {
			NGUITools.SetActive(gameObject, false);
			return;
		}
		
		NGUITools.SetActive(m_display_incent_available, false);
		NGUITools.SetActive(m_display_incent_unavailable, false);
		NGUITools.SetActive(m_display_special_offer, false);

		// A row with fewer than MAX_PRODUCTS products shows the incent-unavailable display.
		if (m_data.Products.Count < MAX_PRODUCTS) {
			NGUITools.SetActive(m_display_incent_unavailable, true);
		}

		// The first product decides the row type; a card row becomes the video-offer variant if
		// any product in it is a video offer. Unlisted product types or pack asset types leave
		// m_widget_row null.
		var product	= m_data.Products[0];
		if (product is ProductCard) {
			var has_video = m_data.Products.Any(x => x is ProductVideoOfferBase);
			if (has_video) {
				m_widget_row = UIPrefabReferences.instantiate<WidgetShopRowCardsVideoOffer>(false, m_transform, true);
			} else {
				m_widget_row = UIPrefabReferences.instantiate<WidgetShopRowCards>(false, m_transform, true);
			}
		} else if (product is ProductChest) {
			m_widget_row = UIPrefabReferences.instantiate<WidgetShopRowChests>(false, m_transform, true);
		} else if (product is ProductIAPCurrencyPremium) {
			m_widget_row = UIPrefabReferences.instantiate<WidgetShopRowCurrencyPremium>(false, m_transform, true);
		} else if (product is ProductIAPPack) {
			m_widget_row = create_widget_pack_row(product as ProductIAPPack);
		} else if (product is ProductStandardCurrencySoft) {
			m_widget_row = UIPrefabReferences.instantiate<WidgetShopRowCurrencySoft>(false, m_transform, true);
		} else if (product is ProductOfferWall) {
			m_widget_row = UIPrefabReferences.instantiate<WidgetShopRowOfferWall>(false, m_transform, true);
		}

		if (m_widget_row != null) {
			m_widget_row.populate(m_data);
		}
	}
	
	public override void refresh() {
		if (m_widget_row != null) {
			m_widget_row.refresh();
		}
	}

	public void on_products_updated() {
		if (m_widget_row != null) {
			m_widget_row.on_products_updated();
		}
	}

	public void on_show_new_products() {
		if (m_widget_row != null) {
			m_widget_row.on_show_new_products();
		}
	}

	public WidgetProductBase fetch_widget(ProductBase product) {
		if (m_widget_row != null) {
			return m_widget_row.fetch_widget(product);
		}
		return null;
	}

	WidgetShopRowPack create_widget_pack_row(ProductIAPPack product) {
		switch (product.AssetType) {
			case PackAssetType.Original:
			case PackAssetType.SupportUs:
				return UIPrefabReferences.instantiate<WidgetShopRowPack>(false, m_transform, true);
			case PackAssetType.Dragons:
			case PackAssetType.SupportUsDragons:
				return UIPrefabReferences.instantiate<WidgetShopRowPackDragons>(false, m_transform, true);
		}
		return null;
	}

	void Awake() {
		// Caches the parent transform for instantiated rows.
		m_transform = transform;
	}

	[SerializeField] GameObject m_display_incent_available		= null;
	[SerializeField] GameObject m_display_incent_unavailable	= null;
	[SerializeField] GameObject m_display_special_offer			= null;

}
