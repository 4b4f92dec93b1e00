/*
 * Shows a premium currency offer using the product's visual and name. Confirming disables popup
 * input, plays currency flyoffs from the visual, and dismisses the popup once they finish.
 */
using UnityEngine;

public class WidgetOfferPlayerCurrencyPremium : WidgetOfferBase
{
	[SerializeField]
	private UnityEngine.Transform m_anchor_visual;
	[SerializeField]
	private UILabel m_label_amount;
	[SerializeField]
	private UILabel m_label_display_name;
	[SerializeField]
	private Vector3 m_scale_visual = MathHelper.VECTOR3_ONE;
	private ExternalOfferCurrencyPremium m_offer;

	public void populate(ExternalOfferCurrencyPremium offer)
	{
		NGUITools.SetActive(this, true);
		m_offer = offer;
		ProductIAPCurrencyPremium product = MonoBehaviourSingleton<ProductManager>.Instance.ProductVideoCurrencyPremiumTarget;
		m_label_amount.text = StringDefinitions.double_to_string(offer.ChangeData.Amount);
		m_label_display_name.text = product.DisplayName;
		// The attached visual is scaled by the serialized value, which defaults to one.
		GameObject visual = UIHelper.attach_widget(product.WidgetID, m_anchor_visual);
		visual.transform.localScale = m_scale_visual;
	}

	public override void on_confirm()
	{
		PopupBase popup = NGUITools.FindInParents<PopupBase>(gameObject);
		popup.disable_input(this);
		// The duration that show_resource_flyoffs returns sets the delay before the popup is
		// dismissed.
		float flyoff_duration = MonoBehaviourSingleton<FlyoffManager>.Instance
			.show_resource_flyoffs<FlyoffPopupCurrencyPremium00>(m_offer.ChangeData.Amount, 0f, m_anchor_visual);
		GameHelper.wait_to_call(this, () => popup.dismiss(), flyoff_duration);
	}
}
