/*
 * Base for a shop row that owns a fixed array of product widgets gathered in Awake. populate pairs
 * products with widgets by index and clears the rest, and refresh and fetch_widget work over the
 * same array. on_products_updated and on_show_new_products are empty hooks for subclasses.
 */
using System.Collections.Generic;
using UnityEngine;

public abstract class WidgetShopRowBase : ResourceBase {
	protected WidgetProductBase[] m_widgets_product;

	public virtual void populate(WidgetScrollableShop.WidgetData data) {
		if (data == null || data.Products.Count == 0) {
			NGUITools.SetActive(gameObject, false);
			return;
		}
		NGUITools.SetActive(gameObject, true);

		var data_product_count		= data.Products.Count;
		var widget_product_count	= m_widgets_product.Length;

		// Extra products go unshown and extra widgets get null. For example, 2 products with 3
		// widgets fill widgets 0 and 1 and clear widget 2.
		for (var i = 0; i < data_product_count && i < widget_product_count; ++i) {
			var product = data.Products[i];
			m_widgets_product[i].populate(product);
		}

		for (var i = data_product_count; i < widget_product_count; ++i) {
			m_widgets_product[i].populate(null);
		}

		if (ScreenShop.HasRevealedNewProducts) {
			// The reveal hook is deferred through GameHelper.wait_to_call rather than run inside
			// populate.
			GameHelper.wait_to_call(this, on_show_new_products);
		}
	}
	
	public virtual void refresh() {
		for (var i = 0; i < m_widgets_product.Length; ++i) {
			m_widgets_product[i].refresh();
		}
	}

	public WidgetProductBase fetch_widget(ProductBase product) {
		for (var i = 0; i < m_widgets_product.Length; ++i) {
			if ((m_widgets_product[i].Data as ProductBase) == product) {
				return m_widgets_product[i];
			}
		}
		return null;
	}

	public virtual void on_products_updated() {

	}

	public virtual void on_show_new_products() {

	}

	protected virtual void Awake() {
		// With a grid, the widgets are its sorted direct children (inactive ones included) plus
		// the optional extra widget last. Without a grid, every WidgetProductBase below this row
		// is used.
		if (m_grid != null) {
			var grid_widgets	= new List<WidgetProductBase>();
			var behaviour = m_grid != null ? (MonoBehaviour)m_grid : (MonoBehaviour)this;
			grid_widgets.AddRange(behaviour.get_sorted_components_in_direct_children<WidgetProductBase>(true));
			if (m_additional_product != null) {
				grid_widgets.Add(m_additional_product);
			}
			m_widgets_product = grid_widgets.ToArray();
		} else {
			m_widgets_product = GetComponentsInChildren<WidgetProductBase>(true);
		}
	}

	[SerializeField] UIGrid				m_grid					= null;
	[SerializeField] WidgetProductBase	m_additional_product	= null;
}
