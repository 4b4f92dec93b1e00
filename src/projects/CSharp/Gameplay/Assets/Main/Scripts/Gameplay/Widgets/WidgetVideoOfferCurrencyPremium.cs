/*
 * Shows a video offer that grants premium currency. The visual and the name come from
 * ProductManager's target product, not from the passed offer. populate attaches the target
 * product's widget under the anchor, applies m_scale_visual, formats the offer's amount with
 * StringDefinitions.double_to_string, and then sets the name.
 */
using UnityEngine;

public class WidgetVideoOfferCurrencyPremium : MonoBehaviour
{
	[SerializeField] private Transform m_anchor_visual;
	[SerializeField] private UILabel m_label_amount;
	[SerializeField] private UILabel m_label_name;
	[SerializeField] private Vector3 m_scale_visual = MathHelper.VECTOR3_ONE;

	public void localize_strings(ProductVideoOfferCurrencyPremium product)
	{
		ProductIAPCurrencyPremium target_product = MonoBehaviourSingleton<ProductManager>.Instance.ProductVideoCurrencyPremiumTarget;
		m_label_name.text = target_product.DisplayName;
	}

	public void populate(ProductVideoOfferCurrencyPremium product)
	{
		ProductIAPCurrencyPremium target_product = MonoBehaviourSingleton<ProductManager>.Instance.ProductVideoCurrencyPremiumTarget;

		// Attach the visual of the target product.
		GameObject visual = UIHelper.attach_widget(target_product.WidgetID, m_anchor_visual);
		visual.transform.localScale = m_scale_visual;

		m_label_amount.text = StringDefinitions.double_to_string(product.AmountCurrencyPremium, 2, true);
		localize_strings(product);
	}
}
