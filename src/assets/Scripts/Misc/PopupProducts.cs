/*
 * Base for popups that fill a set of product widgets, found under one parent transform, with
 * products supplied by a subclass. Widgets and products are fetched again before each fill, both
 * when the popup starts showing and when its timer completes. Products are handed out in order. A
 * widget that will not accept the current product is hidden, and that product moves on to the next
 * widget. fetch_widget later looks up which widget holds a given product.
 */
using UnityEngine;

public abstract class PopupProducts : PopupBase
{
	[SerializeField]
	private Transform m_widget_product_parent;

	protected ProductBase[] m_products;
	private WidgetProductBase[] m_widgets_product;

	// Products.
	protected abstract void fetch_products();

	protected virtual void fetch_widgets_product()
	{
		m_widgets_product = m_widget_product_parent.get_sorted_components_in_direct_children<WidgetProductBase>();
	}

	/// <summary>
	/// Walks the widgets once and advances through the products only when one is placed. Example:
	/// products [A, B] and widgets [w0, w1, w2], where w0 rejects A. Then w0 is hidden, w1 gets A
	/// and w2 gets B. Any widget left after the products run out is also hidden.
	/// </summary>
	protected virtual void refresh_widgets_product()
	{
		fetch_widgets_product();
		fetch_products();

		var widget_index = 0;
		var product_index = 0;
		for (; widget_index < m_widgets_product.Length; widget_index++)
		{
			if (m_products.is_index_valid(product_index) && m_widgets_product[widget_index].is_product_valid(m_products[product_index]))
			{
				m_widgets_product[widget_index].populate(m_products[product_index++]);
			}
			else
			{
				NGUITools.SetActive(m_widgets_product[widget_index], false);
			}
		}
	}

	// Show/Dismiss.
	protected override void on_show_start()
	{
		base.on_show_start();
		refresh_widgets_product();
	}

	protected override void on_timer_complete()
	{
		base.on_timer_complete();
		refresh_widgets_product();
	}

	/// <summary>
	/// Matches on the widget's Data using ==, so it only finds products placed by the last refresh;
	/// returns null when none match.
	/// </summary>
	protected WidgetProductBase fetch_widget(ProductBase product)
	{
		for (var index = 0; index < m_widgets_product.Length; index++)
		{
			if (m_widgets_product[index].Data == product)
			{
				return m_widgets_product[index];
			}
		}

		return null;
	}
}
